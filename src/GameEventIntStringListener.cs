/*
 * Connects a GameEventIntStringSO asset to the Response set in the inspector. It stays registered
 * while the component is enabled and passes each raised int and string pair on to Response.
 */
using UnityEngine;

public class GameEventIntStringListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventIntStringSO Event;
    [Tooltip("Response to invoke when Event is raised.")]
    public IntStringEvent Response;

    private void OnEnable() => Event.RegisterListener(this);

    private void OnDisable() => Event.UnregisterListener(this);

    public void OnEventRaised(int num, string cad) => Response.Invoke(num, cad);
}
