// Stand-in for the Skillz SDK's match and player data (tournament service SDK, not rebuilt; plain
// tournament service stand-in): the fields src reads, plus the id and rules the stand-in gives a match.
using System.Collections.Generic;

namespace SkillzSDK
{
    public class Match
    {
        /// <summary>
        /// Number of the match; SkillzCrossPlatform.Random is seeded from it.
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// The match rules, name to value (from the player's --rule Key=Value options).
        /// </summary>
        public Dictionary<string, string> GameParams { get; set; } = new Dictionary<string, string>();

        public bool? IsCash { get; set; }
        public float? EntryCash { get; set; }
        public int? EntryPoints { get; set; }
    }

    public class Player
    {
        public string DisplayName { get; set; }
    }
}
