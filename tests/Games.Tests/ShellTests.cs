// The shell every title shares, driven as the player drives it: start, tournament, signals, the
// sound panel, the pause and end-game dialogs and the timed controller.
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShellTests : EngineTest
{
    [Fact]
    public void EveryTitleBootsItsHomeSceneAndPracticeAsksForTheGameScene()
    {
        // Nine titles are checked, each from a fresh engine.
        foreach (AppModel.GameConfig title in new[] { AppModel.GameConfig.Bubble, AppModel.GameConfig.CubeCube,
            AppModel.GameConfig.Golf, AppModel.GameConfig.Pipe, AppModel.GameConfig.Backgammon, AppModel.GameConfig.MatchGame,
            AppModel.GameConfig.MergeGame, AppModel.GameConfig.Sweeper, AppModel.GameConfig.TwoSQ })
        {
            // The base constructor resets only once per test, so each title resets the engine and
            // clears the log itself.
            Engine.Reset();
            Debug.Lines.Clear();
            Program.Boot(title);
            // Three seconds gives the boot time to reach the home scene before it is checked.
            Engine.RunSeconds(3);
            Assert.Equal(AppModel.HomeScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.DoesNotContain(Debug.Lines, l => l.StartsWith("Error"));
            Assert.NotNull(TransitionView.Instance);

            // SceneRequested looks in the log for the quoted scene name, so the request counts
            // even if no builder exists for that scene.
            Commands.Run("play");
            Assert.True(SceneRequested(AppModel.GameScene(title)), title + " asked for no game scene");
        }
    }

    [Fact]
    public void BubbleHomeStartsMusicAndItsPracticeButtonWipesToTheGame()
    {
        Program.Boot(AppModel.GameConfig.Bubble);
        HomeAudioModel audio = UnityEngine.Object.FindObjectOfType<HomeAudioModel>();
        Assert.True(audio.music.isPlaying);
        // Boot must report app activation to the Facebook SDK exactly once.
        Assert.Equal(1, Facebook.Unity.FB.ActivateAppCount);

        // Practice stops the home music and shows the transition at once. The game scene is
        // requested only after the wipe, which is why the assert below expects no request yet and
        // the one after 0.5 s expects one.
        Commands.Run("press Canvas/Home/MultiplayerPanel/Practice");
        Assert.False(audio.music.isPlaying);
        Assert.True(TransitionView.Instance.gameObject.activeSelf);
        Assert.False(SceneRequested("bubbleCubeGameScene"));
        Engine.RunSeconds(0.5f);
        Assert.True(SceneRequested("bubbleCubeGameScene"));
    }

    [Fact]
    public void MultiplayerStartsAMatchWithTheRulesAndAsksForTheGameScene()
    {
        // The rule is set before boot so the match started below carries RoundTime 120.
        SkillzCrossPlatform.Rules["RoundTime"] = "120";
        Program.Boot(AppModel.GameConfig.Golf);
        Commands.Run("multiplayer");

        Assert.True(MultiplayerModel.IsMatchInProgress());
        Assert.NotNull(TetherSkillzDelegateCommon.lastMatchInfo);
        Assert.True(SceneRequested("golfCubeGameScene"));
        Dictionary<string, string> rules = MultiplayerModel.GetMatchRules();
        Assert.Equal("120", rules["RoundTime"]);

        // Three draws from the match's generator are kept to compare with a second match.
        float[] draws = { MultiplayerModel.Random.Value(), MultiplayerModel.Random.Value(), MultiplayerModel.Random.Range(0, 1000) };
        // Reporting a score ends the match and hands 42 to the tournament service.
        MultiplayerModel.ReportScore(42);
        Assert.False(MultiplayerModel.IsMatchInProgress());
        Assert.Equal(42f, SkillzCrossPlatform.FinalScore);

        // Resets everything a new test would reset; a fresh match must then repeat the same three
        // draws.
        Engine.Reset();
        SkillzCrossPlatform.Reset();
        Program.Boot(AppModel.GameConfig.Golf);
        Commands.Run("multiplayer");
        Assert.Equal(draws, new[] { MultiplayerModel.Random.Value(), MultiplayerModel.Random.Value(), MultiplayerModel.Random.Range(0, 1000) });
    }

    [Fact]
    public void PromoPanelShowsOtherTitlesAndATapOpensThatTitlesLink()
    {
        Program.Boot(AppModel.GameConfig.Golf);
        PromoFullPagePanel panel = UnityEngine.Object.FindObjectOfType<PromoFullPagePanel>();
        // Show opens the panel after its animation. It lists three other titles, never Golf
        // itself.
        Commands.Run("press Canvas/Promo/Show");
        Engine.RunSeconds(1);
        Assert.True(panel.background.activeSelf);
        List<PromoUnit> shown = new List<PromoUnit>(panel.GetComponentsInChildren<PromoUnit>());
        Assert.Equal(3, shown.Count);
        Assert.DoesNotContain(shown, u => u.appTitle == "Golf");

        // A promo button is named after its appTitle. Tapping it must log an OpenURL for that
        // title's tracking link.
        Commands.Run("press Canvas/Promo/Panel/Promos/" + shown[0].appTitle);
        string link = AppModel.AppTrackingLink(AppModel.GetGameConfigForAppTitle(shown[0].appTitle), false);
        Assert.Contains("OpenURL " + link, Debug.Lines);
        // Pressing Show a second time closes the panel again.
        Commands.Run("press Canvas/Promo/Show");
        Engine.RunSeconds(1);
        Assert.False(panel.background.activeSelf);
    }

    [Fact]
    public void NewsletterSignupShowsTheServersAnswerAndLogsWhenNoneComes()
    {
        // The returned writer collects server log lines such as "signup 200 email_address=…".
        StringWriter server = StartBackend();
        Program.Boot(AppModel.GameConfig.Pipe);
        const string Form = "Canvas/Promo/Panel/Newsletter/";
        TMP_Text response = Commands.Find(Form + "Response").GetComponent<TMP_Text>();
        Commands.Run("type " + Form + "Email player@mail.example");
        Commands.Run("press " + Form + "Send");
        // The label shows the server's answer: a valid address gets the thanks, a malformed one
        // gets the validation text, and the server logs 200 and 400 for them.
        Assert.Equal("Thank you!", response.text);
        Commands.Run("type " + Form + "Email nobody");
        Commands.Run("press " + Form + "Send");
        Assert.Equal("Please enter a valid email address", response.text);
        Assert.Contains("signup 200 email_address=player@mail.example", server.ToString());
        Assert.Contains("signup 400 email_address=nobody", server.ToString());

        // With the server URL removed, the request has nowhere to go, and the shell must log the
        // form failure instead of showing a reply.
        Environment.SetEnvironmentVariable("GAMES_SERVER_URL", null);
        Commands.Run("press " + Form + "Send");
        Assert.Contains("Error: The http form request failed", Debug.Lines);
    }

    [Fact]
    public void SignalsAreQueuedUntilRegisteredAndInvokingEarlierThrows()
    {
        Program.Boot(AppModel.GameConfig.Bubble);
        // The countdown view is built by hand. Engine.Step lets it start and bind before any
        // signal is sent.
        GameObject go = new GameObject("CountDown", typeof(RectTransform));
        go.AddComponent<TextMeshProUGUI>();
        CountDownView countDown = go.AddComponent<CountDownView>();
        countDown.Label = go.GetComponent<TMP_Text>();
        countDown.audioModel = go.AddComponent<BubbleAudioModel>();
        Engine.Step();

        // Invoking a signal before any context registers it throws ApplicationException.
        Assert.Throws<ApplicationException>(() => GlobalContext.Invoke<TimerCountdownSignal>(3));
        GlobalContext.RegisterSignals(new BubbleSignalContext());
        GlobalContext.Invoke<TimerCountdownSignal>(3);
        Assert.Equal("3", countDown.Label.text);
        // The test expects an invoke with 9 to leave the label at "3".
        GlobalContext.Invoke<TimerCountdownSignal>(9);
        Assert.Equal("3", countDown.Label.text);

        // After UnbindSignals the view ignores later invokes.
        GlobalContext.UnbindSignals(countDown);
        GlobalContext.Invoke<TimerCountdownSignal>(2);
        Assert.Equal("3", countDown.Label.text);
    }

    [Fact]
    public void SoundPanelWritesTheSettingsAndRedrawsFromThem()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        // The sound panel starts hidden, and the home Sound button opens it.
        AudioPanel panel = Commands.Find("Canvas/AudioPanel").GetComponent<AudioPanel>();
        Assert.False(panel.gameObject.activeSelf);
        Commands.Run("press Canvas/Home/Sound");
        Assert.True(panel.gameObject.activeSelf);

        // The toggle turns sound off: the saved pref becomes 0, the off image shows, and the
        // button takes the disabled colour.
        Commands.Run("press Canvas/AudioPanel/Window/AudioToggle");
        Assert.False(AudioModel.audioEnabled);
        Assert.Equal(0, PlayerPrefs.GetInt("AudioEnabled", 1));
        Assert.False(panel.audioOnImage.enabled);
        Assert.True(panel.audioOffImage.enabled);
        Assert.Equal(panel.colorSliderDisabled, panel.audioToggleBtn.image.color);

        // Setting the slider value fires its handler, so 0.3 is written as musicVolume 0.3 and a
        // stored 30.
        panel.musicSlider.value = 0.3f;
        Assert.Equal(0.3f, AudioModel.musicVolume, 3);
        Assert.Equal(30, PlayerPrefs.GetInt("MusicVolume"));

        // The haptic toggle swaps the label text and hides the on marker.
        Commands.Run("press Canvas/AudioPanel/Window/HapticToggle");
        Assert.Equal("Haptic feedback OFF", panel.tm_hapticLabel.text);
        Assert.False(panel.hapticOn.activeSelf);

        // Close animates out; 0.3 s later the panel is inactive.
        Commands.Run("press Canvas/AudioPanel/Window/Close");
        Engine.RunSeconds(0.3f);
        Assert.False(panel.gameObject.activeSelf);

        // Reloading proves the changes were saved. Audio and haptics are then switched back on
        // because those static flags outlive the test.
        AudioModel.loadSettings();
        Assert.False(AudioModel.audioEnabled);
        Assert.False(AudioModel.hapticEnabled);
        AudioModel.enableAudio(true);
        AudioModel.enableHaptic(true);
    }

    [Fact]
    public void EveryHomeScreenShowsTheSavedSoundSettings()
    {
        foreach (AppModel.GameConfig title in new[] { AppModel.GameConfig.Golf, AppModel.GameConfig.CubeCube,
            AppModel.GameConfig.Backgammon, AppModel.GameConfig.MatchGame, AppModel.GameConfig.Pipe, AppModel.GameConfig.Sweeper })
        {
            Engine.Reset();
            // The in-memory flag is turned on while the saved pref says off. The panel showing off
            // therefore proves each home screen reads the saved setting.
            AudioModel.enableAudio(true);
            PlayerPrefs.SetInt("AudioEnabled", 0);
            Program.Boot(title);
            Commands.Run("press Canvas/Home/Sound");
            Assert.True(Commands.Find("Canvas/AudioPanel").GetComponent<AudioPanel>().audioOffImage.enabled, title + " shows sound on");
        }
        // Restores sound for later tests.
        AudioModel.enableAudio(true);
    }

    [Fact]
    public void HomeFlyByCubesCrossTheScreenAndDiePastItsEdge()
    {
        foreach (AppModel.GameConfig title in new[] { AppModel.GameConfig.CubeCube, AppModel.GameConfig.Bubble })
        {
            Engine.Reset();
            // After 2.5 s a fly-by cube is expected to be in flight.
            Program.Boot(title);
            Engine.RunSeconds(2.5f);
            HomeCubeMover cube = UnityEngine.Object.FindObjectOfType<HomeCubeMover>();
            Assert.True(cube != null, title + " has no cube in flight");
            float x = cube.transform.position.x;
            // Runs up to 1200 frames, recording x before each step. When the cube is destroyed, x
            // holds its last position.
            for (int i = 0; i < 60 * 20 && cube != null; i++)
            {
                x = cube.transform.position.x;
                Engine.Step();
            }
            // A destroyed UnityEngine.Object compares equal to null, so this checks that the cube
            // was removed only after passing the right edge of the screen.
            Assert.True(cube == null && x > Screen.width, title + " cube died at x " + x);
        }
    }

    [Fact]
    public void LeavingTheTournamentServiceAfterAMatchGoesHomeAndQuits()
    {
        Program.Boot(AppModel.GameConfig.Golf);
        Commands.Run("multiplayer");
        // Leaving during a match must not quit.
        Commands.Run("exit");
        Assert.False(Application.QuitRequested);

        MultiplayerModel.ReportScore(42);
        // Clears the log so SceneRequested sees only the home request made by this exit.
        Debug.Lines.Clear();
        Commands.Run("exit");
        Assert.True(Application.QuitRequested);
        Assert.Null(TetherSkillzDelegateCommon.lastMatchInfo);
        Assert.True(SceneRequested(AppModel.HomeScene));
        // Resets the flag so later tests start with no quit requested.
        Application.QuitRequested = false;
    }

    [Fact]
    public void PauseAndEndGameDialogsFollowTheSignalButtons()
    {
        Program.Boot(AppModel.GameConfig.Sweeper);
        // Registers the common signals that the buttons below invoke by name.
        GlobalContext.RegisterSignals(new SignalContextCommon());
        Transform canvas = GameObject.Find("Canvas").transform;
        CommonPauseGameDialog pause = Dialog<CommonPauseGameDialog>("PauseDialog", canvas);
        CommonEndGameDialog end = Dialog<CommonEndGameDialog>("EndDialog", canvas);
        SignalButton("Pause", canvas, "PauseGameSignal");
        SignalButton("Resume", pause.DialogTransform, "ResumeGameSignal");
        SignalButton("Quit", canvas, "RequestEndGameSignal");
        // Lets the dialogs start up; the pause dialog is expected hidden at alpha 0.
        Engine.Step();
        Assert.Equal(0f, pause.CanvasGroup.alpha);

        Commands.Run("press Canvas/Pause");
        Assert.Equal(1f, pause.CanvasGroup.alpha);
        Assert.True(pause.CanvasGroup.blocksRaycasts);

        // Resume makes the dialog non-interactable at once, then fades it out over 0.3 s and
        // leaves its inner transform at unit scale.
        Commands.Run("press Canvas/PauseDialog/Dialog/Resume");
        Assert.False(pause.CanvasGroup.interactable);
        Engine.RunSeconds(0.3f);
        Assert.Equal(0f, pause.CanvasGroup.alpha, 3);
        Assert.Equal(Vector3.one, pause.DialogTransform.localScale);

        // Quit shows the end dialog and leaves the pause dialog hidden.
        Commands.Run("press Canvas/Quit");
        Engine.RunSeconds(0.3f);
        Assert.Equal(1f, end.CanvasGroup.alpha, 3);
        Assert.Equal(0f, pause.CanvasGroup.alpha, 3);
    }

    /// <summary>
    /// Builds a dialog root with a CanvasGroup and a child "Dialog". It sets T's public fields
    /// CanvasGroup and DialogTransform by reflection. If T lacks a public field of either name,
    /// GetField returns null and SetValue throws NullReferenceException.
    /// </summary>
    static T Dialog<T>(string name, Transform parent) where T : MonoBehaviour
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(parent, false);
        GameObject dialog = new GameObject("Dialog", typeof(RectTransform));
        dialog.transform.SetParent(go.transform, false);
        T view = go.AddComponent<T>();
        typeof(T).GetField("CanvasGroup").SetValue(view, go.GetComponent<CanvasGroup>());
        typeof(T).GetField("DialogTransform").SetValue(view, dialog.transform);
        return view;
    }

    /// <summary>
    /// Makes a clickable button, found by name in press paths, that invokes the named signal when
    /// clicked.
    /// </summary>
    static void SignalButton(string name, Transform parent, string signal)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(parent, false);
        go.AddComponent<SignalButton>().InvokeOnClick = signal;
    }

    // A game's clock as the game controllers run it: round time, then start.
    class ClockController : TimedGameController
    {
        /// <summary>
        /// Set only by the timeout override below.
        /// </summary>
        public bool timedOut;

        /// <summary>
        /// Sets the round time and resets the timer before starting it; only then is input opened.
        /// </summary>
        public void begin(float roundTime)
        {
            setRoundTime(roundTime);
            timerReset();
            timerStart();
            inputStart();
        }

        /// <summary>
        /// Exposes the protected timeNow for asserts.
        /// </summary>
        public float now { get { return timeNow; } }

        protected override void timeout()
        {
            timedOut = true;
        }
    }

    [Fact]
    public void TimedControllerRunsDownAfterItsGraceBufferTimesOutAndPausesInTheBackground()
    {
        GameObject go = new GameObject("Game");
        GameTimerView view = go.AddComponent<GameTimerView>();
        view.timer = new GameObject("Clock", typeof(RectTransform)).AddComponent<Text>();
        ClockController clock = go.AddComponent<ClockController>();
        clock.timerView = view;
        // One step so both components start before begin. The label must show the full 10 s as
        // "0:10".
        Engine.Step();
        clock.begin(10f);
        Assert.Equal("0:10", view.timer.text);

        // After 2 s the clock still reads 10, the grace buffer. After 3 more seconds it reads 7,
        // so 5 s elapsed minus 3 s run down leaves about 2 s of grace.
        Engine.RunSeconds(2f);
        Assert.Equal(10f, clock.now, 1);
        Engine.RunSeconds(3f);
        Assert.Equal(7f, clock.now, 1);
        Assert.True(clock.isInputActive());

        // Backgrounding clears the foreground flag, blocks input and freezes the clock; 5 s later
        // it still reads 7.
        Engine.SetApplicationPaused(true);
        Assert.False(GameSession.appInForeground);
        Assert.False(clock.isInputActive());
        Engine.RunSeconds(5f);
        Assert.Equal(7f, clock.now, 1);
        Engine.SetApplicationPaused(false);
        Assert.True(clock.isInputActive());

        // Eight seconds exceeds the 7 left: timeout fires, the clock holds at 0 and stops, input
        // closes, and the label reads "0:00".
        Engine.RunSeconds(8f);
        Assert.True(clock.timedOut);
        Assert.Equal(0f, clock.now);
        Assert.False(clock.timeFlowing);
        Assert.False(clock.isInputActive());
        Assert.Equal("0:00", view.timer.text);
    }
}
