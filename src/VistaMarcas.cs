/*
 * Handles a brand form with two panels: one adds a brand by name, and the other renames a brand
 * picked from a searchable dropdown. On enable it clears the inputs, fills the dropdown from
 * DataManager.Instance.marcas and subscribes to the dropdown's change event, which copies the
 * chosen brand's name into the edit field. OnDisable removes that subscription. Both actions
 * validate into a new marcaIngresada and go through the same ApiController.AltaOModificarMarca
 * call; a null Id marks a create.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class VistaMarcas : MonoBehaviour
{

    [SerializeField] private TMP_Text Titulo;
    [Header("Campos")]
    [Space]
    [SerializeField] private Campo NombreMarcaIngresado;
    [SerializeField] private Campo NombreMarcaModificado;

    /// <summary>
    /// Cleared on enable on its own, apart from the fields in Campos.
    /// </summary>
    public TMP_InputField MarcaInputField;

    [SerializeField] private Campo[] Campos;
    [Header("Dropdown")]
    [Space]

    [SerializeField] private DropdownControllerWithSearch MarcaDropdown;
    public GameEventStringSO Modal;

    /// <summary>
    /// Rebuilt by each validation; holds the data sent once validation passes.
    /// </summary>
    private AltaOModificacionMarcaViewModel marcaIngresada = new AltaOModificacionMarcaViewModel();
    /// <summary>
    /// Collects failing labels, each with a trailing comma that the submit methods turn into a
    /// period.
    /// </summary>
    string warning;
    public GameObject PanelAgregarMarca;
    public GameObject PanelModificarMarca;

    private void OnEnable()
    {
        MarcaInputField.text = "";
        LimpiarFormulario();
        PopulateDropdownMarca();
        MarcaDropdown.OnValueChanged.AddListener(OnMarcaDropdownValueChanged);

    }

    public void FormularioAgregarMarca()
    {
        Titulo.text = "Agregar Marca";
        // Closes any open dropdown list before the panels swap, so it does not stay floating over
        // the add panel.
        MarcaDropdown.CerrarDropdown();
        PanelModificarMarca.SetActive(false);
        PanelAgregarMarca.SetActive(true);
    }


    public void FormularioModificarMarca()
    {
        Titulo.text = "Modificar Marca";
        MarcaDropdown.CerrarDropdown();
        PanelModificarMarca.SetActive(true);
        PanelAgregarMarca.SetActive(false);
    }


    private void OnDisable()
    {
        // Desuscribirse de los eventos
        MarcaDropdown.OnValueChanged.RemoveListener(OnMarcaDropdownValueChanged);
    }

    /// <summary>
    /// Fills the rename field with the chosen brand's current name. No selection, or an id not
    /// found in DataManager.Instance.marcas, clears the field.
    /// </summary>
    private void OnMarcaDropdownValueChanged(int? selectedId)
    {
        if (selectedId.HasValue)
        {
            // Buscar la marca seleccionada por su ID
            var marca = DataManager.Instance.marcas.Find(m => m.Id == selectedId);
            if (marca != null)
            {
                NombreMarcaModificado.SetInput(marca.Nombre);
            }
            else
            {
                NombreMarcaModificado.SetInput("");
            }
        }
        else
        {
            // Si no hay marca seleccionada, dejar el campo vacío
            NombreMarcaModificado.SetInput("");
        }
    }

    /// <summary>
    /// Each brand becomes an option labelled with its name and keyed by its Id, which the change
    /// handler and validation read back.
    /// </summary>
    public void PopulateDropdownMarca()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (var marca in DataManager.Instance.marcas)
        {
            DropdownOption _option = new DropdownOption(
                marca.Nombre,
                marca.Id
            );
            options.Add(_option);
        }
        MarcaDropdown.SetOptions(options);

    }


    public void LimpiarFormulario()
    {
        foreach (Campo _campo in Campos)
        {
            _campo.LimpiarInput();
        }
    }

    /// <summary>
    /// Create path: Id stays null and the only check is a non-empty name. An empty name returns
    /// false with warning "Revisar los siguientes valores :  Nombre completo,".
    /// </summary>
    public bool ValidarAltaMarca()
    {
        bool esValido = true;
        marcaIngresada = new AltaOModificacionMarcaViewModel();
        warning = "Revisar los siguientes valores : ";

        string NombreCompleto_f = NombreMarcaIngresado.GetInput();


        marcaIngresada.Id = null;


        if (NombreCompleto_f != "")
        {
            marcaIngresada.Nombre = NombreCompleto_f;
        }
        else
        {
            warning += " Nombre completo,";
            esValido = false;
        }

        return esValido;


    }


    /// <summary>
    /// Edit path: a selection that is null or -1 counts as none. Both checks run, so a missing
    /// brand and an empty name are reported together.
    /// </summary>
    public bool ValidarModificarMarca()
    {
        bool esValido = true;
        marcaIngresada = new AltaOModificacionMarcaViewModel();
        warning = "Revisar los siguientes valores : ";


        string NombreCompleto_f = NombreMarcaModificado.GetInput();

        marcaIngresada.Id = null;
        if (MarcaDropdown.SelectedId == null || MarcaDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Marca,";
            esValido = false;
        }
        else
        {
            marcaIngresada.Id = (int)MarcaDropdown.SelectedId;
        }

        if (NombreCompleto_f != "")
        {
            marcaIngresada.Nombre = NombreCompleto_f;
        }
        else
        {
            warning += " Nombre completo,";
            esValido = false;
        }

        return esValido;


    }

    public void AgregarMarca()
    {
        if (ValidarAltaMarca())
        {
            ApiController.Instance.AltaOModificarMarca(marcaIngresada);
        }
        else
        {
            // Swaps the trailing comma for a period, for example "... Nombre completo," becomes
            // "... Nombre completo.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }


    /// <summary>
    /// Validates the rename panel and sends the model, which carries the selected Id, through the
    /// same API call used for creating.
    /// </summary>
    public void ModificarMarca()
    {
        if (ValidarModificarMarca())
        {
            ApiController.Instance.AltaOModificarMarca(marcaIngresada);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

}
