/*
 * Wraps the Skillz SDK in static calls that either do nothing or fall back to local behaviour when
 * AppModel.SkillzEnabled is false, so gameplay code can call them in any build. Match launch,
 * abort and score reporting go straight to SkillzCrossPlatform. GetMatchRules turns the SDK's
 * Hashtable into a string dictionary. The nested Random class has two kinds of call. The unseeded
 * calls draw from the Skillz random source when Skillz is on and from UnityEngine.Random
 * otherwise. The Seeded calls always draw from UnityEngine.Random, whose state SetSeed, GetState
 * and SetState control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SkillzSDK;
using UnityEngine;


public class MultiplayerModel {
    
    public static void Launch () {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.LaunchSkillz(TetherSkillzDelegateCommon.instance);
        }
    }
    
    public static bool IsMatchInProgress () {
        return AppModel.SkillzEnabled && SkillzCrossPlatform.IsMatchInProgress();
    }
 
    /// <summary>
    /// Each rule value is stored in its ToString form. The result is empty, never null, when Skillz
    /// is off or the SDK returns no table.
    /// </summary>
    public static Dictionary<string, string> GetMatchRules () {
        var dict = new Dictionary<string, string>();
        if (AppModel.SkillzEnabled) {
            Hashtable hashtable = SkillzCrossPlatform.GetMatchRules();
            if (hashtable != null) {
                foreach (string key in hashtable.Keys) {
                    dict[key] = hashtable[key].ToString();
                }
            }
        }
        
        return dict;
    }
    
    public static void AbortMatch () {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.AbortMatch();
        }
    }
    
    public static void UpdatePlayersCurrentScore (int score) {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.UpdatePlayersCurrentScore(score);
        }
    }
    
    public static void UpdatePlayersCurrentScore (float score) {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.UpdatePlayersCurrentScore(score);
        }
    }
    
    public static void ReportScore (int score) {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.ReportFinalScore(score);
        }
    }
    
    public static void ReportScore (float score) {
        if (AppModel.SkillzEnabled) {
            SkillzCrossPlatform.ReportFinalScore(score);
        }
    }
    

    /// <summary>
    /// Unlike the other members, this call has no SkillzEnabled check, so it reaches the SDK in
    /// every build.
    /// </summary>
    public static SkillzSDK.Player GetPlayer () {
        return SkillzCrossPlatform.GetPlayer();
    }


    /// <summary>
    /// When Skillz is off, every unseeded call here also advances UnityEngine.Random, the same
    /// state the Seeded calls read. An unseeded draw made between SetSeed and a seeded draw
    /// therefore shifts the seeded sequence.
    /// </summary>
    public static class Random {
        public static bool Bool () {
            return Value() >= 0.5f;
        }
        
        /// <summary>
        /// When Skillz is on, the value is scaled onto 0..int.MaxValue, so 0.5 gives about 1.07
        /// billion.
        /// </summary>
        public static int ValueInt () {
            if (AppModel.SkillzEnabled) {
                return (int) (Value() * int.MaxValue);
            } else {
                return UnityEngine.Random.Range(0, int.MaxValue);
            }
        }
        
        public static float Value () {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.Value();
            } else {
                return UnityEngine.Random.value;
            }
        }
        
        public static Vector3 InsideUnitSphere () {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.InsideUnitSphere();
            } else {
                // Picks a radius and two spherical angles, theta across a half turn and phi across
                // a full turn, then converts them to Cartesian coordinates.
                float radius = Value();
                float theta = Value() * Mathf.PI;
                float phi = Value() * Mathf.PI * 2.0f;
                float x = radius * Mathf.Cos(phi) * Mathf.Sin(theta);
                float y = radius * Mathf.Sin(phi) * Mathf.Sin(theta);
                float z = radius * Mathf.Cos(theta);
                return new Vector3(x, y, z);
            }
        }
    
        public static Vector2 InsideUnitCircle () {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.InsideUnitCircle();
            } else {
                float radius = Mathf.Sqrt(Value());
                float angle = Value() * 2 * Mathf.PI;
                return new Vector2 {
                    x = radius * Mathf.Cos(angle),
                    y = radius * Mathf.Sin(angle),
                };
            }
        }
    
        public static Vector3 OnUnitSphere () {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.OnUnitSphere();
            } else {
                Vector3 v = new Vector3();
                float rr;
                // Rejection-samples a point in the unit disc: the loop repeats while x² + y² is
                // above 1.
                do {
                    v.x = 2 * Value() - 1;
                    v.y = 2 * Value() - 1;
                    rr = Mathf.Pow(v.x, 2) + Mathf.Pow(v.y, 2);
                } while (rr > 1);
                // Maps the disc point onto the sphere. With rr = x² + y², the scaled x and y give
                // 4·rr·(1 − rr) and z² is (2rr − 1)², which sum to 1. For example, x 0.6 and y 0
                // give rr 0.36 and r 1.6, so the point is (0.96, 0, −0.28).
                var r = 2 * Mathf.Sqrt(1 - rr);
                v.x *= r;
                v.y *= r;
                v.z = 2 * rr - 1;
                return v;
            }
        }
    
        public static Quaternion RotationUniform () {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.RotationUniform();
            } else {
                // Three uniform values build a unit quaternion: x² + y² is 1 − a and z² + w² is a,
                // so the squares of the four components sum to 1.
                float a = Value();
                float b = Value();
                float c = Value();
        
                float sa = Mathf.Sqrt(a);
                float sna = Mathf.Sqrt(1 - a);
                float x = sna * Mathf.Sin(2 * Mathf.PI * b);
                float y = sna * Mathf.Cos(2 * Mathf.PI * b);
                float z = sa * Mathf.Sin(2 * Mathf.PI * c);
                float w = sa * Mathf.Cos(2 * Mathf.PI * c);
        
                return new Quaternion(x, y, z, w);
            }
        }
    
        public static Quaternion Rotation () {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.Rotation();
            } else {
                return RotationUniform();
            }
        }
    
        // min inclusive, max exclusive
        public static float Range (float min, float max) {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.Range(min, max);
            } else {
                float v = Value();
                return min + v * (max - min);
            }
        }
        
        // [min, max)
        public static int Range (int min, int max) {
            if (AppModel.SkillzEnabled) {
                return SkillzCrossPlatform.Random.Range(min, max);
            } else {
                // The cast truncates toward zero, so min 2, max 5 and v 0.5 return 2 + (int) 1.5 =
                // 3.
                float v = Value() % 1f;
                return min + (int) (v * (max - min));
            }
        }
        
        /// <summary>
        /// Seeds UnityEngine.Random, which every Seeded call reads, so the same seed replays the
        /// same Seeded sequence.
        /// </summary>
        public static void SetSeed (int seed) {
            UnityEngine.Random.InitState(seed);
        }
        
        /// <summary>
        /// GetState and SetState let a caller save the seeded sequence, draw elsewhere, then
        /// restore it so the next Seeded value is unchanged.
        /// </summary>
        public static UnityEngine.Random.State GetState () {
            return UnityEngine.Random.state;
        }
        
        public static void SetState (UnityEngine.Random.State state) {
            UnityEngine.Random.state = state;
        }
        
        public static bool SeededBool () {
            return SeededValue() >= 0.5f;
        }
    
        public static int SeededValueInt () {
            return UnityEngine.Random.Range(0, int.MaxValue);
        }
        
        public static float SeededValue () {
            return UnityEngine.Random.value;
        }
        
        public static float SeededRange (float min, float max) {
            float v = SeededValue();
            return min + v * (max - min);
        }
        
        public static int SeededRange (int min, int max) {
            float v = SeededValue() % 1f;
            return min + (int) (v * (max - min));
        }
    }
}
