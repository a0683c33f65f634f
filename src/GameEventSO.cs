/*
 * An event asset with no arguments. GameEventListener instances register here, and Raise calls
 * each one's OnEventRaised.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Events/Event")]
public class GameEventSO : ScriptableObject
{
    private readonly List<GameEventListener> eventListeners = new List<GameEventListener>();


    public void Raise()
    {
        // The loop runs backward so that a listener can remove itself while responding and no
        // remaining listener is skipped.
        for (int i = eventListeners.Count - 1; i >= 0; i--)
            eventListeners[i].OnEventRaised();
    }
    public void RegisterListener(GameEventListener listener)
    {
        // The Contains guard keeps each listener in the list at most once, so every Raise reaches
        // it one time.
        if (!eventListeners.Contains(listener))
            eventListeners.Add(listener);
    }

    public void UnregisterListener(GameEventListener listener)
    {
        if (eventListeners.Contains(listener))
            eventListeners.Remove(listener);
    }
}
