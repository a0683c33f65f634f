/*
 * An asset that pairs an integer item id with an on/off state. The id and state can be set one at
 * a time, both at once, or copied from another QuestFlagSO.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "QF_", menuName = "SO/Flag/QuestItem", order = 1)]
public class QuestFlagSO : ScriptableObject
{
    [SerializeField] private int itemId;
    [SerializeField] private bool isActivate;

    public void Activate()
    {
        // Each call flips the state: true becomes false and false becomes true. It does not set
        // the state to true.
        isActivate = !isActivate;
    }
    public void SetIsActivate(bool value)
    {
        isActivate = value;
    }
    public void SetItemId(int value)
    {
        itemId = value;
    }

    /// <summary>
    /// Copies both values out of value, so value must not be null.
    /// </summary>
    public void SetQuestFlagObject(QuestFlagSO value)
    {
        isActivate = value.isActivate;
        itemId = value.itemId;
    }
    public void SetQuestFlag(int key, bool isactivated)
    {
        itemId = key;
        isActivate = isactivated;
    }
    public bool GetCondition()
    {
        return isActivate;
    }
    public int GetId()
    {
        return itemId;
    }
    /// <summary>
    /// Returns this same asset, not a copy.
    /// </summary>
    public QuestFlagSO GetQuestFlag()
    {
        return this;
    }
}
