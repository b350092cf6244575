/*
 * Publishes the most recently awakened instance, with its wind settings, through a static field.
 */
using UnityEngine;

public class WeatherController : MonoBehaviour {
	public static WeatherController instance = null;

    public Vector3 windMax;
    public float windAngRange;

	void Awake () {
        instance = this;
    }
}
