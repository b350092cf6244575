/*
 * Provides one lazily created Achievements instance; every method body here is empty except
 * increment and reportProgress, which always return false, so calls change nothing.
 */
using UnityEngine;

public class Achievements {
    private static Achievements instance;
    public static Achievements Instance {
        get {
            return instance ?? (instance = new Achievements());
        }
    }

    public void checkAuthentication() {
    }

    private void processAuthentication(bool success) {
    }

    private bool increment(string label, int steps = 1) {
        return false;
    }

    private bool reportProgress(string label, float pct = 100) {
        return false;
    }

    public void recordScore(int score, int rounds) {
    }
}
