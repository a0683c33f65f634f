/*
 * Relays two ints and a Vector3 raised on a shared event asset to the inspector-wired Response
 * while enabled.
 */
using UnityEngine;

//This is based upon the tutorials found at:
//https://unity.com/how-to/architect-game-code-scriptable-objects

public class GameEventIntIntVectListener : MonoBehaviour
{
    [Tooltip("Event to register with.")]
    public GameEventIntIntVectSO Event;

    [Tooltip("Response to invoke when Event is raised.")]
    public IntIntVectEvent Response;

    private void OnEnable()
    {
        // Pairs with OnDisable so only enabled components sit on the asset's listener list.
        Event.RegisterListener(this);
    }

    private void OnDisable()
    {
        Event.UnregisterListener(this);
    }

    public void OnEventRaised(int num1, int num2, Vector3 vect)
    {
        Response.Invoke(num1, num2, vect);
    }
}
