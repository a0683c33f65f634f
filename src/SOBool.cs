/*
 * An asset that holds a single shared boolean, with a setter and a getter.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "SOBool", menuName = "SO/Bool")]
public class SOBool : ScriptableObject
{
    [SerializeField] public bool Value;
    public void SetBool(bool _bool)
    {
        Value = _bool;
    }
    public bool GetState()
    {
        return Value;
    }
}
