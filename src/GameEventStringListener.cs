/*
 * Declares StringEvent, a serializable UnityEvent with a string argument, so it can be edited in
 * the inspector. Also declares a listener that, while enabled, passes each string raised by its
 * GameEventStringSO on to that response.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class StringEvent : UnityEvent<string> { }

public class GameEventStringListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventStringSO Event;
    [Tooltip("Response to invoke when Event is raised.")]
    public StringEvent Response;

    private void OnEnable() => Event.RegisterListener(this);

    private void OnDisable() => Event.UnregisterListener(this);

    public void OnEventRaised(string cad) => Response.Invoke(cad);
}
