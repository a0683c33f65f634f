/*
 * Drives a two-step choice: the plaza dropdown is filled from DataManager.Instance.Plazas on
 * enable, and each plaza selection refills the sucursal dropdown with that plaza's sucursales.
 * CambiarSucursal checks that a sucursal is chosen, then assigns it and raises
 * CambioDeSucursalExitoso, or shows the warning through Modal.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CambioDeSucursal : MonoBehaviour
{
    [SerializeField]
    private DropdownControllerWithSearch SucursalDropdown;
    [SerializeField]
    private DropdownControllerWithSearch PlazasDropdown;
    [SerializeField]
    private GameEventSO CambioDeSucursalExitoso;
    [SerializeField]
    TMP_Text OutText;
    public GameEventStringSO Modal;
    string warning;


    private void OnEnable() 
    {
        PopulateDropdownPlazas();
        // The listener is added on every enable and nothing here removes it.
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
        OutText.text = "";
    }
    

    public void CambiarSucursal()
    {
        if (ValidarCambioDeSursal()) 
        {
            // The cast is reached only after validation has ruled out null and -1.
            DataManager.Instance.AsignarSucursal((int)SucursalDropdown.SelectedId);
            CambioDeSucursalExitoso.Raise();
        }
        else 
        {
            // The single message already ends in a period, so replacing its last character leaves
            // it unchanged.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
    
    private bool ValidarCambioDeSursal() 
    {
        bool isValid = true;
        warning = "";

        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una Sucursal para operar.";
            isValid = false;
        }

        return isValid;
    }

    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> options = new List<DropdownOption>();

        foreach (var plaza in DataManager.Instance.Plazas) 
        {
            DropdownOption option = new DropdownOption(text: plaza.NombrePlaza, id: plaza.Id);
            options.Add(option);
        }

        PlazasDropdown.SetOptions(options);
    }

    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> options = new List<DropdownOption>();

        // Casting a null SelectedId would throw; the listener calls this only when a value is
        // present.
        int IdPlaza = (int)PlazasDropdown.SelectedId;

        var SucursalesPorPlaza = DataManager.Instance.ObtenerSucursalesPorPlaza(IdPlaza);

        // With no sucursales a note is shown and the dropdown below receives an empty option list.
        if (SucursalesPorPlaza == null || SucursalesPorPlaza.Count <= 0)
        {
            OutText.text = "No hay sucursales disponibles para la plaza seleccionada";
        }
        else
        {
            OutText.text = "";
        }

        foreach (var suc in SucursalesPorPlaza)
        {
            DropdownOption option = new DropdownOption(text: suc.Nombre, id: suc.id);
            options.Add(option);
        }

        SucursalDropdown.SetOptions(options);
    }


    private void OnPlazaDropdownValueChanged(int? selectedId)
    {
        // Llama a PopulateDropdownSucursales solo cuando el valor cambia
        if (selectedId.HasValue)
        {
            PopulateDropdownSucursales();
        }
    }
}
