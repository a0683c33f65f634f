/*
 * Logs a warning naming the GameObject whenever this component is enabled or disabled.
 */
using UnityEngine;

public class EnablerChecker : MonoBehaviour
{
    private void OnEnable()
    {
        Debug.LogWarning("AM ENABLE!" + gameObject.name);
    }

    private void OnDisable()
    {
        Debug.LogWarning("AM DISABLE!" + gameObject.name);
    }
}
