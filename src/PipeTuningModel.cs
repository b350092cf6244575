/*
 * Picks tuning parameters for a level index from an inspector-set list of TuningBlock entries,
 * where each block covers the next `levels` levels in order. Awake publishes the component as the
 * shared instance, and getParams walks the blocks to find the one covering a level.
 */
using UnityEngine;

public class PipeTuningModel : MonoBehaviour 
{
    public static PipeTuningModel instance;

    [System.Serializable]
    public class TuningBlock
    {
        public int levels;
        public int rows;
        public int cols;
        public float speedBase;
        public float speedStageScale;
        public float scoreBase;
        public float scoreStageScale;
        public bool blocks;
        public bool powerups;

        /// <summary>
        /// Only written by getParams, and only for the blocks it walks past, so later blocks may
        /// still hold a stale or zero value.
        /// </summary>
        private int startLevel; // computed at runtime by iterating around tuningBlocks

        public int getStartLevel()
        {
            return startLevel;
        }


        public void updateStartLevel(int val)
        {
            startLevel = val;
        }
    }

    public TuningBlock[] tuningBlocks;

    void Awake() 
	{
        instance = this;
    }

    public TuningBlock getParams(int which)
    {
        int count = 0;
        // Accumulates level counts block by block. With blocks of 3 and 2 levels, index 4 gives 3
        // and then 5, so the second block is returned with start level 3.
        for (int i = 0; i < tuningBlocks.Length; i++)
        {
            tuningBlocks[i].updateStartLevel(count);
            count += tuningBlocks[i].levels;
            if (count > which)
            {
                return tuningBlocks[i];
            }
        }
        // Levels past the total wrap around the list; with 5 levels in all, index 7 recurses as 2
        // and returns the first block.
        return getParams(which % count);   // if past the end, wrap around
    }

}
