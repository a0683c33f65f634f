/*
 * An asset that holds a single public string field named Cargo.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "SOCargo", menuName = "SO/SOCargo")]
public class SOCargo : ScriptableObject
{
    [SerializeField] public string Cargo;
}
