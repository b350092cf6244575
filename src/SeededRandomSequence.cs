// System
using System;

// UnityEngine
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serves values in batches from MultiplayerModel.Random after seeding it, so equal seeds replay
/// the same sequence.
/// </summary>
public class SeededRandomSequence
{
    float[] values;
    int seed = -69;
    int consumed = 10;
    int poolSize = 10;

    public SeededRandomSequence(int newPoolSize)
    {
        poolSize = newPoolSize;
        values = new float[poolSize];
        // Marking the pool as used up forces a refill on the first next().
        consumed = poolSize;
    }

    public void setSeed(int nextSeed)
    {
        seed = nextSeed;
        consumed = poolSize;
    }

    public float next()
    {
        if(consumed>=poolSize) { refill(); }

        return values[consumed++];
    }

    private void refill()
    {
        // Each batch depends only on seed; the next batch's seed is drawn from the generator
        // afterwards.
        MultiplayerModel.Random.SetSeed(seed);
        for(int i=0; i<poolSize; ++i)
        {
            values[i] = MultiplayerModel.Random.SeededValue();
        }

        // Chain into the next batch
        seed = MultiplayerModel.Random.SeededValueInt();
        consumed = 0;
    }
}
