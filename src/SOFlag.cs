/*
 * An asset that stores a boolean condition together with an integer id. Each value has its own
 * setter and getter.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "Flag", menuName = "SO/Flag")]
public class SOFlag : ScriptableObject
{
    [SerializeField] private bool isTrue;
    [SerializeField] private int Id;

    public void SetCondition(bool value)
    {
        isTrue = value;
    }
    public bool GetCondition()
    {
        return isTrue;
    }
    public void SetId(int value)
    {
        Id = value;
    }
    public int GetId()
    {
        return Id;
    }
}
