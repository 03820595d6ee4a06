/*
 * Runs one timed ball-collecting round. A spawn coroutine keeps nine kinds of ball topped up, each
 * under its own holder object. Update turns the remaining seconds into the field-of-view radius
 * and ends the round once that radius falls to 0.05 or below, saving scores and opening either the
 * ad page or the end page. Timed effects (stop, speed change, dizzy, vortex, black-and-white) are
 * driven by public static flags and timers; Update clears each one after 4.5 seconds and picks the
 * animation index to fall back to. Timer starts a round by resetting that shared state and
 * clearing balls, and pages switch through delayPage after real-time delays.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

/// <summary>
/// Its own position and radius define the sphere whose colliders are checked before each ball is
/// placed.
/// </summary>
public class SpawnBall : MonoBehaviour
{
    /// <summary>
    /// Seconds the current non-12 moveSpeed has lasted; Update sets it back to 0 and restores speed
    /// 12 at 4.5.
    /// </summary>
    public static float waitT = 0f;
    /// <summary>
    /// Seconds the stop effect has run while stopT is true; it is cleared at 4.5 seconds and at
    /// round end.
    /// </summary>
    public static float i = 0f;
    public Transform effectSign;
    /// <summary>
    /// While true, Update moves startTime along with Time.time, so the elapsed time t stays fixed
    /// and the clock is frozen.
    /// </summary>
    public static bool stopT = false;
    /// <summary>
    /// Bonus seconds added to the remaining time; each frame it eases toward newTimeControl. If
    /// newTimeControl jumps from 0 to 5 at 60 fps, the first frame adds about 5 × (8/60) ≈ 0.67.
    /// </summary>
    public static float timeControl = 0f;
    public static float newTimeControl = 0f;
    public GameObject wall;

    /// <summary>
    /// Prefabs indexed 0 to 8, each paired in spawnAtOnce with one holder. levelOfBall reads a
    /// prefab's tag and spawnBalls reads its name, so both must match the cases there.
    /// </summary>
    public GameObject[] balls;
    /// <summary>
    /// Refilled on each notSpawnOverlap call with the masked colliders inside radius around this
    /// object.
    /// </summary>
    public Collider[] colliders;
    public float radius;
    public LayerMask mask;

    public Transform player;
    /// <summary>
    /// Each holder's childCount is the live count of one ball kind, which spawnAtOnce compares to
    /// its quota.
    /// </summary>
    private Transform holder;
    private Transform plusHolder;
    private Transform minusHolder;
    private Transform spUpHolder;
    private Transform spDownHolder;
    private Transform stopHolder;
    private Transform dizzyHolder;
    private Transform blackwhiteHolder;
    private Transform vortexHolder;

    private string holderName = "Balls";
    private string plusHolderName = "PlusBalls";
    private string minusHolderName = "MinusBalls";
    private string spUpHolderName = "UpBalls";
    private string spDownHolderName = "DownBalls";
    private string stopHolderName = "stopBalls";
    private string dizzyHolderName = "dizzyBalls";
    private string blackwhiteHolderName = "blackwhiteBalls";
    private string vortexHolderName = "vortexBalls";


    /// <summary>
    /// Scratch result that levelOfBall overwrites on every call.
    /// </summary>
    public float ballCount = 100f;

    /// <summary>
    /// Only child indices 0 to 4 are read, by specialSpawn.
    /// </summary>
    public Transform specialSpots;

    public GameObject specialBall;


    public Text timeText;
    /// <summary>
    /// Time.time when the clock started. Stop shifts it forward so elapsed time doesn't grow.
    /// </summary>
    private float startTime;
    public FieldOfView fow;
    /// <summary>
    /// Starting seconds of the round: parsed in Timer, or 30 after a revive.
    /// </summary>
    private float limitTime;
    public Text ballText;
    /// <summary>
    /// Set to 1 at round start, 2 at 30 balls and 10 at 100 balls. It sets the spawn area, the
    /// quotas and which walls stay up.
    /// </summary>
    public float level;
    /// <summary>
    /// Seconds elapsed since startTime, frozen while stopT holds.
    /// </summary>
    private float t;
    /// <summary>
    /// Gates all of Update. delayStart sets it true and round end sets it false.
    /// </summary>
    public static bool start = false;


    public UnityStandardAssets.ImageEffects.Vortex vortexScript;
    public UnityStandardAssets.ImageEffects.Grayscale grayScaleScript;
    public UnityStandardAssets.ImageEffects.EdgeDetection edgeDetectionScript;
    public Texture rampTexture;

    /// <summary>
    /// One timer shared by the dizzy, vortex and black effects, so a new effect taking over does
    /// not restart it.
    /// </summary>
    public static float effectWaitT = 0f;

    public static bool vortex = false;
    public static bool dizzy = false;
    public static bool black = false;
    /// <summary>
    /// While set, effects child 3 is shown for 2 seconds, then the flag clears itself.
    /// </summary>
    public static bool hyper;
    private float hypeTime = 0f;

    public Transform homePage;
    public Transform joystick;
    public RectTransform PausePage;
    public Transform endPage;
    public Transform introPage;
    public Transform AdPage;
    public Transform CharacterPage;
    public Text endText;
    public Image lowHealth;
    public Transform effects;
    /// <summary>
    /// Mirrors the PlayerPrefs key highScore and is raised at round end when beaten.
    /// </summary>
    private float highScore;
    /// <summary>
    /// Running sum of balls over all finished rounds, saved under PlayerPrefs key totalBall.
    /// </summary>
    public static float totalBall;
    public Text highScoreText;
    public Text totalBallText;
    public Transform circleEffect;
    public Text unlockText;
    public Transform unlockA;
    public Transform newPic;
    public GameObject countAnim;
    public AudioSource bgm;
    public AudioSource warning;
    public GameObject exchangeThing;
    public Text AdCountText;
    /// <summary>
    /// DeathAds shows an interstitial on every third call, counting with the static Deaths.
    /// </summary>
    public const int ShowAdAfterDeaths = 3;
    /// <summary>
    /// Whether this round's end may offer the revive ad page. Timer sets it true, and opening the
    /// ad page clears it.
    /// </summary>
    private bool isAD = true;
    private string gameId = "YOUR_ADS_GAME_ID";
    private static int Deaths = 0;
    /// <summary>
    /// Seconds left on the ad page countdown, stepped down by AdCountDown.
    /// </summary>
    private float adCurrentTime;
    /// <summary>
    /// Its parity tracks whether the exchange panel is open (odd) or closed (even).
    /// </summary>
    private int exchangeCount = 0;
    public Text exchangeText;
    /// <summary>
    /// Loads saved scores, creates the empty holder objects and hides both walls before any round
    /// runs. level is 10 here, so spawning before the first Timer call uses the widest area and
    /// largest quotas.
    /// </summary>
    void Awake()
    {
        level = 10;

        highScore = PlayerPrefs.GetFloat("highScore");
        totalBall = PlayerPrefs.GetFloat("totalBall");
        highScoreText.text = highScore.ToString();
        totalBallText.text = PlayerPrefs.GetFloat("totalBall").ToString();
        // First query only; notSpawnOverlap repeats it on every call.
        colliders = Physics.OverlapSphere(transform.position, radius, mask);
        // Each holder is a new root GameObject created once, which DestroyChild empties but never
        // removes.
        holder = new GameObject(holderName).transform;
        plusHolder = new GameObject(plusHolderName).transform;
        minusHolder = new GameObject(minusHolderName).transform;
        spUpHolder = new GameObject(spUpHolderName).transform;
        spDownHolder = new GameObject(spDownHolderName).transform;
        stopHolder = new GameObject(stopHolderName).transform;
        dizzyHolder = new GameObject(dizzyHolderName).transform;
        blackwhiteHolder = new GameObject(blackwhiteHolderName).transform;
        vortexHolder = new GameObject(vortexHolderName).transform;


        ballText.text = "0";
        lowHealth.enabled = false;
        // Timer shows both walls at round start. Update hides child 0 once level reaches 2 and
        // child 1 at level 10.
        wall.transform.GetChild(0).gameObject.SetActive(false);
        wall.transform.GetChild(1).gameObject.SetActive(false);
        // Enabled here and switched off in Start, so all three image effects are disabled once the
        // scene begins.
        vortexScript.enabled = true;
        grayScaleScript.enabled = true;
        edgeDetectionScript.enabled = true;
        // Keeps Update idle until delayStart sets it true.
        start = false;

    }
    /// <summary>
    /// Starts the endless spawn loop at 0.2-second steps, and shows the saved total through
    /// totalBallCounter.
    /// </summary>
    void Start()
    {
        totalBallCounter.timer = PlayerPrefs.GetFloat("totalBall");

        if (Advertisement.isSupported)
        {
            // The second argument turns on Unity Ads test mode.
            Advertisement.Initialize(gameId, true);
        }
        start = false;
        StartCoroutine(spawnAtOnce(0.2f));
        vortexScript.enabled = false;
        grayScaleScript.enabled = false;
        edgeDetectionScript.enabled = false;
    }

    void Update()
    {
        if (!start)
            return;
        // Mathf.Lerp moves timeControl a fraction deltaTime × 8 of the way each frame, so the
        // bonus arrives over several frames.
        if (newTimeControl != timeControl)
        {
            timeControl = Mathf.Lerp(timeControl, newTimeControl, Time.deltaTime * 8);
        }

        // The radius is the remaining seconds. The round stays alive while it is above 0.05, and
        // the else branch ends it.
        if (fow.viewRadius > 0.05f)
        {

            if (stopT)
            {
                // The stop effect's own 4.5-second timer, which advances while the round clock is
                // frozen.
                i += Time.deltaTime;

                fow.viewRadius = limitTime - t + timeControl;
                // Example: stop at Time.time 50 with t = 12 gives startTime 38. After 4.5 s
                // startTime is 42.5, and once unfrozen, t = 54.5 − 42.5 = 12.
                startTime = Time.time - t;
                timeText.text = fow.viewRadius.ToString("f2");

                bgm.mute = true;
                effectSign.GetChild(0).gameObject.SetActive(true);

                // When stop ends, the fall-back animation follows the other active signs. Child 1
                // (faster) gives 4, 8 or 9 by speed, child 2 (slower) gives 5, children 3 to 5
                // (visual effects) give 7, and otherwise 0.
                if (i >= 4.5f)
                {

                    effectSign.GetChild(0).gameObject.SetActive(false);
                    bgm.mute = false;

                    if (effectSign.GetChild(1).gameObject.activeInHierarchy)
                    {
                        if (Controller.moveSpeed == 15)
                        {
                            AnimationScript.animIndex = 4;
                        }
                        else if (Controller.moveSpeed == 20)
                        {
                            AnimationScript.animIndex = 8;
                        }
                        else if (Controller.moveSpeed == 27)
                        {
                            AnimationScript.animIndex = 9;
                        }

                    }
                    else if (effectSign.GetChild(2).gameObject.activeInHierarchy)
                    {
                        AnimationScript.animIndex = 5;
                    }
                    else if (effectSign.GetChild(4).gameObject.activeInHierarchy || effectSign.GetChild(3).gameObject.activeInHierarchy || effectSign.GetChild(5).gameObject.activeInHierarchy)
                    {
                        AnimationScript.animIndex = 7;
                    }
                    else
                    {
                        AnimationScript.animIndex = 0;
                    }




                    stopT = false;

                    i = 0;

                }

            }
            else
            {
                // Example: limitTime 60, t 20 and timeControl 5 give a radius of 45 remaining
                // seconds.
                t = Time.time - startTime;

                fow.viewRadius = limitTime - t + timeControl;

                timeText.text = fow.viewRadius.ToString("f2");
            }

            ballText.text = DestroyBall.countBall.ToString();
            endText.text = DestroyBall.countBall.ToString();
        }
        else
        {
            fow.viewRadius = 0;
            timeText.text = fow.viewRadius.ToString("f2");



            // A new best is saved, submitted and flagged with newPic. In that case isAD keeps its
            // value.
            if (highScore < DestroyBall.countBall)
            {
                highScore = DestroyBall.countBall;
                newPic.gameObject.SetActive(true);
                PlayerPrefs.SetFloat("highScore", highScore);
                PlayGame.instance.SubmitScore((int)PlayerPrefs.GetFloat("highScore"));
                highScoreText.text = highScore.ToString();
            }
            else if (highScore - DestroyBall.countBall <= 10 && isAD)
            {

                isAD = true;
            }
            else if (highScore - DestroyBall.countBall > 10 && isAD)
            {
                int random = Random.Range(1, 4);
                if (random % 3 == 0)
                    isAD = true;
                else
                    isAD = false;
            }

            
            TransitionEffects();
            
            // With an ad page shown, the score is not yet added to totalBall; Skip adds it if the
            // player declines. Otherwise the end page opens at once with the total updated.
            if (isAD && Advertisement.IsReady())
            {
                StartCoroutine(delayPage(0.8f, AdPage, true, false));
                StartCoroutine(AdCountDown());
                endPage.GetChild(3).GetComponent<Button>().interactable = true;
                isAD = false;
            }

            else
            {
                // Counts toward the interstitial shown on every third such end.
                DeathAds();
                totalBall += DestroyBall.countBall;
                PlayerPrefs.SetFloat("totalBall", totalBall);
                totalBallText.text = totalBall.ToString();
                StartCoroutine(delayPage(0.8f, endPage, true, false));
                PlayGame.instance.UnlockFiveGames();
                ScoreCounting.counting = true;
                Debug.Log(totalBall);

            }
            // Clears every timed effect and sign so the next round starts from plain visuals and
            // speed 12.
            ScoreCounting.timer = 0f;
            grayScaleScript.textureRamp = null;
            grayScaleScript.enabled = false;
            dizzy = false;
            vortexScript.enabled = false;
            vortex = false;
            grayScaleScript.enabled = false;
            edgeDetectionScript.enabled = false;
            // effectSign children 0 to 5 are the stop, faster, slower, dizzy, black and vortex
            // signs used above and below.
            for (int j = 0; j < 6; j++)
            {
                effectSign.GetChild(j).gameObject.SetActive(false);
            }
            lowHealth.enabled = false;
            warning.enabled = false;
            SoundManager.StopSound();

            bgm.mute = false;
            AnimationScript.animIndex = 0;
            // Removes the first object found with tag particle.
            Destroy(GameObject.FindGameObjectWithTag("particle"));
            stopT = false;
            i = 0;
            Controller.moveSpeed = 12f;
            black = false;
            start = false;
        }

        // Under 10 seconds left, a warning overlay pulses. Mathf.PingPong over 0.35 s swings alpha
        // between 0.5 and 1 every 0.7 s, and the warning sound is off while paused.
        if (fow.viewRadius < 10 && fow.viewRadius > 0)
        {
            lowHealth.enabled = true;
            if (Time.timeScale == 0)
            {
                warning.enabled = false;
            }
            else
                warning.enabled = true;

            lowHealth.color = Color.Lerp(new Color(1f, 1f, 1f, 0.5f), new Color(1f, 1f, 1f, 1f), Mathf.PingPong(Time.time, 0.35f));
        }
        else
        {
            lowHealth.enabled = false;
            warning.enabled = false;
        }

        if (hyper)
        {
            effects.GetChild(3).gameObject.SetActive(true);
            hypeTime += Time.deltaTime;
            if (hypeTime > 2f)
            {
                effects.GetChild(3).gameObject.SetActive(false);
                hypeTime = 0;
                hyper = false;
            }
        }


        // Speed 12 is the normal state. Any other value is a speed effect timed by waitT, which
        // sets the music pitch and sign: 15, 20 and 27 give pitch 1.2, 1.4 and 1.8, and any slower
        // value gives 0.5.
        if (Controller.moveSpeed != 12)
        {
            waitT += Time.deltaTime;
            if (Controller.moveSpeed > 12)
            {
                if (Controller.moveSpeed == 15)
                {

                    bgm.pitch = 1.2f;
                }
                else if (Controller.moveSpeed == 20)
                {

                    bgm.pitch = 1.4f;
                }
                else if (Controller.moveSpeed == 27)
                {

                    bgm.pitch = 1.8f;
                }
                SoundManager.Faster();
                effectSign.GetChild(1).gameObject.SetActive(true);
                effectSign.GetChild(2).gameObject.SetActive(false);
            }
            if (Controller.moveSpeed < 12)
            {
                bgm.pitch = 0.5f;
                SoundManager.Slower();
                effectSign.GetChild(1).gameObject.SetActive(false);
                effectSign.GetChild(2).gameObject.SetActive(true);
            }

            // After 4.5 s speed returns to 12, with fall-back animation 6 if stop is still shown,
            // 7 for a visual effect, else 0.
            if (waitT >= 4.5f)
            {
                waitT = 0;
                Controller.moveSpeed = 12;

                effectSign.GetChild(1).gameObject.SetActive(false);
                effectSign.GetChild(2).gameObject.SetActive(false);

                if (effectSign.GetChild(0).gameObject.activeInHierarchy)
                {
                    AnimationScript.animIndex = 6;

                }
                else if (effectSign.GetChild(4).gameObject.activeInHierarchy || effectSign.GetChild(3).gameObject.activeInHierarchy || effectSign.GetChild(5).gameObject.activeInHierarchy)
                {
                    AnimationScript.animIndex = 7;
                }
                else
                {
                    AnimationScript.animIndex = 0;
                }
            }

        }
        if (Controller.moveSpeed == 12)
        {
            // Pitch is left alone during stop, where the music is muted.
            if (!stopT)
            {
                bgm.pitch = 1;
                SoundManager.Normal();
            }

            effectSign.GetChild(1).gameObject.SetActive(false);
            effectSign.GetChild(2).gameObject.SetActive(false);
        }

        // Only one visual effect can stay on, because each branch clears the other flags. If
        // several are set in one frame, dizzy wins over vortex and vortex wins over black, since
        // earlier branches clear later flags.
        if (dizzy || vortex || black)
        {
            effectWaitT += Time.deltaTime;
            // Music is muted during an effect but left audible while paused.
            if (Time.timeScale == 0)
            {
                bgm.mute = false;
            }
            else
                bgm.mute = true;

            if (dizzy)
            {
                vortexScript.enabled = false;
                vortex = false;
                grayScaleScript.enabled = false;
                edgeDetectionScript.enabled = false;
                black = false;
                grayScaleScript.enabled = true;
                grayScaleScript.textureRamp = rampTexture;
                // PingPong(Time.time, 1) cycles every 2 s, sweeping the ramp offset from −1 to 1
                // and back.
                grayScaleScript.rampOffset = Mathf.Lerp(-1f, 1f, Mathf.PingPong(Time.time, 1));
                effectSign.GetChild(3).gameObject.SetActive(true);
                effectSign.GetChild(4).gameObject.SetActive(false);
                effectSign.GetChild(5).gameObject.SetActive(false);
            }

            if (vortex)
            {
                grayScaleScript.textureRamp = null;
                grayScaleScript.enabled = false;
                dizzy = false;
                grayScaleScript.enabled = false;
                edgeDetectionScript.enabled = false;
                black = false;
                vortexScript.enabled = true;
                effectSign.GetChild(3).gameObject.SetActive(false);
                effectSign.GetChild(4).gameObject.SetActive(false);
                effectSign.GetChild(5).gameObject.SetActive(true);
            }

            if (black)
            {
                grayScaleScript.textureRamp = null;
                grayScaleScript.enabled = false;
                dizzy = false;
                vortexScript.enabled = false;
                vortex = false;
                grayScaleScript.enabled = true;
                grayScaleScript.rampOffset = 0.02f;
                edgeDetectionScript.enabled = true;
                effectSign.GetChild(3).gameObject.SetActive(false);
                effectSign.GetChild(4).gameObject.SetActive(true);
                effectSign.GetChild(5).gameObject.SetActive(false);
            }

            // After 4.5 s the effect ends. The fall-back animation is chosen the same way as after
            // stop, with the stop sign (child 0) giving 6.
            if (effectWaitT >= 4.5f)
            {
                effectWaitT = 0;
                bgm.mute = false;
                effectSign.GetChild(3).gameObject.SetActive(false);
                effectSign.GetChild(4).gameObject.SetActive(false);
                effectSign.GetChild(5).gameObject.SetActive(false);

                if (effectSign.GetChild(1).gameObject.activeInHierarchy)
                {
                    if (Controller.moveSpeed == 15)
                    {
                        AnimationScript.animIndex = 4;
                    }
                    else if (Controller.moveSpeed == 20)
                    {
                        AnimationScript.animIndex = 8;
                    }
                    else if (Controller.moveSpeed == 27)
                    {
                        AnimationScript.animIndex = 9;
                    }

                }
                else if (effectSign.GetChild(2).gameObject.activeInHierarchy)
                {
                    AnimationScript.animIndex = 5;
                }
                else if (effectSign.GetChild(0).gameObject.activeInHierarchy)
                {
                    AnimationScript.animIndex = 6;

                }
                else
                {
                    AnimationScript.animIndex = 0;
                }



                grayScaleScript.textureRamp = null;
                grayScaleScript.enabled = false;
                dizzy = false;
                vortexScript.enabled = false;
                vortex = false;
                grayScaleScript.enabled = false;
                edgeDetectionScript.enabled = false;
                black = false;

            }
        }

        SoundManager.EffectsPause();
        // With the game paused, music is quieter and at normal pitch.
        if (Time.timeScale == 0)
        {
            bgm.pitch = 1;
            bgm.volume = 0.13f;
        }
        else
        {
            bgm.volume = 0.477f;
        }
            

        // Unlock progress: below 30 balls it shows how many remain to 30, and from 30 how many
        // remain to 100. Example: 40 balls gives level 2 and shows 60.
        if (DestroyBall.countBall < 30)
        {
            unlockText.text = (30f - DestroyBall.countBall).ToString();
        }

        // Exact equality means unlockA appears only on frames where the count is exactly 30, and
        // hides again at exactly 45.
        if (DestroyBall.countBall == 30)
        {
            unlockA.gameObject.SetActive(true);
        }

        if (DestroyBall.countBall == 45)
        {
            unlockA.gameObject.SetActive(false);
        }

        if (DestroyBall.countBall >= 30)
        {
            level = 2;
            unlockText.text = (100f - DestroyBall.countBall).ToString();
            effects.GetChild(1).gameObject.SetActive(true);
        }


        // Setting level 10 also switches spawning to the widest area and the largest quotas on the
        // next spawn step.
        if (DestroyBall.countBall >= 100)
        {
            level = 10;
            unlockA.gameObject.SetActive(true);
            effects.GetChild(2).gameObject.SetActive(true);
            unlockText.transform.parent.gameObject.SetActive(false);
        }

        if (level >= 2)
        {
            wall.transform.GetChild(0).gameObject.SetActive(false);
        }

        if (level >= 10)
        {
            wall.transform.GetChild(1).gameObject.SetActive(false);
        }

        // These calls repeat on every frame while the count holds the exact value.
        if (DestroyBall.countBall == 50)
        {
            PlayGame.instance.Unlock50Pts();
        }

        if (DestroyBall.countBall == 120)
        {
            PlayGame.instance.Unlock120Pts();
        }

        if (DestroyBall.countBall == 500)
        {
            PlayGame.instance.Unlock500Pts();
        }



        if (PlayGame.instance.countVisual == 20)
        {
            PlayGame.instance.Unlock20Visual();
        }

        // Fires when every entry of PlayGame's boolArray is true.
        if (PlayGame.instance.boolArray.All(b => b))
        {
            PlayGame.instance.UnlockEatAllBall();
        }


    }

    /// <summary>
    /// Deaths is static, so it carries across rounds. Calls 1 and 2 do nothing, and call 3 shows
    /// the ad and resets the count.
    /// </summary>
    private void DeathAds()
    {
        Deaths++;

        if (Deaths >= ShowAdAfterDeaths)
        {
            Advertisement.Show();
            Deaths = 0;
        }
    }
    /// <summary>
    /// Each step adds at most one ball per kind below its quota, so holders refill gradually.
    /// Example: at level 1 the plain quota is 15, so an empty holder fills in 15 steps, about 3 s
    /// at 0.2 s. It runs even while start is false.
    /// </summary>
    IEnumerator spawnAtOnce(float time)
    {
        while (true)
        {

            if (holder.childCount < levelOfBall(balls[0], level))
            {
                spawnBalls(balls[0]);
            }
            if (plusHolder.childCount < levelOfBall(balls[1], level))
            {
                spawnBalls(balls[1]);
            }
            if (minusHolder.childCount < levelOfBall(balls[2], level))
            {
                spawnBalls(balls[2]);
            }
            if (spUpHolder.childCount < levelOfBall(balls[3], level))
            {
                spawnBalls(balls[3]);
            }
            if (spDownHolder.childCount < levelOfBall(balls[4], level))
            {
                spawnBalls(balls[4]);
            }
            if (stopHolder.childCount < levelOfBall(balls[5], level))
            {
                spawnBalls(balls[5]);
            }

            if (dizzyHolder.childCount < levelOfBall(balls[6], level))
            {
                spawnBalls(balls[6]);
            }
            if (blackwhiteHolder.childCount < levelOfBall(balls[7], level))
            {
                spawnBalls(balls[7]);
            }
            if (vortexHolder.childCount < levelOfBall(balls[8], level))
            {
                spawnBalls(balls[8]);
            }
            yield return new WaitForSeconds(time);
        }
    }

    /// <summary>
    /// Empties all nine holders and removes every object tagged special. Timer calls it before
    /// specialSpawn places new specials.
    /// </summary>
    void DestroyChild()
    {
        foreach (Transform child in holder)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in plusHolder)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in minusHolder)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in spUpHolder)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in spDownHolder)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in stopHolder)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in dizzyHolder)
        {
            Destroy(child.gameObject);

        }
        foreach (Transform child in blackwhiteHolder)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in vortexHolder)
        {
            Destroy(child.gameObject);
        }
        GameObject[] specials = GameObject.FindGameObjectsWithTag("special");
        foreach (GameObject child in specials)
        {
            Destroy(child);
        }


    }

    /// <summary>
    /// Starts the camera exit transition now and the enter transition 0.8 s later in real time, the
    /// same delay delayPage uses for page switches.
    /// </summary>
    public void TransitionEffects()
    {
        ProCamera2DTransitionsFX.Instance.TransitionExit();
        StartCoroutine(delayTransitionEffects(0.8f));
    }

    private IEnumerator delayTransitionEffects(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        ProCamera2DTransitionsFX.Instance.TransitionEnter();
    }
    /// <summary>
    /// Uses real time so it works while paused. startTime is reset when start turns true, so time
    /// spent waiting does not count against the round.
    /// </summary>
    IEnumerator delayStart(float t)
    {
        
        yield return new WaitForSecondsRealtime(t);
        startTime = Time.time;
        start = true;
    }

    /// <summary>
    /// Restores Time.timeScale 2.9 s after Resume, the same delay Timer gives delayStart.
    /// </summary>
    IEnumerator delayResume()
    {
        yield return new WaitForSecondsRealtime(2.9f);
        Time.timeScale = 1;
    }

    /// <summary>
    /// Called with the round length as text. float.Parse throws FormatException on non-numeric
    /// input and follows the current culture's number format. It resets every shared timer, flag
    /// and effect before scheduling the start.
    /// </summary>
    public void Timer(string time)
    {
        Time.timeScale = 1;
        limitTime = float.Parse(time);
        fow.viewRadius = limitTime;
        timeText.text = fow.viewRadius.ToString("f2");
        DestroyBall.countBall = 0;
        ballText.text = DestroyBall.countBall.ToString();
        totalBallCounter.timer = PlayerPrefs.GetFloat("totalBall");
        // Level 1 shrinks the spawn area and quotas, and both walls are shown again just below.
        level = 1;
        stopT = false;

        waitT = 0;
        i = 0;
        effectWaitT = 0;
        timeControl = 0;
        newTimeControl = 0;
        AnimationScript.animIndex = 0;
        Controller.moveSpeed = 12;
        wall.transform.GetChild(0).gameObject.SetActive(true);
        wall.transform.GetChild(1).gameObject.SetActive(true);
        effects.GetChild(1).gameObject.SetActive(false);
        effects.GetChild(2).gameObject.SetActive(false);
        isAD = true;
        unlockText.transform.parent.gameObject.SetActive(true);
        unlockText.text = (30f - DestroyBall.countBall).ToString();
        unlockA.gameObject.SetActive(false);

        // This loop's i is a local that hides the static field i inside the loop.
        for (int i = 0; i < 6; i++)
        {
            effectSign.GetChild(i).gameObject.SetActive(false);
        }

        lowHealth.enabled = false;
        grayScaleScript.textureRamp = null;
        grayScaleScript.enabled = false;
        dizzy = false;
        vortexScript.enabled = false;
        vortex = false;
        grayScaleScript.enabled = false;
        edgeDetectionScript.enabled = false;
        black = false;
        ScoreCounting.counting = false;
        totalBallCounter.totalCounting = false;
        StartCoroutine(delayPage(0.8f, homePage, false, true));
        StartCoroutine(delayPage(0.8f, endPage, false, true));
        // Update stays idle for these 2.9 s, so the end block cannot trigger before the clock
        // starts.
        StartCoroutine(delayStart(2.9f));
        StartCoroutine(delayPage(0.8f, newPic, false, true));
        DestroyChild();
        player.position = new Vector3(-9.7f, 1.6f, 4.8f);
        player.rotation = Quaternion.identity;
        specialSpawn();
    }

    /// <summary>
    /// The wait uses real time, so pages still switch while Time.timeScale is 0. countAnim is set
    /// on every call, so the last call to finish decides its state.
    /// </summary>
    IEnumerator delayPage(float delay, Transform page, bool isActive, bool isCount)
    {
        yield return new WaitForSecondsRealtime(delay);
        page.gameObject.SetActive(isActive);
        countAnim.SetActive(isCount);

    }

    // 倒數計時的音效

    public void countDownSound()
    {
        // Loads the clip from the Resources folder on each call.
        bgm.PlayOneShot(Resources.Load<AudioClip>("Audio/countdown"));
    }


    // 廣告倒數
    IEnumerator AdCountDown(float adTime = 6)
    {
        // Counts 6 down to 0, giving seven displayed values 0.9 s of scaled time apart, about 6.3
        // s in all. The float drops by exactly 1 each step, so the equality with 0 is reached.
        adCurrentTime = adTime;
        while (adCurrentTime >= 0)
        {
            AdCountText.text = adCurrentTime.ToString("0");
            if (!endPage.gameObject.activeInHierarchy && AdPage.gameObject.activeInHierarchy)
            {
                countDownSound();
            }

            if (adCurrentTime == 0)
            {
                AdPage.GetChild(3).GetComponent<Button>().interactable = false;
                AdPage.GetChild(4).GetComponent<Button>().interactable = false;
            }
            else
            {
                AdPage.GetChild(3).GetComponent<Button>().interactable = true;
                AdPage.GetChild(4).GetComponent<Button>().interactable = true;
            }
            yield return new WaitForSeconds(0.9f);
            adCurrentTime--;
        }
        // If the player neither watched nor skipped, the page moves on to the end page as Skip
        // does.
        if (!endPage.gameObject.activeInHierarchy && AdPage.gameObject.activeInHierarchy)
        {
            TransitionEffects();
            Skip();
        }

    }

    /// <summary>
    /// Time stops at once, and the pause page appears 0.8 s later in real time.
    /// </summary>
    public void Pause()
    {
        StartCoroutine(delayPage(0.8f, PausePage, true, false));
        Time.timeScale = 0;
    }
    public void Resume()
    {
        // The page hides after 0.8 s and the count animation shows, with time resuming after 2.9
        // s.
        StartCoroutine(delayPage(0.8f, PausePage, false, true));
        StartCoroutine(delayResume());

    }

    /// <summary>
    /// Stops the round and restores time and music before the home page returns.
    /// </summary>
    public void Home()
    {
        
        
        Time.timeScale = 1;
        bgm.volume = 0.477f;
        bgm.mute = false;
        SoundManager.StopSound();
        start = false;
        StartCoroutine(delayPage(0.8f, endPage, false, false));
        StartCoroutine(delayPage(0.8f, PausePage, false, false));
        StartCoroutine(delayPage(0.8f, homePage, true, false));

    }

    /// <summary>
    /// The revive button is disabled at once, so it can't be pressed again while the ad is showing.
    /// The revive itself happens in HandleShowResult.
    /// </summary>
    public void ShowRewardAd()
    {
        endPage.GetChild(3).GetComponent<Button>().interactable = false;

       
        ScoreCounting.counting = false;
        ShowOptions options = new ShowOptions();
        options.resultCallback = HandleShowResult;

        if (Advertisement.IsReady())
        {
            Advertisement.Show("rewardedVideo", options);
        }
    }

    public void Button()
    {
        bgm.PlayOneShot(Resources.Load<AudioClip>("Audio/button"));
    }

    /// <summary>
    /// Closing by this route still counts one press, keeping the parity in step with
    /// ExchangeButton. Example: count 1 (open), back gives 2, and the next press gives 3 and opens.
    /// </summary>
    public void BackExchange()
    {
        if (exchangeThing.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("open"))
        {
            exchangeThing.GetComponent<Animator>().Play("close", 0, 0f);
            exchangeCount += 1;
        }
        exchangeText.enabled = false;
    }

    /// <summary>
    /// Odd counts open the panel with empty text, and even counts close it.
    /// </summary>
    public void ExchangeButton()
    {
        
        exchangeCount += 1;
 
        if (exchangeCount % 2 != 0)
        {
            exchangeThing.GetComponent<Animator>().Play("open", 0, 0f);
            exchangeText.text = string.Empty;
            exchangeText.enabled = true;
        }

        else
        {
            exchangeThing.GetComponent<Animator>().Play("close", 0, 0f);
            exchangeText.enabled = false;
        }

    }

    /// <summary>
    /// Only a finished video revives. countBall is kept, and totalBall is updated at the round's
    /// next end.
    /// </summary>
    private void HandleShowResult(ShowResult result)
    {


         if(result == ShowResult.Finished)
        {
            StartCoroutine(delayPage(0.3f, AdPage, false, true));
            StartCoroutine(delayStart(1.8f));
            // The revive keeps the current score and level. The restarted round's clock counts
            // down from a limit of 30.
            limitTime = 30f;
            fow.viewRadius = 30f;
            timeText.text = fow.viewRadius.ToString("f2");

            stopT = false;
            timeControl = 0;
            newTimeControl = 0;
            Time.timeScale = 1;
            endPage.gameObject.SetActive(false);
            AdPage.gameObject.SetActive(false);
            // isAD was cleared when the ad page opened, so the next end of this round goes
            // straight to the end page, where this button stays disabled.
            endPage.GetChild(3).GetComponent<Button>().interactable = false;
            
            PlayGame.instance.UnlockRevive20();
            PlayGame.instance.UnlockRevive5();
        }



        else if (result == ShowResult.Skipped)
        {
            Debug.LogWarning("Video Skipped");
        }
        else if (result == ShowResult.Failed)
        {
            Debug.LogError("video Failed");
        }
    }

    public void Intro(bool isOpened)
    {
        if (isOpened)
        {
            StartCoroutine(delayPage(0.8f, introPage, true, false));
        }
        else
        {
            StartCoroutine(delayPage(0.8f, introPage, false, false));
        }
    }

    public void Character(bool isOpened)
    {
        if (isOpened)
        {
            StartCoroutine(delayPage(0.8f, CharacterPage, true, false));
        }
        else
        {
            StartCoroutine(delayPage(0.8f, CharacterPage, false, false));
        }
    }

    /// <summary>
    /// Declining the ad moves to the end page and re-enables its revive button. The score is added
    /// to totalBall here, because the ad branch skipped that step.
    /// </summary>
    public void Skip()
    {
        StartCoroutine(delayPage(0.8f, AdPage, false, false));
        StartCoroutine(delayPage(0.8f, endPage, true, false));
        endPage.GetChild(3).GetComponent<Button>().interactable = true;

        totalBall += DestroyBall.countBall;
        PlayerPrefs.SetFloat("totalBall", totalBall);
        PlayGame.instance.UnlockFiveGames();
        ScoreCounting.counting = true;
        
    }

    public void LeaderBoard()
    {
        PlayGame.instance.ShowScore();
    }

    public void Achievement()
    {
        PlayGame.instance.ShowAchievement();
    }

    /// <summary>
    /// Quota for one ball kind at level i, chosen by prefab tag. Level 1 gives minus 2, plus 1,
    /// speedUp 1, speedDown 2, stop 0, the three visual kinds 0, and other tags 15. Level 10 gives
    /// 20, 10, 10, 20, 9, 18, 18, 18 and 180.
    /// </summary>
    float levelOfBall(GameObject obj, float i)
    {
        switch (obj.transform.tag)
        {
            case "minus":
                ballCount = 2 * i;
                break;
            case "plus":
                ballCount = 1 * i;
                break;
            case "speedUp":
                ballCount = 1 * i;
                break;
            case "speedDown":
                ballCount = 2 * i;
                break;
            case "stop":
                ballCount = 1 * (i-1);
                break;
            case "dizzy":
                ballCount = 2 * (i-1);
                break;
            case "blackwhite":
                ballCount = 2 * (i-1);
                break;
            case "vortex":
                ballCount = 2 * (i-1);
                break;
            default:
                // Plain targets use 15 per level below 10 and 18 from 10 up: level 2 gives 30,
                // level 10 gives 180.
                if(i < 10)
                    ballCount = 15 * i;
                else
                    ballCount = 18 * i;
                break;

        }

        return ballCount;
    }
    /// <summary>
    /// Places one ball at a random point of the level's area, up to 51 tries. After the 51st failed
    /// check it is placed at that last point. The random Y coordinate becomes the world Z, with
    /// height fixed at 1.
    /// </summary>
    void spawnBalls(GameObject obj)
    {
        bool isAvailable = false;
        Vector3 spawnPos = new Vector3(0, 0, 0);
        int count = 0;

        float coordinateX = 0;
        float coordinateY = 0;



        while (!isAvailable)
        {

            // Areas: level 1 spans x −30..10 and z −10..32, levels 2 to 9 span −45..45 and
            // −53..70, and level 10 or more spans −155..155 and −105..95.
            if (level <= 1)
            {
                coordinateX = Random.Range(-30f, 10);
                coordinateY = Random.Range(-10f, 32);
            }
            else if (level >= 2 && level < 10)
            {
                coordinateX = Random.Range(-45f, 45);
                coordinateY = Random.Range(-53f, 70);
            }
            else if (level >= 10)
            {
                coordinateX = Random.Range(-155f, 155);
                coordinateY = Random.Range(-105f, 95);

            }


            spawnPos = new Vector3(coordinateX, 1, coordinateY);
            isAvailable = notSpawnOverlap(spawnPos);
            if (isAvailable)
                break;

            count++;
            if (count > 50)
                break;



        }

        GameObject ball = Instantiate(obj, spawnPos, obj.transform.rotation);

        // Parenting matches the prefab's name, not the clone's. A name matching no case leaves the
        // ball at the root, where no holder counts it.
        switch (obj.gameObject.name)
        {
            case "Target":
                ball.transform.parent = holder;
                break;
            case "plusTarget":
                ball.transform.parent = plusHolder;
                break;
            case "minusTarget":
                ball.transform.parent = minusHolder;
                break;
            case "speedUpTarget":
                ball.transform.parent = spUpHolder;
                break;
            case "speedDownTarget":
                ball.transform.parent = spDownHolder;
                break;
            case "stopTarget":
                ball.transform.parent = stopHolder;
                break;
            case "DizzyLightTarget":
                ball.transform.parent = dizzyHolder;
                break;
            case "BlackWhiteTarget":
                ball.transform.parent = blackwhiteHolder;
                break;
            case "VortexTarget":
                ball.transform.parent = vortexHolder;
                break;
        }

    }

    /// <summary>
    /// Rejects a point inside any nearby collider's XZ bounds grown by 1.2 on each side; height is
    /// ignored. Example: center x 5, z 0 with extents 2 and 1 blocks x 1.8..8.2 and z −2.2..2.2.
    /// </summary>
    bool notSpawnOverlap(Vector3 spawnPos)
    {
        colliders = Physics.OverlapSphere(transform.position, radius, mask);
        for (int i = 0; i < colliders.Length; i++)
        {
            Vector3 centerPos = colliders[i].bounds.center;
            float widthx = colliders[i].bounds.extents.x + 1.2f;
            float widthz = colliders[i].bounds.extents.z + 1.2f;

            float minx = centerPos.x - widthx;
            float maxx = centerPos.x + widthx;
            float minz = centerPos.z - widthz;
            float maxz = centerPos.z + widthz;

            if (spawnPos.x >= minx && spawnPos.x <= maxx && spawnPos.z >= minz && spawnPos.z <= maxz)
            {
                return false;
            }
        }
        return true;

    }

    void specialSpawn()
    {
        int random1 = 0;
        int random2 = 0;

        // Integer Random.Range excludes the maximum, so one special goes to spot 0 or 1 and the
        // other to spot 2, 3 or 4, never both to the same spot.
        random1 = Random.Range(0, 2);
        random2 = Random.Range(2, 5);
        Instantiate(specialBall, specialSpots.GetChild(random1).position, transform.rotation);
        Instantiate(specialBall, specialSpots.GetChild(random2).position, transform.rotation);

    }


    /// <summary>
    /// Draws the overlap-check radius in the editor.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, radius);
    }





}
