/*
 * Manages top-level panels: OnEnable hides every window in Ventanas, then Start shows LoginPanel,
 * because Unity runs OnEnable before Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIManager : MonoBehaviour
{
    [Header("Ventanas")]
    [Space]
    [SerializeField] GameObject[] Ventanas;
    public GameObject LoginPanel;
    
    private void OnEnable()
    {
        CerrarVentanas();
    }
    public void CerrarVentanas()
    {
        foreach (var ventana in Ventanas)
        {
            ventana.SetActive(false);
        }
    }

    private void Start()
    {
        LoginPanel.SetActive(true);
    }
    /// <summary>
    /// SetAsLastSibling moves the object to the end of its parent's children, which draws it above
    /// its UI siblings; null is ignored.
    /// </summary>
    public void BringToFront(GameObject objectToMove)
    {
        if (objectToMove != null)
        {
            objectToMove.transform.SetAsLastSibling();
        }
    }

    public void CerrarAplicacion()
    {   
        Application.Quit();
    }
}
