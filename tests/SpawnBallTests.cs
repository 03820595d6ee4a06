/*
 * Each test starts from Load, which empties the stub engine's scene, clocks and Social records,
 * reseeds Random with 0 so that its draws repeat, and rewrites the PlayerPrefs file before
 * building the scene. Time moves only through Engine.Run, which runs seconds × 60 frames, rounded,
 * so Run(0.1f) is six frames. What the game's other scripts would do is done by setting their
 * static fields between runs, and Log catches Debug.Log output by swapping Console.Out. The tests
 * share that static state and one PlayerPrefs file, so parallel runs are turned off.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// SpawnBall in the example's scene: frames run, buttons pressed, and the state that the game's
/// other scripts would set (balls eaten, speed, effects) set by hand.
/// </summary>
public class SpawnBallTests
{
    /// <summary>
    /// Holder objects in the order of Scene's ball templates, so Counts()[5] reads stopBalls; Scene
    /// does not make them, and Find throws if one is missing.
    /// </summary>
    private static readonly string[] holders = { "Balls", "PlusBalls", "MinusBalls", "UpBalls", "DownBalls", "stopBalls", "dizzyBalls", "blackwhiteBalls", "vortexBalls" };

    private static SpawnBall Load(float highScore = 0, float totalBall = 0)
    {
        Engine.Reset();
        // DeleteAll comes first so that keys left in the file by an earlier test cannot leak in;
        // both keys are then set, to 0 by default.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetFloat("highScore", highScore);
        PlayerPrefs.SetFloat("totalBall", totalBall);
        SpawnBall s = Scene.Load();
        Engine.Run(0.1f);
        return s;
    }

    /// <summary>A round that has passed its countdown.</summary>
    private static SpawnBall Round(string limit)
    {
        SpawnBall s = Load();
        s.Timer(limit);
        // 3 s is 180 frames, the point by which the countdown test finds start set.
        Engine.Run(3);
        return s;
    }

    /// <summary>A one-second round whose clock runs out with these balls eaten; returns 1.1 s after the death.</summary>
    private static void Die(SpawnBall s, int eaten)
    {
        s.Timer("1");
        Engine.Run(3);
        // Set only after the countdown, while the one-second clock is still running.
        DestroyBall.countBall = eaten;
        Engine.Run(2);
    }

    private static string Log(Action act)
    {
        // Console.Out is put back in finally, so a throw inside act does not leave later output
        // captured.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            act();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    private static float Clock(SpawnBall s) => float.Parse(s.timeText.text);
    private static bool Shown(Component c) => c.gameObject.activeInHierarchy;
    /// <summary>
    /// EffectSign children as the tests read them: 0 stop, 1 faster, 2 slower, 3 dizzy, 4 black, 5
    /// vortex.
    /// </summary>
    private static bool Sign(SpawnBall s, int i) => Shown(s.effectSign.GetChild(i));
    private static GameObject Find(string name) => Engine.Objects.First(o => o.name == name);
    private static int[] Counts() => holders.Select(h => Find(h).transform.childCount).ToArray();

    private static void AssertNoBallOnObstacles(SpawnBall s)
    {
        // NotEmpty makes sure the sphere reaches the obstacles, so the check below cannot pass
        // with nothing to test.
        Collider[] obstacles = Physics.OverlapSphere(s.transform.position, s.radius, s.mask);
        Assert.NotEmpty(obstacles);
        foreach (Transform ball in holders.SelectMany(h => Find(h).transform.Cast<Transform>()))
        {
            // Only x and z count, with a margin of 1.2 past the half-sizes: for Wall0, with
            // half-sizes 0.5 and 21, a ball fails when |x − 10| ≤ 1.7 and |z − 11| ≤ 22.2.
            Assert.DoesNotContain(obstacles, c =>
                Math.Abs(ball.position.x - c.bounds.center.x) <= c.bounds.extents.x + 1.2f
                && Math.Abs(ball.position.z - c.bounds.center.z) <= c.bounds.extents.z + 1.2f);
        }
    }

    [Fact]
    public void HomeScreenShowsTheSavedScoresAndFillsTheMapToTheLevelTenTargets()
    {
        SpawnBall s = Load(42, 300);

        Assert.Equal("42", s.highScoreText.text);
        Assert.Equal("300", s.totalBallText.text);
        Assert.True(Shown(s.homePage));
        // 42 s with no round started; the counts below are given in holder order.
        Engine.Run(42);
        Assert.Equal(new[] { 180, 10, 20, 10, 20, 9, 18, 18, 18 }, Counts());
        AssertNoBallOnObstacles(s);
    }

    [Fact]
    public void TimerClearsTheMapPlacesTheSpecialBallsAndStartsTheClockAfterTheCountdown()
    {
        SpawnBall s = Load();
        Engine.Run(2);
        s.Timer("60");
        Engine.Run(0.1f);

        Assert.Equal(0, Counts()[5]);
        GameObject[] specials = GameObject.FindGameObjectsWithTag("special");
        Assert.Equal(2, specials.Length);
        // Each special ball is matched by x to the one spot it sits on, and Single throws if none
        // or several match; one ball must come from spots 0–1 (x -25 or -17) and the other from
        // spots 2–4.
        int[] spots = specials.Select(b => Enumerable.Range(0, 5)
            .Single(i => s.specialSpots.GetChild(i).position.x == b.transform.position.x)).OrderBy(i => i).ToArray();
        Assert.InRange(spots[0], 0, 1);
        Assert.InRange(spots[1], 2, 4);
        Assert.True(Shown(s.wall.transform.GetChild(0)) && Shown(s.wall.transform.GetChild(1)));
        Assert.Equal("60.00", s.timeText.text);
        // 6 + 174 = 180 frames, 3.0 s after Timer: the round has started and at most 0.2 s has
        // gone off the clock.
        Engine.Run(2.9f);
        Assert.True(SpawnBall.start);
        Assert.False(Shown(s.homePage));
        Assert.InRange(Clock(s), 59.8f, 60);
        Engine.Run(3);
        Assert.InRange(Clock(s), 56.8f, 57);
        // Indexes 5 to 8 (stop, dizzy, black-white and vortex) get no balls in level one, as the
        // level test's 0, 0, 0, 0 also shows.
        Assert.Equal(new[] { 0, 0, 0, 0 }, Counts().Skip(5));
    }

    [Fact]
    public void TimeControlEasesTheClockAndTheWarningComesOnUnderTen()
    {
        SpawnBall s = Round("12");
        float before = Clock(s);
        // Over 1 s the clock loses 1 for time passing and 5 for this, about 6 in all, and 12 − 6
        // is under ten, which brings on the warning.
        SpawnBall.newTimeControl = -5;
        Engine.Run(1);

        Assert.InRange(Clock(s), before - 6.1f, before - 5.9f);
        Assert.True(s.lowHealth.enabled);
        Assert.True(s.warning.enabled);
        s.Pause();
        Engine.Run(0.1f);
        // Pausing silences the warning sound but leaves lowHealth on.
        Assert.False(s.warning.enabled);
        Assert.True(s.lowHealth.enabled);
    }

    [Fact]
    public void StopHoldsTheClockForFourAndAHalfSecondsThenGoesOnWithoutAJump()
    {
        SpawnBall s = Round("60");
        SpawnBall.stopT = true;
        Engine.Run(0.1f);
        float stopped = Clock(s);

        Assert.True(s.bgm.mute);
        Assert.True(Sign(s, 0));
        Engine.Run(4.2f);
        Assert.Equal(stopped, Clock(s));
        Engine.Run(1.3f);
        Assert.False(SpawnBall.stopT);
        Assert.False(s.bgm.mute);
        Assert.False(Sign(s, 0));
        // At 5.6 s the 4.5 s hold is over and the clock has lost only the 1.1 s since then, within
        // 0.1: it goes on from where it stood.
        Assert.InRange(Clock(s), stopped - 1.2f, stopped - 1.0f);
    }

    [Fact]
    public void SpeedSetsTheMusicAndSoundPitchAndSignsUntilItWearsOff()
    {
        SpawnBall s = Round("60");
        AudioSource sounds = Find("SoundManager").GetComponent<AudioSource>();
        Controller.moveSpeed = 27;
        Engine.Run(0.1f);

        // A speed of 27, above the neutral 12, gives the music 1.8 and the sound effects 1.5; 4.6
        // s later the speed is back to 12 and both pitches are back to 1.
        Assert.Equal(1.8f, s.bgm.pitch);
        Assert.Equal(1.5f, sounds.pitch);
        Assert.True(Sign(s, 1));
        Engine.Run(4.5f);
        Assert.Equal(12, Controller.moveSpeed);
        Assert.Equal(1, s.bgm.pitch);
        Assert.Equal(1, sounds.pitch);
        Assert.False(Sign(s, 1));
        // Below 12 both pitches drop to 0.5, and sign 2 shows.
        Controller.moveSpeed = 8;
        Engine.Run(0.1f);
        Assert.Equal(0.5f, s.bgm.pitch);
        Assert.Equal(0.5f, sounds.pitch);
        Assert.True(Sign(s, 2));
    }

    [Fact]
    public void ScreenEffectsShowOneAtATimeDizzyOverVortexOverBlack()
    {
        SpawnBall s = Round("60");
        // With all three set at once, only dizzy survives: the other two flags are cleared, and
        // its grayscale uses the ramp texture.
        SpawnBall.dizzy = SpawnBall.vortex = SpawnBall.black = true;
        Engine.Run(0.1f);

        Assert.True(s.grayScaleScript.enabled);
        Assert.Same(s.rampTexture, s.grayScaleScript.textureRamp);
        Assert.False(s.vortexScript.enabled || s.edgeDetectionScript.enabled || SpawnBall.vortex || SpawnBall.black);
        Assert.Equal(new[] { true, false, false }, new[] { Sign(s, 3), Sign(s, 4), Sign(s, 5) });
        Assert.True(s.bgm.mute);
        Engine.Run(4.5f);
        Assert.False(SpawnBall.dizzy || s.grayScaleScript.enabled || Sign(s, 3) || s.bgm.mute);

        SpawnBall.vortex = SpawnBall.black = true;
        Engine.Run(0.1f);
        Assert.True(s.vortexScript.enabled && Sign(s, 5));
        Assert.False(SpawnBall.black || s.edgeDetectionScript.enabled || Sign(s, 4));
        Engine.Run(4.5f);
        Assert.False(SpawnBall.vortex || s.vortexScript.enabled || Sign(s, 5));

        SpawnBall.black = true;
        Engine.Run(0.1f);
        // Black alone shows as grayscale without a ramp, plus edge detection.
        Assert.True(s.grayScaleScript.enabled && s.edgeDetectionScript.enabled && Sign(s, 4));
        Assert.Null(s.grayScaleScript.textureRamp);
    }

    [Fact]
    public void HyperShowsItsEffectForTwoSeconds()
    {
        SpawnBall s = Round("60");
        SpawnBall.hyper = true;
        Engine.Run(0.1f);

        // Effects child 3 is the hyper effect: shown at 0.1 s, gone by 2.1 s, when hyper is
        // cleared.
        Assert.True(Shown(s.effects.GetChild(3)));
        Engine.Run(2);
        Assert.False(Shown(s.effects.GetChild(3)));
        Assert.False(SpawnBall.hyper);
    }

    [Fact]
    public void BallsEatenUnlockTheLevelsAndTheAchievements()
    {
        SpawnBall s = Round("100");
        Transform[] walls = { s.wall.transform.GetChild(0), s.wall.transform.GetChild(1) };
        DestroyBall.countBall = 20;
        Engine.Run(0.1f);
        // The expected texts equal 30 − 20 here and 100 − 30 below.
        Assert.Equal("10", s.unlockText.text);
        Assert.True(Shown(walls[0]) && Shown(walls[1]));

        DestroyBall.countBall = 30;
        Engine.Run(0.1f);
        // At 30 eaten the level is 2 and Wall0 is gone, while Wall1 stays until level 10.
        Assert.Equal(2, s.level);
        Assert.Equal("70", s.unlockText.text);
        Assert.False(Shown(walls[0]));
        Assert.True(Shown(walls[1]) && Shown(s.unlockA));

        string log = Log(() =>
        {
            // Each count is held for six frames so that it is seen before the next one; the log
            // catches the achievement lines.
            foreach (int eaten in new[] { 50, 100, 120, 500 })
            {
                DestroyBall.countBall = eaten;
                Engine.Run(0.1f);
            }
            PlayGame.instance.countVisual = 20;
            PlayGame.instance.boolArray = Enumerable.Repeat(true, 9).ToArray();
            Engine.Run(0.1f);
        });
        Assert.Equal(10, s.level);
        Assert.False(Shown(walls[1]));
        Assert.False(Shown(s.unlockText));
        foreach (string achievement in new[] { "eat50", "eat120", "eat500", "visual20", "eatAllBalls" })
            Assert.Contains("Achievement " + achievement + ": 100%", log);
    }

    [Fact]
    public void ANewHighScoreIsSavedAndTheReviveOfferCountsDownThenSkipsToTheEndPage()
    {
        SpawnBall s = Load();
        // 5 eaten beats the saved 0, so it is saved and reported at once.
        string log = Log(() => Die(s, 5));

        Assert.Equal(5, PlayerPrefs.GetFloat("highScore"));
        Assert.Contains("highScore: score 5 reported", log);
        Assert.True(Shown(s.AdPage));
        Assert.Equal("5", s.AdCountText.text);
        Assert.True(s.AdPage.GetChild(3).GetComponent<UnityEngine.UI.Button>().interactable);
        // After 4.5 s more the offer has counted from 5 to 0 and both ad buttons are off, but
        // nothing is banked until about 2 s later.
        Engine.Run(4.5f);
        Assert.Equal("0", s.AdCountText.text);
        Assert.False(s.AdPage.GetChild(3).GetComponent<UnityEngine.UI.Button>().interactable);
        Assert.False(s.AdPage.GetChild(4).GetComponent<UnityEngine.UI.Button>().interactable);
        Assert.Equal(0, PlayerPrefs.GetFloat("totalBall"));
        Engine.Run(2);
        Assert.Equal(5, PlayerPrefs.GetFloat("totalBall"));
        Assert.False(Shown(s.AdPage));
        Assert.True(Shown(s.endPage));
    }

    /// <summary>
    /// Far behind the high score the offer comes one time in three; each death without it banks the
    /// balls at once, and one in three of those shows an interstitial.
    /// </summary>
    [Fact]
    public void WithoutTheOfferTheBallsAreBankedAtOnceAndEveryThirdDeathShowsAnAd()
    {
        // 3 eaten against a high score of 100 is far behind. The loop stops once three deaths are
        // banked and one offer has come, or after 20 rounds; with seed 0 it ends the same way on
        // every run.
        SpawnBall s = Load(100);
        int offered = 0, banked = 0, ads = 0;
        for (int round = 0; (banked < 3 || offered == 0) && round < 20; round++)
        {
            string log = Log(() => Die(s, 3));
            if (Shown(s.AdPage))
            {
                offered++;
                s.Skip();
                // Skipping still banks the balls after the page's countdown, hence the 7 s.
                Engine.Run(7);
                continue;
            }
            banked++;
            // Only the first three banked deaths are checked for an interstitial, and exactly one
            // of them must show it.
            ads += banked <= 3 && log.Contains("interstitial") ? 1 : 0;
            Assert.True(Shown(s.endPage));
            Assert.Equal(3 * (offered + banked), PlayerPrefs.GetFloat("totalBall"));
        }

        Assert.True(banked >= 3 && offered > 0);
        Assert.Equal(1, ads);
    }

    [Fact]
    public void WithinTenOfTheHighScoreTheReviveIsAlwaysOffered()
    {
        // 2 eaten against 10 is within ten, so each of the three deaths offers the revive.
        SpawnBall s = Load(10);
        for (int round = 0; round < 3; round++)
        {
            Die(s, 2);
            Assert.True(Shown(s.AdPage));
            s.Skip();
            Engine.Run(7);
        }
    }

    [Fact]
    public void AFinishedReviveAdRestartsTheRoundWithThirtySecondsAndTheScoreKept()
    {
        SpawnBall s = Load();
        Die(s, 4);
        Assert.True(Shown(s.AdPage));

        string log = Log(() =>
        {
            // The stub's rewarded ad always reports Finished. After 2 s the clock shows at most
            // 0.5 s off 30, and a second later it has run one more.
            s.ShowRewardAd();
            Engine.Run(2);
        });
        Assert.Contains("rewardedVideo shown, finished", log);
        Assert.False(Shown(s.AdPage));
        Assert.InRange(Clock(s), 29.5f, 30);
        Engine.Run(1);
        Assert.InRange(Clock(s), 28.5f, 29);
        Assert.Equal("4", s.ballText.text);
        // One revive is 1 step of 5 and 1 step of 20, so 20% and 5%.
        Assert.Contains("Achievement revive5: 20%", log);
        Assert.Contains("Achievement revive20: 5%", log);
    }

    [Fact]
    public void PauseStopsTheClockAndResumeRestartsItAfterTheCountdown()
    {
        SpawnBall s = Round("60");
        s.Pause();
        float paused = Clock(s);
        Engine.Run(1);

        Assert.True(Shown(s.PausePage));
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(paused, Clock(s));
        s.Resume();
        // Resume hides the page at once but keeps timeScale at 0 through 2.8 s; by 3.0 s it is 1.
        // Only real time moves while timeScale is 0, as the stub adds FrameTime × 0 to Time.time.
        Engine.Run(2.8f);
        Assert.False(Shown(s.PausePage));
        Assert.Equal(0, Time.timeScale);
        Engine.Run(0.2f);
        Assert.Equal(1, Time.timeScale);
        Engine.Run(1);
        Assert.InRange(Clock(s), paused - 1.2f, paused - 0.9f);
    }

    [Fact]
    public void HomeBringsBackTheHomePageAndTheSound()
    {
        SpawnBall s = Round("60");
        // stopT mutes the music first, so the unmuted check below shows that Home clears the mute.
        SpawnBall.stopT = true;
        Engine.Run(0.1f);
        s.Pause();
        Engine.Run(1);
        string log = Log(() => s.Home());
        Engine.Run(1);
        float clock = Clock(s);
        Engine.Run(1);

        Assert.Contains("SoundManager stops", log);
        Assert.True(Shown(s.homePage));
        Assert.False(Shown(s.PausePage) || Shown(s.endPage));
        Assert.Equal(1, Time.timeScale);
        Assert.False(s.bgm.mute);
        Assert.Equal(0.477f, s.bgm.volume);
        Assert.Equal(clock, Clock(s));
    }

    [Fact]
    public void ExchangeOpensAndClosesByTurnsAndBackKeepsTheTurnsInStep()
    {
        SpawnBall s = Load();
        Animator panel = s.exchangeThing.GetComponent<Animator>();
        // ExchangeButton toggles the panel; BackExchange closes it and leaves the toggle so that
        // the next press opens it again.
        foreach ((Action press, bool open) in new (Action, bool)[]
        {
            (s.ExchangeButton, true), (s.ExchangeButton, false), (s.BackExchange, false),
            (s.ExchangeButton, true), (s.BackExchange, false), (s.ExchangeButton, true),
        })
        {
            press();
            Assert.Equal(open, panel.GetCurrentAnimatorStateInfo(0).IsName("open"));
            Assert.Equal(open, s.exchangeText.enabled);
        }
    }

    [Fact]
    public void IntroAndCharacterPagesOpenAndClose()
    {
        SpawnBall s = Load();
        s.Intro(true);
        s.Character(true);
        Engine.Run(1);
        Assert.True(Shown(s.introPage) && Shown(s.CharacterPage));

        s.Intro(false);
        s.Character(false);
        Engine.Run(1);
        Assert.False(Shown(s.introPage) || Shown(s.CharacterPage));
    }

    [Fact]
    public void LeaderBoardAndAchievementShowWhatWasReported()
    {
        SpawnBall s = Load();
        PlayGame.instance.SubmitScore(7);
        PlayGame.instance.UnlockFiveGames();

        Assert.Contains("highScore 7", Log(s.LeaderBoard));
        Assert.Contains("games5 20%", Log(s.Achievement));
    }

    [Fact]
    public void ButtonAndCountDownSoundPlayTheirClips()
    {
        SpawnBall s = Load();

        Assert.Contains("bgm plays button", Log(s.Button));
        Assert.Contains("bgm plays countdown", Log(s.countDownSound));
    }

    [Fact]
    public void LevelsOneAndTwoSpawnTheirCountsOffTheWalls()
    {
        SpawnBall s = Round("100");
        // Level one's counts after 4 s; level two's after 30 eaten.
        Engine.Run(4);
        Assert.Equal(new[] { 15, 1, 2, 1, 2, 0, 0, 0, 0 }, Counts());
        AssertNoBallOnObstacles(s);

        DestroyBall.countBall = 30;
        Engine.Run(5);
        Assert.Equal(new[] { 30, 2, 4, 2, 4, 1, 2, 2, 2 }, Counts());
        AssertNoBallOnObstacles(s);
    }

    [Fact]
    public void TimerWithATextThatIsNotANumberThrowsAndStartsNoRound()
    {
        SpawnBall s = Load();

        // No part of a round follows: no start, the home page still shown, no special ball placed.
        Assert.Throws<FormatException>(() => s.Timer("sixty"));
        Engine.Run(4);
        Assert.False(SpawnBall.start);
        Assert.True(Shown(s.homePage));
        Assert.Empty(GameObject.FindGameObjectsWithTag("special"));
    }
}
