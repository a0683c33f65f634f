/*
 * Declares VectBoolEvent, an inspector-editable UnityEvent that takes a Vector3 and a bool. Also
 * declares a listener that stays registered with its GameEventVectBoolSO while enabled and passes
 * that pair to Response.
 */
using UnityEngine;

[System.Serializable]
public class VectBoolEvent : UnityEngine.Events.UnityEvent<Vector3, bool> { }

public class GameEventVectBoolListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventVectBoolSO Event;
    [Tooltip("Response to invoke when Event is raised.")]
    public VectBoolEvent Response;

    private void OnEnable() => Event.RegisterListener(this);

    private void OnDisable() => Event.UnregisterListener(this);

    public void OnEventRaised(Vector3 vect, bool state) => Response.Invoke(vect, state);

}
