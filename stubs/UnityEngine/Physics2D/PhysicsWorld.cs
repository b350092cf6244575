// Stand-in for Unity's 2D physics simulation (Unity engine, not rebuilt): it hands the scene's bodies
// and colliders to the Aether.Physics2D package and steps its world once per fixed step, after
// FixedUpdate. A Rigidbody2D becomes a dynamic body of its mass (gravity times gravityScale, drag,
// angular drag, its forces and torques, a ConstantForce2D beside it); a collider without one becomes a
// static body. Circle colliders are circles, polygon colliders closed chains; a trigger is a sensor.
// Positions, rotations and velocities go back to the transforms and bodies after each step, then
// OnCollisionEnter2D and OnTriggerEnter2D reach the objects that began touching (disabled behaviours
// too, as in Unity). Raycasts ask the same world.
using System.Collections.Generic;
using nkast.Aether.Physics2D.Collision.Shapes;
using nkast.Aether.Physics2D.Common;
using nkast.Aether.Physics2D.Dynamics;
using nkast.Aether.Physics2D.Dynamics.Contacts;
using AVector2 = nkast.Aether.Physics2D.Common.Vector2;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        static World s_World;
        static readonly Dictionary<Rigidbody2D, Body> s_Bodies = new Dictionary<Rigidbody2D, Body>();
        static readonly Dictionary<Collider2D, Fixture> s_Fixtures = new Dictionary<Collider2D, Fixture>();
        static readonly Dictionary<Collider2D, string> s_Shapes = new Dictionary<Collider2D, string>();
        static readonly Dictionary<Body, Vector3> s_Placed = new Dictionary<Body, Vector3>();
        static readonly List<(Collider2D, Collider2D, Vector2, ContactPoint2D[])> s_Began = new List<(Collider2D, Collider2D, Vector2, ContactPoint2D[])>();

        internal static readonly Vector2 Gravity = new Vector2(0f, -9.81f);

        static AVector2 A(Vector2 v)
        {
            return new AVector2(v.x, v.y);
        }

        static Vector2 U(AVector2 v)
        {
            return new Vector2(v.X, v.Y);
        }

        // Makes the world hold what the scene holds now; returns whether a body moves in it. With no body
        // to move and none before, a step leaves the static colliders alone (a query still takes them).
        internal static bool Sync(bool forQuery = false)
        {
            if (s_World == null)
            {
                s_World = new World(new AVector2(0f, 0f));
                s_World.ContactManager.BeginContact = Began;
            }
            HashSet<Rigidbody2D> bodies = new HashSet<Rigidbody2D>(Object.FindObjectsOfType<Rigidbody2D>());
            if (!forQuery && bodies.Count == 0 && s_Bodies.Count == 0)
            {
                return false;
            }
            HashSet<Collider2D> colliders = new HashSet<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c.enabled)
                {
                    colliders.Add(c);
                }
            }
            foreach (Collider2D c in new List<Collider2D>(s_Fixtures.Keys))
            {
                if (!colliders.Contains(c) || s_Shapes[c] != c.ShapeKey() || !OwnerAlive(s_Fixtures[c], bodies))
                {
                    RemoveFixture(c);
                }
            }
            foreach (Rigidbody2D rb in new List<Rigidbody2D>(s_Bodies.Keys))
            {
                if (!bodies.Contains(rb))
                {
                    Remove(s_Bodies[rb]);
                    s_Bodies.Remove(rb);
                }
            }
            foreach (Rigidbody2D rb in bodies)
            {
                Body body;
                if (!s_Bodies.TryGetValue(rb, out body))
                {
                    body = s_World.CreateBody(A(rb.transform.position), rb.rotation * Mathf.Deg2Rad, BodyType.Dynamic);
                    body.IgnoreGravity = true;
                    body.IsBullet = true;
                    body.Tag = rb;
                    s_Bodies[rb] = body;
                    s_Placed[body] = rb.transform.position;
                }
                Place(body, rb.transform);
                // Set only what the game changed, so that a settling body may fall asleep.
                if (U(body.LinearVelocity) != rb.velocity)
                {
                    body.LinearVelocity = A(rb.velocity);
                }
                if (body.AngularVelocity * Mathf.Rad2Deg != rb.angularVelocity)
                {
                    body.AngularVelocity = rb.angularVelocity * Mathf.Deg2Rad;
                }
                body.LinearDamping = rb.drag;
                body.AngularDamping = rb.angularDrag;
            }
            foreach (Collider2D c in colliders)
            {
                if (!s_Fixtures.ContainsKey(c))
                {
                    AddFixture(c);
                }
                else if (s_Fixtures[c].Body.BodyType == BodyType.Static)
                {
                    Place(s_Fixtures[c].Body, c.transform);
                }
            }
            return s_Bodies.Count > 0;
        }

        static bool OwnerAlive(Fixture f, HashSet<Rigidbody2D> bodies)
        {
            Rigidbody2D rb = f.Body.Tag as Rigidbody2D;
            return rb == null || bodies.Contains(rb);
        }

        // Moves a body to its transform when the game moved the transform since the world last set it.
        static void Place(Body body, Transform t)
        {
            Vector3 placed;
            if (!s_Placed.TryGetValue(body, out placed) || placed != t.position)
            {
                body.SetTransform(A(t.position), t.eulerAngles.z * Mathf.Deg2Rad);
                s_Placed[body] = t.position;
                // A moved body wakes; a moved static one wakes every body that may rest on it.
                foreach (Body b in body.BodyType == BodyType.Dynamic ? new List<Body> { body } : new List<Body>(s_Bodies.Values))
                {
                    b.Awake = true;
                }
            }
        }

        static void AddFixture(Collider2D c)
        {
            Rigidbody2D rb = c.GetComponent<Rigidbody2D>();
            Body body;
            if (rb == null || !s_Bodies.TryGetValue(rb, out body))
            {
                body = s_World.CreateBody(A(c.transform.position), c.transform.eulerAngles.z * Mathf.Deg2Rad, BodyType.Static);
                s_Placed[body] = c.transform.position;
            }
            Shape shape = c.CreateShape();
            if (shape == null)
            {
                if (body.BodyType == BodyType.Static)
                {
                    Remove(body);
                }
                return;
            }
            Fixture f = body.CreateFixture(shape);
            f.Tag = c;
            f.IsSensor = c.isTrigger;
            f.Friction = c.sharedMaterial != null ? c.sharedMaterial.friction : 0.4f;
            f.Restitution = c.sharedMaterial != null ? c.sharedMaterial.bounciness : 0f;
            s_Fixtures[c] = f;
            s_Shapes[c] = c.ShapeKey();
            if (rb != null && body.Mass > 0f)
            {
                // Unity gives a body the mass set on it, whatever its colliders' areas.
                f.Shape.Density *= rb.mass / body.Mass;
                body.ResetMassData();
            }
        }

        static void RemoveFixture(Collider2D c)
        {
            Fixture f = s_Fixtures[c];
            s_Fixtures.Remove(c);
            s_Shapes.Remove(c);
            if (f.Body.BodyType == BodyType.Static)
            {
                Remove(f.Body);
            }
            else if (f.Body.World != null)
            {
                f.Body.Remove(f);
            }
        }

        static void Remove(Body body)
        {
            s_Placed.Remove(body);
            if (body.World != null)
            {
                s_World.Remove(body);
            }
        }

        static bool Began(Contact contact)
        {
            Collider2D a = contact.FixtureA.Tag as Collider2D;
            Collider2D b = contact.FixtureB.Tag as Collider2D;
            if (a == null || b == null)
            {
                return true;
            }
            AVector2 normal;
            FixedArray2<AVector2> points;
            contact.GetWorldManifold(out normal, out points);
            ContactPoint2D[] contacts = new ContactPoint2D[contact.Manifold.PointCount];
            for (int i = 0; i < contacts.Length; i++)
            {
                contacts[i].point = U(points[i]);
                contacts[i].normal = U(normal);
            }
            Vector2 relative = U(contact.FixtureB.Body.LinearVelocity) - U(contact.FixtureA.Body.LinearVelocity);
            s_Began.Add((a, b, relative, contacts));
            return true;
        }

        // One fixed step: forces in, the package's step, positions and velocities out, then messages.
        internal static void Step(float dt)
        {
            if (!Sync())
            {
                return;
            }
            foreach (KeyValuePair<Rigidbody2D, Body> kv in s_Bodies)
            {
                Rigidbody2D rb = kv.Key;
                Body body = kv.Value;
                // A body at rest sleeps, as in Unity, until a force, a torque or a contact wakes it.
                Vector2 force = rb.pendingForce;
                ConstantForce2D wind = rb.GetComponent<ConstantForce2D>();
                if (wind != null && wind.enabled && body.Awake)
                {
                    force += wind.force;
                }
                if (force != Vector2.zero)
                {
                    body.ApplyForce(A(force));
                }
                if (rb.pendingTorque != 0f)
                {
                    body.ApplyTorque(rb.pendingTorque);
                }
                if (body.Awake)
                {
                    body.ApplyForce(A(Gravity * (rb.gravityScale * body.Mass)));
                }
                rb.pendingForce = Vector2.zero;
                rb.pendingTorque = 0f;
            }
            s_World.Step(dt);
            foreach (KeyValuePair<Rigidbody2D, Body> kv in s_Bodies)
            {
                Rigidbody2D rb = kv.Key;
                Body body = kv.Value;
                Transform t = rb.transform;
                t.position = new Vector3(body.Position.X, body.Position.Y, t.position.z);
                rb.rotation = body.Rotation * Mathf.Rad2Deg;
                s_Placed[body] = t.position;
                rb.velocity = U(body.LinearVelocity);
                rb.angularVelocity = body.AngularVelocity * Mathf.Rad2Deg;
            }
            List<(Collider2D, Collider2D, Vector2, ContactPoint2D[])> began = new List<(Collider2D, Collider2D, Vector2, ContactPoint2D[])>(s_Began);
            s_Began.Clear();
            foreach ((Collider2D a, Collider2D b, Vector2 relative, ContactPoint2D[] contacts) in began)
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Messages.SendToGameObject(a.gameObject, "OnTriggerEnter2D", true, b);
                    Messages.SendToGameObject(b.gameObject, "OnTriggerEnter2D", true, a);
                }
                else
                {
                    Messages.SendToGameObject(a.gameObject, "OnCollisionEnter2D", true, new Collision2D(b, relative, contacts));
                    Messages.SendToGameObject(b.gameObject, "OnCollisionEnter2D", true, new Collision2D(a, relative * -1f, contacts));
                }
            }
        }

        // The nearest collider in the mask along the segment, as Unity's Physics2D.Raycast gives it.
        internal static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D hit = default(RaycastHit2D);
            Sync(true);
            Vector2 dir = direction.normalized;
            float length = float.IsInfinity(distance) ? 1e5f : distance;
            if (length <= 0f || dir.sqrMagnitude <= 0f)
            {
                return hit;
            }
            s_World.RayCast((Fixture f, AVector2 point, AVector2 normal, float fraction) =>
            {
                Collider2D c = f.Tag as Collider2D;
                if (c == null || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    return -1f;
                }
                hit = Physics2D.Hit(origin, dir, fraction * length, U(point), U(normal));
                hit.m_Collider = c;
                return fraction;
            }, A(origin), A(origin + dir * length));
            return hit;
        }
    }
}
