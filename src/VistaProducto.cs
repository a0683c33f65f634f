/*
 * Drives a Unity form for creating or editing a product. It fills text fields and four dropdowns
 * from DataManager, reads them back into an AltaOModificacionProductoViewModel, and passes that
 * model to ApiController. Call FormularioAltaProducto to open a blank form, or ModificarProducto
 * to load an existing product; both reset the view model first. In edit mode it also asks the API
 * for the product's suppliers, and ListarProveedores later builds the supplier rows from
 * DataManager. Subcategory options depend on the selected category, so they are rebuilt whenever
 * the category dropdown changes.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaProducto : MonoBehaviour
{
    [SerializeField] TMP_Text Titulo;

    /// <summary>
    /// Holds what the form sends to the API; it is replaced with a new instance each time a form
    /// opens, and ValidarAltaProducto fills it.
    /// </summary>
    private AltaOModificacionProductoViewModel ProductoIngresado = new AltaOModificacionProductoViewModel();

    [Header("Campos Producto")]
    [Space()]
    [SerializeField] Campo CodigoInterno_field;
    [SerializeField] Campo CodigoProveedor_field;
    [SerializeField] Campo CodigoRef_field;
    [SerializeField] Campo NombreCorto_field;
    [SerializeField] Campo DescripccionProducto_field;
    [SerializeField] Campo Medida_field;

    /// <summary>
    /// The fields that LimpiarFormulario and EnableDisableFields loop over; the six named fields
    /// above are only read or written through this array if they are also assigned to it in the
    /// inspector.
    /// </summary>
    [SerializeField] Campo[] Campos;

    [Header("Botones")]
    [Space()]
    [SerializeField] GameObject[] Botones;
    [SerializeField] GameObject BotonAlta;
    [SerializeField] GameObject BotonGuardar;
    [SerializeField] GameObject BotonModificar;
    [SerializeField] GameObject BotonImprimirFleje;


    [Header("Dropdown")]
    [Space()]
    [SerializeField] DropdownControllerWithSearch CategoriaDrodown;
    [SerializeField] DropdownControllerWithSearch SubcategoriaDropdown;
    [SerializeField] DropdownControllerWithSearch MarcaDropdown;
    [SerializeField] DropdownControllerWithSearch OrigenDropdown;

    [Header("OEMs")]
    [Space()]
    [SerializeField] TMP_InputField OEM_1;
    [SerializeField] TMP_InputField OEM_2;
    [SerializeField] TMP_InputField OEM_3;
    [SerializeField] TMP_InputField OEM_4;
    /// <summary>
    /// Input fields that ValidarAltaProducto reads OEM codes from; CargarDatosProducto writes to
    /// OEM_1..OEM_4 directly instead.
    /// </summary>
    public List<TMP_InputField> OEMs;

    /// <summary>
    /// Rebuilt on each validation and assigned to ProductoIngresado.Oems.
    /// </summary>
    List<string> OEMList = new();

    [Header("N Partes")]
    [Space()]
    [SerializeField] TMP_InputField NParte_1;
    [SerializeField] TMP_InputField NParte_2;
    [SerializeField] TMP_InputField NParte_3;
    [SerializeField] TMP_InputField NParte_4;
    public List<TMP_InputField> NPartes;

    List<string> NPartesList = new();

    [Header("Proveedores")]
    [Space()]
    public Transform ProveedoresTransform;
    public GameObject BloqueoPanelProveedores;
    public GameObject PanelCargaEsperaProveedores;
    /// <summary>
    /// Prefab cloned under ProveedoresTransform, one instance per supplier.
    /// </summary>
    public FilaProveedor proveedorPrefab;
    [SerializeField] TMP_Text OutTextProveedores;

    List<Proveedor> ProveedoresDelProducto = new List<Proveedor>();

    /// <summary>
    /// Row colours alternate by index: index 0 gets evenColor, index 1 gets oddColor, and so on.
    /// </summary>
    public Color oddColor;
    public Color evenColor;

    [Header("Eventos")]
    [Space()]
    public GameEventStringSO Modal;
    /// <summary>
    /// Validation messages are appended here, each ending in a comma, and AltaProduto turns the
    /// last comma into a period.
    /// </summary>
    string warning;

    Producto ProductoSeleccionado;

    int IdProductoSeleccionado;
    int IdSucursalSeleccionada;

    public TabNavigation navigation;

    public GameEventIntSO ImprimirFleje;

    /// <summary>
    /// Dropdowns start empty, then the category, brand and origin options are rebuilt from
    /// DataManager; subcategory stays empty until a category is chosen.
    /// </summary>
    private void OnEnable()
    {
        ClearDropdowns();
        RecargarDropdowns();
        CerrarDropdowns();
        // The listener is removed again in OnDisable, so repeated enable/disable cycles leave only
        // one subscription.
        CategoriaDrodown.OnValueChanged.AddListener(OnCategoriaConSubcategoriasDropdownValueChanged);
    }

    private void OnDisable()
    {
        CategoriaDrodown.OnValueChanged.RemoveListener(OnCategoriaConSubcategoriasDropdownValueChanged);
        CerrarDropdowns();
    }

    #region AltaOModificacion
    /// <summary>
    /// Opens a blank form: only BotonAlta is shown, and the supplier panel stays covered because a
    /// new product has no suppliers yet.
    /// </summary>
    public void FormularioAltaProducto()
    {
        ProductoIngresado = new AltaOModificacionProductoViewModel();
        Titulo.text = "Ingresar Producto nuevo";
        this.ClearDropdowns();

        LimpiarListas(NPartes);
        LimpiarListas(OEMs);
        OEMList.Clear();
        NPartesList.Clear();

        LimpiarFormulario();
        DesactivarBotones();
        BotonAlta.SetActive(true);
        RecargarDropdowns();
        EnableDisableFields(true);
        // Passing false activates BloqueoPanelProveedores.
        HabilitarSubPaneles(false);
    }

    /// <summary>
    /// Dropdowns are not reloaded here, so their options must already exist from OnEnable before
    /// SelectById can match the product's ids.
    /// </summary>
    public void ModificarProducto(int _id)
    {
        ProductoIngresado = new AltaOModificacionProductoViewModel();
        Titulo.text = "Modificar Producto";

        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(_id);

        //se deja almacenado en caso de hacer alguna consulta sobre el producto
        DataManager.Instance.ProductoConsultado = ProductoSeleccionado;

        // Copying the Id tells the view model which product is being edited; ImprimirFlejeConId
        // also reads it.
        ProductoIngresado.Id = ProductoSeleccionado.Id;

        LimpiarFormulario();

        LimpiarListas(NPartes);
        LimpiarListas(OEMs);
        OEMList.Clear();
        NPartesList.Clear();

        // Old supplier rows are cleared now, and the wait panel shown by
        // SolicitarListaDeProveedoresPorProducto stays up until ListarProveedores runs.
        LimpiarLista(ProveedoresTransform);

        SolicitarListaDeProveedoresPorProducto(ProductoSeleccionado.Id);

        DesactivarBotones();
        EnableDisableFields(true);
        HabilitarSubPaneles(true);

        BotonGuardar.SetActive(true);

        CargarDatosProducto();
    }

    /// <summary>
    /// Writes the selected product into the form; it needs ProductoSeleccionado to be set, as
    /// ModificarProducto does first.
    /// </summary>
    public void CargarDatosProducto()
    {
        //logica para cargar los nombres de las opciones del dropdown
        IdProductoSeleccionado = ProductoSeleccionado.Id;

        // Null values become empty strings so the previous product's text never stays in a field.
        CodigoInterno_field.SetInput(ProductoSeleccionado.CodigoInterno?.ToString() ?? string.Empty);
        CodigoRef_field.SetInput(ProductoSeleccionado.CodigoReferencia?.ToString() ?? string.Empty);
        CodigoProveedor_field.SetInput(ProductoSeleccionado.CodigoProveedor?.ToString() ?? string.Empty);
        NombreCorto_field.SetInput(ProductoSeleccionado.NombreCorto ?? string.Empty);
        DescripccionProducto_field.SetInput(ProductoSeleccionado.DescripcionProducto ?? string.Empty);
        Medida_field.SetInput(ProductoSeleccionado.Medida ?? string.Empty);

        MarcaDropdown.SelectById(ProductoSeleccionado.IdMarca);
        OrigenDropdown.SelectById(ProductoSeleccionado.IdOrigen);

        BotonImprimirFleje.SetActive(true);

        CategoriaDrodown.SelectById(ProductoSeleccionado.IdCategoria);
        // A null id clears the field, so nothing of the previous product's choice stays.
        SubcategoriaDropdown.SelectById(null);

        // Selecciona subcategoría si la categoría no es null
        if (ProductoSeleccionado.IdCategoria.HasValue)
        {
            PopulateDropdownSubcategoria();

            // Luego de seleccionar la categoría, selecciona la subcategoría si no es null
            if (ProductoSeleccionado.IdSubcategoria.HasValue)
            {
                // Copied into a local so the deferred lambda selects this product's subcategory
                // even if ProductoSeleccionado changes before it runs.
                int idSubcategoria = ProductoSeleccionado.IdSubcategoria.Value;

                // This rebuilds the subcategory options a second time, through the same handler
                // the category listener uses.
                OnCategoriaConSubcategoriasDropdownValueChanged(ProductoSeleccionado.IdCategoria);

                // Selection is deferred until the subcategory dropdown reports options, so
                // SelectById has something to match.
                StartCoroutine(WaitForDropdownToBeReady(() =>
                {
                    SubcategoriaDropdown.SelectById(idSubcategoria);
                }));
            }
        }

        // Only the first four entries are shown. For example, two OEMs fill OEM_1 and OEM_2 and
        // leave OEM_3 and OEM_4 blank.
        if (ProductoSeleccionado.Oems != null)
        {
            OEM_1.text = ProductoSeleccionado.Oems.Count > 0 ? ProductoSeleccionado.Oems[0] : string.Empty;
            OEM_2.text = ProductoSeleccionado.Oems.Count > 1 ? ProductoSeleccionado.Oems[1] : string.Empty;
            OEM_3.text = ProductoSeleccionado.Oems.Count > 2 ? ProductoSeleccionado.Oems[2] : string.Empty;
            OEM_4.text = ProductoSeleccionado.Oems.Count > 3 ? ProductoSeleccionado.Oems[3] : string.Empty;
        }
        else
        {
            OEM_1.text = string.Empty;
            OEM_2.text = string.Empty;
            OEM_3.text = string.Empty;
            OEM_4.text = string.Empty;
        }

        if (ProductoSeleccionado.NumerosParte != null)
        {
            NParte_1.text = ProductoSeleccionado.NumerosParte.Count > 0 ? ProductoSeleccionado.NumerosParte[0] : string.Empty;
            NParte_2.text = ProductoSeleccionado.NumerosParte.Count > 1 ? ProductoSeleccionado.NumerosParte[1] : string.Empty;
            NParte_3.text = ProductoSeleccionado.NumerosParte.Count > 2 ? ProductoSeleccionado.NumerosParte[2] : string.Empty;
            NParte_4.text = ProductoSeleccionado.NumerosParte.Count > 3 ? ProductoSeleccionado.NumerosParte[3] : string.Empty;
        }
        else
        {
            NParte_1.text = string.Empty;
            NParte_2.text = string.Empty;
            NParte_3.text = string.Empty;
            NParte_4.text = string.Empty;
        }

        CerrarDropdowns();

    }

    public void CerrarDropdowns()
    {
        CategoriaDrodown.CerrarDropdown();
        SubcategoriaDropdown.CerrarDropdown();
        MarcaDropdown.CerrarDropdown();
        OrigenDropdown.CerrarDropdown();
    }

    /// <summary>
    /// Checks once per frame and runs the callback only after SubcategoriaDropdown has at least one
    /// option, so the callback runs at most once.
    /// </summary>
    private IEnumerator WaitForDropdownToBeReady(System.Action callback)
    {
        // Espera hasta que el dropdown tenga opciones cargadas
        while (SubcategoriaDropdown._options == null || SubcategoriaDropdown._options.Count == 0)
        {
            yield return null;
        }

        // Una vez listo, ejecuta el callback (en este caso, SelectById)
        callback?.Invoke();
    }

    /// <summary>
    /// true removes the blocking overlay so the supplier panel can be used; false covers it.
    /// </summary>
    public void HabilitarSubPaneles(bool state)
    {
        BloqueoPanelProveedores.SetActive(!state);
    }


    /// <summary>
    /// Sends the model only when validation passes; otherwise it shows all collected messages in
    /// one modal.
    /// </summary>
    public void AltaProduto()
    {
        warning = "";
        if (ValidarAltaProducto())
        {
            ApiController.Instance.AltaOModificarProducto(ProductoIngresado);
        }
        else
        {
            // Validation fails only after a message has been appended, so warning has at least one
            // character here. For example, " ...vacio," becomes " ...vacio.".
            warning = warning. Substring(0, warning.Length-1) + ".";
            Modal.Raise(warning);
        }
    }

    public void LimpiarListas(List<TMP_InputField> list)
    {
        foreach (TMP_InputField campo in list)
        {
            campo.text = "";
        }
    }

    /// <summary>
    /// Copies every input into ProductoIngresado even when it returns false, and appends one
    /// message for each rule it breaks.
    /// </summary>
    public bool ValidarAltaProducto()
    {
        bool returnValue = true;

        string txtCodigoInterno = CodigoInterno_field.GetInput();
        string txtCodigoRef = CodigoRef_field.GetInput();
        string txtCodigoProvee = CodigoProveedor_field.GetInput();
        string txtNombreCorto = NombreCorto_field.GetInput();
        string txtDescProducto = DescripccionProducto_field.GetInput();
        string txtMedida = Medida_field.GetInput();

        // The description is the only text field that is required; the other empty fields are sent
        // as null.
        if (txtDescProducto != "")
        {
            ProductoIngresado.DescripcionProducto = txtDescProducto;
        }
        else
        {
            warning += " Descripcion factura no se pude enviar vacio,";
            returnValue = false;
        }

        if (txtMedida != "")
        {
            ProductoIngresado.Medida = txtMedida;
        }
        else
        {
            ProductoIngresado.Medida = null;
        }

        if (txtNombreCorto != "")
        {
            ProductoIngresado.NombreCorto = txtNombreCorto;
        }
        else
        {
            ProductoIngresado.NombreCorto = null;
        }

        if (txtCodigoInterno != "")
        {
            ProductoIngresado.CodigoInterno = txtCodigoInterno;
        }
        else
        {
            ProductoIngresado.CodigoInterno = null;
        }

        if (txtCodigoRef != "")
        {
            ProductoIngresado.CodigoReferencia = txtCodigoRef;
        }
        else
        {
            ProductoIngresado.CodigoReferencia = null;
        }

        if (txtCodigoProvee != "")
        {
            ProductoIngresado.CodigoProveedor = txtCodigoProvee;
        }
        else
        {
            ProductoIngresado.CodigoProveedor = null;
        }

        // At least one of the two codes must be present. For example, an empty reference code with
        // internal code "A1" passes.
        if (string.IsNullOrEmpty(txtCodigoRef) && string.IsNullOrEmpty(txtCodigoInterno))
        {
            warning += " Se debe ingresar como minimo un Codigo de Referencia o un Codigo Interno,";
            returnValue = false;
        }


        // A null or -1 id means nothing is selected; the model's earlier value is then left as it
        // was, not cleared.
        if (MarcaDropdown.SelectedId != null && MarcaDropdown.SelectedId != -1)
        {
            ProductoIngresado.IdMarca = MarcaDropdown.SelectedId;
        }

        if (OrigenDropdown.SelectedId != null && OrigenDropdown.SelectedId != -1)
        {
            ProductoIngresado.IdOrigen = OrigenDropdown.SelectedId;
        }

        if (CategoriaDrodown.SelectedId != null && CategoriaDrodown.SelectedId != -1)
        {
            ProductoIngresado.IdCategoria = CategoriaDrodown.SelectedId;
        }

        if (SubcategoriaDropdown.SelectedId != null && SubcategoriaDropdown.SelectedId != -1)
        {
            ProductoIngresado.IdSubcategoria = SubcategoriaDropdown.SelectedId;
        }

        // Blank or whitespace-only inputs are skipped, so entries move up. For example, an empty
        // first field and "X" in the second give ["X"].
        OEMList = new();

        foreach (var campo in OEMs)
        {
            string input = campo.text.Trim();

            if (!string.IsNullOrEmpty(input))
            {
                OEMList.Add(input);
            }
        }

        ProductoIngresado.Oems = OEMList;

        NPartesList = new();

        foreach (var campo in NPartes)
        {
            string input = campo.text.Trim();

            if (!string.IsNullOrEmpty(input))
            {
                NPartesList.Add(input);
            }
        }

        ProductoIngresado.NumerosParte = NPartesList;

        return returnValue;
    }

    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }

    public void DesactivarBotones()
    {
        foreach (var boton in Botones)
        {
            boton.SetActive(false);
        }
    }

    #endregion

    public void EnableDisableFields(bool _state)
    {
        foreach (Campo campo in Campos)
        {
            campo.SetInteractable(_state);
        }
    }

    #region Dropdowns

    /// <summary>
    /// Subcategory is not rebuilt here because its options depend on the selected category.
    /// </summary>
    public void RecargarDropdowns()
    {
        PopulateDropdownCategoria();
        PopulateDropdownMarca();
        PopulateDropdownOrigen();
    }

    public void ClearDropdowns()
    {
        CategoriaDrodown.InitializeWithNoOptions();
        SubcategoriaDropdown.InitializeWithNoOptions();
        MarcaDropdown.InitializeWithNoOptions();
        OrigenDropdown.InitializeWithNoOptions();
    }

    public void PopulateDropdownOrigen()
    {
        List<DropdownOption> lista_options = new List<DropdownOption>();
        foreach (Origen origen in DataManager.Instance.origenes)
        {
            DropdownOption option = new DropdownOption(origen.Nombre, origen.Id);

            lista_options.Add(option);
        }
        OrigenDropdown.SetOptions(lista_options);
    }

    public void PopulateDropdownMarca()
    {
        List<DropdownOption> lista_options = new List<DropdownOption>();
        foreach (Marca marca in DataManager.Instance.marcas)
        {
            DropdownOption option = new DropdownOption(marca.Nombre, marca.Id);

            lista_options.Add(option);
        }
        MarcaDropdown.SetOptions(lista_options);
    }

    public void PopulateDropdownCategoria()
    {
        List<DropdownOption> lista_options = new List<DropdownOption>();
        foreach (Categoria categoria in DataManager.Instance.categorias)
        {
            DropdownOption option = new DropdownOption(categoria.Nombre, categoria.Id);

            lista_options.Add(option);
        }
        CategoriaDrodown.SetOptions(lista_options);
    }

    /// <summary>
    /// The argument is ignored; PopulateDropdownSubcategoria reads the current selection from
    /// CategoriaDrodown itself.
    /// </summary>
    private void OnCategoriaConSubcategoriasDropdownValueChanged(int? selectedId)
    {
        PopulateDropdownSubcategoria();
    }

    public void PopulateDropdownSubcategoria()
    {
        List<DropdownOption> lista_options = new List<DropdownOption>();


        // Finds the category in DataManager.categorias whose Id equals the dropdown's selected id,
        // and lists that category's Subcategorias as options.
        Categoria CategoriaSelected = DataManager.Instance.categorias.Find(p => p.Id == CategoriaDrodown.SelectedId);
        foreach (Subcategoria subcategoria in CategoriaSelected.Subcategorias)
        {
            DropdownOption option = new DropdownOption(subcategoria.Nombre, subcategoria.Id);

            lista_options.Add(option);
        }
        SubcategoriaDropdown.SetOptions(lista_options);
    }

    #endregion


    /// <summary>
    /// The wait panel is shown after the request is started and is hidden again at the start of
    /// ListarProveedores.
    /// </summary>
    public void SolicitarListaDeProveedoresPorProducto(int id)
    {
        ApiController.Instance.TraerProveedoresPorProducto(id);
        PanelCargaEsperaProveedores.SetActive(true);
    }

    /// <summary>
    /// Rebuilds the supplier table from the ids DataManager stored in
    /// proveedoresProductoConsultados, numbering the rows from 1.
    /// </summary>
    public void ListarProveedores()
    {
        PanelCargaEsperaProveedores.SetActive(false);
        LimpiarLista(ProveedoresTransform);
        OutTextProveedores.text = "";

        ProveedoresDelProducto = DataManager.Instance.ObtenerProveedoresPorIds(DataManager.Instance.proveedoresProductoConsultados);

        if (ProveedoresDelProducto.Count == 0 || ProveedoresDelProducto == null)
        {
            OutTextProveedores.text = "No se encontraron proveedores registrados";
        }
        else
        {
            for (int i = 0; i < ProveedoresDelProducto.Count; i++)
            {
                Proveedor p = ProveedoresDelProducto[i];

                FilaProveedor f = Instantiate(proveedorPrefab, ProveedoresTransform);

                int pos = i + 1;

                PopularDatosProveedor(pos, f, p);

                if (i % 2 == 0)
                {
                    f.Background.color = evenColor;
                }
                else
                {
                    f.Background.color = oddColor;
                }
            }
        }

    }

    /// <summary>
    /// Child 0 is kept and every later child is destroyed. Destroy takes effect at the end of the
    /// frame, so childCount does not shrink while the loop runs.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Transform child = content.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// The product count is the number of entries in the supplier's IdProductosProveedor, and
    /// Estado true shows "Activo".
    /// </summary>
    private void PopularDatosProveedor(int pos, FilaProveedor f, Proveedor p)
    {

        f.Numero.text = pos.ToString();
        f.IdProveedor.text = p.Id.ToString();
        f.Rut.text = p.Empresa.rut_empresa;
        f.Nombre.text = p.Empresa.razon_social;
        f.CantidadProductos.text = p.IdProductosProveedor.Count.ToString();
        f.Estado.text = (p.Estado) ? "Activo" : "Inactivo" ;

        f.SetId(p.Id);

    }

    /// <summary>
    /// Raises the print event with the edited product's Id, which ModificarProducto copies into the
    /// view model.
    /// </summary>
    public void ImprimirFlejeConId()
    {
        ImprimirFleje.Raise(ProductoIngresado.Id.Value);
    }

}
