/*
 * Declares VectBoolByteEvent, an inspector-editable UnityEvent that takes a Vector3, a bool and a
 * byte. Also declares a listener that stays registered with its GameEventVectBoolByteSO while
 * enabled and passes those three values to Response.
 */
using UnityEngine;

[System.Serializable]
public class VectBoolByteEvent : UnityEngine.Events.UnityEvent<Vector3, bool, byte> { }

public class GameEventVectBoolByteListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventVectBoolByteSO Event;
    [Tooltip("Response to invoke when Event is raised.")]
    public VectBoolByteEvent Response;

    private void OnEnable() => Event.RegisterListener(this);

    private void OnDisable() => Event.UnregisterListener(this);

    public void OnEventRaised(Vector3 vect, bool state, byte b) => Response.Invoke(vect, state, b);

}
