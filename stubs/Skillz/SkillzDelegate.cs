// Stand-in for the Skillz SDK's delegate registry (tournament service SDK, not rebuilt; plain
// tournament service stand-in): keeps the match delegate the game assigns, which
// SkillzCrossPlatform.LaunchSkillz falls back to when it is given none.
public static class SkillzDelegate
{
    public static SkillzMatchDelegate MatchDelegate { get; internal set; }

    public static void AssignSkillzDelegate(SkillzMatchDelegate matchDelegate)
    {
        MatchDelegate = matchDelegate;
    }
}
