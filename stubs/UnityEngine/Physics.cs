// Stand-in for the Unity engine (UnityEngine): minimal physics, rigidbodies falling onto the surfaces of mesh colliders.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        // A body's origin is its bottom. A surface up to this far above it still holds it (as a body's shape would
        // be pushed out), so it walks up slopes; within touch of a surface it counts as resting on it.
        const float climb = 0.5f, touch = 1e-4f;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Reused by each step.
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly List<MeshCollider> colliders = new List<MeshCollider>();
        static readonly List<(Rigidbody, Collision)> hits = new List<(Rigidbody, Collision)>();

        // One fixed step: each active Rigidbody moves by its velocity under gravity; one that would pass through
        // the surface of an active MeshCollider below it stops there, loses its downward speed, and its object
        // and active children get OnCollisionStay with the contact.
        internal static void Simulate(float dt)
        {
            bodies.Clear();
            colliders.Clear();
            hits.Clear();
            foreach (GameObject go in Loop.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c is Rigidbody rb) bodies.Add(rb);
                    else if (c is MeshCollider mc && !(mc.sharedMesh is null)) colliders.Add(mc);
                }
            }

            foreach (Rigidbody body in bodies)
            {
                Vector3 v = body.velocity + gravity * dt;
                Vector3 from = body.transform.position;
                Vector3 to = from + v * dt;
                float ground = float.NegativeInfinity;
                foreach (MeshCollider mc in colliders)
                    if (!IsInside(mc.transform, body.transform)) mc.Surface(to.x, to.z, from.y + climb, ref ground);
                if (to.y <= ground + touch)
                {
                    if (to.y < ground) to.y = ground;
                    if (v.y < 0f) v.y = 0f;
                    hits.Add((body, new Collision(new ContactPoint(new Vector3(to.x, ground, to.z)))));
                }
                body.velocity = v;
                body.transform.position = to;
            }

            foreach ((Rigidbody body, Collision collision) in hits)
                if (!body.destroyed) Deliver(body.transform, collision);
        }

        static bool IsInside(Transform t, Transform root)
        {
            for (; !(t is null); t = t.parentRef)
                if (ReferenceEquals(t, root)) return true;
            return false;
        }

        static void Deliver(Transform t, Collision collision)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Loop.Send(mb, "OnCollisionStay", collision);
            foreach (Transform child in t.children.ToArray()) Deliver(child, collision);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public class Collider : Component { }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        // World-space vertices, rebuilt when the mesh or the transform changes (the images of the origin and the
        // unit axes fix the whole transform).
        Mesh builtMesh;
        int builtVersion;
        Vector3[] world = new Vector3[0];
        readonly Vector3[] frame = new Vector3[4];
        float minX, maxX, minZ, maxZ;

        // Raises ground to the highest point of this mesh's surface at (x, z) that is not above maxY.
        internal void Surface(float x, float z, float maxY, ref float ground)
        {
            Build();
            if (x < minX || x > maxX || z < minZ || z > maxZ) return;
            foreach (int[] tris in sharedMesh.submeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    if (tris[i] >= world.Length || tris[i + 1] >= world.Length || tris[i + 2] >= world.Length) continue;
                    Vector3 a = world[tris[i]], b = world[tris[i + 1]], c = world[tris[i + 2]];
                    float d = (b.z - c.z) * (a.x - c.x) + (c.x - b.x) * (a.z - c.z);
                    if (d > -1e-12f && d < 1e-12f) continue;
                    float l1 = ((b.z - c.z) * (x - c.x) + (c.x - b.x) * (z - c.z)) / d;
                    float l2 = ((c.z - a.z) * (x - c.x) + (a.x - c.x) * (z - c.z)) / d;
                    float l3 = 1f - l1 - l2;
                    const float e = -1e-5f;
                    if (l1 < e || l2 < e || l3 < e) continue;
                    float h = l1 * a.y + l2 * b.y + l3 * c.y;
                    if (h > maxY || h <= ground) continue;
                    ground = h;
                }
        }

        void Build()
        {
            Transform t = transform;
            Vector3 o = t.TransformPoint(Vector3.zero);
            Vector3 ax = t.TransformPoint(Vector3.right) - o, ay = t.TransformPoint(Vector3.up) - o, az = t.TransformPoint(Vector3.forward) - o;
            if (ReferenceEquals(builtMesh, sharedMesh) && builtVersion == sharedMesh.version && Same(frame[0], o) && Same(frame[1], ax) && Same(frame[2], ay) && Same(frame[3], az)) return;
            builtMesh = sharedMesh;
            builtVersion = sharedMesh.version;
            frame[0] = o; frame[1] = ax; frame[2] = ay; frame[3] = az;
            Vector3[] local = sharedMesh.verts;
            world = new Vector3[local.Length];
            minX = minZ = float.PositiveInfinity;
            maxX = maxZ = float.NegativeInfinity;
            for (int i = 0; i < local.Length; i++)
            {
                Vector3 p = local[i];
                Vector3 w = o + ax * p.x + ay * p.y + az * p.z;
                world[i] = w;
                if (w.x < minX) minX = w.x;
                if (w.x > maxX) maxX = w.x;
                if (w.z < minZ) minZ = w.z;
                if (w.z > maxZ) maxZ = w.z;
            }
        }

        static bool Same(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public class Collision
    {
        readonly ContactPoint[] contacts;

        internal Collision(params ContactPoint[] contacts) { this.contacts = contacts; }

        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point) { this.point = point; }

        public Vector3 point { get; }
    }

    public class PhysicMaterial : Object
    {
        public float staticFriction { get; set; } = 0.6f;
    }
}
