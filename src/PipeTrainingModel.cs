/*
 * Holds training stage settings as serialized groups, each covering Settings.stages consecutive
 * stage numbers, and resolves a stage number to its group. currentStage is static, so it survives
 * scene reloads. Awake only takes defaultStage while currentStage is still -1.
 */
using System;
using UnityEngine;

public class PipeTrainingModel : MonoBehaviour {
    public static PipeTrainingModel instance;
    
    public enum GoalType {
        Finish,
        CrossFill,
        Score,
        PipeCount,
    }
    
    public static int currentStage = -1;
    [Serializable]
    public class Settings {
        public int stages;
        
        public int rows;
        public int cols;

        public float speedBase;
        public float speedStageScale;

        public float scoreBase;
        public float scoreStageScale;

        public bool spillSafe;
        public bool randomShapes;

        public int[] shapeOrder;

        public string goalText;
        public GoalType goalType;
        public int goalThreshold;
        
        public bool randomStart;
        public Vector2 startPos;
        public PipeShape.ShapeType startType;

        public Vector2 endPos;
        public PipeShape.ShapeType endType;

        public bool autoFastForward;
    }
    
    public Settings[] settings;
    
    public int defaultStage;

    private void Awake () {
        instance = this;
        if (currentStage < 0) currentStage = defaultStage;
    }
    
    /// <summary>
    /// Walks a running total of stages. With groups of 2 and 3 stages, stages 0–1 map to the first
    /// group and 2–4 to the second. Stage 7 wraps to 7 % 5 = 2. The total must be above 0.
    /// </summary>
    public Settings getParams (int which) {
        int sum = 0;
        for (int i = 0; i < settings.Length; i++) {
            sum += settings[i].stages;
            if (sum > which) return settings[i];
        }
        return getParams(which % sum);
    }
}
