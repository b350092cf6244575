/*
 * Assigns this device to A/B experiment cohorts. Each Experiment turns a cohort count and a
 * percentage size into weights, with the remainder going to control cohort 0. It draws a weighted
 * cohort from a generator seeded by the experiment label and the device identifier, so the draw is
 * tied to the device, and it caches the result after the first draw. getCohort looks an experiment
 * up by label and can record the cohort as an analytics user property.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;

public class Experiments {
    private static Analytics _instance;
    public static Analytics instance { get { return _instance ?? (_instance = new Analytics()); } }

    private static Experiment[] activeExperiments = new Experiment[] {
    };

    /// <summary>
    /// Logs and returns -1 when no entry in activeExperiments carries this label.
    /// </summary>
    public static int getCohort(string label, bool setUseProperty) {

        for (int idx = 0; idx < activeExperiments.Length; idx++) {
            if (activeExperiments[idx].label == label) {
                int cohort = activeExperiments[idx].getCohort();

                if (setUseProperty) {
                    Analytics.setUserProperty(label, cohort);
                }

                return cohort;
            }
        }

        Debug.LogFormat("ERROR: Unable to find experiment named {0}", label);
        return -1;
    }
}

class Experiment {
    public  String  label;

    private int[]   cohortWeights;
    private int 	maxWeight;
    private int 	savedCohort = -1;

    private int     fixedCohort = -1;
    //------------------------------------
    public Experiment(string newLabel, int cohorts, int cohortSize, int fixedAt=-1) {
        label 		= newLabel;
        fixedCohort = fixedAt;

        if (fixedCohort >= 0) 
            return;

        if (cohorts < 1 || cohortSize < 1) {
            Debug.LogFormat("Incorrect definition of experiment cohorts for {0} with cohorts {1} / sz {2}", newLabel, cohorts, cohortSize);
            cohortWeights = new int[1];
            cohortWeights[0] = 100;
            return;
        }

		cohortWeights = new int[cohorts+1];
    
		// Example: 2 cohorts of 10 give weights [80, 10, 10]; control is clamped at 0 when the
		// cohorts ask for more than 100 in total.
		int controlCohortSize = Mathf.Max(0,100 - cohorts*cohortSize);
        cohortWeights[0] = controlCohortSize;
        for (int cohortIndex = 1; cohortIndex <= cohorts; cohortIndex++) {
            cohortWeights[cohortIndex] = cohortSize;
        }

        updateCohortWeights();
    }

    private void updateCohortWeights() {
        if (fixedCohort >= 0)
            return;

		maxWeight = 0;
		for(int cohortIndex = 0; cohortIndex < cohortWeights.Length; cohortIndex++){
			maxWeight += cohortWeights[cohortIndex];
		}
    }

	public int getCohort() {
        if (fixedCohort >= 0)
            return fixedCohort;

        if (savedCohort >=0)
            return savedCohort;

        // The shared generator's state is saved and restored around the draw, so other users of it
        // continue their sequence as if this draw never happened.
        UnityEngine.Random.State originalRandomState = MultiplayerModel.Random.GetState();
		MultiplayerModel.Random.SetSeed(("Experiment: " + label + SystemInfo.deviceUniqueIdentifier).GetHashCode());
			
		int cohortIndex = MultiplayerModel.Random.SeededRange(0, maxWeight);
		
		MultiplayerModel.Random.SetState(originalRandomState);
		
		// Walks the running sum of weights: with [80, 10, 10], a draw of 85 passes 80 and lands
		// under 90, giving cohort 1.
		int weight = 0;
		for(int cohortIndex2 = 0; cohortIndex2 < cohortWeights.Length; cohortIndex2++){
			weight += cohortWeights[cohortIndex2];
			if (cohortIndex < weight){
				savedCohort = cohortIndex2;
				break;
			}
		}
		
		return savedCohort;
	}
}
