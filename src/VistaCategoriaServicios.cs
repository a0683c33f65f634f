/*
 * Drives a Unity form for creating and renaming service categories. On enable it fills a
 * searchable dropdown from DataManager's cached service types, clears every field and listens for
 * selection changes, which copy the chosen category's name into the rename field. Two public
 * actions switch between the create and modify panels. The submit actions rebuild a shared view
 * model and warning text through a validator, then send the model to
 * ApiController.AltaTipoServicio or show the warning in a modal.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static UnityEngine.EventSystems.EventTrigger;

public class VistaCategoriaServicios : MonoBehaviour
{

    [SerializeField] private DropdownControllerWithSearch CategoriaDropdown;

    [SerializeField] private Campo NombreModificaCategoria_field,
                             NombreCategoriaNueva_field;

    [SerializeField] private Campo[] Campos;

    [SerializeField] private TMP_Text OutConsultaText;
    public GameEventStringSO Modal;

    /// <summary>
    /// Built by the validators; each failed check appends a phrase ending in a comma.
    /// </summary>
    private string warning;

    public GameObject ModificarCategoriaServicoPanel;

    public GameObject CrearCategoriaServicioPanel;

    /// <summary>
    /// Each validator replaces this instance before it is sent, so no values carry over between
    /// submissions.
    /// </summary>
    AltaModificarTipoServicioViewModel AltaCatServicio = new AltaModificarTipoServicioViewModel();

    private void OnEnable()
    {
        PopulateDropdownTipoServico();
        LimpiarFormulario();
        // OnDisable removes this listener, so re-enabling the view does not register it twice.
        CategoriaDropdown.OnValueChanged.AddListener(OnCategoriaDropdownValueChanged);
    }
    private void OnDisable()
    {
        CategoriaDropdown.OnValueChanged.RemoveListener(OnCategoriaDropdownValueChanged);
    }
    public void LimpiarFormulario()
    {
        foreach (Campo item in Campos)
        {
            item.LimpiarInput();
        }

    }
    private void PopulateDropdownTipoServico()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        List<TipoServicio> tiposervicios;
        tiposervicios = DataManager.Instance.tiposServicios;
        if (tiposervicios == null || tiposervicios.Count <= 0)
            OutConsultaText.text = "No hay Categorias disponibles";
        else
            OutConsultaText.text = "";

        // Falling back to an empty list lets a null cache produce an empty dropdown instead of
        // throwing; the message above already reports it.
        foreach (TipoServicio _tipo in tiposervicios ?? new List<TipoServicio>())
        {
            DropdownOption option = new DropdownOption(
                _tipo.TipoServicioNombre,
                _tipo.Id
            );
            options.Add(option);
        }
        CategoriaDropdown.SetOptions(options);
    }

    private void OnCategoriaDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {
            // Find returns null when the selected id is no longer in the cache, which the else
            // branch handles by clearing the field.
            TipoServicio tipoServicio = DataManager.Instance.tiposServicios.Find(m => m.Id == selectedId);
            if (tipoServicio != null)
            {
                NombreModificaCategoria_field.SetInput(tipoServicio.TipoServicioNombre);
                
            }
            else
                NombreModificaCategoria_field.SetInput("");
        }
        else
            NombreModificaCategoria_field.SetInput("");
    }
    public void FormularioAltaCategoriaServicio()
    {
        CategoriaDropdown.CerrarDropdown();
        NombreCategoriaNueva_field.LimpiarInput();

        ModificarCategoriaServicoPanel.SetActive(false);
        CrearCategoriaServicioPanel.SetActive(true);
    }
    public void FormularioModificarCategoriaServicio()
    {
        CategoriaDropdown.CerrarDropdown();
        NombreModificaCategoria_field.LimpiarInput();
        CrearCategoriaServicioPanel.SetActive(false);
        ModificarCategoriaServicoPanel.SetActive(true);
    }
    public void AgregarCatServicio() {
        if (ValidarAltaCategoriaServicio())
        {
            ApiController.Instance.AltaTipoServicio(AltaCatServicio);
        }
        else
        {
            // Swaps the trailing comma for a period, e.g. "... : Nombre Categoria," becomes "... :
            // Nombre Categoria.". A false result always means at least one comma-ended phrase was
            // appended.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
    private bool ValidarAltaCategoriaServicio()
    {
        bool isValid = true;

        AltaCatServicio = new AltaModificarTipoServicioViewModel();
        warning = "Revisar los siguientes valores : ";

        string categoria = NombreCategoriaNueva_field.GetInput();

        // A null Id is what the create path sends; the modify path sets it from the dropdown
        // below.
        AltaCatServicio.Id = null;
        // Only an exactly empty string fails, so a name made only of spaces passes.
        if (categoria != "")
        AltaCatServicio.TipoServicioNombre = categoria;
        else{
            warning += " Nombre Categoria,";
            isValid = false;
        }

        return isValid;
    }
    private bool ValidarModificarCategoria()
    {
        bool isValid = true;

        AltaCatServicio = new AltaModificarTipoServicioViewModel();
        warning = "Revisar los siguientes valores : ";

        string categoria = NombreModificaCategoria_field.GetInput();

        AltaCatServicio.Id = null;
        // Both null and -1 count as no selection, so the cast below only runs on a real id.
        if (CategoriaDropdown.SelectedId == null || CategoriaDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar la Categoria a modificar,";
            isValid = false;
        }
        else
            AltaCatServicio.Id = (int)CategoriaDropdown.SelectedId;

        if (categoria != "")
            AltaCatServicio.TipoServicioNombre = categoria;
        else
        {
            warning += " Nombre Categoria,";
            isValid = false;
        }

        return isValid;
    }

    public void ModificarCatServicio()
    {
        if (ValidarModificarCategoria())
        {
            ApiController.Instance.AltaTipoServicio(AltaCatServicio);
        }
         else
        {
            // Same trailing-comma replacement as in AgregarCatServicio; ValidarModificarCategoria
            // may have appended one or two phrases.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
}
