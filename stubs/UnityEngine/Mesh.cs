// Stand-in for the Unity engine (UnityEngine): Mesh and MeshFilter, keeping their data like Unity (getters return copies).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal Vector3[] verts = new Vector3[0];
        internal readonly List<int[]> submeshes = new List<int[]> { new int[0] };
        internal int version;
        Vector3[] norms = new Vector3[0];
        Color[] cols = new Color[0];
        readonly Dictionary<int, List<Vector2>> uvs = new Dictionary<int, List<Vector2>>();

        public Vector3[] vertices => (Vector3[])verts.Clone();
        public Vector3[] normals => (Vector3[])norms.Clone();
        // Empty until SetColors.
        public Color[] colors => (Color[])cols.Clone();

        // All submeshes, one after the other.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in submeshes) all.AddRange(s);
                return all.ToArray();
            }
        }

        public int[] GetTriangles(int submesh) => (int[])submeshes[submesh].Clone();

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
    }

    public sealed class MeshFilter : Component
    {
        Mesh assigned;

        // The mesh assigned here, used as it is, or else a new mesh made at the first read; the same object on
        // every read.
        public Mesh mesh { get => assigned ??= new Mesh(); set => assigned = value; }
    }
}
