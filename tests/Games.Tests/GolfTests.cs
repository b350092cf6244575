// Golf, played as the player plays it: a round on the physics from the home screen, skipping, respawning,
// pausing and ending, the home screen's ball picker and decoy shooter, and the rules under them.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GolfTests : EngineTest
{
    /// <summary>
    /// Boots the Golf title, runs the start command ("play" for a practice round, "multiplayer"
    /// where a test needs the submit path), then simulates four seconds so the course, ball and
    /// input are set up before the caller reads the singleton controller.
    /// </summary>
    static GolfGameController StartRound(string start = "play")
    {
        Program.Boot(AppModel.GameConfig.Golf);
        Commands.Run(start);
        Engine.RunSeconds(4);
        return GolfGameController.instance;
    }

    // A slingshot drag from mid-screen: pulled back against the direction, longer for more power.
    static void Shoot(Vector2 direction, float pixels)
    {
        // The drag ends behind the start point, opposite the aim. For example, direction (1, 2) at
        // 620 px normalizes to about (0.447, 0.894), so the drag runs to about (263, 406) and the
        // ball launches up and to the right. The direction need not be a unit vector, and a zero
        // direction gives a zero-length drag.
        Vector2 to = new Vector2(540, 960) - direction.normalized * pixels;
        // The coordinates are concatenated with default float formatting, so fractional pixel
        // values are passed through as written.
        Commands.Run("drag Game 540 960 " + to.x + " " + to.y);
    }

    // Aims at the hole, lofted from afar and putted near, until the stage changes.
    static void PlayHole(GolfGameController game)
    {
        // The starting stage is recorded so the loop can stop as soon as the hole is sunk and the
        // stage advances.
        int stage = game.game.stage;
        // At most twelve shots are taken, which bounds the loop if the ball never drops. It also
        // stops early once the round has ended.
        for (int shot = 0; shot < 12 && game.game.stage == stage && !game.gameEnded; shot++)
        {
            Vector3 d = game.currentFlag.transform.position - game.golfBall.transform.position;
            // Only the horizontal gap picks the shot. Height differences between the ball and the
            // flag are ignored.
            float dist = Mathf.Abs(d.x);
            // More than 30 units gives a lofted (sign, 1.2) aim at 620 px. From 10 to 30 units
            // gives the same loft at 350 px. Within 10 units gives a flat (sign, 0.3) putt at 120
            // px. For example, a flag 25 units to the left gives (-1, 1.2) at 350 px.
            Shoot(new Vector2(Mathf.Sign(d.x), dist > 10 ? 1.2f : 0.3f), dist > 30 ? 620 : dist > 10 ? 350 : 120);
            // Eight seconds let the ball come to rest before the next distance is measured from
            // its new position.
            Engine.RunSeconds(8);
        }
    }

    [Fact]
    public void PracticeRoundHolesOutOnThePhysicsAndEndsOnTimeWithTheSummary()
    {
        GolfGameController game = StartRound();
        Assert.True(game.isShotInputActive());
        PlayHole(game);
        Assert.Equal(1, game.game.stage);
        // With these aims the first hole takes exactly two strokes. The per-hole stroke count is
        // back to zero once the stage has advanced.
        Assert.Equal(2, game.game.allStrokes);
        Assert.Equal(0, game.game.stageStrokes);
        Assert.True(game.game.score > 0);

        // Running for the whole round time after holing out is longer than whatever time remains,
        // so the clock runs out and the round ends with "Time's Up".
        Engine.RunSeconds(game.game.roundTime);
        Assert.True(game.gameEnded);
        Assert.True(game.scoreSummaryView.gameObject.activeSelf);
        Assert.Equal("Time's Up", game.scoreSummaryView.windowTitle.text);
        // Both stored top scores are the session score rounded to an int.
        Assert.Equal(Mathf.RoundToInt(game.game.score), PlayerPrefs.GetInt("GOLF_TopScoreAllTime"));
        Assert.Equal(Mathf.RoundToInt(game.game.score), PlayerPrefs.GetInt("GOLF_TopScoreToday"));
    }

    [Fact]
    public void AShotFliesLandsOnTheTurfAndComesToRestCountingTheStroke()
    {
        GolfGameController game = StartRound();
        GolfBall ball = game.golfBall;
        Vector3 tee = ball.transform.position;
        Shoot(new Vector2(1, 2), 620);
        // The stroke is counted on release, before the ball has moved.
        Assert.Equal(1, game.game.allStrokes);
        Assert.Equal(GolfBall.MoveState.InFlight, ball.moveState);
        Engine.RunSeconds(0.5f);
        Assert.True(ball.transform.position.y > tee.y + 5);
        Engine.RunSeconds(3.5f);
        Assert.True(ball.transform.position.x > tee.x + 40);
        // The long wait covers bouncing and rolling down slopes, until the ball's velocity drops
        // below the threshold checked next and it returns to Ready.
        Engine.RunSeconds(40);
        Assert.Equal(GolfBall.MoveState.Ready, ball.moveState);
        Assert.True(ball.mRB.velocity.magnitude < 0.25f);
        // The ray is one unit long and only hits the default layer mask. Ground at 0.5 units,
        // compared to one decimal place, shows the ball resting on the turf rather than floating
        // or sunk into it.
        RaycastHit2D ground = Physics2D.Raycast(ball.transform.position, Vector2.down, 1f, LayerModel.MaskIn(LayerModel.Presets.Default));
        Assert.NotNull(ground.collider);
        Assert.Equal(0.5f, ground.distance, 1);
        Assert.True(game.isShotInputActive());
    }

    [Fact]
    public void ABallDroppedIntoTheCupScoresTheHoleAndTheLastHoleCompletesTheRound()
    {
        // The rule limits the round to two holes, so the second sink completes it. It is set
        // before the boot so the round reads it when starting.
        SkillzCrossPlatform.Rules["StageMax"] = "2";
        GolfGameController game = StartRound("multiplayer");
        // Placing the ball one unit above the flag lets it fall into the cup without a shot.
        game.golfBall.teleport(game.currentFlag.transform.position + Vector3.up);
        Engine.RunSeconds(1);
        Assert.Equal(GolfBall.MoveState.InHole, game.golfBall.moveState);
        Assert.Equal(1, game.game.stage);
        Assert.True(game.game.score > 0);
        Assert.False(game.gameEnded);

        Engine.RunSeconds(4);
        // After the sink the next hole's tee is raised above its parent's origin, and the ball is
        // carried to about the previous flag's height.
        Assert.True(game.currentHoleTee.transform.localPosition.y > 0);
        Assert.True(game.golfBall.transform.position.y > game.prevFlag.transform.position.y - 1);
        game.golfBall.teleport(game.currentFlag.transform.position + Vector3.up);
        Engine.RunSeconds(4);
        Assert.True(game.gameEnded);
        Assert.Equal("Game Complete", game.scoreSummaryView.windowTitle.text);
        Commands.Run("press Canvas/Summary/submitBtn");
        Engine.RunSeconds(2);
        // The submitted final score is the session score rounded to an int.
        Assert.Equal(Mathf.RoundToInt(game.game.score), SkillzCrossPlatform.FinalScore);
    }

    [Fact]
    public void ABallComingToRestOffCentreInTheCupScoresTheHole()
    {
        GolfGameController game = StartRound("multiplayer");
        // The 0.7-unit horizontal offset checks that a ball settling away from the cup's centre
        // still counts as sunk.
        game.golfBall.teleport(game.currentFlag.transform.position + new Vector3(0.7f, 1, 0));
        Engine.RunSeconds(3);
        Assert.Equal(1, game.game.stage);
    }

    [Fact]
    public void AfterASinkTheRaisedTeeIsLevelWithTheGrassAndTheNextShotFliesOn()
    {
        GolfGameController game = StartRound();
        // This raw drag goes from the centre to (138, 387). Its reverse, (402, 573), is about 700
        // px up and to the right, which sinks the first hole within the twelve seconds allowed.
        Commands.Run("drag Canvas 540 960 138 387");
        Engine.RunSeconds(12);
        Assert.Equal(1, game.game.stage);
        // The ball sits half a unit above the previous flag's height, level with the grass around
        // the old cup, to one decimal place.
        Assert.Equal(game.prevFlag.transform.position.y + 0.5f, game.golfBall.transform.position.y, 1);
        Commands.Run("drag Canvas 540 960 138 387");
        Engine.RunSeconds(4);
        // The identical drag must carry the ball more than 20 units past the old flag, so the
        // raised tee does not block the shot.
        Assert.True(game.golfBall.transform.position.x > game.prevFlag.transform.position.x + 20);
    }

    [Fact]
    public void SkipOutOfBoundsPauseEndAndANewGame()
    {
        GolfGameController game = StartRound();
        Vector3 tee = game.currentTee.position;
        // A 660 px shot aimed backwards, (-1, 0.6), sends the ball left off the course.
        Shoot(new Vector2(-1, 0.6f), 660);
        Engine.RunSeconds(0.25f);
        Assert.True(game.golfBall.transform.position.x < tee.x - 5);
        Engine.RunSeconds(5);
        // Within five seconds the ball goes out of bounds, goes Inactive and is put back at the
        // tee's x.
        Assert.Equal(GolfBall.MoveState.Inactive, game.golfBall.moveState);
        Assert.Equal(tee.x, game.golfBall.transform.position.x, 1);
        Assert.True(game.isShotInputActive());

        Commands.Run("press Canvas/HUD/End");
        // The End dialog offers a skip. Taking it advances to the next hole and moves the ball to
        // that hole's tee.
        Assert.True(game.endGameDialog.skipOption.activeSelf);
        Commands.Run("press Canvas/EndDialog/Window/SkipOption/Skip");
        Engine.RunSeconds(4);
        Assert.Equal(1, game.game.stage);
        Assert.Equal(game.currentTee.position.x, game.golfBall.transform.position.x, 1);

        Commands.Run("press Canvas/HUD/Pause");
        // Pausing freezes the game through the global time scale, and resuming restores it to 1.
        Assert.Equal(0f, Time.timeScale);
        Commands.Run("press Canvas/PauseDialog/Window/Resume");
        Assert.Equal(1f, Time.timeScale);

        Commands.Run("press Canvas/HUD/End");
        Commands.Run("press Canvas/EndDialog/Window/End");
        Engine.RunSeconds(3);
        Assert.Equal("Game Over", game.scoreSummaryView.windowTitle.text);
        Commands.Run("press Canvas/Summary/restartBtn");
        Engine.RunSeconds(2);
        Assert.False(game.gameEnded);
        // Restart from the summary resets the round to the first hole with input live again.
        Assert.Equal(0, game.game.stage);
        Assert.True(game.isShotInputActive());
    }

    [Fact]
    public void HomePickerColoursTheRoundsBallAndTheDecoysFlyUntilTheKillZone()
    {
        Program.Boot(AppModel.GameConfig.Golf);
        Commands.Run("press Canvas/Home/Balls");
        Commands.Run("press Canvas/Home/BallSelector/Ball5");
        // Choosing Ball5 stores index 5 under the custom-ball key immediately.
        Assert.Equal(5, PlayerPrefs.GetInt("GOLF_custom_ball_index"));
        Engine.RunSeconds(2.2f);
        // The home screen fires decoys after about two seconds. The one showing the picked ball is
        // found by matching its sprite colour against the fifth entry of its own colour table.
        GolfBallDecoy decoy = System.Array.Find(Object.FindObjectsOfType<GolfBallDecoy>(), d => d.sprite.color == d.colors[5]);
        Assert.NotNull(decoy);
        Engine.RunSeconds(0.3f);
        Assert.True(decoy.GetComponent<Rigidbody2D>().velocity.magnitude > 1);
        Engine.RunSeconds(5);
        // Five seconds later the decoy has reached the kill zone and been deactivated.
        Assert.False(decoy.gameObject.activeSelf);

        Commands.Run("play");
        Engine.RunSeconds(4);
        GolfBall ball = GolfGameController.instance.golfBall;
        Assert.Equal(5, ball.ballColorIndex);
        // The round's ball takes the stored index and shows the same colour as the decoy.
        Assert.Equal(decoy.sprite.color, ball.image.color);
    }

    [Fact]
    public void TerrainRepeatsFromItsSeed()
    {
        GolfGameController game = StartRound();
        // Terrain object 0 is the first hole's terrain. Its mesh vertices are the generator's
        // output.
        GolfTerrain terrain = game.terrainSpawner.getTerrainObject(0).GetComponent<GolfTerrain>();
        Vector3[] first = terrain.GetComponent<MeshFilter>().mesh.vertices;
        Vector3 hole = game.currentFlag.transform.position;
        terrain.generateTerrain(1, game.game.difficulty);
        // xUnit compares the vertex arrays element by element, so a different seed must change at
        // least one vertex.
        Assert.NotEqual(first, terrain.GetComponent<MeshFilter>().mesh.vertices);
        terrain.generateTerrain(0, game.game.difficulty);
        Assert.Equal(first, terrain.GetComponent<MeshFilter>().mesh.vertices);
        // Regenerating with seed 0 reproduces the mesh exactly and leaves the flag where it was.
        Assert.Equal(hole, game.currentFlag.transform.position);
    }

    [Fact]
    public void SessionScoresStrokesStreaksTimeAndTheRound()
    {
        GolfGameSession session = new GolfGameSession();
        session.setDefaultParams();
        session.resetScore();
        session.addStroke();
        // One stroke on a hole scores 1000 and starts a streak of one.
        Assert.Equal(1000f, session.scoreStageStrokes());
        Assert.Equal(1, session.streak);
        session.nextStage();
        session.addStroke(3);
        // Three strokes on the next hole score 250.
        Assert.Equal(250f, session.scoreStageStrokes());
        session.nextStage();
        session.addStroke(9);
        Assert.Equal(0f, session.scoreStageStrokes());
        // Nine strokes score nothing, and the streak bonus is then 0 as well.
        Assert.Equal(0f, session.scoreStreak());
        session.streak = 3;
        // Forcing a streak of 3 gives a streak bonus of 1500.
        Assert.Equal(1500f, session.scoreStreak());
        Assert.Equal(30f, session.scoreBonusTime(30, 180));
        Assert.Equal(2, session.stage);
        // The stage count is 2 after two nextStage calls. The total strokes are 1 + 3 + 9 = 13.
        Assert.Equal(13, session.allStrokes);
    }

    [Fact]
    public void TerrainStaysWithinItsHeightLimits()
    {
        GolfGameController game = StartRound();
        GolfTerrain terrain = game.terrainSpawner.getTerrainObject(0).GetComponent<GolfTerrain>();
        for (int stage = 0; stage < 10; stage++)
        {
            terrain.generateTerrain(stage, game.game.difficulty);
            Vector3 min, max;
            // The limits come back in world space. They are converted into the terrain's local
            // space because limitMin and limitMax are compared there.
            terrain.getWorldLimits(out min, out max);
            min = terrain.transform.InverseTransformPoint(min);
            max = terrain.transform.InverseTransformPoint(max);
            // Ten stages give ten different terrains. The 0.001 slack absorbs float rounding from
            // the transform round trip.
            Assert.True(min.y >= terrain.limitMin.y - 0.001f && max.y <= terrain.limitMax.y + 0.001f, "stage " + stage + ": " + min.y + ".." + max.y);
        }
    }
}
