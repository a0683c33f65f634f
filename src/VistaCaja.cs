/*
 * Drives the cash-register form. On enable it fills the branch dropdown from DataManager's
 * branches. FormularioAltaCaja clears the form for a new register, while ModificarCaja loads an
 * existing one by id; each turns off the Botones set and then shows its own button. ValidarCaja
 * copies the name and chosen branch into cajaActual and builds a warning. AltaCaja then sends
 * cajaActual to ApiController.ActualizarCaja or shows the warning through Modal.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using DraritorPOS.Vistas;
using UnityEngine.UI;
using System.Linq;

public class VistaCaja : MonoBehaviour
{
    [SerializeField] private TMP_Text Titulo;
    private Caja CajaSeleccionada = new Caja();
    private CajaViewModel cajaActual = new CajaViewModel();

    [SerializeField] private Campo NombreCaja_field;
    [SerializeField] private Campo Sucursal_field;

    [Header("Dropdown")]

    [Space]
    [SerializeField] private DropdownControllerWithSearch SucursalDropdown;


    [Header("Eventos")]

    [Space]
    public GameEventStringSO Modal;

    private string warning;
    [Header("Botones")]

    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAlta;
    [SerializeField] private GameObject BotonGuardar;

    public void OnEnable()
    {
        PopulateDropdownSucursales();
    }
    public void PopulateDropdownSucursales()
    {

        // Each branch becomes an option labelled with its name and keyed by its id, so SelectedId
        // later holds a branch id.
        List<DropdownOption> dropdownOptions = DataManager.Instance.sucursales.Select(sucursal => new DropdownOption(sucursal.Nombre, sucursal.id)).ToList();
        SucursalDropdown.SetOptions(dropdownOptions);
    }

    public void ModificarCaja(int id)
    {
        CajaSeleccionada = DataManager.Instance.ObtenerCajaPorId(id);
        // Only the Id goes into cajaActual here; the name and branch reach it when ValidarCaja
        // reads the form.
        cajaActual.Id = CajaSeleccionada.Id;
        SucursalDropdown.SelectById(CajaSeleccionada.IdSucursal);
        NombreCaja_field.SetInput(CajaSeleccionada.NombreCaja);

        DesactivarBotones();
        BotonGuardar.SetActive(true);
    }

    public void FormularioAltaCaja()
    {
        // A new view model discards any Id that ModificarCaja may have set.
        cajaActual = new CajaViewModel();

        LimpiarCampos();
        DesactivarBotones();
        BotonAlta.SetActive(true);
    }

    public void LimpiarCampos()
    {
        NombreCaja_field.LimpiarInput();
        Sucursal_field.LimpiarInput();
        SucursalDropdown.CerrarDropdown();

    }

    public bool ValidarCaja()
    {
        bool formOK = true;
        warning = "Revisar los siguientes valores : ";

        string ubiname = NombreCaja_field.GetInput();
        if (!string.IsNullOrEmpty(ubiname))
        {
            cajaActual.NombreCaja = ubiname;
        }
        else
        {
            warning += " Debe ingresar un nombre para la Caja,";
            formOK = false;
        }
        // As in the other forms, -1 means no branch is selected and is rejected.
        if (!SucursalDropdown.SelectedId.HasValue || SucursalDropdown.SelectedId.Value == -1)
        {
            warning += " Debe seleccionar una Sucursal,";
            formOK = false;
        }
        else
        {
            cajaActual.IdSucursal = (int)SucursalDropdown.SelectedId;
        }

        return formOK;
    }


    public void AltaCaja()
    {
        if (ValidarCaja())
        {
            ApiController.Instance.ActualizarCaja(cajaActual);
        }

        else
        {
            // Every failing check ends its message with a comma, so dropping the last character
            // and adding a period closes the list, e.g. '... Debe seleccionar una Sucursal,'
            // becomes '... Debe seleccionar una Sucursal.'.
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            Modal.Raise(warning);
        }
    }

    public void DesactivarBotones()
    {
        foreach (GameObject boton in Botones)
        {
            boton.SetActive(false);
        }
    }
}
