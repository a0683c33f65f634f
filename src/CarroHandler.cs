using TMPro;
using UnityEngine;

public class CarroHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;

    public Color oddColor; // Color for odd indices
    /// <summary>
    /// Counterpart to oddColor, used for even indices.
    /// </summary>
    public Color evenColor;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
