using ExcelDataReader;
using TMPro;
using UnityEngine;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

/// <summary>
/// Message pop-up; turning it on raises OffCargaScreen to hide the loading screen.
/// </summary>
public class ModalHandler : MonoBehaviour
{
    [SerializeField]
    private TMP_Text OutText;

    public GameEventSO OffCargaScreen;

    private void OnEnable()
    {
        OffCargaScreen.Raise();

        Debug.Log("Modal Activada");
    }

    public void UpdateOutText(string mesanje)
    {
        OutText.text = mesanje;
    }

    /// <summary>
    /// Enter closes the pop-up; any other script polling Return in the same frame still receives
    /// that key press.
    /// </summary>
    private void Update()
    {
        // Detectar si se apriora enter para cerrar el modal
        if (Input.GetKeyDown(KeyCode.Return))
        {
            // Acción a realizar cuando presiona Enter
            this.gameObject.SetActive(false);
        }
    }

}
