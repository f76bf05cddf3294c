/*
 * Pairs a mesh filter with a collider that SetMesh fills with the same mesh, so collision follows
 * the rendered terrain. ChunkQuality ties one such mesh to its level index.
 */
using System;
using UnityEngine;

public class ChunkMesh : MonoBehaviour
{
    public MeshFilter meshFilter;
    public MeshCollider meshCollider;

    public void SetMesh(Mesh mesh)
    {
        meshFilter.mesh = mesh;
        meshCollider.sharedMesh = mesh;
    }
}

[Serializable]
public class ChunkQuality
{
    public ChunkMesh mesh;
    public int quality;

    public ChunkQuality(ChunkMesh mesh, int quality)
    {
        this.mesh = mesh;
        this.quality = quality;
    }
}
