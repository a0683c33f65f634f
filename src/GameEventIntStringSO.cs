/*
 * An event asset that carries an int and a string. Listeners join through RegisterListener, and
 * each Raise calls OnEventRaised on every registered listener.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Events/EventIntString")]
public class GameEventIntStringSO : ScriptableObject
{
    private List<GameEventIntStringListener> listeners =
    new List<GameEventIntStringListener>();

    public virtual void Raise(int num, string cad)
    {
        // The loop runs backward so that a listener can unregister itself during its response
        // without shifting the listeners that have not been called yet.
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnEventRaised(num, cad);
    }

    /// <summary>
    /// There is no duplicate check, so a listener registered twice is called twice per Raise, and
    /// List.Remove takes out only one of the entries.
    /// </summary>
    public virtual void RegisterListener(GameEventIntStringListener listener) => listeners.Add(listener);

    public virtual void UnregisterListener(GameEventIntStringListener listener) => listeners.Remove(listener);
}
