/*
 * Event asset holding a runtime list of listeners; Raise passes three ints and a byte to each of
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Events/EventIntIntIntByte")]

//This is based upon the tutorials found at:
//https://unity.com/how-to/architect-game-code-scriptable-objects


public class GameEventIntIntIntByteSO : ScriptableObject
{
    public virtual void Raise(int num1, int num2, int num3, byte _event)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnEventRaised(num1, num2, num3, _event);
    }

    public virtual void RegisterListener(GameEventIntIntIntByteListener listener) { listeners.Add(listener); }

    public virtual void UnregisterListener(GameEventIntIntIntByteListener listener) { listeners.Remove(listener); }

    /// <summary>
    /// Private and not serialized, so listeners are never saved into the asset; they only join
    /// through RegisterListener.
    /// </summary>
    private List<GameEventIntIntIntByteListener> listeners = new List<GameEventIntIntIntByteListener>();
}
