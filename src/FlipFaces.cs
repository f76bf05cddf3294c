using UnityEngine;

public class FlipFaces : MonoBehaviour
{
    public MeshFilter filter;

    void Awake()
    {
        Flip();
    }

    /// <summary>
    /// Swapping the first two indices of each triangle reverses its winding, so faces point the
    /// other way. Each submesh keeps its own triangles.
    /// </summary>
    public void Flip()
    {
        // filter.mesh gives this renderer its own copy, so shared mesh assets stay unchanged.
        Mesh mesh = filter.mesh;
        for (int s = 0; s < mesh.subMeshCount; s++)
        {
            int[] triangles = mesh.GetTriangles(s);
            for (int i = 0; i < triangles.Length; i += 3)
            {
                int temp = triangles[i + 0];
                triangles[i + 0] = triangles[i + 1];
                triangles[i + 1] = temp;
            }
            mesh.SetTriangles(triangles, s);
        }
        mesh.RecalculateNormals();
    }
}
