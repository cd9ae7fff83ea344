// Stand-in for Unity's engine (UnityEngine): Rigidbody, colliders, Collision, Physics. No dynamics: contacts only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    /// <summary>Holds its settings; forces move nothing. position and rotation are the transform's.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius,
            float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
        }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        private bool _enabled = true;

        /// <summary>
        /// Contacts are found by Physics.Step through Engine.beforeUpdate, not on Unity's fixed
        /// physics timestep.
        /// </summary>
        static Collider() => Engine.beforeUpdate += Physics.Step;

        public Collider() => all.Add(this);

        public bool enabled { get => _enabled; set => _enabled = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World-space box.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        public override Bounds bounds => Geo.ToWorld(transform, new Bounds(center, size));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        /// <summary>Without a sharedMesh it uses the MeshFilter's, as Unity fills it in when the collider is added.</summary>
        public override Bounds bounds
        {
            get
            {
                var m = sharedMesh;
                if (m == null)
                {
                    var filter = GetComponent<MeshFilter>();
                    m = filter != null ? filter.sharedMesh : null;
                }
                return m != null ? Geo.ToWorld(transform, m.bounds) : base.bounds;
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Collider thisCollider, otherCollider;
    }

    /// <summary>What one side of a contact is told about the other side.</summary>
    public class Collision
    {
        public Collision(Collider collider, ContactPoint[] contacts)
        {
            this.collider = collider;
            this.contacts = contacts;
        }

        public Collider collider { get; }
        public ContactPoint[] contacts { get; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// Each frame: an enabled collider of a non-kinematic body whose world box newly overlaps another enabled
        /// collider (not of the same body) sends OnCollisionEnter to both objects (and their bodies' objects).
        /// </summary>
        internal static void Step()
        {
            Collider.all.RemoveAll(c => c == null);
            var live = Collider.all.FindAll(c => c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy);
            var bodies = live.ConvertAll(c => c.attachedRigidbody);
            var boxes = live.ConvertAll(c => c.bounds);
            var now = new HashSet<(Collider, Collider)>();
            var hits = new List<(Collider, Collider, Vector3)>();
            for (int i = 0; i < live.Count; i++)
            {
                if (bodies[i] == null || bodies[i].isKinematic)
                {
                    continue;
                }
                for (int j = 0; j < live.Count; j++)
                {
                    Vector3 lo = Vector3.Max(boxes[i].min, boxes[j].min), hi = Vector3.Min(boxes[i].max, boxes[j].max);
                    if (i == j || ReferenceEquals(bodies[i], bodies[j]) || lo.x > hi.x || lo.y > hi.y || lo.z > hi.z
                        || now.Contains((live[j], live[i])) || !now.Add((live[i], live[j])))
                    {
                        continue;
                    }
                    // Only OnCollisionEnter is ever sent. Pairs that keep overlapping or that
                    // separate send nothing, unlike Unity's OnCollisionStay and OnCollisionExit.
                    if (!_touching.Contains((live[i], live[j])) && !_touching.Contains((live[j], live[i])))
                    {
                        // Unity computes contact points on the surfaces; here the point is the
                        // spot in the overlap box nearest the first collider's box centre. For
                        // example, a size-2 box at the origin overlapping a box whose x runs from
                        // 0.5 to 3 gives lo=(0.5,-1,-1) and hi=(1,1,1), so the point is (0.5,0,0).
                        hits.Add((live[i], live[j], Vector3.Max(lo, Vector3.Min(hi, boxes[i].center))));
                    }
                }
            }
            _touching = now;
            foreach (var (a, b, point) in hits)
            {
                Send(a, b, point);
                Send(b, a, point);
            }
        }

        private static void Send(Collider self, Collider other, Vector3 point)
        {
            var contact = new ContactPoint { point = point, thisCollider = self, otherCollider = other };
            var collision = new Collision(other, new[] { contact });
            Engine.SendMessage(self.gameObject, "OnCollisionEnter", collision);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
            {
                Engine.SendMessage(body.gameObject, "OnCollisionEnter", collision);
            }
        }
    }
}
