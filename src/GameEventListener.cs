/*
 * The listener for events with no arguments. While enabled, it stays registered with a GameEventSO
 * and invokes its UnityEvent Response each time that event is raised.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class GameEventListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventSO Event;

    [Tooltip("Response to invoke when Event is raised.")]
    public UnityEvent Response;

    private void OnEnable()
    {
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised()
    {
        Response.Invoke();
    }
}
