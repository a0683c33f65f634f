/*
 * A cooldown asset. SetTimeStamp records the moment the cooldown ends, and CheckTime reports
 * whether that moment has passed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SOCooldown", menuName = "SO/Cooldown")]
public class SOCooldown : ScriptableObject
{
    [SerializeField] private float CooldownTime;
    [SerializeField] private float TimeStamp;

    public void Initialize()
    {
        TimeStamp = 0;
    }

    public void SetTimeStamp()
    {
        // With a CooldownTime of 2 and a current Time.time of 10, the stamp becomes 12.
        TimeStamp = Time.time + CooldownTime;
    }

    public float GetTimeStamp()
    {
        return TimeStamp;
    }

    public float GetCooldownTime()
    {
        return CooldownTime;
    }

    public bool CheckTime()
    {
        // The check is strict, so it stays false until Time.time is above the stamp. After
        // Initialize, any time above 0 passes.
        if (Time.time > TimeStamp)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
