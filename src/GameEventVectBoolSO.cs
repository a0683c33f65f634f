/*
 * An event asset that carries a Vector3 and a bool. Raise passes both values to every
 * GameEventVectBoolListener registered here.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Events/EventVectBool")]
public class GameEventVectBoolSO : ScriptableObject
{
    private List<GameEventVectBoolListener> listeners =
    new List<GameEventVectBoolListener>();

    public virtual void Raise(Vector3 vect, bool state)
    {
        // The loop runs backward so that a listener can remove itself while responding without
        // shifting the listeners not yet called.
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnEventRaised(vect, state);
    }
    /// <summary>
    /// Duplicates are not filtered, so a listener added twice receives each raise twice.
    /// </summary>
    public virtual void RegisterListener(GameEventVectBoolListener listener) => listeners.Add(listener);

    public virtual void UnregisterListener(GameEventVectBoolListener listener) => listeners.Remove(listener);
}
