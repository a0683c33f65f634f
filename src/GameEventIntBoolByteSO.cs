/*
 * Event asset that keeps a runtime list of listeners and hands an int, bool and byte to each one
 * when raised.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Events/EventIntBoolByte")]

//This is based upon the tutorials found at:
//https://unity.com/how-to/architect-game-code-scriptable-objects


public class GameEventIntBoolByteSO : ScriptableObject
{
    public virtual void Raise(int num, bool state, byte _event)
    {
        // Walking backwards lets a listener unregister itself mid-raise without skipping the rest;
        // an empty list does nothing.
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnEventRaised(num, state, _event);
    }

    public virtual void RegisterListener(GameEventIntBoolByteListener listener) { listeners.Add(listener); }

    public virtual void UnregisterListener(GameEventIntBoolByteListener listener) { listeners.Remove(listener); }

    private List<GameEventIntBoolByteListener> listeners = new List<GameEventIntBoolByteListener>();
}
