/*
 * Fills a searchable dropdown from DataManager.Instance.cajasConsultadas each time it is enabled.
 * CambiarCaja assigns the chosen caja and raises CambioDeCajaExitoso, or shows a warning through
 * Modal when nothing is selected.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CambioDeCaja : MonoBehaviour
{
    [SerializeField]
    private DropdownControllerWithSearch CajasDropdown;
    [SerializeField]
    private GameEventSO CambioDeCajaExitoso;
    [SerializeField]
    TMP_Text OutText;
    public GameEventStringSO Modal;
    string warning;


    private void OnEnable() 
    {
        PopulateDropdownCajas();
        OutText.text = "";
    }

    public void PopulateDropdownCajas()
    {
        List<DropdownOption> options = new List<DropdownOption>();

        foreach (var caja in DataManager.Instance.cajasConsultadas) 
        {
            DropdownOption option = new DropdownOption(text: caja.NombreCaja, id: caja.Id);
            options.Add(option);
        }

        CajasDropdown.SetOptions(options);
    }

    private bool ValidarCambioDeCaja()
    {
        bool isValid = true;
        warning = "";

        // SelectedId is nullable; both null and -1 count as no selection.
        if (CajasDropdown.SelectedId == null || CajasDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una Caja para operar.";
            isValid = false;
        }

        return isValid;
    }

    public void CambiarCaja()
    {
        if (ValidarCambioDeCaja())
        {
            DataManager.Instance.AsignarCaja((int)CajasDropdown.SelectedId);
            CambioDeCajaExitoso.Raise();
        }
        else
        {
            // Replaces the last character with a period; the single message above already ends in
            // one, so the text stays the same.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
}
