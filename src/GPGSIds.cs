/// <summary>
/// Names achievement and leaderboard IDs as string constants, so callers share one name instead of
/// repeating a literal. The achievements cover game-count milestones from 10 to 1000, score tiers
/// from 1k to 4k, a perfect score and a completed game. The leaderboards are for high score and
/// games played.
/// </summary>
public static class GPGSIds
{
    public const string achievement_20_games = "YOUR_ACHIEVEMENT_20_GAMES_ID";
    public const string achievement_10_games = "YOUR_ACHIEVEMENT_10_GAMES_ID";
    public const string achievement_score_3k = "YOUR_ACHIEVEMENT_SCORE_3K_ID";
    public const string achievement_score_2k = "YOUR_ACHIEVEMENT_SCORE_2K_ID";
    public const string achievement_50_games = "YOUR_ACHIEVEMENT_50_GAMES_ID";
    public const string achievement_score_1k = "YOUR_ACHIEVEMENT_SCORE_1K_ID";
    public const string achievement_100_games = "YOUR_ACHIEVEMENT_100_GAMES_ID";
    public const string achievement_perfect_score = "YOUR_ACHIEVEMENT_PERFECT_SCORE_ID";
    public const string achievement_1000_games = "YOUR_ACHIEVEMENT_1000_GAMES_ID";
    public const string achievement_score_4k = "YOUR_ACHIEVEMENT_SCORE_4K_ID";
    public const string achievement_complete_game = "YOUR_ACHIEVEMENT_COMPLETE_GAME_ID";
    public const string leaderboard_high_score = "YOUR_LEADERBOARD_HIGH_SCORE_ID";
    public const string leaderboard_games_played = "YOUR_LEADERBOARD_GAMES_PLAYED_ID";
}
