/*
 * Drifts its object across the parent area at a velocity chosen in Start, bouncing vertically
 * between boundBot and boundTop. It destroys itself once it is past the right side or fully below
 * the screen, and on rare frames starts a spring rotation that flips it. reset clears the trail so
 * a newly placed cube draws no streak from an old position.
 */
using UnityEngine;

public class HomeCubeMover : MonoBehaviour
{
    public float speedMin = 0.1f;
    public float speedMax = 0.15f;

    public float speed;

    public float vertMin;
    public float vertMax;

    public float boundTop;
    public float boundBot;

    public float killBuffer = 1.3f;

    public Vector3 vel;

    public TrailRenderer trail;

    public float flipRandom = 0.0001f;
    public float flipSpeed = 4f;
    public Vector3 flipAngle = new Vector3(0, -180, 0);

    public void reset()
    {
        // ends trail and removes clipping
        if(trail == null)
        {
            trail = GetComponentInChildren<TrailRenderer>();
        }

        if(trail != null)
        {
            trail.Clear();
        }
    }
    
    // Start is called before the first frame update
    void Start()
    {
        // find speed
        Rect screenArea = transform.parent.worldRect();
        // Speed is a share of the parent's world width per second: width 1000 with defaults gives
        // 100 to 150 units per second.
        speed = Mathf.Lerp(speedMin, speedMax, Random.value) * screenArea.width;
        vel = Vector3.right * speed;

        // A vertical component is added only if either limit is nonzero; negative values send the
        // cube downward.
        if(vertMin != 0 || vertMax != 0)
        {
            float vert = Mathf.Lerp(vertMin, vertMax, Random.value) * screenArea.height;
            vel += Vector3.up * vert;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // move forward
        transform.localPosition += vel * Time.deltaTime;

        // vertical bounces
        if (vel.y < 0f)
        {
            // The velocity flips only while the cube moves toward a bound, so a cube beyond it
            // heads back instead of flipping every frame.
            if (transform.localPosition.y < boundBot)
            {
                vel.y = -vel.y;
            }
        }
        else if (vel.y > 0f)
        {
            if (transform.localPosition.y > boundTop)
            {
                vel.y = -vel.y;
            }
        }

        // check if destoy self
        Rect viewRect = transform.screenRect(Camera.main);

        // Destroyed when its screen rect starts past 130% of the screen width, or its top drops
        // below the bottom edge.
        if (viewRect.xMin > killBuffer * Screen.width
            || viewRect.yMax < 0)
        {
            Destroy(gameObject);
        }

        // random flip
        if(flipRandom > Random.value * 100f)
        {
            flip();
        }
    }

    void flip()
    {
        // which way
        Vector3 endAngle = transform.eulerAngles;

        // Even odds of a flip about x to flipAngle.x or about y to flipAngle.y (default -180),
        // with the other axes reset to 0.
        if(Random.value > 0.5f)
        {
            endAngle = new Vector3(flipAngle.x, 0, 0);
        }
        else
        {
            endAngle = new Vector3(0, flipAngle.y, 0);
        }

        StartCoroutine(Anims.rotate(transform, transform.eulerAngles, endAngle, 
                       flipSpeed, 0, Anims.Modes.Spring));
    }
}
