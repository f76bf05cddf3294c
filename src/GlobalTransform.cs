/*
 * Keeps a singleton whose TransformPoint returns positions unchanged, so callers' world
 * coordinates pass through as they are. SetTargetPosition moves target to the given position
 * offset by this object's position.
 */
using UnityEngine;

public class GlobalTransform : MonoBehaviour
{
    public Transform target;

    public static GlobalTransform instance;
    public float increment = 100;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        
    }

    public static Vector3 TransformPoint(Vector3 position)
    {
        return position;
    }

    public static void SetTargetPosition(Vector3 position)
    {
       instance.target.position = position + instance.transform.position;
    }

    public Vector3 RoundVector(Vector3 pos)
    {
        return new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
    }
}
