/*
 * Sets a material's _Color and keeps the last colour in c, so callers can read it back.
 */
using UnityEngine;

public class MaterialControl : MonoBehaviour
{
    public Color c;

    public void SetColor(Color c)
    {
        this.c = c;
        mat.SetColor("_Color", c);
    }

    public Material mat;
}
