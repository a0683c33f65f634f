using UnityEngine;

/// <summary>
/// Empty component with no behavior.
/// </summary>
public class DescuentosServiciosHandler : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
