/*
 * Relays an int and a byte raised on a shared event asset to the inspector-wired Response while
 * enabled.
 */
using UnityEngine;

//This is based upon the tutorials found at:
//https://unity.com/how-to/architect-game-code-scriptable-objects

public class GameEventIntByteListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventIntByteSO Event;

    [Tooltip("Response to invoke when Event is raised.")]
    public IntByteEvent Response;

    private void OnEnable()
    {
        // Event must be set before the component is enabled.
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(int num1, byte _event)
    {
        Response.Invoke(num1, _event);
    }
}
