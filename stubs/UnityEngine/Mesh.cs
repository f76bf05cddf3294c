// Stand-in for the Unity engine (UnityEngine): Mesh and MeshFilter, keeping their data like Unity (getters return copies).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal Vector3[] verts = new Vector3[0];
        internal List<int[]> submeshes = new List<int[]> { new int[0] };
        internal int version;
        Vector3[] norms = new Vector3[0];
        Color[] cols = new Color[0];
        readonly Dictionary<int, List<Vector2>> uvs = new Dictionary<int, List<Vector2>>();

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => SetVertices(value); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        // Empty until SetColors.
        public Color[] colors { get => (Color[])cols.Clone(); set => SetColors(value); }

        // All submeshes, one after the other; setting it makes a single submesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in submeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                submeshes = new List<int[]> { (int[])value.Clone() };
                version++;
            }
        }

        public int vertexCount => verts.Length;
        public int subMeshCount => submeshes.Count;
        public bool isReadable => true;

        public void SetVertices(Vector3[] inVertices)
        {
            verts = (Vector3[])inVertices.Clone();
            version++;
        }

        public void SetColors(Color[] inColors) => cols = (Color[])inColors.Clone();

        public void SetTriangles(int[] triangles, int submesh)
        {
            while (submeshes.Count <= submesh) submeshes.Add(new int[0]);
            submeshes[submesh] = (int[])triangles.Clone();
            version++;
        }

        public void SetUVs(int channel, List<Vector2> uvs) => this.uvs[channel] = new List<Vector2>(uvs);

        // Each vertex gets the normalised sum of its triangles' area-weighted normals (clockwise front faces).
        public void RecalculateNormals()
        {
            var sum = new Vector3[verts.Length];
            foreach (int[] s in submeshes)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 n = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]);
                    sum[s[i]] += n;
                    sum[s[i + 1]] += n;
                    sum[s[i + 2]] += n;
                }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            norms = sum;
        }

        internal Mesh Copy()
        {
            var m = new Mesh { name = name + " Instance", verts = verts, norms = norms, cols = cols, submeshes = new List<int[]>(submeshes) };
            foreach (KeyValuePair<int, List<Vector2>> uv in uvs) m.uvs[uv.Key] = new List<Vector2>(uv.Value);
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        bool own;

        public Mesh sharedMesh { get => shared; set { shared = value; own = false; } }

        // The filter's own instance: a copy of a shared mesh (or a new mesh) made at the first read, then the same
        // object on every read. A mesh assigned here is used as it is.
        public Mesh mesh
        {
            get
            {
                if (shared is null || shared.destroyed) { shared = new Mesh(); own = true; }
                else if (!own) { shared = shared.Copy(); own = true; }
                return shared;
            }
            set { shared = value; own = true; }
        }
    }
}
