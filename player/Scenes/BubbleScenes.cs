// Bubble scene builders: bubbleCubeGameScene, the bubble shooter's round. The board lives in world
// units (a cell is 100 across, the grid's origin at the world origin) under a perspective camera that
// BubbleCamera pulls back to frame it; the walls, the ceiling and the floor are polygon colliders on the
// Boundary layer. The HUD, the dialogs and the summary sit on an overlay canvas. Art is blank. The
// helpers at the end (views' UI fields, audio models' sounds, the shell) serve GolfScenes too.
using System;
using System.Reflection;
using LanveZo.WordGames;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Board pieces are built in world space at the scene root, and the HUD and dialogs go on the
/// canvas; the x of 525 used for the camera, cannon, kill plane and combo meter is midway between
/// the walls' inner edges at 0 and 1050.
/// </summary>
public static class BubbleScenes
{
    public static void Register()
    {
        Build.Register(AppModel.GameScene(AppModel.GameConfig.Bubble), Game);
    }

    /// <summary>
    /// Colours sizes every per-colour array: seeds, bubble prefabs, pops, bomb and bonus sprites,
    /// combo slots and summary bubbles; the reticle gets one sprite more.
    /// </summary>
    const int Colours = 6;
    const float Cell = 100f;

    static void Game()
    {
        // The camera is built by hand and tagged MainCamera, so Camera.main finds it.
        GameObject camera = Build.Go("Main Camera", null, typeof(Camera), typeof(BubbleCamera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(525, 650, -1800);
        // The EventSystem has to exist before the controller is wired, since the controller finds
        // it by FindObjectOfType.
        Build.Go("EventSystem", null, typeof(EventSystem));
        Build.Go("GlobalContext", null, typeof(GlobalContext));
        Build.Go("ColorController", null, typeof(ColorController));

        // One Audio object holds all four audio models, and each is filled by Sounds before it is
        // handed out.
        GameObject audio = Build.Go("Audio");
        BubbleAudioModel audioModel = audio.AddComponent<BubbleAudioModel>();
        Sounds(audioModel);
        TimerAudioModel timerAudio = audio.AddComponent<TimerAudioModel>();
        Sounds(timerAudio);
        SummaryAudioModel summaryAudio = audio.AddComponent<SummaryAudioModel>();
        Sounds(summaryAudio);
        FTUEAudioModel ftueAudio = audio.AddComponent<FTUEAudioModel>();
        Sounds(ftueAudio);

        Canvas canvas = Build.Canvas("Canvas");
        Transform ui = canvas.transform;
        // The controller sits at the scene root, not on the canvas.
        GameObject game = Build.Go("Game", null, typeof(BubbleCubeGameController));
        BubbleCubeGameController controller = game.GetComponent<BubbleCubeGameController>();
        controller.audioModel = audioModel;
        controller.eventSystem = UnityEngine.Object.FindObjectOfType<EventSystem>();
        controller.cubeSize = new Vector2(Cell, Cell);
        controller.cubeSpacing = new Vector2(0, -13);
        // These per-stage arrays and each sprite, colour and theme set below hold three entries.
        controller.bubblesPerStage = new[] { 12, 10, 8 };
        controller.bubblesNeededPerStage = new[] { 3, 4, 5 };
        controller.transitionViewColor = Colors.blue();
        controller.cannonSprites = Sprites("Cannon", 3);
        controller.panelSprites = Sprites("Panel", 3);
        controller.hopperSprites = Sprites("Hopper", 3);
        controller.gridBackgroundSprites = Sprites("GridBackground", 3);
        controller.colorsBackgroundSprites = Sprites("ColorsBackground", 3);
        controller.backgroundSprites = Sprites("Background", 3);
        controller.windowPanelSprites = Sprites("WindowPanel", 3);
        controller.separatorColors = new[] { Colors.red(), Colors.purple(), Colors.blue() };
        controller.colorThemes = new[] { new ColorTheme(), new ColorTheme(), new ColorTheme() };
        controller.backgroundImage = Build.Image("Background", ui);
        controller.gridBackgroundImage = Build.Image("GridBackground", ui);
        controller.colorsBackgroundImage = Build.Image("ColorsBackground", ui);
        controller.hopperBarImage = Build.Image("HopperBar", ui);

        controller.gameGrid = Grid(audioModel);
        controller.cannon = Cannon();
        // The side walls are Base pieces with bounciness 1, the ceiling a Wall piece and the floor
        // a Kill piece, both with bounciness 0. Between them lies the space x 0 to 1050 and y -700
        // to 1392.
        Boundary("WallLeft", -200, 0, -700, 1700, BubbleBoundary.Type.Base, 1f);
        Boundary("WallRight", 1050, 1250, -700, 1700, BubbleBoundary.Type.Base, 1f);
        Boundary("Ceiling", -200, 1250, 1392, 1700, BubbleBoundary.Type.Wall, 0f);
        Boundary("Floor", -200, 1250, -900, -700, BubbleBoundary.Type.Kill, 0f);
        Spawner(controller.gameGrid);
        Fx();
        controller.comboMeter = ComboMeter();

        // The HUD: clock and score, the streak and multiplier callouts, and the round's buttons.
        GameObject hud = Build.Ui("HUD", ui, typeof(BubbleTimerView));
        BubbleTimerView timerView = hud.GetComponent<BubbleTimerView>();
        timerView.audioModel = timerAudio;
        timerView.fxParent = Build.Ui("FX", hud.transform).transform;
        timerView.scoreAddPrefab = Build.Prefab("ScoreAdd", typeof(RectTransform), typeof(Text));
        timerView.bonusAddPrefab = Build.Prefab("BonusAdd", typeof(RectTransform), typeof(Text));
        // Callout gives the multiplier prefab a single Value label.
        timerView.multiplierAddPrefab = Callout(Build.Prefab("MultiplierAdd", typeof(RectTransform), typeof(BonusCalloutView)));
        timerView.streakBonusPrefab = Streak("StreakBonus");
        timerView.streakBrokenPrefab = Streak("StreakBroken");
        timerView.bonusCallout = Callout(Build.Ui("BonusCallout", hud.transform, typeof(BonusCalloutView))).GetComponent<BonusCalloutView>();
        timerView.bonusTextColors = new[] { Colors.white(), Colors.green(), Colors.blue(), Colors.purple() };
        timerView.bonusTextStrings = new[] { "", "", "2 in a row", "3 in a row", "Hot streak" };
        // Fill runs after the fields above are set, so it only adds named children for the HUD's
        // still-empty public UI fields.
        Fill(timerView, hud.transform);
        controller.bubbleTimerView = timerView;
        controller.timerView = timerView;
        // This Build.Button overload takes a label and returns the Button, and the listener is
        // added to it.
        Build.Button("Pause", hud.transform, "Pause").onClick.AddListener(() => controller.requestPauseGame());
        Build.Button("End", hud.transform, "End").onClick.AddListener(controller.requestEndGame);
        Build.Button("Help", hud.transform, "Help").onClick.AddListener(() => controller.viewHelp());

        // The countdown's label is the TextMeshPro text on its own object, and it plays through
        // the bubble audio model.
        GameObject countDown = Build.Ui("CountDown", hud.transform, typeof(TextMeshProUGUI), typeof(CountDownView));
        countDown.GetComponent<CountDownView>().Label = countDown.GetComponent<TMP_Text>();
        countDown.GetComponent<CountDownView>().audioModel = audioModel;

        // The pregame toaster gets its UI fields and sprite sets and then starts inactive.
        GameObject toaster = Build.Ui("Pregame", ui, typeof(CanvasGroup), typeof(BubblePregameToaster));
        BubblePregameToaster pregame = toaster.GetComponent<BubblePregameToaster>();
        Fill(pregame, toaster.transform);
        pregame.powerupSprites = Sprites("Powerup", 3);
        pregame.panelSprites = Sprites("PregamePanel", 3);
        toaster.SetActive(false);
        controller.pregameView = pregame;

        controller.helpView = Help(ui, controller, ftueAudio);
        // The pause dialog can resume or end the round at once; the end dialog puts End first and
        // Cancel second, both calling confirmEndGame with 2 for ending.
        controller.pauseGameDialog = Dialog(ui, "PauseDialog", "Resume", controller.requestUnpauseGame, "End", () => controller.confirmEndGame(2));
        controller.endGameDialog = Dialog(ui, "EndDialog", "End", () => controller.confirmEndGame(2), "Cancel", controller.cancelEndGame);
        controller.scoreSummaryView = Summary(ui, summaryAudio);
        controller.audioPanel = HomeScenes.SoundPanel(ui, audioModel);
        Shell(ui);
    }

    // ---- the board ----

    static BubbleGameGrid Grid(BubbleAudioModel audioModel)
    {
        GameObject go = Build.Go("Grid", null, typeof(BubbleGameGrid));
        BubbleGameGrid grid = go.GetComponent<BubbleGameGrid>();
        grid.audioModel = audioModel;
        // The six seed images sit at y = 1500, above the ceiling's lower edge at 1392, with x =
        // 150 + 150 * i running from 150 to 900. Each has a Check child image.
        grid.seedColors = new Image[Colours];
        for (int i = 0; i < Colours; i++)
        {
            grid.seedColors[i] = Build.Image("Seed" + i, go.transform);
            grid.seedColors[i].transform.position = new Vector3(150 + 150 * i, 1500, 0);
            Build.Image("Check", grid.seedColors[i].transform);
        }
        grid.dropBubbleKillPlane = Build.Go("KillPlane", go.transform).transform;
        // The drop kill plane is at y = -600, 100 above the top of the floor collider at -700.
        grid.dropBubbleKillPlane.position = new Vector3(525, -600, 0);
        grid.bubbleGlowPrefab = Build.Prefab("BubbleGlow", typeof(SpriteRenderer), typeof(BubbleGlowView));
        BubbleGlowView glow = grid.bubbleGlowPrefab.GetComponent<BubbleGlowView>();
        glow.detailImage = glow.GetComponent<SpriteRenderer>();
        // The glow colours come from a new default ColorTheme's keyColors.
        glow.bubbleColors = new ColorTheme().keyColors;
        return grid;
    }

    static BubbleCannon Cannon()
    {
        GameObject go = Build.Go("Cannon", null, typeof(BubbleCannon));
        go.transform.position = new Vector3(525, -150, 0);
        BubbleCannon cannon = go.GetComponent<BubbleCannon>();
        cannon.aimCursor = Build.Go("AimCursor", go.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        cannon.aimLine1 = Build.Go("AimLine", go.transform, typeof(LineRenderer)).GetComponent<LineRenderer>();
        cannon.dotPrefab = Build.Prefab("AimDot", typeof(SpriteRenderer));
        // Colours + 1 gives 7 reticle sprites.
        cannon.reticleSprites = Sprites("Reticle", Colours + 1);
        cannon.aimDotsGradient = new Gradient();
        cannon.BackgroundImage = Build.Image("CannonBackground", go.transform);
        return cannon;
    }

    // A frame piece: a rectangle collider on the Boundary layer with its bounce.
    static void Boundary(string name, float x1, float x2, float y1, float y2, BubbleBoundary.Type type, float bounciness)
    {
        GameObject go = Build.Go(name, null, typeof(PolygonCollider2D), typeof(BubbleBoundary));
        go.layer = (int)Layers.Presets.Boundary;
        go.GetComponent<BubbleBoundary>().type = type;
        PolygonCollider2D collider = go.GetComponent<PolygonCollider2D>();
        // The path is the rectangle's four corners in order: (x1, y1), (x2, y1), (x2, y2), (x1,
        // y2).
        collider.SetPath(0, new[] { new Vector2(x1, y1), new Vector2(x2, y1), new Vector2(x2, y2), new Vector2(x1, y2) });
        // Each piece gets its own new material, so setting bounciness on one does not change the
        // others.
        collider.sharedMaterial = new PhysicsMaterial2D();
        collider.sharedMaterial.bounciness = bounciness;
    }

    static void Spawner(BubbleGameGrid grid)
    {
        GameObject go = Build.Go("Spawner", null, typeof(BubbleSpawnerView));
        BubbleSpawnerView spawner = go.GetComponent<BubbleSpawnerView>();
        spawner.grid = grid;
        spawner.poolSizeGameShape = 30;
        spawner.poolSizePowerup = 6;
        spawner.spawnPanel = Build.Go("Hopper", go.transform).transform;
        // The hopper sits one cell left of the cannon, at x = 525 - 100 = 425 and the same y of
        // -150.
        spawner.spawnPanel.position = new Vector3(525 - Cell, -150, 0);
        spawner.gameShapePrefab = new GameObject[Colours];
        spawner.bubblePopParticles = new GameObject[Colours];
        // Slot i holds colour i's bubble prefab and its pop particles.
        for (int i = 0; i < Colours; i++)
        {
            spawner.gameShapePrefab[i] = Bubble("Bubble" + i);
            spawner.bubblePopParticles[i] = Build.Prefab("Pop" + i, typeof(ParticleSystem));
        }
        // In PowerupType order from Bomb: overlays on a coloured bubble, and the rainbow as a bubble.
        spawner.powerupShapePrefab = new[] { Overlay("Bomb"), Bubble("Rainbow"), Overlay("Ice"), Overlay("Bonus") };
        spawner.bombSprites = Sprites("Bomb", Colours);
        spawner.bonusSprites = Sprites("Bonus", Colours);
        spawner.rainbowSprite = Build.BlankSprite("Rainbow");
        spawner.powerupGridPercentActive = 4;
        spawner.powerupGridPercentBonus = 3;
        spawner.powerupCannonPercentActive = 8;
        spawner.powerupCannonPercentBonus = 5;
    }

    static GameObject Bubble(string name)
    {
        // A bubble prefab is a sprite with a circle collider, and its trail sits on a child
        // object.
        GameObject go = Build.Prefab(name, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(BubbleShape));
        BubbleShape shape = go.GetComponent<BubbleShape>();
        shape.image = go.GetComponent<SpriteRenderer>();
        shape.image.sprite = Build.BlankSprite(name);
        shape.circleCollider = go.GetComponent<CircleCollider2D>();
        shape.trail = Build.Go("Trail", go.transform, typeof(TrailRenderer)).GetComponent<TrailRenderer>();
        return go;
    }

    static GameObject Overlay(string name)
    {
        // An overlay prefab has no collider, only a child sprite named after it.
        GameObject go = Build.Prefab(name);
        Build.Go("Image", go.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Build.BlankSprite(name);
        return go;
    }

    static void Fx()
    {
        FX fx = Build.Go("FX", null, typeof(FX)).GetComponent<FX>();
        fx.popAnims = new GameObject[Colours];
        fx.dropAnims = new GameObject[Colours];
        for (int i = 0; i < Colours; i++)
        {
            fx.popAnims[i] = Build.Prefab("PopAnim" + i, typeof(ParticleSystem));
            fx.dropAnims[i] = Build.Prefab("DropAnim" + i, typeof(ParticleSystem));
        }
        fx.powerupAnims = new[] { Build.Prefab("PowerupAnim", typeof(ParticleSystem)) };
        fx.bombAnim = Build.Prefab("BombAnim", typeof(ParticleSystem));
        fx.rainbowAnim = Build.Prefab("RainbowAnim", typeof(ParticleSystem));
        // These counts size the FX pools for each kind of effect.
        fx.poolSizePopAnims = 4;
        fx.poolSizeDropAnims = 4;
        fx.poolSizePowerupAnims = 2;
        fx.poolSizeBomb = 2;
        fx.poolSizeRainbow = 2;
    }

    static BubbleComboMeter ComboMeter()
    {
        GameObject go = Build.Go("ComboMeter", null, typeof(BubbleComboMeter));
        // The meter sits at y = -300, below the cannon at -150. Each of its six slots stacks a
        // background, a filled and a missed renderer.
        go.transform.position = new Vector3(525, -300, 0);
        BubbleComboMeter meter = go.GetComponent<BubbleComboMeter>();
        meter.slotBGs = new SpriteRenderer[Colours];
        meter.slotFilled = new SpriteRenderer[Colours];
        meter.slotMissed = new SpriteRenderer[Colours];
        for (int i = 0; i < Colours; i++)
        {
            Transform slot = Build.Go("Slot" + i, go.transform).transform;
            meter.slotBGs[i] = Build.Go("BG", slot, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            meter.slotFilled[i] = Build.Go("Filled", slot, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            meter.slotMissed[i] = Build.Go("Missed", slot, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        }
        meter.slotFilledColors = new ColorTheme().keyColors;
        return meter;
    }

    // ---- the canvas ----

    static GameObject Callout(GameObject go)
    {
        // The callout gets a single Value label.
        go.GetComponent<BonusCalloutView>().ValueLables = new TMP_Text[] { Build.Ui("Value", go.transform, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>() };
        return go;
    }

    static GameObject Streak(string name)
    {
        // The streak view's public UI fields are filled under the prefab's own transform.
        GameObject go = Build.Prefab(name, typeof(RectTransform), typeof(CanvasGroup), typeof(BackgammonStreakView));
        Fill(go.GetComponent<BackgammonStreakView>(), go.transform);
        return go;
    }

    static InstructionsView Help(Transform ui, BubbleCubeGameController controller, FTUEAudioModel audioModel)
    {
        GameObject go = Build.Ui("Help", ui, typeof(CanvasGroup), typeof(InstructionsView));
        InstructionsView help = go.GetComponent<InstructionsView>();
        help.audioModel = audioModel;
        PagedScrollView scroll = Build.Ui("Scroll", go.transform, typeof(PagedScrollView)).GetComponent<PagedScrollView>();
        scroll.content = (RectTransform)Build.Ui("Content", scroll.transform).transform;
        // The bubble help has a single page, whose title, body and Play button are built here
        // instead of by reflection.
        scroll.maxPages = 1;
        help.scrollView = scroll;
        InstructionPage page = Build.Ui("Page", scroll.content, typeof(InstructionPage)).GetComponent<InstructionPage>();
        page.title = Build.Text("Title", page.transform, "How to play");
        page.body = Build.Text("Body", page.transform, "Drag to aim, release to shoot. Match three of a colour to pop them.");
        page.button = Build.Button("Play", page.transform, "Play");
        page.button.gameObject.AddComponent<CanvasGroup>();
        page.button.onClick.AddListener(help.hideInstructions);
        help.pages = new[] { page };
        return help;
    }

    static BubbleThemedAlertDialogView Dialog(Transform ui, string name, string yes, UnityEngine.Events.UnityAction onYes, string no, UnityEngine.Events.UnityAction onNo)
    {
        GameObject go = Build.Ui(name, ui, typeof(CanvasGroup), typeof(BubbleThemedAlertDialogView));
        BubbleThemedAlertDialogView dialog = go.GetComponent<BubbleThemedAlertDialogView>();
        dialog.dialogTransform = Build.Ui("Window", go.transform).transform;
        // The dialog's only panel image is an Image added on the window itself.
        dialog.panelImages = new[] { dialog.dialogTransform.gameObject.AddComponent<Image>() };
        dialog.separatorImage = Build.Image("Separator", dialog.dialogTransform);
        Build.Button(yes, dialog.dialogTransform, yes).onClick.AddListener(onYes);
        Build.Button(no, dialog.dialogTransform, no).onClick.AddListener(onNo);
        go.SetActive(false);
        return dialog;
    }

    static BubbleScoreSummaryView Summary(Transform ui, SummaryAudioModel audioModel)
    {
        GameObject go = Build.Ui("Summary", ui, typeof(BubbleScoreSummaryView));
        BubbleScoreSummaryView summary = go.GetComponent<BubbleScoreSummaryView>();
        // Fill runs first and creates popupWindow and the three buttons, which are used below.
        Fill(summary, go.transform);
        summary.audioModel = audioModel;
        summary.summaryBubbles = new Image[Colours];
        for (int i = 0; i < Colours; i++)
        {
            summary.summaryBubbles[i] = Build.Image("SummaryBubble" + i, summary.popupWindow.transform);
            Build.Image("Check", summary.summaryBubbles[i].transform);
        }
        summary.submitBtn.onClick.AddListener(summary.saveGame);
        summary.restartBtn.onClick.AddListener(summary.newGame);
        summary.quitBtn.onClick.AddListener(summary.exitGame);
        go.SetActive(false);
        return summary;
    }

    // The transition wipe and the loading overlay every scene holds.
    internal static void Shell(Transform ui)
    {
        // Unlike BlockScenes.Overlays, the loading view is not stretched, and its label and icon
        // are set here.
        Build.Wipe(ui, false);
        GameObject loading = Build.Ui("Loading", ui, typeof(CanvasGroup), typeof(LoadingScreenView));
        LoadingScreenView loadingView = loading.GetComponent<LoadingScreenView>();
        loadingView.canvasGroup = loading.GetComponent<CanvasGroup>();
        loadingView.label = Build.Text("Label", loading.transform);
        loadingView.icon = Build.Image("Icon", loading.transform);
    }

    // ---- helpers ----

    internal static Sprite[] Sprites(string name, int n)
    {
        // Names run from name + 0 upward; Sprites("Cannon", 3) gives Cannon0, Cannon1 and Cannon2.
        Sprite[] sprites = new Sprite[n];
        for (int i = 0; i < n; i++)
        {
            sprites[i] = Build.BlankSprite(name + i);
        }
        return sprites;
    }

    // Gives each empty UI field of a view (labels, images, buttons, sliders, panels) a child of the
    // field's name, as the view's prefab holds them.
    internal static void Fill(Component view, Transform parent)
    {
        foreach (FieldInfo f in view.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            object current = f.GetValue(view);
            // Unity objects override Equals, so a destroyed object counts as empty here and gets
            // refilled.
            if (current != null && !current.Equals(null))
            {
                continue;
            }
            if (t == typeof(TMP_Text))
            {
                f.SetValue(view, Build.Ui(f.Name, parent, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
            }
            else if (t == typeof(Text) || t == typeof(Image) || t == typeof(Slider) || t == typeof(CanvasGroup))
            {
                f.SetValue(view, Build.Ui(f.Name, parent, t).GetComponent(t));
            }
            else if (t == typeof(Button))
            {
                // A button's label is its field name.
                f.SetValue(view, Build.Button(f.Name, parent, f.Name));
            }
            else if (t == typeof(GameObject) || t == typeof(Transform))
            {
                // Both GameObject and Transform fields get a child with a CanvasGroup; the field
                // takes the object or its transform.
                GameObject child = Build.Ui(f.Name, parent, typeof(CanvasGroup));
                f.SetValue(view, t == typeof(GameObject) ? (object)child : child.transform);
            }
        }
    }

    // Gives every sound of an audio model a blank clip of the field's name (three for a list).
    internal static void Sounds(AudioModel model)
    {
        foreach (FieldInfo f in model.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.FieldType == typeof(AudioSource))
            {
                f.SetValue(model, Build.Audio(model.gameObject, f.Name));
            }
            else if (f.FieldType == typeof(AudioSource[]))
            {
                // A sound array field named pop would get clips named pop0, pop1 and pop2.
                f.SetValue(model, new[] { Build.Audio(model.gameObject, f.Name + 0), Build.Audio(model.gameObject, f.Name + 1), Build.Audio(model.gameObject, f.Name + 2) });
            }
        }
    }
}
