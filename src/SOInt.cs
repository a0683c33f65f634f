/*
 * An asset that holds a shared int. It can be set, added to or subtracted from by any amount, or
 * stepped up or down by one.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "SOInt", menuName = "SO/Int")]
public class SOInt : ScriptableObject
{
    [SerializeField] private int Value;
    public void SetInt(int num)
    {
        Value = num;
    }
    public void Subtract(int num)
    {
        Value -= num;
    }
    public void Add(int num)
    {
        Value += num;
    }
    public void IncrementInt()
    {
        Value++;
    }
    public void ReduceInt()
    {
        Value--;
    }
    public int GetInt()
    {
        return Value;
    }
}
