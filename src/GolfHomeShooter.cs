/*
 * Launches decorative balls from a tee at random intervals. Start warms a pool with prefabPoolSize
 * instances of each prefab under ballParent. Update fires a shot whenever level time passes
 * nextShotTime. Each shot picks a random prefab, places it at the tee, and applies a force and
 * torque, each sampled between the x and y of its range Vector2. The color index set through
 * setColorIndex is handed to any GolfBallDecoy on the launched ball.
 */
using UnityEngine;

public class GolfHomeShooter : MonoBehaviour
{
  PrefabPool prefabPool;

  public int prefabPoolSize = 3;
  public GameObject[] ballPrefabList;

  /// <summary>
  /// Each range Vector2 is read as (min, max) and sampled with a uniform random lerp; equal
  /// components give a fixed value.
  /// </summary>
  public Vector2 shotDelay = Vector2.one;
  public Vector2 shotPower = Vector2.zero;
  public Vector2 shotAngle = Vector2.zero;
  public Vector2 shotTorque = Vector2.zero;

  public Transform ballParent;
  public Transform ballTee;

  /// <summary>
  /// Starts at zero, so the first Update after the level loads fires a shot at once.
  /// </summary>
  float nextShotTime;

  int selectedBall;

  void Start()
  {
    prefabPool = new PrefabPool(ballParent);
    foreach (GameObject p in ballPrefabList)
    {
      prefabPool.warmup(p, prefabPoolSize);
    }
  }

  void Update()
  {
    if (Time.timeSinceLevelLoad > nextShotTime)
    {
      shootBall();
    }
  }

  void shootBall()
  {
    // set the time of this current ball shot
    nextShotTime = Time.timeSinceLevelLoad + Mathf.Lerp(shotDelay.x, shotDelay.y, UnityEngine.Random.value);

    // pick a prefab instance from the prefabpool
    int ballIndex = UnityEngine.Random.Range(0, ballPrefabList.Length);
    GameObject ball = prefabPool.getInstance(ballPrefabList[ballIndex]);

    // move it to the ball parent
    ball.transform.SetParent(ballParent);

    // position it at the tee spot
    ball.transform.position = ballTee.position;

    // get the rigidbody
    Rigidbody2D rbody = ball.GetComponent<Rigidbody2D>();

    // sample a power
    float power = Mathf.Lerp(shotPower.x, shotPower.y, UnityEngine.Random.value);

    // sample an angle
    float deg2rad = Mathf.Deg2Rad;
    // Example: with shotAngle (30, 60) and a random value of 0.5, the angle is 45 degrees, giving
    // direction (0.707, 0.707), which is then scaled by the sampled power.
    float angle = deg2rad * Mathf.Lerp(shotAngle.x, shotAngle.y, UnityEngine.Random.value);

    // apply the force
    rbody.AddForce(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * power);

    // sample a torque
    float torque = Mathf.Lerp(shotTorque.x, shotTorque.y, UnityEngine.Random.value);

    // apply the torque
    rbody.AddTorque(torque);

    // The search includes child objects; a ball with no GolfBallDecoy keeps its prefab's look.
    GolfBallDecoy golfBallDecoy = ball.GetComponentInChildren<GolfBallDecoy>();
    if (golfBallDecoy != null)
      golfBallDecoy.setColorIndex(selectedBall);

  }

  /// <summary>
  /// The new index only affects shots fired after this call, because balls already in flight are
  /// not updated.
  /// </summary>
  public void setColorIndex(int index)
  {
    if (selectedBall == index)
      return;

    selectedBall = index;
  }
}
