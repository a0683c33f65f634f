using UnityEngine;
using UnityEngine.Events;


//This is based upon the tutorials found at:
//https://unity.com/how-to/architect-game-code-scriptable-objects

[System.Serializable]
public class IntByteEvent : UnityEvent<int, byte > { }
