/*
 * Event asset holding a runtime list of listeners; Raise passes an int and a byte to each of them.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Events/EventIntByte")]

//This is based upon the tutorials found at:
//https://unity.com/how-to/architect-game-code-scriptable-objects


public class GameEventIntByteSO : ScriptableObject
{
    public virtual void Raise(int num, byte _event)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnEventRaised(num, _event);
    }

    /// <summary>
    /// No duplicate check: registering twice means two calls per raise, and Remove drops one entry.
    /// </summary>
    public virtual void RegisterListener(GameEventIntByteListener listener) { listeners.Add(listener); }

    public virtual void UnregisterListener(GameEventIntByteListener listener) { listeners.Remove(listener); }

    private List<GameEventIntByteListener> listeners = new List<GameEventIntByteListener>();
}
