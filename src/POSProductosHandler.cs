/*
 * Shows the registered sale products as a paged, filterable table of row prefabs. The full list is
 * taken from DataManager; AplicarFiltros narrows it with the code, general, brand, size, category
 * and subcategory inputs. It then sorts the result by the first number found in each description,
 * then by the description itself. The result lands in productosActuales, and ListarProductos and
 * ActualizarPagina rebuild the Paginacion object and instantiate rows for the current page. Input
 * fields, dropdowns, buttons and the Enter and Delete keys all funnel into that same
 * filter-then-render path.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using static Controlador;
using System;

/// <summary>
/// Expects the first child of ProductosTransform to be kept. All later children are treated as
/// product rows and destroyed before each redraw.
/// </summary>
public class POSProductosHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    public GameEventSO OffCargaScreen;

    /// <summary>
    /// Copied from DataManager.Instance.categorias by ActualizarDropdowns. Entry n-1 matches option
    /// n of FiltroCategorias, because option 0 is "Todas".
    /// </summary>
    [SerializeField]
    public List<Categoria> categorias = new List<Categoria>();
    /// <summary>
    /// Holds the subcategories of the selected category, offset by one against FiltroSubcategorias
    /// in the same way. It is empty while "Todas" is selected.
    /// </summary>
    private List<Subcategoria> currentSubcategorias = new List<Subcategoria>();

    /// <summary>
    /// Row backgrounds alternate by the row's index in the whole filtered list, not within the
    /// page. Index 0 gets evenColor.
    /// </summary>
    public Color oddColor;
    public Color evenColor;
    public FilaProductoVenta filaProducto;

    // Campos de Búsqueda
    [Header("Inputs Busqueda")]

    [Space]
    public TMP_Dropdown FiltroCategorias;
    public TMP_Dropdown FiltroSubcategorias;

    public TMP_InputField searchInputField;
    public TMP_InputField searchCodigo;
    public TMP_InputField searchMarca;
    public TMP_InputField searchMedida;

    /// <summary>
    /// Parent of the instantiated rows.
    /// </summary>
    public Transform ProductosTransform;
    [SerializeField]
    private int elementosPorPagina = 10;

    // Campos de Búsqueda
    [Header("Campos de Busqueda")]
    [Space]
    private List<ProductoResultado> productosActuales = new List<ProductoResultado>();
    /// <summary>
    /// productosRegistrados is the unfiltered source. productosActuales is the view that pagination
    /// and rows are built from.
    /// </summary>
    private List<ProductoResultado> productosRegistrados = new List<ProductoResultado>();
    private DescuentoActivoProductoViewModel DescuentoSeleccioando = new DescuentoActivoProductoViewModel();

    // Campos de la paginación
    [Header("Paginacion Productos")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Rebuilt by InicializarPaginacion whenever the displayed list changes, so the view returns to
    /// page 1.
    /// </summary>
    private Paginacion paginacion; public GameEventStringSO Modal;



    /// <summary>
    /// The product request is sent first. ActualizarDropdowns then ends by filtering
    /// productosRegistrados as it stands at that moment, without reading any reply to the request.
    /// </summary>
    private void OnEnable()
    {
        SolicitarListaProductos();

        searchInputField.onValueChanged.AddListener(OnCambioBusquedaGeneral);
        searchCodigo.onValueChanged.AddListener(OnCambioBusquedaCodigo);
        searchMarca.onValueChanged.AddListener(CambioBusqueda => AplicarFiltros());
        searchMedida.onValueChanged.AddListener(CambioBusqueda => AplicarFiltros());

        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        FiltroCategorias.onValueChanged.AddListener(value => OnCategoriaChanged());

        ActualizarDropdowns();
    }

    /// <summary>
    /// The brand and size listeners are lambdas, so they are cleared with RemoveAllListeners rather
    /// than by reference.
    /// </summary>
    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        searchInputField.onValueChanged.RemoveListener(OnCambioBusquedaGeneral);
        searchCodigo.onValueChanged.RemoveListener(OnCambioBusquedaCodigo);
        searchMarca.onValueChanged.RemoveAllListeners();
        searchMedida.onValueChanged.RemoveAllListeners();

    }
    private void OnCambioBusquedaGeneral(string a)
    {
        AplicarFiltros();
    }
    private void OnCambioBusquedaCodigo(string a)
    {
        AplicarFiltros();
    }
    /// <summary>
    /// Rebuilds the category options from DataManager with "Todas" at index 0. It forces the
    /// selection back to 0 and calls OnCategoriaChanged directly, which resets subcategories and
    /// reapplies filters.
    /// </summary>
    public void ActualizarDropdowns()
    {
        categorias = DataManager.Instance.categorias;
        var categoriaOptions = new List<string> { "Todas" };
        foreach (var cat in categorias)
        {
            categoriaOptions.Add(cat.Nombre);
        }
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(categoriaOptions);
        FiltroCategorias.value = 0;
        OnCategoriaChanged();
    }


    /// <summary>
    /// Must run before AplicarFiltros reads the subcategory index. It refreshes
    /// currentSubcategorias so that index maps to the chosen category's list. Example: category
    /// option 2 selects categorias[1], and subcategory option 3 later selects
    /// currentSubcategorias[2].
    /// </summary>
    public void OnCategoriaChanged()
    {
        if (FiltroCategorias.value == 0)
        {
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
            FiltroSubcategorias.value = 0;
            currentSubcategorias = new List<Subcategoria>();
        }
        else
        {
            Categoria selectedCategory = categorias[FiltroCategorias.value - 1];
            currentSubcategorias = selectedCategory.Subcategorias;
            var subcatOptions = new List<string> { "Todas" };
            foreach (var subcat in currentSubcategorias)
            {
                subcatOptions.Add(subcat.Nombre);
            }
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(subcatOptions);
            FiltroSubcategorias.value = 0;
        }
        AplicarFiltros();
    }

    public void AplicarFiltros()
    {
        // The code filter is not lowercased like the others. MatchesWildcard matches
        // case-insensitively, so the result is the same.
        string codigoFiltro = searchCodigo.text.Trim();

        string busquedaGeneral = searchInputField.text.Trim().ToLower();
        string filtroMarca = searchMarca.text.Trim().ToLower();
        string filtroMedida = searchMedida.text.Trim().ToLower();

        // A product passes only if every active criterion holds, and an empty input imposes no
        // condition. Products missing the field that a non-empty criterion needs, such as a null
        // IdMarca while a brand filter is set, are excluded.
        productosActuales = productosRegistrados.Where(p =>
        {
            bool cumpleCodigo = string.IsNullOrEmpty(codigoFiltro) ||
                                FiltrarPorCriterio(p.CodigoInterno, codigoFiltro) ||
                                FiltrarPorCriterio(p.CodigoProveedor, codigoFiltro) ||
                                FiltrarPorCriterio(p.CodigoReferencia, codigoFiltro);

            bool cumpleBusquedaGeneral = string.IsNullOrEmpty(busquedaGeneral) ||
                                         FiltrarBusquedaGeneral(p, busquedaGeneral);

            bool cumpleMarca = string.IsNullOrEmpty(filtroMarca) ||
                               (p.IdMarca.HasValue && MatchesWildcard(DataManager.Instance.GetMarca((int)p.IdMarca), filtroMarca));

            bool cumpleMedida = string.IsNullOrEmpty(filtroMedida) ||
                                (!string.IsNullOrEmpty(p.Medida) && MatchesWildcard(p.Medida, filtroMedida));

            // Category and subcategory are compared by Id through the dropdown index minus one.
            // Index 0 ("Todas") accepts every product, including those without a category.
            bool cumpleCategoria = FiltroCategorias.value == 0 ||
                                   (p.IdCategoria.HasValue && p.IdCategoria.Value == categorias[FiltroCategorias.value - 1].Id);

            bool cumpleSubcategoria = FiltroSubcategorias.value == 0 ||
                                      (p.IdSubcategoria.HasValue && currentSubcategorias.Count > 0 &&
                                       p.IdSubcategoria.Value == currentSubcategorias[FiltroSubcategorias.value - 1].Id);

            return cumpleCodigo && cumpleBusquedaGeneral && cumpleMarca && cumpleMedida && cumpleCategoria && cumpleSubcategoria;
        }).OrderBy(p => ObtenerValorNumericoDeDescripcion(p.DescripcionProducto))
        .ThenBy(p => p.DescripcionProducto)
        .ToList();

        ListarProductos();
    }

    /// <summary>
    /// Setting the texts and dropdown values can fire their change listeners and run AplicarFiltros
    /// several times. The last lines then replace that result with an unsorted copy of the whole
    /// registered list on page 1.
    /// </summary>
    public void LimpiarFiltros()
    {
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;
        searchMarca.text = string.Empty;
        searchMedida.text = string.Empty;
        FiltroCategorias.value = 0;
        FiltroSubcategorias.value = 0;
        productosActuales = new List<ProductoResultado>(productosRegistrados);
        InicializarPaginacion(productosActuales.Count);
        ActualizarPagina();
    }

    /// <summary>
    /// A null or empty field never matches a non-empty code filter.
    /// </summary>
    private bool FiltrarPorCriterio(string campo, string filtro)
    {
        if (string.IsNullOrEmpty(campo)) return false;
        return MatchesWildcard(campo, filtro);
    }
    /// <summary>
    /// Matches the filter against the name, description and size, and against the names looked up
    /// for brand, origin, category and subcategory. It also checks every OEM code and part number,
    /// and any single hit is enough.
    /// </summary>
    private bool FiltrarBusquedaGeneral(ProductoResultado p, string filtro)
    {
        return (!string.IsNullOrEmpty(p.NombreCorto) && MatchesWildcard(p.NombreCorto, filtro)) ||
               (!string.IsNullOrEmpty(p.DescripcionProducto) && MatchesWildcard(p.DescripcionProducto, filtro)) ||
               (!string.IsNullOrEmpty(p.Medida) && MatchesWildcard(p.Medida, filtro)) ||
               (p.IdMarca.HasValue && MatchesWildcard(DataManager.Instance.GetMarca((int)p.IdMarca), filtro)) ||
               (p.IdOrigen.HasValue && MatchesWildcard(DataManager.Instance.GetNombreOrigenById((int)p.IdOrigen), filtro)) ||
               (p.IdCategoria.HasValue && MatchesWildcard(DataManager.Instance.GetCategoria((int)p.IdCategoria), filtro)) ||
               (p.IdSubcategoria.HasValue && p.IdCategoria.HasValue && MatchesWildcard(DataManager.Instance.GetSubcategoria((int)p.IdCategoria, (int)p.IdSubcategoria), filtro)) ||
               (p.Oems != null && p.Oems.Any(oem => MatchesWildcard(oem, filtro))) ||
               (p.NumerosParte != null && p.NumerosParte.Any(np => MatchesWildcard(np, filtro)));
    }


    /// <summary>
    /// Compares the same fields as FiltrarBusquedaGeneral, but as a whole-value, case-insensitive
    /// equality with no wildcard handling.
    /// </summary>
    private bool EsCoincidenciaExacta(ProductoResultado p, string filtro)
    {
        return (!string.IsNullOrEmpty(p.NombreCorto) && p.NombreCorto.Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
               (!string.IsNullOrEmpty(p.DescripcionProducto) && p.DescripcionProducto.Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
               (!string.IsNullOrEmpty(p.Medida) && p.Medida.Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
               (p.IdMarca.HasValue && DataManager.Instance.GetMarca((int)p.IdMarca).Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
               (p.IdOrigen.HasValue && DataManager.Instance.GetNombreOrigenById((int)p.IdOrigen).Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
               (p.IdCategoria.HasValue && DataManager.Instance.GetCategoria((int)p.IdCategoria).Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
               (p.IdSubcategoria.HasValue && p.IdCategoria.HasValue && DataManager.Instance.GetSubcategoria((int)p.IdCategoria, (int)p.IdSubcategoria).Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
               (p.Oems != null && p.Oems.Any(oem => oem.Equals(filtro, StringComparison.OrdinalIgnoreCase))) ||
               (p.NumerosParte != null && p.NumerosParte.Any(np => np.Equals(filtro, StringComparison.OrdinalIgnoreCase)));
    }
    /// <summary>
    /// Turns the user pattern into an escaped regex matched case-insensitively, with '*' meaning
    /// any run of characters. A pattern without '*' is a substring search: "filt" matches "Filtro
    /// aceite".
    /// </summary>
    private bool MatchesWildcard(string input, string pattern)
    {
        if (pattern.Length >= 2 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
        {
            // The quoted check runs before Trim, so the quotes must be the outermost characters. A
            // lone "\"" is filtered as plain text.
            string exactPattern = pattern.Substring(1, pattern.Length - 2); // Remueve comillas
            // Regex.Escape turns '*' into "\*", and that is replaced by ".*". The ^ and $ anchors
            // make the quoted pattern cover the whole input: "\"filt*\"" matches "Filtro" but not
            // "Mi filtro".
            string exactRegexPattern = "^" + Regex.Escape(exactPattern).Replace("\\*", ".*") + "$";
            return Regex.IsMatch(input, exactRegexPattern, RegexOptions.IgnoreCase);
        }
        // Trimming happens only after the quoted check, so surrounding spaces are ignored for
        // unquoted patterns alone.
        pattern = pattern.Trim();

        bool startsWithWildcard = pattern.StartsWith("*");
        bool endsWithWildcard = pattern.EndsWith("*");

        // Manejar '*' en el medio de la búsqueda
        if (!startsWithWildcard && !endsWithWildcard && pattern.Contains("*"))
        {
            // With '*' only in the middle, the result is an unanchored search for the parts in
            // order. "a*c" becomes ".*a.*c.*" and matches "xabyc".
            string middleRegex = ".*" + Regex.Escape(pattern).Replace("\\*", ".*") + ".*";
            return Regex.IsMatch(input, middleRegex, RegexOptions.IgnoreCase);
        }

        // Eliminar '*' del inicio y final para procesar búsquedas parciales
        string cleanedPattern = pattern;
        // After the leading '*' is stripped, a lone "*" leaves an empty string. The length check
        // then skips the second cut, and ".*.*" matches anything.
        if (startsWithWildcard) cleanedPattern = cleanedPattern.Substring(1);
        if (endsWithWildcard && cleanedPattern.Length > 0) cleanedPattern = cleanedPattern.Substring(0, cleanedPattern.Length - 1);

        string regexPattern = Regex.Escape(cleanedPattern);

        // Configurar regex según patrón
        if (startsWithWildcard && !endsWithWildcard)
        {
            // A leading '*' anchors at the end only: "*123" matches inputs ending in "123".
            regexPattern = ".*" + regexPattern + "$";
        }
        else if (!startsWithWildcard && endsWithWildcard)
        {
            regexPattern = "^" + regexPattern + ".*";
        }
        else if (startsWithWildcard && endsWithWildcard)
        {
            regexPattern = ".*" + regexPattern + ".*";
        }
        else
        {
            // This branch is reached only when the pattern has no '*' at all, so escaping the
            // trimmed pattern equals escaping cleanedPattern.
            regexPattern = ".*" + Regex.Escape(pattern) + ".*"; // Búsqueda parcial por defecto
        }

        return Regex.IsMatch(input, regexPattern, RegexOptions.IgnoreCase);
    }
    /// <summary>
    /// Key presses are read globally every frame, whichever UI element has focus.
    /// </summary>
    void Update()
    {
        // Detectar tecla Enter para aplicar filtros
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltros();
        }

        // Detectar tecla Supr para limpiar filtros
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            LimpiarFiltros();
        }
    }

    public void LimpiarListaProductos()
    {
        if (ProductosTransform.childCount > 1)
        {
            // Starting at 1 keeps the first child. Unity's Destroy takes effect at the end of the
            // frame, so childCount stays stable while the loop runs.
            for (int i = 1; i < ProductosTransform.childCount; i++)
            {
                Transform child = ProductosTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Shows the loading screen and asks the API for the current branch's products. Nothing here
    /// reads a response; the list is taken from DataManager.Instance.productosVenta by
    /// ActualizarListaProductos.
    /// </summary>
    public void SolicitarListaProductos()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarProductosNegocio(DataManager.Instance.sucursalActual.id);
    }

    /// <summary>
    /// Shows the whole registered list without reapplying the current filter inputs or the numeric
    /// sort. Both fields end up referencing the same list.
    /// </summary>
    public void ActualizarListaProductos()
    {
        productosRegistrados = DataManager.Instance.productosVenta;
        productosActuales = productosRegistrados;
        ListarProductos();
    }

    /// <summary>
    /// Displays a list supplied from outside as-is, bypassing the local filters and sort.
    /// </summary>
    public void ListaResultado(List<ProductoResultado> list)
    {
        productosActuales = list; // Actualizar productos actuales
        ListarProductos();
    }

    /// <summary>
    /// Renders through ActualizarPagina.
    /// </summary>
    public void ListarProductos()
    {
        LimpiarListaProductos();

        // An empty result leaves the list cleared, resets the page texts and disables the paging
        // buttons.
        if (productosActuales.Count == 0)
        {
            RespuestaConsulta("0 Productos encontrados.");
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
            return;
        }

        // Creating a new Paginacion resets to page 1, so every new result set starts from its
        // first page.
        InicializarPaginacion(productosActuales.Count);
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// Redraws only the current page. It is used both after a new result set and after page
    /// navigation.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarListaProductos();

        if (productosActuales.Count == 0)
        {
            RespuestaConsulta("No hay productos disponibles.");
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();
        // Clamps the end index so the last page stops at the list's end. For example, with 23
        // items and 10 per page, the third page runs from index 20 to 23.
        fin = Mathf.Min(fin, productosActuales.Count);

        for (int i = inicio; i < fin; i++)
        {
            ProductoResultado producto = productosActuales[i];
            FilaProductoVenta filaProducto = Instantiate(this.filaProducto, ProductosTransform);

            // Row numbers continue across pages, so the first row of page 2 shows 11 when 10 rows
            // fit on a page.
            int linePosition = i + 1;
            PopularDatosProducto(linePosition, filaProducto, producto);

            if (i % 2 == 0)
            {
                filaProducto.Background.color = evenColor;
            }
            else
            {
                filaProducto.Background.color = oddColor;
            }
        }

        ActualizarTextoPaginacion();
    }

    /// <summary>
    /// Advances the page in Paginacion, then redraws.
    /// </summary>
    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Missing text fields show "No ingresada" and missing stock shows "N/A". Marca and Subgrupo
    /// are optional on the row prefab and are filled only when present.
    /// </summary>
    private void PopularDatosProducto(int pos, FilaProductoVenta f, ProductoResultado p)
    {
        f.Numero.text = pos.ToString(); // Mostrar número secuencial en la tabla
        f.CodInterno.text = p.CodigoInterno ?? "No ingresada";
        f.CodProveedor.text = p.CodigoProveedor ?? "No ingresada";
        f.Descripcion.text = p.DescripcionProducto ?? "No ingresada";

        if (f.Marca != null)
        {
            f.Marca.text = p.IdMarca.HasValue ? GetMarcaById((int)p.IdMarca) : "No ingresada";
        }

        if (f.Subgrupo != null)
        {
            f.Subgrupo.text = p.IdSubcategoria.HasValue ? GetSubcategoriaById((int)p.IdCategoria, (int)p.IdSubcategoria) : "No ingresada";
        }

        f.Medida.text = p.Medida ?? "No ingresada";
        f.Stock.text = p.TotalStock.HasValue ? p.TotalStock.Value.ToString() : "N/A";
        f.Ubicacion.text = p.NombreUbicacion ?? "N/A";
        // Formats the price with no decimals, using Spanish (es-ES) group separators regardless of
        // the device culture.
        f.Precio.text = p.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        // Stores the numeric stock on the row, with 0 when the product has none.
        f.StockAmount = p.TotalStock ?? 0;

        // Polular id de la ubicación en el stock. Este se usará para guardar la venta
        if (p.IdUbicacionStock != null) { 
            f.SetIdUbicacionStock((int)p.IdUbicacionStock);
        }
        // The row keeps the product Id. It also keeps the stock location Id when one exists, which
        // the existing comment notes is used when saving the sale.
        f.SetId(p.Id);

    }

    /// <summary>
    /// Only writes the message to the Unity console.
    /// </summary>
    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log(mensaje);
    }
    /// <summary>
    /// Supplies the primary sort key for AplicarFiltros. It returns the first integer or decimal in
    /// the text, accepting ',' or '.' as the separator. "Disco 2,5 mm" gives 2.5, and "Aro 10
    /// pulgadas" gives 10.
    /// </summary>
    private double ObtenerValorNumericoDeDescripcion(string descripcion)
    {
        if (string.IsNullOrEmpty(descripcion)) return double.MaxValue;

        // Extraer el primer número en la descripción
        Match match = Regex.Match(descripcion, @"\d+([.,]\d+)?");
        // Parsing with the invariant culture after swapping ',' for '.' makes "2,5" and "2.5" give
        // the same value. Descriptions with no number, or empty ones, get double.MaxValue and sort
        // after all numbered ones.
        if (match.Success && double.TryParse(match.Value.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double valor))
        {
            return valor;
        }

        return double.MaxValue;
    }

    /// <summary>
    /// Thin lookups that pass ids straight to DataManager for display text.
    /// </summary>
    public string GetMarcaById(int id) => DataManager.Instance.GetMarca(id);

    public string GetCategoriaById(int id) => DataManager.Instance.GetCategoria(id);

    public string GetSubcategoriaById(int id, int idSubcat) => DataManager.Instance.GetSubcategoria(id, idSubcat);
}
