// Golf scene builders: golfCubeGameScene, a round of holes on generated terrain. The world is in metres:
// a hole's terrain is a unit-square prefab scaled to GolfTerrainSpawner.spawnSize, the ball a metre
// across on the Player layer, the cup's trigger on Ignore Raycast so the ball's ground ray meets only
// the turf. A perspective camera (GolfCamera) frames each hole; the HUD, the dialogs and the summary sit
// on an overlay canvas. Art is blank.
using System;
using LanveZo.WordGames;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builders for the golf round, kept static and stateless. Register hands Game to Build, and Game
/// calls the private helpers below; each helper creates objects and fills their fields directly.
/// BallColors is the one member read from outside, by the home screen's decoy ball.
/// </summary>
public static class GolfScenes
{
    public static void Register()
    {
        // Build receives the scene name that AppModel derives for the Golf config's game scene,
        // paired with Game. HomeScenes.Register registers the home scenes the same way.
        Build.Register(AppModel.GameScene(AppModel.GameConfig.Golf), Game);
    }

    /// <summary>
    /// One hole's side in metres. It sets the grass prefab's scale and the terrain spawner's
    /// spawnSize, and it widens the background hill prefab. Its inverse scales CupFrame back to
    /// metres, so a point at local x 0.5 on the grass lies 50 m from the grass's origin.
    /// </summary>
    const float HoleSize = 100f;

    // The ball colours by picker index, for the round's ball and the home screen's decoys alike; the round
    // makes index 6 (past GolfBall.GolfBallColorMax) its white default ball, so it is white here too.
    public static readonly Color[] BallColors = { Colors.white(), Colors.yellowLt(), Colors.red(), Colors.blue(), Colors.green(), Colors.purple(), Colors.white() };

    /// <summary>
    /// Objects are built in the order their references need. The camera comes first because the
    /// terrain spawner, club, scenery and timer view all take it. The ball prefab exists before the
    /// spawner and the controller receive it. The controller is given every piece of the scene by
    /// field assignment, and the tip, difficulty view, dialogs and summary are each left inactive.
    /// </summary>
    static void Game()
    {
        GameObject cameraGo = Build.Go("Main Camera", null, typeof(Camera), typeof(GolfCamera));
        // The MainCamera tag is what Unity's Camera.main looks up, so other code can find this
        // camera without holding a reference.
        cameraGo.tag = "MainCamera";
        // At z −200, facing +z by default, the camera sees the course on the z = 0 plane from 200
        // m away. The clutter at z 150 and the hills at z 300 lie behind the course.
        cameraGo.transform.position = new Vector3(0, 0, -200);
        Camera camera = cameraGo.GetComponent<Camera>();
        Build.Go("EventSystem", null, typeof(EventSystem));
        Build.Go("GlobalContext", null, typeof(GlobalContext));
        Build.Go("ColorController", null, typeof(ColorController));

        // Three audio models share one object, each filled by BubbleScenes.Sounds. The golf model
        // goes to the controller and the sound panel, the timer model to the HUD, and the summary
        // model to the summary view.
        GameObject audio = Build.Go("Audio");
        GolfAudioModel audioModel = audio.AddComponent<GolfAudioModel>();
        BubbleScenes.Sounds(audioModel);
        TimerAudioModel timerAudio = audio.AddComponent<TimerAudioModel>();
        BubbleScenes.Sounds(timerAudio);
        SummaryAudioModel summaryAudio = audio.AddComponent<SummaryAudioModel>();
        BubbleScenes.Sounds(summaryAudio);

        // Ball configures two objects identically: this prefab, which both the spawner and the
        // controller receive, and the scene ball below, which becomes controller.golfBall.
        GameObject ballPrefab = Ball(Build.Prefab("GolfBall"));
        GolfBallSpawner spawner = Build.Go("Balls", null, typeof(GolfBallSpawner)).GetComponent<GolfBallSpawner>();
        spawner.golfBallPrefab = ballPrefab;
        // The bounce effects are three grass sizes (small, medium and large) and one dirt effect,
        // each a ParticleSystem prefab.
        spawner.grassBouncePrefabs = new[] { Build.Prefab("GrassBounceSM", typeof(ParticleSystem)), Build.Prefab("GrassBounceMD", typeof(ParticleSystem)), Build.Prefab("GrassBounceLG", typeof(ParticleSystem)) };
        spawner.dirtBouncePrefabs = new[] { Build.Prefab("DirtBounce", typeof(ParticleSystem)) };
        // The scene ball is parented to the spawner's object, so it sits under Balls in the
        // hierarchy.
        GameObject sceneBall = Ball(Build.Go("GolfBall", spawner.transform));

        GolfTerrainSpawner terrain = Build.Go("Terrain", null, typeof(GolfTerrainSpawner)).GetComponent<GolfTerrainSpawner>();
        terrain.gameCamera = camera;
        terrain.spawnSize = HoleSize;
        // The terrain spawner gets a pool size of four and the grass prefab that Turf builds.
        terrain.poolSize = 4;
        terrain.grassPrefab = Turf();

        // Scenery needs the camera for its cloud and hill spawners. Nothing it builds is handed to
        // the controller.
        Scenery(camera);

        Canvas canvas = Build.Canvas("Canvas");
        Transform ui = canvas.transform;
        // The controller is linked to the terrain spawner, both ball objects and the club here,
        // and to every view and dialog further down.
        GolfGameController controller = Build.Go("Game", null, typeof(GolfGameController)).GetComponent<GolfGameController>();
        controller.audioModel = audioModel;
        controller.gameCamera = camera;
        controller.terrainSpawner = terrain;
        controller.golfBall = sceneBall.GetComponent<GolfBall>();
        controller.golfBallPrefab = ballPrefab;
        controller.golfClub = Club(camera, ui);

        // The HUD object carries the GolfTimerView and parents the FX layer, the Pause and End
        // buttons, and the shot meter.
        GameObject hud = Build.Ui("HUD", ui, typeof(GolfTimerView));
        GolfTimerView timerView = hud.GetComponent<GolfTimerView>();
        timerView.audioModel = timerAudio;
        timerView.camera3D = camera;
        // The canvas's camera: one screen pixel a unit, looking at the canvas.
        timerView.cameraUI = Build.Go("UI Camera", null, typeof(Camera)).GetComponent<Camera>();
        // An orthographic size is half the view's height in world units, so Screen.height / 2
        // makes one unit equal one pixel. On a 1920-pixel-tall screen the size is 960 and the view
        // spans 1920 units.
        timerView.cameraUI.orthographic = true;
        timerView.cameraUI.orthographicSize = Screen.height / 2f;
        // Centring the camera on half the screen's width and height puts world (0, 0) at the
        // screen's bottom-left corner, so pixel coordinates serve as positions. The screen size is
        // read once, when the scene is built.
        timerView.cameraUI.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -100);
        timerView.fxParent = Build.Ui("FX", hud.transform).transform;
        // Score pop-ups are plain Text prefabs. A bonus pop-up is a bare RectTransform that gets a
        // Text child and an Image child just after it is created.
        timerView.scoreAddPrefab = Build.Prefab("ScoreAdd", typeof(RectTransform), typeof(Text));
        timerView.bonusAddPrefab = Build.Prefab("BonusAdd", typeof(RectTransform));
        Build.Text("Text", timerView.bonusAddPrefab.transform);
        Build.Image("Image", timerView.bonusAddPrefab.transform);
        // Eight combo sprites and six streak sprites are made by BubbleScenes.Sprites under those
        // base names.
        timerView.comboSprites = BubbleScenes.Sprites("Combo", 8);
        timerView.streakSprites = BubbleScenes.Sprites("Streak", 6);
        BubbleScenes.Fill(timerView, hud.transform);
        // The same timer view is stored in both controller fields.
        controller.golfTimerView = timerView;
        controller.timerView = timerView;
        // Pause and End only call the controller's request methods; the dialogs built below hold
        // the confirming buttons.
        Build.Button("Pause", hud.transform, "Pause").onClick.AddListener(() => controller.requestPauseGame());
        Build.Button("End", hud.transform, "End").onClick.AddListener(controller.requestEndGame);

        // The shot meter lives under the HUD and is filled by BubbleScenes.Fill under its own
        // object.
        GameObject meter = Build.Ui("ShotMeter", hud.transform, typeof(GolfShotMeter));
        BubbleScenes.Fill(meter.GetComponent<GolfShotMeter>(), meter.transform);
        controller.shotMeter = meter.GetComponent<GolfShotMeter>();

        controller.pregameView = Tip(ui);
        controller.difficultyView = Difficulty(ui);

        // The end dialog uses the golf subclass, which carries skipOption. Skip sits under that
        // separate SkipOption object, while End and Cancel sit directly on the window.
        GameObject end = Dialog<GolfPauseAlertDialog>(ui, "EndDialog");
        GolfPauseAlertDialog endDialog = end.GetComponent<GolfPauseAlertDialog>();
        endDialog.skipOption = Build.Ui("SkipOption", endDialog.dialogTransform);
        Build.Button("Skip", endDialog.skipOption.transform, "Skip hole").onClick.AddListener(controller.confirmSkipHole);
        Build.Button("End", endDialog.dialogTransform, "End").onClick.AddListener(() => controller.confirmEndGame(2));
        Build.Button("Cancel", endDialog.dialogTransform, "Cancel").onClick.AddListener(controller.cancelEndGame);
        controller.endGameDialog = endDialog;
        // The pause dialog is a plain AlertDialog whose only button is Resume.
        GameObject pause = Dialog<AlertDialog>(ui, "PauseDialog");
        controller.pauseGameDialog = pause.GetComponent<AlertDialog>();
        Build.Button("Resume", controller.pauseGameDialog.dialogTransform, "Resume").onClick.AddListener(controller.requestUnpauseGame);

        GameObject summaryGo = Build.Ui("Summary", ui, typeof(ScoreSummaryView));
        ScoreSummaryView summary = summaryGo.GetComponent<ScoreSummaryView>();
        BubbleScenes.Fill(summary, summaryGo.transform);
        summary.audioModel = summaryAudio;
        // The summary's three buttons are read only after Fill has run on the summary's object.
        // Each is wired to the summary's own method rather than to the controller.
        summary.submitBtn.onClick.AddListener(summary.saveGame);
        summary.restartBtn.onClick.AddListener(summary.newGame);
        summary.quitBtn.onClick.AddListener(summary.exitGame);
        // The summary starts hidden; the controller keeps the reference.
        summaryGo.SetActive(false);
        controller.scoreSummaryView = summary;

        // The round reuses the home screen's sound panel builder, passing the golf audio model as
        // the panel's music model.
        controller.audioPanel = HomeScenes.SoundPanel(ui, audioModel);
        // Shell runs last, after every other canvas child exists.
        BubbleScenes.Shell(ui);
    }

    // The ball: sprite, body with wind, circle collider with its bounce, shadow, a trail per colour.
    static GameObject Ball(GameObject go)
    {
        // The ball goes on the Player layer before any component is added.
        go.layer = (int)LayerModel.Presets.Player;
        GolfBall ball = go.AddComponent<GolfBall>();
        ball.image = go.AddComponent<SpriteRenderer>();
        ball.image.sprite = Build.BlankSprite("Ball");
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<ConstantForce2D>();
        ball.circleCollider = go.AddComponent<CircleCollider2D>();
        // A new PhysicsMaterial2D is made on each call, so the prefab and the scene ball each own
        // their own material, with bounciness 0.4 and friction 0.6.
        ball.circleCollider.sharedMaterial = new PhysicsMaterial2D();
        ball.circleCollider.sharedMaterial.bounciness = 0.4f;
        ball.circleCollider.sharedMaterial.friction = 0.6f;
        ball.shadow = Build.Go("Shadow", go.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        // Both shadow settings are Vector2 pairs read by GolfBall: an alpha range of 0.1 to 0.5
        // and a height range of 0.2 to 0.8.
        ball.shadowAlphaRange = new Vector2(0.1f, 0.5f);
        ball.shadowAlphaHeight = new Vector2(0.2f, 0.8f);
        // Drag on the ground (1) is twenty times the drag in the air (0.05).
        ball.linearDragAir = 0.05f;
        ball.linearDragGround = 1f;
        ball.ballColors = BallColors;
        // There is one trail per ball colour, seven in all. They are created as children in
        // BallColors order, so trail i matches colour i.
        ball.allTrails = new TrailRenderer[ball.ballColors.Length];
        for (int i = 0; i < ball.allTrails.Length; i++)
        {
            ball.allTrails[i] = Build.Go("Trail" + i, go.transform, typeof(TrailRenderer)).GetComponent<TrailRenderer>();
        }
        // Trail 0 is the current trail at build time.
        ball.trail = ball.allTrails[0];
        return go;
    }

    // A hole's terrain: mesh and collider path made by GolfTerrain, the tee, the hole with its flag,
    // distance labels and cup trigger, and the raised tee where the next hole starts.
    static GameObject Turf()
    {
        // The grass prefab holds its mesh, its PolygonCollider2D (stored as polyCollider) and
        // GolfTerrain on one object, with the tee and the hole as children.
        GameObject go = Build.Prefab("Grass", typeof(MeshFilter), typeof(PolygonCollider2D), typeof(GolfTerrain));
        // Scaling the unit square by HoleSize makes it 100 by 100 m. Children inherit that scale,
        // which is why CupFrame undoes it.
        go.transform.localScale = new Vector3(HoleSize, HoleSize, 1);
        GolfTerrain turf = go.GetComponent<GolfTerrain>();
        turf.polyCollider = go.GetComponent<PolygonCollider2D>();
        Build.Go("Tee", go.transform, typeof(GolfTee));

        GolfHole hole = Build.Go("Hole", go.transform, typeof(GolfHole)).GetComponent<GolfHole>();
        hole.flagTransform = Build.Go("Flag", hole.transform).transform;
        hole.flagWaveTransform = Build.Go("Wave", hole.flagTransform).transform;
        hole.flagNumber = Build.Text("FlagNumber", hole.flagWaveTransform);
        hole.distanceNumber = Build.Text("DistanceNumber", hole.transform);
        hole.distanceLabel = Build.Text("DistanceLabel", hole.transform);
        // The cup in metres (2.5 wide, its floor 2.5 down): its trigger a slab across the floor reaching
        // just above the lowered tee, so a ball resting anywhere on that tee is in, one dropped onto the
        // rising tee (a skip) stays above it; and the tee that fills it from below, lifting the ball
        // clear of the trigger when raised.
        Transform cupFrame = Build.Go("CupFrame", hole.transform).transform;
        // Scaling by 1 / HoleSize cancels the grass's 100× scale, so one local unit under CupFrame
        // is one metre again.
        cupFrame.localScale = new Vector3(1f / HoleSize, 1f / HoleSize, 1);
        GameObject cup = Build.Go("Cup", cupFrame, typeof(PolygonCollider2D), typeof(GolfTriggerHole));
        cup.layer = (int)LayerModel.Presets.IgnoreRaycast;
        // The cup sits 2.5 m below the hole's origin. Its trigger path starts at the cup's own
        // origin, so the trigger's bottom edge is the cup's floor.
        cup.transform.localPosition = new Vector3(0, -2.5f, 0);
        PolygonCollider2D cupTrigger = cup.GetComponent<PolygonCollider2D>();
        // The trigger is 2.5 m wide (x −1.25 to 1.25) and 0.7 m tall from the floor, which is y
        // −2.5 to −1.8 in CupFrame metres.
        cupTrigger.SetPath(0, new[] { new Vector2(-1.25f, 0), new Vector2(1.25f, 0), new Vector2(1.25f, 0.7f), new Vector2(-1.25f, 0.7f) });
        cupTrigger.isTrigger = true;
        hole.holeTrigger = cup.GetComponent<GolfTriggerHole>();

        // The hole tee is a CupFrame child, so its positions are in metres too.
        GolfHoleTee holeTee = Build.Go("HoleTee", cupFrame, typeof(PolygonCollider2D), typeof(GolfHoleTee)).GetComponent<GolfHoleTee>();
        holeTee.positionRaised = new Vector3(0, 1.5f, -0.01f);   // its top level with the grass
        // The tee starts at positionLowered, which is left at GolfHoleTee's own value.
        holeTee.transform.localPosition = holeTee.positionLowered;
        // The tee body spans x −1.15 to 1.15 (2.3 m inside the 2.5 m cup) and y −3 to −1.5. Raised
        // by 1.5, its top moves from −1.5 to 0, the grass level. That is 1.8 m above the trigger's
        // top at −1.8, so a one-metre ball resting there sits clear of it.
        holeTee.GetComponent<PolygonCollider2D>().SetPath(0, new[] { new Vector2(-1.15f, -3f), new Vector2(1.15f, -3f), new Vector2(1.15f, -1.5f), new Vector2(-1.15f, -1.5f) });
        // BallSpawn is a child of the tee, so it moves up and down with it.
        holeTee.ballSpawnTransform = Build.Go("BallSpawn", holeTee.transform).transform;
        return go;
    }

    // Sky, clouds, background layers and the effects the round spawns.
    static void Scenery(Camera camera)
    {
        // The sky gets four sun angles, 0 to 270 in steps of 90, and every colour table is the
        // same four-entry array.
        GradientSky sky = Build.Go("Sky", null, typeof(MeshFilter), typeof(GradientSky)).GetComponent<GradientSky>();
        sky.sunAng = new float[] { 0, 90, 180, 270 };
        sky.ambientColors = new[] { Colors.white(), Colors.yellowLt(), Colors.blue(), Colors.black() };
        // These assignments share one array instance, so writing an entry of any of the seven
        // colour tables changes all of them.
        sky.fogColors = sky.ambientColors;
        sky.topColors = sky.ambientColors;
        sky.midColors = sky.ambientColors;
        sky.botColors = sky.ambientColors;
        sky.sunColors = sky.ambientColors;
        sky.starColors = sky.ambientColors;
        sky.sunParent = Build.Go("Sun", sky.transform);
        sky.moonParent = Build.Go("Moon", sky.transform);
        sky.sunSprite = Build.Go("SunSprite", sky.sunParent.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        sky.sunGlare = Build.Go("SunGlare", sky.sunParent.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        sky.moonGlare = Build.Go("MoonGlare", sky.moonParent.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        sky.moveCamera = true;
        // There is one fog distance pair, 100 to 1000, for each of the four sun angles.
        sky.fogDistances = new[] { new Vector2(100, 1000), new Vector2(100, 1000), new Vector2(100, 1000), new Vector2(100, 1000) };

        // The cloud spawner gets the camera plus one foreground prefab and one background prefab,
        // each with a SpriteRenderer and a CloudMover.
        CloudSpawner clouds = Build.Go("Clouds", null, typeof(CloudSpawner)).GetComponent<CloudSpawner>();
        clouds.gameCamera = camera;
        clouds.foregroundPrefabs = new[] { Build.Prefab("CloudFG", typeof(SpriteRenderer), typeof(CloudMover)) };
        clouds.backgroundPrefabs = new[] { Build.Prefab("CloudBG", typeof(SpriteRenderer), typeof(CloudMover)) };

        BackgroundLayerSelector layers = Build.Go("Background", null, typeof(BackgroundLayerSelector)).GetComponent<BackgroundLayerSelector>();
        // There are two background sets, each holding a single Hills sprite child.
        layers.activeSets = new BackgroundLayerSelector.GameObjectSet[2];
        for (int i = 0; i < layers.activeSets.Length; i++)
        {
            layers.activeSets[i] = new BackgroundLayerSelector.GameObjectSet();
            layers.activeSets[i].items = new[] { Build.Go("Hills" + i, layers.transform, typeof(SpriteRenderer)) };
        }

        // Rolling hills behind the course, spawned along the camera's view, and a strip of clutter.
        GameObject hill = Build.Prefab("RollingHill", typeof(MeshFilter), typeof(RollingTerrainMesh));
        // The hill prefab is HoleSize wide and 40 tall, with a single default RollingTerrainParams
        // entry.
        hill.transform.localScale = new Vector3(HoleSize, 40, 1);
        hill.GetComponent<RollingTerrainMesh>().terrainParams = new[] { new RollingTerrainMesh.RollingTerrainParams() };
        BackgroundTerrainSpawner hills = Build.Go("Hills", null, typeof(BackgroundTerrainSpawner)).GetComponent<BackgroundTerrainSpawner>();
        // The hill spawner sits 40 m down and 300 m back, behind the clutter at 150 m, with a pool
        // of three.
        hills.transform.position = new Vector3(0, -40, 300);
        hills.prefab = hill;
        hills.gameCamera = camera;
        hills.poolSize = 3;
        ClutterSpawner clutter = Build.Go("Clutter", null, typeof(MeshFilter), typeof(ClutterSpawner)).GetComponent<ClutterSpawner>();
        clutter.transform.position = new Vector3(0, -30, 150);
        clutter.clutterGroups = new[] { new ClutterSpawner.TextureGroup() };

        // GolfFX uses its own transform as fxParent. Its hole-number prefab gets a Text child.
        GolfFX fx = Build.Go("GolfFX", null, typeof(GolfFX)).GetComponent<GolfFX>();
        fx.fxParent = fx.transform;
        fx.readyPrefab = Build.Prefab("Ready", typeof(SpriteRenderer));
        fx.holePrefab = Build.Prefab("HoleNumber", typeof(SpriteRenderer));
        Build.Text("Text", fx.holePrefab.transform);
        fx.bombPrefab = Build.Prefab("Bomb", typeof(SpriteRenderer));
        fx.forePrefab = Build.Prefab("Fore", typeof(SpriteRenderer));
    }

    /// <summary>
    /// The club's aim arrow, cursor and line are world-space children of the Club object. The
    /// fields filled by BubbleScenes.Fill come from an AimReadout object on the canvas.
    /// </summary>
    static GolfClub Club(Camera camera, Transform ui)
    {
        GolfClub club = Build.Go("Club", null, typeof(GolfClub)).GetComponent<GolfClub>();
        club.mainCam = camera;
        club.aimArrow = Build.Go("AimArrow", club.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        club.aimCursor = Build.Go("AimCursor", club.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        club.aimLine1 = Build.Go("AimLine", club.transform, typeof(LineRenderer)).GetComponent<LineRenderer>();
        // Two positions make the aim line a single segment, start to end.
        club.aimLine1.positionCount = 2;
        GameObject readout = Build.Ui("AimReadout", ui);
        BubbleScenes.Fill(club, readout.transform);
        return club;
    }

    /// <summary>
    /// The tip has a hand pointer whose plain and pressed sprites move together under pointerMover,
    /// plus its own aim cursor, arrow and two-point line. It starts inactive.
    /// </summary>
    static GolfPregameTipView Tip(Transform ui)
    {
        GameObject go = Build.Ui("PregameTip", ui, typeof(CanvasGroup), typeof(GolfPregameTipView));
        GolfPregameTipView tip = go.GetComponent<GolfPregameTipView>();
        BubbleScenes.Fill(tip, go.transform);
        tip.pointerMover = Build.Go("Pointer", go.transform).transform;
        tip.pointer = Build.Go("Hand", tip.pointerMover, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        tip.pointerPressed = Build.Go("HandPressed", tip.pointerMover, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        tip.aimCursor = Build.Go("AimCursor", go.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        tip.aimArrow = Build.Go("AimArrow", go.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        tip.aimLine = Build.Go("AimLine", go.transform, typeof(LineRenderer)).GetComponent<LineRenderer>();
        tip.aimLine.positionCount = 2;
        go.SetActive(false);
        return tip;
    }

    /// <summary>
    /// There is one tier per name, in the order Easy, Normal, Hard. Each tier gets blank icon and
    /// image sprites named after it and a white colour, and the view starts inactive.
    /// </summary>
    static GolfDifficultyView Difficulty(Transform ui)
    {
        GameObject go = Build.Ui("Difficulty", ui, typeof(CanvasGroup), typeof(GolfDifficultyView));
        GolfDifficultyView view = go.GetComponent<GolfDifficultyView>();
        BubbleScenes.Fill(view, go.transform);
        string[] names = { "Easy", "Normal", "Hard" };
        view.tiers = new GolfDifficultyView.DifficultyTier[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            view.tiers[i] = new GolfDifficultyView.DifficultyTier();
            view.tiers[i].tierName = names[i];
            view.tiers[i].icon = Build.BlankSprite(names[i]);
            view.tiers[i].image = Build.BlankSprite(names[i]);
            view.tiers[i].color = Colors.white();
        }
        go.SetActive(false);
        return view;
    }

    /// <summary>
    /// The AlertDialog constraint lets the base fields canvasGroup and dialogTransform be set for
    /// any subclass. The GameObject is returned so the caller can fetch the concrete type, as Game
    /// does for GolfPauseAlertDialog. Buttons go under the Window child, and the dialog starts
    /// inactive.
    /// </summary>
    static GameObject Dialog<T>(Transform ui, string name) where T : AlertDialog
    {
        GameObject go = Build.Ui(name, ui, typeof(CanvasGroup), typeof(T));
        T dialog = go.GetComponent<T>();
        dialog.canvasGroup = go.GetComponent<CanvasGroup>();
        dialog.dialogTransform = Build.Ui("Window", go.transform).transform;
        go.SetActive(false);
        return go;
    }
}
