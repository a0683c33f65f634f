/*
 * An event asset that carries a Vector3, a bool and a byte. Raise forwards all three values
 * unchanged to every GameEventVectBoolByteListener registered here.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Events/EventVectBoolByte")]
public class GameEventVectBoolByteSO : ScriptableObject
{
    private List<GameEventVectBoolByteListener> listeners =
    new List<GameEventVectBoolByteListener>();

    public virtual void Raise(Vector3 vect, bool state, byte b)
    {
        // The loop runs backward so that a listener can unregister itself mid-raise without any
        // later one being skipped.
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnEventRaised(vect, state, b);
    }
    /// <summary>
    /// There is no duplicate check, so registering twice gives two calls per Raise.
    /// </summary>
    public virtual void RegisterListener(GameEventVectBoolByteListener listener) => listeners.Add(listener);

    public virtual void UnregisterListener(GameEventVectBoolByteListener listener) => listeners.Remove(listener);
}
