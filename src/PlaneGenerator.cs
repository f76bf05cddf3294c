/*
 * Builds a flat grid mesh in the XZ plane, centred on the object's local origin, and assigns it to
 * meshFilter. This happens from Awake at 10 by 10 units when generateOnAwake is set, or whenever
 * GeneratePlane is called. Vertices are laid out row by row, one row per z step, and each grid
 * cell becomes two triangles.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaneGenerator : MonoBehaviour
{
    public MeshFilter meshFilter;
    public bool generateOnAwake;
    void Awake()
    {
        if(generateOnAwake)
        GeneratePlane(10,10);
    }
    public float pointsPerUnit=4;

    public void GeneratePlane (float width, float height)
    {
        // These are points per side, not cells: a width of 10 at 4 points per unit gives 40
        // points, so 39 gaps of 10/39 units each.
        Vector2Int dimension = new Vector2Int(Mathf.RoundToInt(pointsPerUnit * width),Mathf.RoundToInt(pointsPerUnit * height));
        Mesh mesh = new Mesh();
        Vector3[] vertices = new Vector3[dimension.x * dimension.y];
        List<Vector2> uvs = new List<Vector2>();
        for (int i = 0; i < dimension.y; i++)
        {
            for (int j = 0; j < dimension.x; j++)
            {
                vertices[j + dimension.x * i] = Vector3.right * (j * width / (dimension.x-1) - width/2) + Vector3.forward * (i * height / (dimension.y-1) - height/2);
                // U and V fall from 1 to 0 as the column and row indices grow.
                uvs.Add(new Vector2(1-(float)j / (dimension.x-1), 1-(float)i / (dimension.y-1)));
            }
        }

        int[] indices = new int [dimension.x * dimension.y* 6];

        int index = 0;
        for (int i = 0; i < dimension.y -1; i++)
        {
            for (int j = 0; j < dimension.x -1; j++)
            {
                // The cell's two triangles share the diagonal from point (i, j) to point (i+1,
                // j+1).
                indices[index] = dimension.x * i + j;
                indices[index+1] = dimension.x * (i+1) + j;
                indices[index + 2] = dimension.x * (i + 1) + 1 + j;
                indices[index+3] = dimension.x * (i + 1) + 1 + j;
                indices[index + 4] = dimension.x * i + 1 + j;
                indices[index + 5] = dimension.x * i + j ;
                index += 6;
            }
        }

        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(indices, 0);
        mesh.RecalculateNormals();

        meshFilter.mesh = mesh;
    }
}
