/*
 * Handles a unit-of-measure form that either adds a new unit by name or renames one chosen in a
 * searchable dropdown. Enabling the view clears the fields, loads the dropdown from
 * DataManager.Instance.medidas and listens for selection changes; disabling it stops listening.
 * The add and rename paths each fill a new medidaIngresada and send it through
 * ApiController.AltaOModificarMedida, with Id left null only for a new unit.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class VistaMedidas : MonoBehaviour
{

    [SerializeField] private TMP_Text Titulo;
    [Header("Campos")]
    [Space]
    [SerializeField] private Campo NombreMedidaIngresado;
    [SerializeField] private Campo NombreMedidaModificado;
    /// <summary>
    /// Fields cleared together by LimpiarFormulario.
    /// </summary>
    [SerializeField] private Campo[] Campos;
    [Header("Dropdown")]
    [Space]

    [SerializeField] private DropdownControllerWithSearch MedidaDropdown;
    public GameEventStringSO Modal;

    /// <summary>
    /// Replaced by each validation, so a failed attempt leaves no stale values for the next one.
    /// </summary>
    private AltaOModificacionMedidaViewModel medidaIngresada = new AltaOModificacionMedidaViewModel();
    /// <summary>
    /// Holds the failing field labels, each ending in a comma.
    /// </summary>
    string warning;
    public GameObject PanelModificarMedidas;
    public GameObject PanelAgregarMedidas;

    private void OnEnable()
    {
        LimpiarFormulario();
        PopulateDropdownMedidas();
        MedidaDropdown.OnValueChanged.AddListener(OnMedidaDropdownValueChanged);

    }

    /// <summary>
    /// Only swaps panels and title; the dropdown selection and the typed values are kept.
    /// </summary>
    public void FormularioAgregarMedida()
    {
        Titulo.text = "Agregar Medida";
        PanelModificarMedidas.SetActive(false);
        PanelAgregarMedidas.SetActive(true);
    }


    public void FormularioModificarMedida()
    {
        Titulo.text = "Modificar Medida";
        PanelModificarMedidas.SetActive(true);
        PanelAgregarMedidas.SetActive(false);
    }


    private void OnDisable()
    {
        // Desuscribirse de los eventos
        MedidaDropdown.OnValueChanged.RemoveListener(OnMedidaDropdownValueChanged);
    }

    /// <summary>
    /// Puts the selected unit's current name into the rename field, or empties it when nothing is
    /// selected or the id is not found.
    /// </summary>
    private void OnMedidaDropdownValueChanged(int? selectedId)
    {
        if (selectedId.HasValue)
        {
            // Buscar la medida seleccionada por su ID
            var medida = DataManager.Instance.medidas.Find(m => m.Id == selectedId);
            if (medida != null)
            {
                NombreMedidaModificado.SetInput(medida.UnidadMedida);
            }
            else
            {
                NombreMedidaModificado.SetInput("");
            }
        }
        else
        {
            // Si no hay medida seleccionada, dejar el campo vacío
            NombreMedidaModificado.SetInput("");
        }
    }

    /// <summary>
    /// Options use UnidadMedida as the label and Id as the key.
    /// </summary>
    public void PopulateDropdownMedidas()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (var medida in DataManager.Instance.medidas)
        {
            DropdownOption _option = new DropdownOption(
                medida.UnidadMedida,
                medida.Id
            );
            options.Add(_option);
        }
        MedidaDropdown.SetOptions(options);

    }


    public void LimpiarFormulario()
    {
        foreach (Campo _campo in Campos)
        {
            _campo.LimpiarInput();
        }
    }

    /// <summary>
    /// New unit: Id is null, and only an empty name fails, adding " Nombre completo,".
    /// </summary>
    public bool ValidarAltaMedida()
    {
        bool esValido = true;
        medidaIngresada = new AltaOModificacionMedidaViewModel();
        warning = "Revisar los siguientes valores : ";

        string NombreCompleto_f = NombreMedidaIngresado.GetInput();


        medidaIngresada.Id = null;


        if (NombreCompleto_f != "")
        {
            medidaIngresada.UnidadMedida = NombreCompleto_f;
        }
        else
        {
            warning += " Nombre completo,";
            esValido = false;
        }

        return esValido;


    }


    /// <summary>
    /// Rename: requires a selection other than null or -1 and a non-empty name, checking both so
    /// that both problems can be reported at once.
    /// </summary>
    public bool ValidarModificarMedida()
    {
        bool esValido = true;
        medidaIngresada = new AltaOModificacionMedidaViewModel();
        warning = "Revisar los siguientes valores : ";


        string NombreCompleto_f = NombreMedidaModificado.GetInput();

        medidaIngresada.Id = null;
        if (MedidaDropdown.SelectedId == null || MedidaDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Medida,";
            esValido = false;
        }
        else
        {
            medidaIngresada.Id = (int)MedidaDropdown.SelectedId;
        }

        if (NombreCompleto_f != "")
        {
            medidaIngresada.UnidadMedida = NombreCompleto_f;
        }
        else
        {
            warning += " Nombre completo,";
            esValido = false;
        }

        return esValido;


    }

    public void AgregarMedida()
    {
        if (ValidarAltaMedida())
        {
            ApiController.Instance.AltaOModificarMedida(medidaIngresada);
        }
        else
        {
            // Replaces the final comma with a period before showing the message.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }


    /// <summary>
    /// Sends the rename with the selected Id, or shows the warning when a check failed.
    /// </summary>
    public void ModificarMedida()
    {
        if (ValidarModificarMedida())
        {
            ApiController.Instance.AltaOModificarMedida(medidaIngresada);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

}
