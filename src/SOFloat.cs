/*
 * An asset that holds a shared float. It can be set directly or changed by adding or subtracting
 * an amount.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "SOFloat", menuName = "SO/Float")]
public class SOFloat : ScriptableObject
{
    [SerializeField] private float Value;
    public void SetFloat(float num)
    {
        Value = num;
    }
    public void Subtract(float num)
    {
        Value -= num;
    }
    public void Add(float num)
    {
        Value += num;
    }
    public float GetFloat()
    {
        return Value;
    }
}
