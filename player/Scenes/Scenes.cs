// The player's scene builders: one per scene name a title uses (see the README, "Layout").

public static class Scenes
{
    // Registers every scene builder with the engine stand-in. Each builder goes through
    // Build.Register(sceneName, builder), so the scene's fields are wired before Awake runs.
    public static void RegisterAll()
    {
        HomeScenes.Register();
        SweeperScenes.Register();
        BlockScenes.Register();
        MarbleScenes.Register();
        BackgammonScenes.Register();
        ChessScenes.Register();
        PipeScenes.Register();
        MatchScenes.Register();
        BubbleScenes.Register();
        GolfScenes.Register();
    }
}
