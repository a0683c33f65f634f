/*
 * Manages stock locations through two panels. The add panel chains plaza and branch dropdowns:
 * choosing a plaza refills the branches, and AltaUbicacionStock checks a name and branch. The
 * modify panel chains all branches to that branch's locations: choosing a location copies its name
 * into the rename field, and ModificarUbicacionStock checks branch, location and new name. Both
 * build a fresh ubicacionIngresada and send it to ApiController.AltaOModificarUbicacionStock, or
 * raise the warning through Modal. The dropdown listeners are added in OnEnable and removed in
 * OnDisable, so they act only while the component is enabled.
 */
using DraritorPOS.Vistas;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public class VistaUbicacionStock : MonoBehaviour
{

    [SerializeField] private TMP_Text Titulo;
    /// <summary>
    /// Location loaded by ModificarUbicacion; it only fills the add panel's fields and is not read
    /// by validation.
    /// </summary>
    private UbicacionStock ubicacionSeleccionada = new UbicacionStock();

    /// <summary>
    /// Replaced by each validation and sent as is once validation passes.
    /// </summary>
    private UbicacionStockViewModel ubicacionIngresada = new UbicacionStockViewModel();

    [Header("Agregar Ubicacion")]
    [Space]
    [SerializeField] TMP_Text AgrUbi_OutText;
    [SerializeField] private Campo NombreUbicacion_field;

    [SerializeField] DropdownControllerWithSearch SucursalDropdown;
    [SerializeField] DropdownControllerWithSearch PlazasDropdown;

    /// <summary>
    /// Fields cleared together by LimpiarFormulario.
    /// </summary>
    [SerializeField] private Campo[] Campos;

    [Header("Modificar Ubicacion")]
    [Space]
    [SerializeField] TMP_Text ModUbi_OutText;
    [SerializeField] DropdownControllerWithSearch ModUbicacion_SucursalDropdown;
    [SerializeField] DropdownControllerWithSearch ModUbicacionesDropdown;
    [SerializeField] Campo ModNombreUbicacion_field;


    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAlta;
    [SerializeField] private GameObject BotonGuardar;
    [SerializeField] private GameObject BotonModificar;


    public GameEventStringSO Modal;

    private string warning;

    public GameObject PanelModificarUbiacionStock;
    public GameObject PanelAgregarUbicacionStock;
    /// <summary>
    /// Shows the add panel and its button and hides the modify panel.
    /// </summary>
    public void FormularioAgregarUbicacion()
    {
        Titulo.text = "Agregar Ubicacion de Stock";
        PanelModificarUbiacionStock.SetActive(false);
        PanelAgregarUbicacionStock.SetActive(true);

        LimpiarFormulario();
        BotonAlta.SetActive(true);
    }

    public void FormularioModificarUbicacion()
    {
        Titulo.text = "Modificar nombre de Ubicacion de Stock";

        PanelModificarUbiacionStock.SetActive(true);
        PanelAgregarUbicacionStock.SetActive(false);
    }


    private void OnEnable()
    {
        PopulateDropdownPlazas();
        PopulateDropdownModUbiSucursales();


        // The dependent dropdowns start empty because their options come only after a plaza or
        // branch is chosen.
        SucursalDropdown.InitializeWithNoOptions();
        ModUbicacionesDropdown.InitializeWithNoOptions();


        // Each listener added here is removed in OnDisable, so enabling the component again does
        // not stack duplicate handlers.
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
        ModUbicacion_SucursalDropdown.OnValueChanged.AddListener(OnSucursalDropdownValueChanged);
        ModUbicacionesDropdown.OnValueChanged.AddListener(OnModificarUbicacionDropdownValueChanged);

    }
    private void OnDisable()
    {
        PlazasDropdown.OnValueChanged.RemoveListener(OnPlazaDropdownValueChanged);
        ModUbicacion_SucursalDropdown.OnValueChanged.RemoveListener(OnSucursalDropdownValueChanged);
        ModUbicacionesDropdown.OnValueChanged.RemoveListener(OnModificarUbicacionDropdownValueChanged);
    }

    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }



    public void ModificarUbicacion(int _id)
    {
        Titulo.text = "Modificar Ubicacion Stock";
        // The location is loaded by id before any field is filled, and then only the save button
        // is left active.
        ubicacionSeleccionada = DataManager.Instance.ObtenerUbicacionStockPorId(_id);
        CargarDatosUbicacionStock();
        DesactivarBotones();

        BotonGuardar.SetActive(true);
    }

    public void CargarDatosUbicacionStock()
    {
        // Fills the add panel, not the modify panel, from the stored location.
        NombreUbicacion_field.SetInput(ubicacionSeleccionada.NombreUbicacion);

        // The plaza comes from the location's branch and is selected before the branch, because
        // the branch options depend on the chosen plaza. The branch must exist in DataManager,
        // since its Plaza is read directly.
        PlazasDropdown.SelectById(DataManager.Instance.ObtenerSucursalPorId(ubicacionSeleccionada.IdSucursal).Plaza.Id);
        SucursalDropdown.SelectById(ubicacionSeleccionada.IdSucursal);

    }

    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> dropdownOptions = new List<DropdownOption>();

        foreach (var plaza in DataManager.Instance.Plazas)
        {
            DropdownOption option = new DropdownOption(plaza.NombrePlaza, plaza.Id);
            dropdownOptions.Add(option);
        }

        PlazasDropdown.SetOptions(dropdownOptions);
    }


    public void PopulateDropdownSucursales()
    {

        List<DropdownOption> dropdownOptions = new List<DropdownOption>();
        // Reads .Value, so this must run only with a plaza selected; OnPlazaDropdownValueChanged
        // checks for null before calling.
        int plazaId = PlazasDropdown.SelectedId.Value;
        var sucursales = DataManager.Instance.ObtenerSucursalesPorPlaza(plazaId);

        // An empty or missing list shows a message in the add panel's text.
        if (sucursales == null || sucursales.Count <= 0)
        {
            AgrUbi_OutText.text = "No hay sucursales disponibles";
        }
        else
        {

            AgrUbi_OutText.text = "";
        }

        foreach (var sucursal in sucursales)
        {
            DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
            dropdownOptions.Add(option);
        }
        SucursalDropdown.SetOptions(dropdownOptions);
    }


    private void OnPlazaDropdownValueChanged(int? selectedId)
    {
        // Clearing the plaza leaves the branch options as they were.
        if (selectedId != null)
        {
            PopulateDropdownSucursales();
        }
    }

    public bool ValidarFormularioModificarUbicacionStock()
    {
        bool formOK = true;
        // A new model each time, so values from an earlier validation never carry over.
        ubicacionIngresada = new UbicacionStockViewModel();

        warning = "Revisar los siguientes valores : ";

        // A missing branch or location returns at once, so the warning holds only that message
        // after the prefix; only the lookup and name checks can add several.
        if (ModUbicacion_SucursalDropdown.SelectedId == null || ModUbicacion_SucursalDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Sucursal,";
            formOK = false;
            return formOK;
        }
        else
        {
            ubicacionIngresada.IdSucursal = ModUbicacion_SucursalDropdown.SelectedId.Value;
        }

        if (ModUbicacionesDropdown.SelectedId == null || ModUbicacionesDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Ubicacion a modificar,";
            formOK = false;
            return formOK;
        }
        else
        {
            // The location is looked up again by the selected id; if it is not found, the Id stays
            // unset and the form is rejected.
            var ubiSeleccionada = DataManager.Instance.ObtenerUbicacionStockPorId(ModUbicacionesDropdown.SelectedId.Value);
            if (ubiSeleccionada != null)
            {
                ubicacionIngresada.Id = ubiSeleccionada.Id;

            }
            else
            {
                warning += " Debe seleccionar la ubicacion a modificar,";
                formOK = false;
            }

            var ubiname = ModNombreUbicacion_field.GetInput();

            // Whitespace-only names count as empty.
            if (string.IsNullOrWhiteSpace(ubiname))
            {
                warning += " Debe ingresar un Nombre para la ubicacion,";
                formOK = false;
            }
            else
            {
                ubicacionIngresada.NombreUbicacion = ubiname;
            }



            return formOK;
        }
    }

    public bool ValidarFormularioUbicacionStock()
    {
        bool formOK = true;
        ubicacionIngresada = new UbicacionStockViewModel();

        warning = "Revisar los siguientes valores : ";

        string ubiname = NombreUbicacion_field.GetInput();
        if (string.IsNullOrWhiteSpace(ubiname))
        {
            warning += " Debe ingresar un Nombre para la ubicacion,";
            formOK = false;
        }
        else
        {
            ubicacionIngresada.NombreUbicacion = ubiname;
        }

        // -1 counts as no branch chosen, as in the modify checks.
        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Sucursal,";
            formOK = false;
        }
        else
        {
            ubicacionIngresada.IdSucursal = SucursalDropdown.SelectedId.Value;
        }

        return formOK;
    }

    public void DesactivarBotones()
    {
        foreach (GameObject boton in Botones)
        {
            boton.SetActive(false);
        }
    }

    public void PopulateDropdownModUbiSucursales()
    {
        List<DropdownOption> dropdownOptions = new List<DropdownOption>();
        // Lists every branch without filtering by plaza, unlike the add panel.
        var sucursales = DataManager.Instance.sucursales;

        if (sucursales == null || sucursales.Count == 0)
        {
            ModUbi_OutText.text = "No hay sucursales disponibles";
        }
        else
        {

            ModUbi_OutText.text = "";
        }

        foreach (var sucursal in sucursales)
        {
            DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
            dropdownOptions.Add(option);
        }

        ModUbicacion_SucursalDropdown.SetOptions(dropdownOptions);

    }

    private void OnSucursalDropdownValueChanged(int? selectedId)
    {

        if (selectedId != null)
        {
            PopulateDropdownUbicaciones();
        }
    }

    public void PopulateDropdownUbicaciones()
    {
        List<DropdownOption> dropdownOptions = new List<DropdownOption>();
        // Reads .Value, so it relies on OnSucursalDropdownValueChanged calling it only with a
        // branch selected.
        int sucursalId = ModUbicacion_SucursalDropdown.SelectedId.Value;

        var ubicaciones = DataManager.Instance.ObtenerUbicacionesPorSucursal(sucursalId);
        if (ubicaciones == null || ubicaciones.Count == 0)
        {
            ModUbi_OutText.text = "No hay ubicaciones disponibles para esta sucursal";
        }
        else
        {
            ModUbi_OutText.text = "";
        }

        foreach (var ubicacion in ubicaciones)
        {
            DropdownOption option = new DropdownOption(ubicacion.NombreUbicacion, ubicacion.Id);
            dropdownOptions.Add(option);
        }

        ModUbicacionesDropdown.SetOptions(dropdownOptions);
    }

    private void OnModificarUbicacionDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {
            // Matches on the dropdown's current SelectedId rather than the event argument,
            // searching DataManager's ubicaciones list; an unknown id clears the name field.
            var selectedUbicacion = DataManager.Instance.ubicaciones
                .Find(u => u.Id == ModUbicacionesDropdown.SelectedId);

            if (selectedUbicacion != null)
            {
                ModNombreUbicacion_field.SetInput(selectedUbicacion.NombreUbicacion);
            }
            else
            {
                ModNombreUbicacion_field.SetInput("");
            }
        }
        else
        {
            ModNombreUbicacion_field.SetInput("");
        }
    }

    public void AltaUbicacionStock()
    {
        if (ValidarFormularioUbicacionStock())
        {
            // Sends a model with a name and branch; the modify path also sets the Id, and both use
            // the same API call.
            ApiController.Instance.AltaOModificarUbicacionStock(ubicacionIngresada);
        }

        else
        {
            // Replaces the trailing comma with a period before showing the warning.
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            Modal.Raise(warning);
        }
    }

    public void ModificarUbicacionStock()
    {
        if (ValidarFormularioModificarUbicacionStock())
        {
            ApiController.Instance.AltaOModificarUbicacionStock(ubicacionIngresada);
        }

        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            Modal.Raise(warning);
        }
    }
}
