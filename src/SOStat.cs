/*
 * An asset that tracks a named amount against a maximum, with a defense value that reduces damage.
 * Reaching the maximum sets maxReached, and reaching zero or below sets ceroReached.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "SOStat", menuName = "SO/Stat")]
public class SOStat : ScriptableObject
{
    [SerializeField] public float maxAmount;
    [SerializeField] public float currentAmount;
    [SerializeField] public float defenseAmount;
    [SerializeField] public string StatName;
    [SerializeField] public  bool maxReached;
    [SerializeField] public  bool ceroReached;


    public void IncreasAmount(float Amount)
    {
        // The amount is capped at maxAmount. For example, with a max of 100, a current value of 95
        // and an increase of 10, the result is 100 and maxReached is set.
        if (currentAmount + Amount > maxAmount)
        {
            currentAmount = maxAmount;
            Reached();
        }
        else
        {
            currentAmount += Amount;        
        }
    }
    private void Reached()
    {
        maxReached = true;
    }
    private void Exausted()
    {
        ceroReached = true;
    }
    public void ReduceAmount(float amount)
    {
        // Defense is subtracted before the reduction is applied. For example, an amount of 10 with
        // a defense of 3 lowers currentAmount by 7. The result is clamped to 0.
        amount -= defenseAmount;
        currentAmount -= amount;
        if (currentAmount <= 0)
        {
            currentAmount = 0;
            Exausted();
        }
    }
    /// <summary>
    /// Skips defenseAmount entirely. Unlike ReduceAmount, it leaves a value below zero as it is
    /// while still setting ceroReached.
    /// </summary>
    public void DirectReduceAmount(float amount)
    {
        currentAmount -= amount;
        if (currentAmount <= 0)
        {
            Exausted();
        }
    }
}
