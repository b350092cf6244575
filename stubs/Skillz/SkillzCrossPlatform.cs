// Stand-in for the Skillz SDK's cross-platform facade (tournament service SDK, not rebuilt): a plain
// tournament service stand-in. LaunchSkillz starts one match at once, with the rules the player program
// put in Rules (from its --rule Key=Value options), and hands it to the match delegate; the match is in
// progress until ReportFinalScore or AbortMatch, which log the result and end it. Random is seeded from
// the match id, so a match replays the same draws. ExitSkillz is the player leaving the service between
// matches: the launching delegate's skillzWillExit runs. Sign-in, opponents and payments are not rebuilt:
// every match is a free (non-cash) one.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class SkillzCrossPlatform
{
    /// <summary>
    /// Rules of the matches launched from now on (filled by the player program).
    /// </summary>
    public static Dictionary<string, string> Rules = new Dictionary<string, string>();

    public static string PlayerName = "Player";

    /// <summary>
    /// Id of the next match; ids count up from 1.
    /// </summary>
    public static long NextMatchId = 1;

    /// <summary>
    /// The latest match, in progress or ended; null before the first.
    /// </summary>
    public static SkillzSDK.Match CurrentMatch { get; private set; }

    /// <summary>
    /// The final score reported for the latest match; null while it runs or when it was aborted.
    /// </summary>
    public static float? FinalScore { get; private set; }
    public static bool Aborted { get; private set; }
    public static float CurrentScore { get; private set; }
    public static float SFXVolume { get; private set; } = 1f;
    public static float MusicVolume { get; private set; } = 1f;

    private static bool inProgress;
    private static SkillzMatchDelegate launchedDelegate;

    public static void LaunchSkillz(SkillzMatchDelegate matchDelegate)
    {
        if (inProgress)
        {
            Debug.LogWarning("Skillz LaunchSkillz: match " + CurrentMatch.ID + " left unfinished");
        }

        var match = new SkillzSDK.Match
        {
            ID = NextMatchId++,
            GameParams = new Dictionary<string, string>(Rules),
            IsCash = false,
            EntryCash = null,
            EntryPoints = null,
        };
        CurrentMatch = match;
        inProgress = true;
        FinalScore = null;
        Aborted = false;
        CurrentScore = 0f;
        Random.Seed(match.ID);
        Debug.Log("Skillz match " + match.ID + " begins");

        SkillzMatchDelegate target = launchedDelegate = matchDelegate ?? SkillzDelegate.MatchDelegate;
        if (target == null)
        {
            Debug.LogWarning("Skillz LaunchSkillz: no match delegate to start the match");
            return;
        }
        target.matchWillBegin(match);
    }

    public static bool IsMatchInProgress()
    {
        return inProgress;
    }

    /// <summary>
    /// The rules of the latest match (empty before the first).
    /// </summary>
    public static Hashtable GetMatchRules()
    {
        var table = new Hashtable();
        if (CurrentMatch != null)
        {
            foreach (KeyValuePair<string, string> rule in CurrentMatch.GameParams)
            {
                table[rule.Key] = rule.Value;
            }
        }
        return table;
    }

    public static SkillzSDK.Player GetPlayer()
    {
        return new SkillzSDK.Player { DisplayName = PlayerName };
    }

    public static void UpdatePlayersCurrentScore(int score)
    {
        UpdatePlayersCurrentScore((float)score);
    }

    public static void UpdatePlayersCurrentScore(float score)
    {
        CurrentScore = score;
        Debug.Log("Skillz UpdatePlayersCurrentScore " + Format(score));
    }

    public static void ReportFinalScore(int score)
    {
        ReportFinalScore((float)score);
    }

    public static void ReportFinalScore(float score)
    {
        if (!inProgress)
        {
            Debug.LogWarning("Skillz ReportFinalScore " + Format(score) + " ignored: no match in progress");
            return;
        }
        inProgress = false;
        FinalScore = score;
        Debug.Log("Skillz ReportFinalScore " + Format(score));
    }

    public static void AbortMatch()
    {
        if (!inProgress)
        {
            Debug.LogWarning("Skillz AbortMatch ignored: no match in progress");
            return;
        }
        inProgress = false;
        Aborted = true;
        Debug.Log("Skillz AbortMatch");
    }

    /// <summary>
    /// Stand-in: the player leaves the service, which is open once launched and while no match is in
    /// progress; the delegate's skillzWillExit runs.
    /// </summary>
    public static void ExitSkillz()
    {
        if (launchedDelegate == null || inProgress)
        {
            Debug.LogWarning("Skillz ExitSkillz ignored: " + (inProgress ? "a match is in progress" : "Skillz was not launched"));
            return;
        }
        Debug.Log("Skillz exits");
        launchedDelegate.skillzWillExit();
    }

    public static void setSFXVolume(float volume)
    {
        SFXVolume = volume;
    }

    public static void setSkillzMusicVolume(float volume)
    {
        MusicVolume = volume;
    }

    /// <summary>
    /// Back to the start state (for a fresh run): no match, ids from 1, no rules, no delegate.
    /// </summary>
    public static void Reset()
    {
        Rules = new Dictionary<string, string>();
        PlayerName = "Player";
        NextMatchId = 1;
        CurrentMatch = null;
        inProgress = false;
        launchedDelegate = null;
        FinalScore = null;
        Aborted = false;
        CurrentScore = 0f;
        SFXVolume = 1f;
        MusicVolume = 1f;
        SkillzDelegate.MatchDelegate = null;
        Random.Seed(0);
    }

    private static string Format(float score)
    {
        return score.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The match's random source: System.Random seeded from the match id (seed 0 before any match).
    /// </summary>
    public static class Random
    {
        private static System.Random source = new System.Random(0);

        internal static void Seed(long matchId)
        {
            source = new System.Random(unchecked((int)(matchId ^ (matchId >> 32))));
        }

        /// <summary>
        /// In [0, 1).
        /// </summary>
        public static float Value()
        {
            return (float)source.NextDouble();
        }

        /// <summary>
        /// In [min, max).
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + Value() * (max - min);
        }

        /// <summary>
        /// In [min, max); min when the range is empty.
        /// </summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : source.Next(min, max);
        }

        public static Vector3 InsideUnitSphere()
        {
            while (true)
            {
                float x = 2f * Value() - 1f, y = 2f * Value() - 1f, z = 2f * Value() - 1f;
                if (x * x + y * y + z * z <= 1f)
                {
                    return new Vector3(x, y, z);
                }
            }
        }

        public static Vector2 InsideUnitCircle()
        {
            while (true)
            {
                float x = 2f * Value() - 1f, y = 2f * Value() - 1f;
                if (x * x + y * y <= 1f)
                {
                    return new Vector2(x, y);
                }
            }
        }

        public static Vector3 OnUnitSphere()
        {
            while (true)
            {
                Vector3 v = InsideUnitSphere();
                float length = (float)System.Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
                if (length > 1e-4f)
                {
                    return new Vector3(v.x / length, v.y / length, v.z / length);
                }
            }
        }

        /// <summary>
        /// A rotation by a random angle about a random axis (not uniform over rotations).
        /// </summary>
        public static Quaternion Rotation()
        {
            Vector3 axis = OnUnitSphere();
            double half = Value() * System.Math.PI;
            float s = (float)System.Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)System.Math.Cos(half));
        }

        /// <summary>
        /// A rotation drawn uniformly over all rotations.
        /// </summary>
        public static Quaternion RotationUniform()
        {
            double u1 = Value(), u2 = Value() * 2 * System.Math.PI, u3 = Value() * 2 * System.Math.PI;
            double a = System.Math.Sqrt(1 - u1), b = System.Math.Sqrt(u1);
            return new Quaternion((float)(a * System.Math.Sin(u2)), (float)(a * System.Math.Cos(u2)),
                (float)(b * System.Math.Sin(u3)), (float)(b * System.Math.Cos(u3)));
        }
    }
}
