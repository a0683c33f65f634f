/*
 * Drives a category and subcategory editor with one panel for adding and one for renaming, both
 * filled from DataManager.Instance.categorias. OnEnable subscribes to the three rename dropdowns
 * and fills the category lists. Picking a parent category rebuilds the subcategory list, and
 * picking an item copies its current name into the matching field. Each submit method first runs
 * its Validar method, which builds a fresh view model and collects error text in the shared
 * warning field. On success the model goes to ApiController; otherwise the text is shown through
 * the Modal event.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaCategoriaySubcategorias : MonoBehaviour
{
    [SerializeField] private TMP_Text Titulo;

    [Header("Campos")]
    [Space]
    [SerializeField] private Campo NombreCategoriaIngresado;
    /// <summary>
    /// Holds the editable name of the category picked in CategoriaAModificarDropdown and is
    /// refilled whenever that selection changes.
    /// </summary>
    [SerializeField] private Campo NombreCategoriaModificado;
    [SerializeField] private Campo NombreSubcategoriaIngresado;
    /// <summary>
    /// Holds the editable name of the subcategory picked in SubcategoriaAModificarDropdown and is
    /// refilled whenever that selection changes.
    /// </summary>
    [SerializeField] private Campo NombreSubcategoriaModificada;
    /// <summary>
    /// LimpiarFormulario resets only the Campo objects placed in this array.
    /// </summary>
    [SerializeField] private Campo[] Campos;

    [Header("Dropdown")]
    [Space]
    [SerializeField] private DropdownControllerWithSearch CategoriasDropdown;
    [SerializeField] private DropdownControllerWithSearch CategoriaAModificarDropdown;
    /// <summary>
    /// Parent whose subcategories are listed in SubcategoriaAModificarDropdown; changing it
    /// rebuilds that list.
    /// </summary>
    [SerializeField] private DropdownControllerWithSearch CategoriaAModificarSubcategoriaDropdown;
    /// <summary>
    /// Its options depend on the current selection in CategoriaAModificarSubcategoriaDropdown.
    /// </summary>
    [SerializeField] private DropdownControllerWithSearch SubcategoriaAModificarDropdown;

    /// <summary>
    /// Raised with the finished warning sentence when a submit fails validation.
    /// </summary>
    public GameEventStringSO Modal;

    private Categoria CategoriaSeleccionada = new Categoria();
    /// <summary>
    /// Rebuilt by each category Validar method and sent by the matching submit method only when
    /// validation returned true.
    /// </summary>
    private AltaOModificacionCategoriaViewModel CategoriaIngresada = new AltaOModificacionCategoriaViewModel();
    /// <summary>
    /// Rebuilt by each subcategory Validar method and sent by AgregarSubcategoria or
    /// ModificarSubcategoria only when validation returned true.
    /// </summary>
    private AltaOModificacionSubcategoriaViewModel SubcategoriaIngresada = new AltaOModificacionSubcategoriaViewModel();
    /// <summary>
    /// Error text built by the current Validar call; each message ends with a comma, which the
    /// submit methods turn into a period.
    /// </summary>
    private string warning;

    public GameObject PanelAgregarCategoriaYSubcategoria;
    public GameObject PanelModificarCategoriaYSubcategoria;


    /// <summary>
    /// The two panels are toggled together, so only the add panel is visible afterwards.
    /// </summary>
    public void FormularioAgregarCategoriaYSubcategoria()
    {
        Titulo.text = "Agregar Categoria y Subcategoria";
        PanelModificarCategoriaYSubcategoria.SetActive(false);
        PanelAgregarCategoriaYSubcategoria.SetActive(true);
    }

    public void FormularioModificarCategoriaYSubcategoria()
    {
        Titulo.text = "Modificar Categoria y Subcategoria";

        PanelModificarCategoriaYSubcategoria.SetActive(true);
        PanelAgregarCategoriaYSubcategoria.SetActive(false);
    }

    private void OnEnable()
    {
        // Listeners are added here and removed in OnDisable, so repeated enable and disable cycles
        // keep one subscription per handler.
        CategoriaAModificarDropdown.OnValueChanged.AddListener(OnModificarCategoriaDropdownValueChanged);
        CategoriaAModificarSubcategoriaDropdown.OnValueChanged.AddListener(OnModificarCategoriaConSubcategoriasDropdownValueChanged);
        SubcategoriaAModificarDropdown.OnValueChanged.AddListener(OnModificarSubcategoriaDropdownValueChanged);
        // Reloading on each enable makes the lists reflect categories changed while the view was
        // hidden.
        RecargarDropdowns();
    }

    private void OnDisable()
    {
        CategoriaAModificarDropdown.OnValueChanged.RemoveListener(OnModificarCategoriaDropdownValueChanged);
        CategoriaAModificarSubcategoriaDropdown.OnValueChanged.RemoveListener(OnModificarCategoriaConSubcategoriasDropdownValueChanged);
        SubcategoriaAModificarDropdown.OnValueChanged.RemoveListener(OnModificarSubcategoriaDropdownValueChanged);
    }

    /// <summary>
    /// Refills the three category-level dropdowns; the subcategory dropdown is built only by
    /// PopulateDropdownModificarSubcategoria, which runs when the parent selection changes.
    /// </summary>
    public void RecargarDropdowns()
    {
        PopulateDropdownCategoria();
        PopulateDropdownModificarCategoria();
        PopulateDropdownCategoriasConSubcategorias();
    }

    /// <summary>
    /// Copies the chosen category's name into the rename field; a null id, or an id not found in
    /// the list, clears the field instead.
    /// </summary>
    private void OnModificarCategoriaDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {
            // Find returns the first category whose Id equals selectedId, or null when none
            // matches.
            Categoria CategoriaSeleccionada = DataManager.Instance.categorias.Find(m => m.Id == selectedId);
            if (CategoriaSeleccionada != null)
            {
                NombreCategoriaModificado.SetInput(CategoriaSeleccionada.Nombre);
            }
            else
            {
                NombreCategoriaModificado.SetInput("");
            }
        }
        else
        {
            NombreCategoriaModificado.SetInput("");
        }

    }

    /// <summary>
    /// The selected id is not used here; the rebuild reads the parent id back from the dropdown's
    /// SelectedId.
    /// </summary>
    private void OnModificarCategoriaConSubcategoriasDropdownValueChanged(int? selectedId)
    {
        PopulateDropdownModificarSubcategoria();
    }

    /// <summary>
    /// Looks the subcategory up only inside the parent currently selected in
    /// CategoriaAModificarSubcategoriaDropdown, so an id is resolved within that parent alone.
    /// </summary>
    private void OnModificarSubcategoriaDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {
            // With no parent category selected the field is cleared.
            Categoria CategoriaSeleccionada = DataManager.Instance.categorias.Find(p => p.Id == CategoriaAModificarSubcategoriaDropdown.SelectedId);
            Subcategoria subcategoria = CategoriaSeleccionada?.Subcategorias.Find(p => p.Id == selectedId);
            if (subcategoria != null)
            {
                NombreSubcategoriaModificada.SetInput(subcategoria.Nombre);
            }
            else
            {
                NombreSubcategoriaModificada.SetInput("");
            }
        }
        else
        {
            NombreSubcategoriaModificada.SetInput("");
        }
    }

    /// <summary>
    /// Builds one option per category, labelled with Nombre and valued with Id, in list order.
    /// </summary>
    public void PopulateDropdownCategoria()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (Categoria categoria in DataManager.Instance.categorias)
        {
            DropdownOption option = new DropdownOption(categoria.Nombre, categoria.Id);
            options.Add(option);
        }
        CategoriasDropdown.SetOptions(options);
    }

    /// <summary>
    /// Same option list as PopulateDropdownCategoria, written to the category rename dropdown.
    /// </summary>
    public void PopulateDropdownModificarCategoria()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (Categoria categoria in DataManager.Instance.categorias)
        {
            DropdownOption option = new DropdownOption(categoria.Nombre, categoria.Id);
            options.Add(option);
        }
        CategoriaAModificarDropdown.SetOptions(options);
    }

    /// <summary>
    /// Same option list again, written to the dropdown that picks the parent of the subcategory to
    /// rename.
    /// </summary>
    public void PopulateDropdownCategoriasConSubcategorias()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (Categoria categoria in DataManager.Instance.categorias)
        {
            DropdownOption option = new DropdownOption(categoria.Nombre, categoria.Id);
            options.Add(option);
        }
        CategoriaAModificarSubcategoriaDropdown.SetOptions(options);
    }

    public void PopulateDropdownModificarSubcategoria()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        // With no parent category selected, or one not in the list, the subcategory list is left empty.
        Categoria CategoriaSeleccionada = DataManager.Instance.categorias.Find(p => p.Id == CategoriaAModificarSubcategoriaDropdown.SelectedId);
        if (CategoriaSeleccionada != null)
        foreach (Subcategoria subcategoria in CategoriaSeleccionada.Subcategorias)
        {
            DropdownOption option = new DropdownOption(subcategoria.Nombre, subcategoria.Id);
            options.Add(option);
        }
        // SetOptions runs even with an empty list, so a missing parent leaves the subcategory
        // dropdown without options instead of keeping the previous ones.
        SubcategoriaAModificarDropdown.SetOptions(options);
    }

    public void LimpiarFormulario()
    {
        foreach (var campo in Campos)
        {
            campo.LimpiarInput();
        }
    }

    /// <summary>
    /// Checks the name, the subcategory and the parent category in that order and appends a message
    /// for each one missing, so all problems are reported together. Example: an empty name and no
    /// subcategory give "Debe ingresar un nombre para la nueva subcategoría,Debe seleccionar una
    /// subcategoría," and return false.
    /// </summary>
    public bool ValidarModificarSubcategoria()
    {
        bool v = true;
        warning = "";
        SubcategoriaIngresada = new AltaOModificacionSubcategoriaViewModel();
        var nombre = NombreSubcategoriaModificada.GetInput();
        if (nombre != "")
        {
            SubcategoriaIngresada.Nombre = nombre;
        }
        else
        {
            warning += "Debe ingresar un nombre para la nueva subcategoría,";
            v = false;
        }
        // Both null and -1 count as no selection, so the cast below runs only when a real id is
        // present.
        if (SubcategoriaAModificarDropdown.SelectedId != null && SubcategoriaAModificarDropdown.SelectedId != -1)
        {
            SubcategoriaIngresada.Id = (int)SubcategoriaAModificarDropdown.SelectedId;
        }
        else
        {
            warning += "Debe seleccionar una subcategoría,";
            v = false;
        }
        if (CategoriaAModificarSubcategoriaDropdown.SelectedId != null && CategoriaAModificarSubcategoriaDropdown.SelectedId != -1)
        {
            SubcategoriaIngresada.IdCategoria = (int)CategoriaAModificarSubcategoriaDropdown.SelectedId;
        }
        else
        {
            warning += "Debe seleccionar una categoría,";
            v = false;
        }

        return v;
    }

    /// <summary>
    /// Needs a non-empty name and a selected category; the selected id goes on the model so the
    /// request names the category to rename.
    /// </summary>
    public bool ValidarModificarCategoria()
    {
        bool v = true;
        warning = "";
        CategoriaIngresada = new AltaOModificacionCategoriaViewModel();
        var nombre = NombreCategoriaModificado.GetInput();
        if (nombre != "")
        {
            CategoriaIngresada.Nombre = nombre;
        }
        else
        {
            warning += "Debe ingresar un nombre para la nueva categoría,";
            v = false;
        }
        if (CategoriaAModificarDropdown.SelectedId != null && CategoriaAModificarDropdown.SelectedId != -1)
        {
            CategoriaIngresada.Id = (int)CategoriaAModificarDropdown.SelectedId;
        }
        else
        {
            warning += "Debe seleccionar una categoría,";
            v = false;
        }
        return v;
    }

    /// <summary>
    /// Only the name is checked for a new category.
    /// </summary>
    public bool ValidarAltaCategoria()
    {
        bool v = true;
        warning = "";
        CategoriaIngresada = new AltaOModificacionCategoriaViewModel();
        CategoriaIngresada.Id = null; //Creación de categoria.
        var nombre = NombreCategoriaIngresado.GetInput();
        if (nombre != "")
        {
            CategoriaIngresada.Nombre = nombre;
        }
        else
        {
            warning += "Debe ingresar un nombre para la nueva categoría,";
            v = false;
        }
        return v;
    }
    /// <summary>
    /// The category is checked before the name, so its message comes first in the warning.
    /// </summary>
    public bool ValidarAltaSubcategoria()
    {
        bool v = true;
        warning = "";
        SubcategoriaIngresada = new AltaOModificacionSubcategoriaViewModel();
        var nombre = NombreSubcategoriaIngresado.GetInput();
        if (CategoriasDropdown.SelectedId != null && CategoriasDropdown.SelectedId != -1)
        {
            SubcategoriaIngresada.IdCategoria = (int)CategoriasDropdown.SelectedId;
        }
        else
        {
            warning += "Debe seleccionar una categoría,";
            v = false;
        }
        if (nombre != "")
        {
            SubcategoriaIngresada.Nombre = nombre;
        }
        else
        {
            warning += "Debe ingresar un nombre para la nueva subcategoría,";
            v = false;
        }
        return v;
    }

    /// <summary>
    /// On failure the last character of warning, which is always the comma of the final message,
    /// becomes a period before the modal is raised. Example: "Debe seleccionar una categoría," is
    /// shown as "Debe seleccionar una categoría."
    /// </summary>
    public void ModificarNombreCategoria()
    {
        if (ValidarModificarCategoria())
        {
            // Same API call as AgregarCategoria; here CategoriaIngresada carries the selected Id.
            ApiController.Instance.AltaOModificarCategoria(CategoriaIngresada);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Sends a new category whose null Id was set by ValidarAltaCategoria.
    /// </summary>
    public void AgregarCategoria()
    {
        if (ValidarAltaCategoria())
        {
            ApiController.Instance.AltaOModificarCategoria(CategoriaIngresada);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Sends the new subcategory together with its parent category id.
    /// </summary>
    public void AgregarSubcategoria()
    {
        if (ValidarAltaSubcategoria())
        {
            ApiController.Instance.AltaOModificarSubcategoria(SubcategoriaIngresada);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Sends the rename with both the subcategory id and its parent id, through the same API method
    /// as AgregarSubcategoria.
    /// </summary>
    public void ModificarSubcategoria()
    {
        if (ValidarModificarSubcategoria())
        {
            ApiController.Instance.AltaOModificarSubcategoria(SubcategoriaIngresada);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }

}
