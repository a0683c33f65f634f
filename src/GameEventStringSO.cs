/*
 * An event asset that carries one string. Raise hands the string to every GameEventStringListener
 * registered here.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Events/EventString")]
public class GameEventStringSO : ScriptableObject
{
    private List<GameEventStringListener> listeners =
    new List<GameEventStringListener>();

    public virtual void Raise(string cad)
    {
        // The loop runs backward, so a listener can unregister itself during the call without
        // shifting the listeners still waiting.
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnEventRaised(cad);
    }

    /// <summary>
    /// Nothing prevents duplicates, so a listener added twice is called twice per Raise.
    /// </summary>
    public virtual void RegisterListener(GameEventStringListener listener) => listeners.Add(listener);

    public virtual void UnregisterListener(GameEventStringListener listener) => listeners.Remove(listener);
}
