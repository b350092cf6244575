// Home scene builders: the boot objects every home scene holds (main camera, event system, the Skillz
// delegate, GlobalContext, a canvas with the home panel, the promo panel, the sound settings panel and its
// audio model, the transition wipe and the loading overlay) plus the title's home controller and decorations where
// src has them. Scene names come from AppModel's tables (index 0 of a title's scene list). Art is blank.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Home-screen builders. Register registers one builder per s_Titles entry, and each builder calls
/// Boot for the shared objects, then adds its title's content under the returned home panel,
/// finishing with NameIntro. SoundPanel is public and is also used by the golf round. The three
/// static prefabs are made once and reused on later builds.
/// </summary>
public static class HomeScenes
{
    // The titles that have a game in src, each with the builder of its home scene; titles sharing a
    // scene name ("homeScene") share the plain builder.
    static readonly Dictionary<AppModel.GameConfig, Action> s_Titles = new Dictionary<AppModel.GameConfig, Action>
    {
        { AppModel.GameConfig.Bubble, Bubble },
        { AppModel.GameConfig.CubeCube, Cube },
        { AppModel.GameConfig.CubeArena, Plain },
        { AppModel.GameConfig.Golf, Golf },
        { AppModel.GameConfig.Pipe, Pipe },
        { AppModel.GameConfig.ThreeSQ, Plain },
        { AppModel.GameConfig.TwoSQ, Plain },
        { AppModel.GameConfig.Backgammon, Backgammon },
        { AppModel.GameConfig.MatchGame, Match },
        { AppModel.GameConfig.MergeGame, Plain },
        { AppModel.GameConfig.Marble, Plain },
        { AppModel.GameConfig.Sweeper, Plain },
        { AppModel.GameConfig.Chessy, Plain },
        { AppModel.GameConfig.ChessBlitz, Plain },
    };

    /// <summary>
    /// The fourteen entries name six title builders, with Plain serving the other eight titles.
    /// </summary>
    public static void Register()
    {
        foreach (KeyValuePair<AppModel.GameConfig, Action> title in s_Titles)
        {
            Build.Register(AppModel.SceneList(title.Key)[0], title.Value);
        }
    }

    // ---- the boot objects ----

    // Builds the boot objects around a home panel and returns it; the title's content goes under it,
    // below the settings panel, the wipe and the loading overlay.
    static Transform Boot(out HomeAudioModel audioModel, out AudioPanel audioPanel)
    {
        // Saved settings load before any audio source here is created.
        AudioModel.loadSettings();   // the saved sound settings, as a home controller loads them (Bubble's does too)
        // Boot's camera stands at z −10.
        Build.MainCamera(new Vector3(0, 0, -10));
        Build.Go("SkillzDelegate", null, typeof(TetherSkillzDelegateCommon));
        Build.Go("GlobalContext", null, typeof(GlobalContext));

        // Eight audio sources sit on one HomeAudio object, each made by Build.Audio under its
        // field's name; only music loops.
        GameObject audio = Build.Go("HomeAudio");
        audioModel = audio.AddComponent<HomeAudioModel>();
        audioModel.bubbleReveal = Build.Audio(audio, "bubbleReveal");
        audioModel.cubeSpin = Build.Audio(audio, "cubeSpin");
        audioModel.cubeSpinDone = Build.Audio(audio, "cubeSpinDone");
        audioModel.buttonShow = Build.Audio(audio, "buttonShow");
        audioModel.buttonTap = Build.Audio(audio, "buttonTap");
        audioModel.music = Build.Audio(audio, "music");
        audioModel.music.loop = true;
        audioModel.timeOfDay = Build.Audio(audio, "timeOfDay");
        audioModel.timeOfDayNight = Build.Audio(audio, "timeOfDayNight");

        // Canvas children are created in the order Home, Promo, AudioPanel, the wipe, Loading.
        // Later siblings draw over earlier ones, so the loading overlay covers everything and the
        // title's home content lies beneath the rest.
        Canvas canvas = Build.Canvas("Canvas");
        Transform home = Build.Stretch(Build.Ui("Home", canvas.transform).transform);
        Promo(canvas.transform);
        audioPanel = SoundPanel(canvas.transform, audioModel);
        // The Sound button lives on the home panel but is the AudioPanel's panelToggleBtn, and a
        // click calls the panel's show.
        Button sound = Build.Button("Sound", home, "Sound");
        AudioPanel panel = audioPanel;
        panel.panelToggleBtn = sound;
        sound.onClick.AddListener(panel.show);

        Build.Wipe(canvas.transform);

        // The loading overlay stretches over the canvas, with a CanvasGroup, a label and an icon
        // for LoadingScreenView.
        GameObject loading = Build.Ui("Loading", canvas.transform, typeof(CanvasGroup), typeof(LoadingScreenView));
        Build.Stretch(loading.transform);
        LoadingScreenView loadingView = loading.GetComponent<LoadingScreenView>();
        loadingView.canvasGroup = loading.GetComponent<CanvasGroup>();
        loadingView.label = Build.Text("Label", loading.transform);
        loadingView.icon = Build.Image("Icon", loading.transform);
        return home;
    }

    // The cross-promotion panel (the lobby): a background and a main panel holding a tile per title of
    // AppModel's table, which the selector picks from when first shown, and the newsletter signup. The show
    // button toggles the panel and activates the selector, as the scene's button does.
    static void Promo(Transform canvas)
    {
        // The Promo object and its Background both stretch over the canvas, while the main Panel
        // keeps its default rect.
        GameObject go = Build.Ui("Promo", canvas, typeof(PromoFullPagePanel));
        Build.Stretch(go.transform);
        PromoFullPagePanel panel = go.GetComponent<PromoFullPagePanel>();
        panel.background = Build.Ui("Background", go.transform, typeof(CanvasGroup), typeof(Image));
        Build.Stretch(panel.background.transform);
        panel.mainPanel = (RectTransform)Build.Ui("Panel", go.transform).transform;

        GameObject selector = Build.Ui("Promos", panel.mainPanel, typeof(PromoSelector));
        // Each title from AppModel.GetAppTitles gets a button named and labelled by it. The
        // button's PromoUnit keeps the title, and loadApp runs on click. An empty list leaves the
        // selector with no tiles.
        foreach (string title in AppModel.GetAppTitles())
        {
            Button tile = Build.Button(title, selector.transform, title);
            PromoUnit unit = tile.gameObject.AddComponent<PromoUnit>();
            unit.appTitle = title;
            tile.onClick.AddListener(unit.loadApp);
        }

        panel.newsletter = Build.Ui("Newsletter", panel.mainPanel, typeof(Animator));
        panel.emailInputField = Build.Ui("Email", panel.newsletter.transform, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        // The Send button calls signupForNewsletter. The response label and the red and green
        // response colours are set beside it.
        Build.Button("Send", panel.newsletter.transform, panel.signupForNewsletter);
        panel.emailResponseLabel = Build.Tmp("Response", panel.newsletter.transform);
        panel.emailColorError = Colors.red();
        panel.emailColorGood = Colors.green();

        // Show sits on the Promo object itself, outside mainPanel. Its listeners run in the order
        // added: togglePanel first, then the selector is activated, on every click.
        Button show = Build.Button("Show", go.transform, "More Games");
        panel.showBtnTransform = (RectTransform)show.transform;
        show.onClick.AddListener(panel.togglePanel);
        show.onClick.AddListener(() => selector.SetActive(true));
    }

    // The sound settings panel, closed, with its buttons and sliders wired to AudioPanel's actions.
    public static AudioPanel SoundPanel(Transform canvas, AudioModel musicModel)
    {
        // The panel stretches over the canvas and stores whatever model is passed as
        // musicAudioModel. Boot passes the HomeAudioModel; the golf round passes its
        // GolfAudioModel.
        GameObject go = Build.Ui("AudioPanel", canvas, typeof(AudioPanel));
        Build.Stretch(go.transform);
        AudioPanel panel = go.GetComponent<AudioPanel>();
        panel.musicAudioModel = musicModel;
        // Window is the child, with a CanvasGroup, that every control below is placed under.
        panel.panelWindow = Build.Ui("Window", go.transform, typeof(CanvasGroup));
        Transform window = panel.panelWindow.transform;
        panel.masterToggleOnImage = Build.Image("MasterOn", window);
        panel.masterToggleOffImage = Build.Image("MasterOff", window);

        // Each toggle button calls its AudioPanel method and has on and off images under it. Each
        // slider sends its value to the matching setVolume method.
        panel.audioToggleBtn = Build.Button("AudioToggle", window, "Sound FX");
        panel.audioToggleBtn.onClick.AddListener(panel.toggleAudio);
        panel.audioOnImage = Build.Image("AudioOn", panel.audioToggleBtn.transform);
        panel.audioOffImage = Build.Image("AudioOff", panel.audioToggleBtn.transform);
        panel.audioSlider = Slider("AudioSlider", window, out panel.audioSliderFill, out panel.audioSliderBG);
        panel.audioSlider.onValueChanged.AddListener(panel.setVolumeAudio);

        panel.musicToggleBtn = Build.Button("MusicToggle", window, "Music");
        panel.musicToggleBtn.onClick.AddListener(panel.toggleMusic);
        panel.musicOnImage = Build.Image("MusicOn", panel.musicToggleBtn.transform);
        panel.musicOffImage = Build.Image("MusicOff", panel.musicToggleBtn.transform);
        panel.musicSlider = Slider("MusicSlider", window, out panel.musicSliderFill, out panel.musicSliderBG);
        panel.musicSlider.onValueChanged.AddListener(panel.setVolumeMusic);
        // The track button carries no label; the TrackLabel beside it on the window holds the
        // text.
        panel.trackToggleBtn = Build.Button("TrackToggle", window);
        panel.trackToggleBtn.onClick.AddListener(panel.toggleMusicTrack);
        panel.trackLabel = Build.Tmp("TrackLabel", window);

        // The haptic on and off markers are plain GameObjects with an Image, unlike the audio and
        // music Image fields.
        panel.hapticToggleBtn = Build.Button("HapticToggle", window);
        panel.hapticToggleBtn.onClick.AddListener(panel.toggleHaptic);
        panel.hapticOn = Build.Ui("HapticOn", panel.hapticToggleBtn.transform, typeof(Image));
        panel.hapticOff = Build.Ui("HapticOff", panel.hapticToggleBtn.transform, typeof(Image));
        panel.tm_hapticLabel = Build.Tmp("HapticLabel", window);

        // Close calls hide. Deactivating the panel here means it stays closed until Boot's Sound
        // button calls show.
        Build.Button("Close", window, panel.hide);
        go.SetActive(false);
        return panel;
    }

    /// <summary>
    /// Creates a Slider with Background and then Fill Image children, and returns both through out
    /// parameters so the caller can store them on the panel in one call.
    /// </summary>
    static Slider Slider(string name, Transform parent, out Image fill, out Image background)
    {
        Slider slider = Build.Ui(name, parent, typeof(Slider)).GetComponent<Slider>();
        background = Build.Image("Background", slider.transform);
        fill = Build.Image("Fill", slider.transform);
        return slider;
    }

    // The title's name as the home screen shows it, fading in over a backdrop.
    static void NameIntro(Transform home)
    {
        // The title text comes from AppModel.AppTitle of ActiveConfig at the moment this runs.
        // Each title builder calls this last, so the intro is the home panel's last child and
        // draws over that title's other home content.
        GameObject intro = Build.Ui("NameIntro", home, typeof(HomeNameIntro));
        HomeNameIntro nameIntro = intro.GetComponent<HomeNameIntro>();
        nameIntro.overlayBG = Build.Image("OverlayBG", intro.transform);
        nameIntro.overlayFG = Build.Image("OverlayFG", intro.transform);
        Build.Text("Title", nameIntro.overlayFG.transform, AppModel.AppTitle(AppModel.ActiveConfig));
        nameIntro.overlayColorBG = Colors.black();
        nameIntro.overlayColorFG = Colors.white();
    }

    // A flying cube as the cube animators spawn it: image, face label and mover.
    static GameObject FlyingCube(string name)
    {
        // The cube's mover is bounded at boundTop 800 and boundBot −800, and a Trail child is set
        // as its trail.
        GameObject cube = Build.Prefab(name, typeof(RectTransform), typeof(Image), typeof(HomeCubeMover));
        HomeCubeMover mover = cube.GetComponent<HomeCubeMover>();
        mover.boundTop = 800;
        mover.boundBot = -800;
        mover.trail = Build.Go("Trail", cube.transform, typeof(TrailRenderer)).GetComponent<TrailRenderer>();
        return cube;
    }

    // ---- titles ----

    static void Plain()
    {
        // Boot's audio model and panel are not needed here; only the name intro is added.
        Transform home = Boot(out HomeAudioModel audioModel, out AudioPanel audioPanel);
        NameIntro(home);
    }

    // The plain home with Pipe's ways to its training menu and its tutorial (scene list 3 and 2).
    static void Pipe()
    {
        // The scene list is read once at build time and captured by both lambdas, so a click uses
        // the names as they were then.
        Transform home = Boot(out HomeAudioModel audioModel, out AudioPanel audioPanel);
        string[] scenes = AppModel.SceneList(AppModel.GameConfig.Pipe);
        Build.Button("Training", home, () => TransitionView.LoadScene(true, scenes[3]));
        Build.Button("Tutorial", home, () => TransitionView.LoadScene(true, scenes[2]));
        NameIntro(home);
    }

    /// <summary>
    /// Holds the bubble cube prefab across builds of this home scene, so later builds reuse it
    /// instead of making another.
    /// </summary>
    static GameObject s_BubbleCube;

    static void Bubble()
    {
        // The controller gets Boot's audio model and panel, blue for both bubble colours, and solo
        // and multiplayer panels. Practice calls PlayGame, and the Multiplayer button, labelled
        // Play, calls PlayMultiplayer.
        Transform home = Boot(out HomeAudioModel audioModel, out AudioPanel audioPanel);
        GameObject go = Build.Ui("HomeController", home, typeof(HomeScreenBubbleController));
        HomeScreenBubbleController controller = go.GetComponent<HomeScreenBubbleController>();
        controller.audioModel = audioModel;
        controller.audioPanel = audioPanel;
        controller.colorBubbleCamera = Colors.blue();
        controller.colorBubbleTransition = Colors.blue();
        controller.soloPanel = Build.Ui("SoloPanel", home);
        controller.multiplayerPanel = Build.Ui("MultiplayerPanel", home);
        Build.Button("Practice", controller.multiplayerPanel.transform, controller.PlayGame);
        Build.Button("Multiplayer", controller.multiplayerPanel.transform, "Play").onClick.AddListener(controller.PlayMultiplayer);

        // The spinner under PanelBubble gets the audio model and lists its background image first,
        // then its foreground image.
        controller.panelBubble = Build.Ui("PanelBubble", home, typeof(HomeBubbleSpinner));
        HomeBubbleSpinner spinner = controller.panelBubble.GetComponent<HomeBubbleSpinner>();
        spinner.audioModel = audioModel;
        spinner.imageBG = Build.Image("ImageBG", spinner.transform).transform;
        spinner.imageFG = Build.Image("ImageFG", spinner.transform).transform;
        spinner.images = new Image[] { spinner.imageBG.GetComponent<Image>(), spinner.imageFG.GetComponent<Image>() };

        // The welcome view gets Next and Hide buttons and starts inactive.
        GameObject welcome = Build.Ui("BubbleWelcome", home, typeof(Animator), typeof(BubbleWelcomeView));
        controller.bubbleWelcome = welcome.GetComponent<BubbleWelcomeView>();
        controller.bubbleWelcome.animator = welcome.GetComponent<Animator>();
        controller.bubbleWelcome.animator.AddParameter("Step1");   // the steps' triggers, fired in order by Next
        controller.bubbleWelcome.animator.AddParameter("Step2");
        Build.Button("Next", welcome.transform, controller.bubbleWelcome.NextButtonClicked);
        Build.Button("Hide", welcome.transform, controller.bubbleWelcome.Hide);
        welcome.SetActive(false);

        // Unity's == null is also true for a destroyed object, so the prefab is rebuilt if it was
        // destroyed and is otherwise built once.
        if (s_BubbleCube == null)
        {
            s_BubbleCube = FlyingCube("HomeBubbleCube");
            // The Bubble child adds a TrailRenderer and a HomeBubble. GetComponentInChildren with
            // true searches inactive children as well.
            Build.Go("Bubble", s_BubbleCube.transform, typeof(TrailRenderer), typeof(HomeBubble))
                .GetComponent<HomeBubble>().colorTrail = s_BubbleCube.GetComponentInChildren<TrailRenderer>(true);
        }
        // FlyBy stretches over the home panel and carries an ImageSorter. Its animator's list
        // holds the single bubble cube prefab, and cubeChannel is FlyBy's own transform.
        GameObject flyBy = Build.Ui("FlyBy", home, typeof(HomeBubbleAnimator), typeof(ImageSorter));
        Build.Stretch(flyBy.transform);
        HomeBubbleAnimator animator = flyBy.GetComponent<HomeBubbleAnimator>();
        animator.cubePrefabList = new GameObject[] { s_BubbleCube };
        animator.cubeChannel = flyBy.transform;
        NameIntro(home);
    }

    static GameObject s_NumberCube;

    static void Cube()
    {
        Transform home = Boot(out HomeAudioModel audioModel, out AudioPanel audioPanel);
        // The number cube is made once like the bubble cube. Its HomeCubeNumbers uses the prefab's
        // own Image as background and a Face Text child as its label.
        if (s_NumberCube == null)
        {
            s_NumberCube = FlyingCube("HomeNumberCube");
            HomeCubeNumbers numbers = s_NumberCube.AddComponent<HomeCubeNumbers>();
            numbers.background = s_NumberCube.GetComponent<Image>();
            numbers.faceLabel = Build.Text("Face", s_NumberCube.transform);
        }
        // FlyBy is set up as in Bubble, but with HomeCubeAnimator and a single cubePrefab.
        GameObject flyBy = Build.Ui("FlyBy", home, typeof(HomeCubeAnimator), typeof(ImageSorter));
        Build.Stretch(flyBy.transform);
        HomeCubeAnimator animator = flyBy.GetComponent<HomeCubeAnimator>();
        animator.cubePrefab = s_NumberCube;
        animator.cubeChannel = flyBy.transform;
        NameIntro(home);
    }

    static GameObject s_GolfBall;

    static void Golf()
    {
        Transform home = Boot(out HomeAudioModel audioModel, out AudioPanel audioPanel);
        // The decoy prefab is built once. It shares GolfScenes.BallColors (seven colours) and gets
        // one trail per colour, with only trail 0 active, the first white entry.
        if (s_GolfBall == null)
        {
            s_GolfBall = Build.Prefab("HomeGolfBall", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D));
            GolfBallDecoy decoy = s_GolfBall.AddComponent<GolfBallDecoy>();
            decoy.sprite = s_GolfBall.GetComponent<SpriteRenderer>();
            decoy.colors = GolfScenes.BallColors;
            decoy.trails = new GameObject[decoy.colors.Length];
            for (int i = 0; i < decoy.trails.Length; i++)
            {
                decoy.trails[i] = Build.Go("Trail" + i, decoy.transform, typeof(TrailRenderer));
                decoy.trails[i].SetActive(i == 0);
            }
        }
        GameObject shooterGo = Build.Go("Shooter", null, typeof(GolfHomeShooter));
        GolfHomeShooter shooter = shooterGo.GetComponent<GolfHomeShooter>();
        shooter.ballPrefabList = new GameObject[] { s_GolfBall };
        shooter.ballParent = shooterGo.transform;
        shooter.ballTee = Build.Go("Tee", shooterGo.transform).transform;
        // The shooter's delay, power and angle are each a Vector2 pair: 1 to 2, 400 to 600, and 30
        // to 60.
        shooter.shotDelay = new Vector2(1, 2);
        shooter.shotPower = new Vector2(400, 600);
        shooter.shotAngle = new Vector2(30, 60);
        // The kill zone is a trigger strip 200 wide, from y −40 to −20 relative to the shooter's
        // object.
        GameObject kill = Build.Go("KillZone", shooterGo.transform, typeof(PolygonCollider2D), typeof(GolfHomeTrigger));
        kill.GetComponent<PolygonCollider2D>().isTrigger = true;
        kill.GetComponent<PolygonCollider2D>().SetPath(0, new[] { new Vector2(-100, -40), new Vector2(100, -40), new Vector2(100, -20), new Vector2(-100, -20) });

        GameObject selectorGo = Build.Ui("BallSelector", home, typeof(HomeGolfBallSelector));
        HomeGolfBallSelector selector = selectorGo.GetComponent<HomeGolfBallSelector>();
        selector.shooter = shooter;
        selector.startedAwake = true;
        // There are ballIndexMax + 1 slots, one for each index from 0 to ballIndexMax inclusive.
        selector.ballSelections = new Transform[selector.ballIndexMax + 1];
        for (int i = 0; i < selector.ballSelections.Length; i++)
        {
            Button ball = Build.Button("Ball" + i, selectorGo.transform);
            // The copy gives each lambda its own index. A for loop shares one i, so capturing i
            // would make every button pass the final count; with the copy, button Ball2 calls
            // selectBall(2).
            int index = i;
            ball.onClick.AddListener(() => selector.selectBall(index));
            selector.ballSelections[i] = ball.transform;
        }
        selector.selectIcon = Build.Image("SelectIcon", selectorGo.transform).transform;
        // The Balls button on the home panel opens the selector through togglePanel(true).
        Build.Button("Balls", home, () => selector.togglePanel(true));
        NameIntro(home);
    }

    static void Backgammon()
    {
        // The animator gets two checker images and an FX object with a ParticleSystem, and
        // BackgammonScenes.HomeChecker then fills the rest of it.
        Transform home = Boot(out HomeAudioModel audioModel, out AudioPanel audioPanel);
        GameObject intro = Build.Ui("CheckerIntro", home, typeof(HomeBackgammonAnimator));
        HomeBackgammonAnimator animator = intro.GetComponent<HomeBackgammonAnimator>();
        animator.checkR = Build.Image("CheckR", intro.transform);
        animator.checkB = Build.Image("CheckB", intro.transform);
        animator.parentFX = Build.Ui("FX", intro.transform, typeof(ParticleSystem));
        BackgammonScenes.HomeChecker(animator);
        NameIntro(home);
    }

    static void Match()
    {
        Transform home = Boot(out HomeAudioModel audioModel, out AudioPanel audioPanel);
        GameObject tile = Build.Ui("BouncyTile", home, typeof(Image), typeof(MatchHomeBouncyMover));
        MatchHomeBouncyMover mover = tile.GetComponent<MatchHomeBouncyMover>();
        // The tile falls with gravity −600, and both landing curves are linear from (0, 0) to (1,
        // 1).
        mover.gravity = -600f;
        mover.landAnimWidthCurve = AnimationCurve.Linear(0, 0, 1, 1);
        mover.landAnimHeightCurve = AnimationCurve.Linear(0, 0, 1, 1);
        NameIntro(home);
    }
}
