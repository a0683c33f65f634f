/*
 * An asset that holds a reference to a scene Transform, so other objects can read the same
 * Transform through it.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "SOTransform", menuName = "SO/Transform")]
public class SOTransform : ScriptableObject
{
    [SerializeField] public Transform Value;
    public Transform GetTransform()
    {
        return Value;
    }
    public void SetTransform(Transform tf)
    {
        Value = tf;
    }
}
