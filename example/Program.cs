// The engine's part, which Unity does in the game: it builds the scene that SpawnBall's fields
// expect, runs the frames and turns each line of input into a press of one of SpawnBall's buttons.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public static class Scene
{
    /// <summary>The layer of the things that no ball may spawn on.</summary>
    public const int Obstacles = 8;

    /// <summary>
    /// Paired with ballTags by index, so the template at index 5 is stopTarget tagged stop; the two
    /// arrays must keep the same length.
    /// </summary>
    private static readonly string[] ballNames = { "Target", "plusTarget", "minusTarget", "speedUpTarget", "speedDownTarget", "stopTarget", "DizzyLightTarget", "BlackWhiteTarget", "VortexTarget" };
    private static readonly string[] ballTags = { "Untagged", "plus", "minus", "speedUp", "speedDown", "stop", "dizzy", "blackwhite", "vortex" };

    /// <summary>
    /// Builds the game's scene with the home page open and returns its spawner. The next frame wakes it.
    /// </summary>
    public static SpawnBall Load()
    {
        SpawnBall s = Add<SpawnBall>("SpawnBall");
        s.radius = 400;
        // 1 << 8 is 256; OverlapSphere keeps an object when mask & (1 << layer) is not zero, so
        // only what Obstacle put on layer 8 matches.
        s.mask = 1 << Obstacles;
        s.fow = Add<FieldOfView>("Player");
        // Obstacle returns the transform it was given, so player is FieldOfView's own transform,
        // at (-9.7, 1, 4.8) with a 2 × 2 × 2 box.
        s.player = Obstacle(s.fow.transform, -9.7f, 4.8f, 2, 2);
        // Half-sizes 30 and 30 around (100, -60): the lake covers x from 70 to 130 and z from -90
        // to -30.
        Obstacle(Add<Transform>("Lake"), 100, -60, 60, 60);
        s.wall = new GameObject("Wall");
        // Both walls hang under wall, so hiding wall hides both; Wall0 spans z from -10 to 32.
        Obstacle(Add<Transform>("Wall0", s.wall.transform), 10, 11, 1, 42);
        Obstacle(Add<Transform>("Wall1", s.wall.transform), 45, 8.5f, 1, 123);
        s.effectSign = Group<Transform>("EffectSign", 6);
        s.effects = Group<Transform>("Effects", 4);
        s.specialSpots = Group<Transform>("SpecialSpots", 5);
        // The five spots lie 8 apart along x, at -25, -17, -9, -1 and 7, all at z 25.
        for (int i = 0; i < 5; i++)
            s.specialSpots.GetChild(i).position = new Vector3(-25 + 8 * i, 1, 25);

        s.homePage = Add<Transform>("HomePage");
        // Placed under homePage, so the text counts as hidden, and Show prints "-", whenever the
        // home page is hidden.
        s.highScoreText = Add<Text>("HighScoreText", s.homePage);
        s.totalBallText = Add<Text>("TotalBallText", s.homePage);
        s.PausePage = Add<RectTransform>("PausePage");
        s.endPage = Group<Button>("EndPage", 4);
        s.endText = Add<Text>("EndText", s.endPage);
        // AdCountText is made after the five buttons, so it is child 5 and children 0 to 4 stay
        // buttons for GetChild.
        s.AdPage = Group<Button>("AdPage", 5);
        s.AdCountText = Add<Text>("AdCountText", s.AdPage);
        s.introPage = Add<Transform>("IntroPage");
        s.CharacterPage = Add<Transform>("CharacterPage");
        s.joystick = Add<Transform>("Joystick");
        s.timeText = Add<Text>("TimeText");
        s.ballText = Add<Text>("BallText");
        s.unlockText = Add<Text>("UnlockText", Add<Transform>("Unlock"));
        s.lowHealth = Add<Image>("LowHealth");
        s.circleEffect = Add<Transform>("CircleEffect");
        s.unlockA = Add<Transform>("UnlockA");
        s.newPic = Add<Transform>("NewPic");
        s.countAnim = new GameObject("CountAnim");
        s.bgm = Add<AudioSource>("bgm");
        s.warning = Add<AudioSource>("Warning");
        s.exchangeThing = Add<Animator>("Exchange").gameObject;
        s.exchangeText = Add<Text>("ExchangeText");
        // homePage is left active, so right after Load it is the only page that Show lists.
        foreach (Transform hidden in new[] { s.PausePage, s.endPage, s.AdPage, s.introPage, s.CharacterPage, s.unlockA, s.newPic, s.countAnim.transform })
            hidden.gameObject.SetActive(false);

        GameObject camera = Add<ProCamera2DTransitionsFX>("Camera").gameObject;
        s.vortexScript = camera.AddComponent<Vortex>();
        s.grayScaleScript = camera.AddComponent<Grayscale>();
        s.edgeDetectionScript = camera.AddComponent<EdgeDetection>();
        s.rampTexture = new Texture { name = "Ramp" };
        Add<PlayGame>("PlayGame");
        // The AudioSource sits on SoundManager's own object so that its Awake, on the first frame,
        // finds it with GetComponent.
        Add<AudioSource>("SoundManager").gameObject.AddComponent<SoundManager>();

        s.balls = ballNames.Select((name, i) => Prefab(name, ballTags[i])).ToArray();
        s.specialBall = Prefab("SpecialBall", "special");
        return s;
    }

    /// <summary>
    /// The GameObject constructor already adds a Transform, so for T = Transform GetComponent
    /// returns that one; for RectTransform it finds none, and AddComponent puts the RectTransform
    /// in the plain one's place.
    /// </summary>
    private static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        GameObject o = new GameObject(name);
        T c = o.GetComponent<T>() ?? o.AddComponent<T>();
        c.transform.parent = parent;
        return c;
    }

    private static Transform Group<T>(string name, int count) where T : Component, new()
    {
        Transform group = Add<Transform>(name);
        for (int i = 0; i < count; i++)
            Add<T>(name + i, group);
        return group;
    }

    private static Transform Obstacle(Transform t, float x, float z, float width, float depth)
    {
        t.position = new Vector3(x, 1, z);
        t.gameObject.layer = Obstacles;
        // The box is 2 high and centred at y 1, so it reaches from y 0 to 2.
        t.gameObject.AddComponent<Collider>().size = new Vector3(width, 2, depth);
        return t;
    }

    /// <summary>Templates stay inactive, out of the scene's reach; their copies are active.</summary>
    private static GameObject Prefab(string name, string tag)
    {
        GameObject prefab = Add<Collider>(name).gameObject;
        prefab.tag = tag;
        prefab.SetActive(false);
        return prefab;
    }
}

public static class Program
{
    /// <summary>
    /// Reads lines: "wait N" runs N seconds of frames; any other line is a button, a public method of
    /// SpawnBall with its argument. The screen is printed after each line.
    /// </summary>
    public static void Main()
    {
        SpawnBall spawner = Scene.Load();
        Engine.Run(Engine.FrameTime);
        Show(spawner);
        // Show sits in the loop's step, so it also runs after a blank line, a failed line and
        // every continue; input ends when ReadLine gives null.
        for (string line; (line = Console.ReadLine()) != null; Show(spawner))
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            try
            {
                if (words[0] == "wait")
                {
                    // "wait 2" runs 120 frames; a missing number throws IndexOutOfRangeException,
                    // which the catch prints.
                    Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    continue;
                }
                // DeclaredOnly keeps out inherited public methods such as StartCoroutine, so only
                // SpawnBall's own methods are buttons.
                MethodInfo button = typeof(SpawnBall).GetMethod(words[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (button == null)
                {
                    Console.WriteLine("There is no button " + words[0]);
                    continue;
                }
                // Parameter i takes word i + 1 through Convert.ChangeType: "Intro true" passes
                // true; too few words throw, and extra words are ignored.
                object[] args = button.GetParameters()
                    .Select((p, i) => Convert.ChangeType(words[i + 1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
                // DoNotWrapExceptions lets the catch print the button's own exception message
                // instead of a TargetInvocationException's.
                button.Invoke(spawner, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Console.WriteLine(words[0] + ": " + e.Message);
            }
        }
    }

    private static void Show(SpawnBall s)
    {
        Transform[] pages = { s.homePage, s.PausePage, s.endPage, s.AdPage, s.introPage, s.CharacterPage };
        Console.WriteLine("== pages: " + string.Join(", ", pages.Where(p => p.gameObject.activeInHierarchy).Select(p => p.gameObject.name)));
        Console.WriteLine("   time " + Shown(s.timeText) + " | balls " + Shown(s.ballText) + " | unlock " + Shown(s.unlockText)
            + " | high score " + Shown(s.highScoreText) + " | total " + Shown(s.totalBallText)
            + " | end score " + Shown(s.endText) + " | ad " + Shown(s.AdCountText));
        // For each template, counts the active objects with its name; the templates are inactive,
        // so only their copies count.
        Console.WriteLine("   scene: " + string.Join(", ", s.balls.Append(s.specialBall)
            .Select(b => b.name + " " + Engine.Objects.Count(o => o.name == b.name && o.activeInHierarchy))));
    }

    private static string Shown(Text text) => text.enabled && text.gameObject.activeInHierarchy ? text.text : "-";
}
