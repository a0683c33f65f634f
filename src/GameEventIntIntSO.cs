/*
 * Event asset holding a runtime list of listeners; Raise passes two ints to each of them.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Events/EventIntInt")]

//This is based upon the tutorials found at:
//https://unity.com/how-to/architect-game-code-scriptable-objects


public class GameEventIntIntSO : ScriptableObject
{
    public virtual void Raise(int num1, int num2)
    {
        // Backward order: with listeners A then B registered, B is called first, and removing
        // either mid-raise skips no one.
        for (int i = listeners.Count - 1; i >= 0; i--)
            listeners[i].OnEventRaised(num1, num2);
    }

    public virtual void RegisterListener(GameEventIntIntListener listener) { listeners.Add(listener); }

    public virtual void UnregisterListener(GameEventIntIntListener listener) { listeners.Remove(listener); }

    private List<GameEventIntIntListener> listeners = new List<GameEventIntIntListener>();
}
