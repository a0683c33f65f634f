/*
 * An asset that holds one string, read and written through a getter and a setter.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SOString ", menuName = "SO/String ")]
public class SOString : ScriptableObject
{
    [SerializeField] private string soString;
    public void SetString(string cad)
    {
        soString = cad;
    }
    public string GetString()
    {
        return soString;
    }
}
