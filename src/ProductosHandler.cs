/*
 * Drives a product catalogue screen: it loads reference data and the product list through
 * ApiController and DataManager, filters the cached products, and shows the result one page at a
 * time as row prefabs under ColumnTransform. Products can be filtered by code, by wildcard free
 * text, by category and subcategory, or by document number. ProductosRegistrados holds the full
 * list and ProductosActuales the current result. The filter methods replace ProductosActuales and
 * then call InicializarPaginacion before ActualizarPagina, because paging reads the state built by
 * the former. Option 0 of both dropdowns is "Todas", so option k maps to item k-1 of the list
 * behind it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProductosHandler : MonoBehaviour
{
    [SerializeField]
    public List<Categoria> categorias = new List<Categoria>();

    public GameEventSO OnCargaScreen;
    public GameEventSO OffCargaScreen;
    [SerializeField] private TMP_Text OutConsultaText;
    [SerializeField] private TMP_Text OutDocumentoConsultaText;
    public Color oddColor;
    public Color evenColor;
    public FilaProducto filaProducto;
    public Transform ColumnTransform;

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_Dropdown FiltroCategorias;
    public TMP_Dropdown FiltroSubcategorias;
    /// <summary>
    /// Subcategories behind FiltroSubcategorias options 1..n, in the same order; empty while the
    /// category is "Todas". AplicarFiltros indexes it with the dropdown value minus one.
    /// </summary>
    private List<Subcategoria> currentSubcategorias = new List<Subcategoria>();

    public TMP_InputField searchInputField;
    public TMP_InputField searchCodigo;
    public TMP_InputField searchNDocumento;

    [Header("Ventanas")]
    [Space]
    [SerializeField] GameObject[] Ventanas;
    public GameObject ProductosPanel, ClasificacionesPanel, ProveedoresPanel;

    [Header("Paginacion")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private int elementosPorPagina = 10;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Null until InicializarPaginacion runs; ActualizarPagina and the page buttons read it, so a
    /// list must be initialised before any page is drawn.
    /// </summary>
    private Paginacion paginacion;

    // Diccionarios para Marca y Origen, cargados al inicio
    private Dictionary<int, string> marcaNombres = new Dictionary<int, string>();
    private Dictionary<int, string> origenNombres = new Dictionary<int, string>();

    /// <summary>
    /// Full product list taken from DataManager; the filters read it and do not modify it.
    /// </summary>
    private List<Producto> ProductosRegistrados = new List<Producto>();
    private List<Producto> ProductosActuales = new List<Producto>();

    public GameEventStringSO Modal;

    /// <summary>
    /// Windows are closed first; then data is loaded and the brand/origin dictionaries are rebuilt
    /// from whatever DataManager holds at this moment; finally the products panel is shown.
    /// </summary>
    private void OnEnable()
    {
        CerrarVentanas();
        DatosDeArranque();
        PopularDiccionariosMarcaOrigen();

        // Added on every enable and removed in OnDisable, so re-enabling the screen does not stack
        // handlers that would move several pages per click.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        ProductosPanel.SetActive(true);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    void Start()
    {
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(new List<string> { "Todas" });
        FiltroCategorias.value = 0;
        // Registered in Start, which runs once per component, so unlike the page buttons this
        // listener is not added again on each enable.
        FiltroCategorias.onValueChanged.AddListener((int value) =>
        {
            OnCategoriaChanged();
        });

        FiltroSubcategorias.ClearOptions();
        FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
        FiltroSubcategorias.value = 0;
    }

    /// <summary>
    /// Polled every frame whatever control has focus, so pressing Delete inside a search box also
    /// clears every filter.
    /// </summary>
    private void Update()
    {
        // Enter o Numpad Enter
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltros();
        }

        // Suprimir
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            LimpiarFiltros();
        }
    }

    /// <summary>
    /// Options are built in the order of categorias, which keeps the value-minus-one mapping valid.
    /// OnCategoriaChanged is called directly because setting the value to 0 when it is already 0
    /// does not raise onValueChanged.
    /// </summary>
    public void ActualizarDropdowns()
    {
        categorias = DataManager.Instance.categorias;

        List<string> categoryOptions = new List<string> { "Todas" };
        foreach (Categoria cat in categorias)
        {
            categoryOptions.Add(cat.Nombre);
        }
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(categoryOptions);
        FiltroCategorias.value = 0;

        OnCategoriaChanged();
    }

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
            // Example: with value 3 selected, the category is categorias[2], because option 0 is
            // "Todas".
            Categoria selectedCategory = categorias[FiltroCategorias.value - 1];
            currentSubcategorias = selectedCategory.Subcategorias;
            List<string> subcategoryOptions = new List<string> { "Todas" };
            foreach (Subcategoria subcat in currentSubcategorias)
            {
                subcategoryOptions.Add(subcat.Nombre);
            }
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(subcategoryOptions);
            FiltroSubcategorias.value = 0;
        }
    }

    public void AplicarFiltros()
    {
        // Clears the previous status message before the new result is drawn.
        RespuestaConsulta("");
        string codigoFiltro = searchCodigo.text.Trim();
        // Lowercased here, but MatchesWildcard compares case-insensitively anyway; the code filter
        // is only trimmed.
        string busquedaGeneral = searchInputField.text.Trim().ToLower();

        // A product is kept only if it passes all four tests; an empty box or a dropdown at 0
        // skips that test. For example, code "AB*" with the second category kept only products
        // where some code starts with "ab" and IdCategoria equals categorias[1].Id. Results are
        // sorted by the first number in the description, so "DISCO 8" comes before "DISCO 10", and
        // then alphabetically.
        ProductosActuales = ProductosRegistrados
            .Where(p =>
            {
                if (string.IsNullOrEmpty(codigoFiltro) ||
                    FiltrarPorCriterio(p.CodigoInterno, codigoFiltro) ||
                    FiltrarPorCriterio(p.CodigoProveedor, codigoFiltro) ||
                    FiltrarPorCriterio(p.CodigoReferencia, codigoFiltro))
                {
                    if (string.IsNullOrEmpty(busquedaGeneral) || FiltrarBusquedaGeneral(p, busquedaGeneral))
                    {
                        if (FiltroCategorias.value == 0 ||
                            (p.IdCategoria.HasValue && p.IdCategoria.Value == categorias[FiltroCategorias.value - 1].Id))
                        {
                            // The Count check keeps the index in range while no subcategory list
                            // is loaded.
                            if (FiltroSubcategorias.value == 0 ||
                                (p.IdSubcategoria.HasValue && currentSubcategorias.Count > 0 &&
                                 p.IdSubcategoria.Value == currentSubcategorias[FiltroSubcategorias.value - 1].Id))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            })
            .OrderBy(p => ObtenerValorNumericoDeDescripcion(p.DescripcionProducto))
            .ThenBy(p => p.DescripcionProducto)
            .ToList();

        // Paging is rebuilt for the new result and starts again at page 1.
        InicializarPaginacion(ProductosActuales.Count);
        ActualizarPagina();
    }


    /// <summary>
    /// Public entry for the search button; same path as the Enter key.
    /// </summary>
    public void EjecutarBusqueda()
    {
        AplicarFiltros();
    }

    /// <summary>
    /// Validates the number before the request: "12a" or an empty box only sets a message and sends
    /// nothing. Valid numbers are requested for the current branch.
    /// </summary>
    public void BuscarPorDocumento()
    {
        OutDocumentoConsultaText.text = "";
        string documentoNumero = searchNDocumento.text.Trim();
        if (!string.IsNullOrEmpty(documentoNumero))
        {
            if (int.TryParse(documentoNumero, out int numeroDoc))
            {
                ApiController.Instance.ObtenerDocumentosPorNumero(DataManager.Instance.sucursalActual.id, numeroDoc);
            }
            else
            {
                OutDocumentoConsultaText.text = "El número de documento debe ser un valor numérico válido.";
            }
        }
        else
        {
            OutDocumentoConsultaText.text = "Debe ingresar un número de documento.";
        }
    }

    /// <summary>
    /// Searches DataManager.Instance.documentos rather than the API. Several documents may share a
    /// number, and items from all of them count. Each item's Codigo is matched against the product
    /// Id, and the other filters and the description sort are not applied.
    /// </summary>
    public void FiltrarBusquedaDeProductoPorDocumentosEncontrados()
    {
        string numeroDocStr = searchNDocumento.text.Trim();
        OutDocumentoConsultaText.text = "";

        if (!string.IsNullOrEmpty(numeroDocStr))
        {
            if (int.TryParse(numeroDocStr, out int numeroDocumento))
            {
                var resultados = DataManager.Instance.documentos
                    .Where(d => d.NumeroDocumento == numeroDocumento)
                    .ToList();

                if (resultados.Count == 0)
                {
                    OutDocumentoConsultaText.text = "No se encontraron documentos con ese número.";
                }
                else
                {
                    // A HashSet removes repeated codes and gives constant-time lookups in the next
                    // query; items without a Codigo are skipped.
                    var codigosEncontrados = resultados
                        .SelectMany(doc => doc.ListaItem.Items)
                        .Where(item => item.Codigo != null)
                        .Select(item => item.Codigo.Value)
                        .ToHashSet();

                    ProductosActuales = ProductosRegistrados
                        .Where(p => codigosEncontrados.Contains(p.Id))
                        .ToList();

                    if (ProductosActuales.Count == 0)
                    {
                        OutDocumentoConsultaText.text = "No se encontraron productos en los documentos.";
                    }
                    else
                    {
                        OutDocumentoConsultaText.text = $"{ProductosActuales.Count} producto(s) encontrados en los documentos.";
                    }

                    InicializarPaginacion(ProductosActuales.Count);
                    ActualizarPagina();
                }
            }
            else
            {
                OutDocumentoConsultaText.text = "El número de documento debe ser numérico.";
            }
        }
        else
        {
            OutDocumentoConsultaText.text = "Debe ingresar un número de documento.";
        }
    }

    /// <summary>
    /// Setting the category to 0 triggers the Start listener only if the value actually changes.
    /// That listener then rebuilds the subcategory options.
    /// </summary>
    public void LimpiarFiltros()
    {
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;
        searchNDocumento.text = string.Empty;
        FiltroCategorias.value = 0;
        FiltroSubcategorias.value = 0;
        // A copy, so the result list is a separate object from ProductosRegistrados.
        ProductosActuales = new List<Producto>(ProductosRegistrados);
        InicializarPaginacion(ProductosActuales.Count);
        ActualizarPagina();
    }

    /// <summary>
    /// A null or empty field never matches, even for the pattern "*".
    /// </summary>
    private bool FiltrarPorCriterio(string campo, string filtro)
    {
        if (string.IsNullOrEmpty(campo)) return false;
        return MatchesWildcard(campo, filtro);
    }

    /// <summary>
    /// Returns true as soon as any field matches. Brand, origin, category and subcategory are
    /// matched by their names, looked up through DataManager. A subcategory is checked only when
    /// both ids are present, because the lookup needs both of them.
    /// </summary>
    private bool FiltrarBusquedaGeneral(Producto p, string filtro)
    {
        if ((!string.IsNullOrEmpty(p.NombreCorto) && MatchesWildcard(p.NombreCorto, filtro)) ||
            (!string.IsNullOrEmpty(p.DescripcionProducto) && MatchesWildcard(p.DescripcionProducto, filtro)) ||
            (!string.IsNullOrEmpty(p.Medida) && MatchesWildcard(p.Medida, filtro)) ||
            (p.IdMarca.HasValue && MatchesWildcard(GetMarcaById(p.IdMarca.Value), filtro)) ||
            (p.IdOrigen.HasValue && MatchesWildcard(DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value), filtro)) ||
            (p.IdCategoria.HasValue && MatchesWildcard(GetCategoriaById(p.IdCategoria.Value), filtro)) ||
            (p.IdSubcategoria.HasValue && p.IdCategoria.HasValue &&
             MatchesWildcard(GetSubcategoriaById(p.IdCategoria.Value, p.IdSubcategoria.Value), filtro)) ||
            (p.Oems != null && p.Oems.Any(oem => MatchesWildcard(oem, filtro))) ||
            (p.NumerosParte != null && p.NumerosParte.Any(np => MatchesWildcard(np, filtro))))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds a regular expression from the pattern. Regex.Escape turns '*' into "\*", which is
    /// then replaced by ".*" to make it a wildcard. An empty input or pattern is never a match.
    /// </summary>
    private bool MatchesWildcard(string input, string pattern)
    {
        if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(pattern)) return false;

        // Si el patrón está entre comillas, búsqueda exacta de frase
        if (pattern.Length >= 2 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
        {
            // Example: the pattern "filtro*" written inside quotes becomes ^filtro.*$, so "Filtro
            // aceite" matches but "Gran filtro" does not. The quote test runs before the Trim
            // below.
            string exactPhrase = pattern.Substring(1, pattern.Length - 2);
            string regexPattern = "^" + System.Text.RegularExpressions.Regex.Escape(exactPhrase).Replace("\\*", ".*") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(input, regexPattern,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        // Si tiene comodines internos (*), buscarlos en cualquier posición
        // Si sólo son al principio o al final se maneja como antes
        // Ej: "*AUTO*" => contains
        //     "AUTO*" => empieza con "AUTO" + *
        //     "*AUTO" => termina con "*" + "AUTO"

        pattern = pattern.Trim();
        // Example: "*" alone sets both flags; cleanPattern becomes empty and the regex is ".*.*",
        // which matches any non-empty field.
        bool startsWith = pattern.StartsWith("*");
        bool endsWith = pattern.EndsWith("*");

        // Si hay asteriscos internos, tratamos como un contains con comodines por posición
        if (!startsWith && !endsWith && pattern.Contains("*"))
        {
            // Ej: "AUTO*RAD" => buscar algo que contenga "AUTO" + cualquier cosa + "RAD"
            string regexPattern = ".*" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*") + ".*";
            return System.Text.RegularExpressions.Regex.IsMatch(input, regexPattern,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        // Quitar comodines laterales
        string cleanPattern = pattern;
        // Only the edge asterisks are removed, so any inner asterisk stays literal: "*A*B"
        // searches for text ending in "A*B".
        if (startsWith) cleanPattern = cleanPattern.Substring(1);
        if (endsWith && cleanPattern.Length > 0) cleanPattern = cleanPattern.Substring(0, cleanPattern.Length - 1);

        string escapedPattern = System.Text.RegularExpressions.Regex.Escape(cleanPattern);
        string finalRegex;

        if (startsWith && !endsWith)
        {
            // termina en la palabra
            finalRegex = ".*" + escapedPattern + "$";
        }
        else if (!startsWith && endsWith)
        {
            // empieza con la palabra
            finalRegex = "^" + escapedPattern + ".*";
        }
        else if (startsWith && endsWith)
        {
            // contains
            finalRegex = ".*" + escapedPattern + ".*";
        }
        else
        {
            // sin comodines => se usa un contains "general"
            finalRegex = ".*" + System.Text.RegularExpressions.Regex.Escape(pattern) + ".*";
        }

        // The .* prefix and suffix make each branch work with IsMatch, which searches anywhere in
        // the string. Only ^ and $ anchor a match.
        return System.Text.RegularExpressions.Regex.IsMatch(input, finalRegex,
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    // Llenar diccionarios de Marca y Origen
    private void PopularDiccionariosMarcaOrigen()
    {
        // Cleared first, so each enable rebuilds the dictionaries instead of adding to them. The
        // ContainsKey check keeps the first name for a repeated id, where Add would throw.
        marcaNombres.Clear();
        origenNombres.Clear();

        foreach (Marca m in DataManager.Instance.marcas)
        {
            if (!marcaNombres.ContainsKey(m.Id))
            {
                marcaNombres.Add(m.Id, m.Nombre);
            }
        }
        foreach (Origen o in DataManager.Instance.origenes)
        {
            if (!origenNombres.ContainsKey(o.Id))
            {
                origenNombres.Add(o.Id, o.Nombre);
            }
        }
    }

    /// <summary>
    /// Every call restarts at page 1 with elementosPorPagina items per page; the total label shows
    /// the whole result count.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// Raises the loading screen and requests discounts and reference lists for the current branch.
    /// Cached products are listed at once and the loading screen is lowered here; without a cache,
    /// only the full product list is requested.
    /// </summary>
    public void DatosDeArranque()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDescuentosProductosPorSucursal(DataManager.Instance.sucursalActual.id);
        ApiController.Instance.ObtenerDescuentosServiciosPorSucursal(DataManager.Instance.sucursalActual.id);
        ApiController.Instance.ListarCategorias();
        ApiController.Instance.ListarMarcas();
        ApiController.Instance.ListarMedidas();
        ApiController.Instance.ListarUbicaciones();

        if (DataManager.Instance.productos == null || DataManager.Instance.productos.Count == 0)
        {
            SolicitarListaProductos();
        }
        else
        {
            OffCargaScreen.Raise();
            ActualizarListaProductos();
        }
    }

    /// <summary>
    /// Index 0 is the header row and is kept. Destroy takes effect at the end of the frame, so
    /// childCount stays the same while the loop runs and every other row is reached.
    /// </summary>
    public void LimpiarLista()
    {
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Transform child = ColumnTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void CerrarVentanas()
    {
        foreach (GameObject w in Ventanas)
        {
            w.SetActive(false);
        }
    }

    public void SolicitarListaProductos()
    {
        ApiController.Instance.ListarTodosLosProductos();
    }

    /// <summary>
    /// Both fields end up holding the same list object; the filters replace ProductosActuales
    /// rather than editing it, so the full list stays intact.
    /// </summary>
    public void ActualizarListaProductos()
    {
        ProductosRegistrados = DataManager.Instance.productos;
        ProductosActuales = ProductosRegistrados;
        ListarProductos();
    }

    /// <summary>
    /// Shows a list built elsewhere without touching ProductosRegistrados.
    /// </summary>
    public void ListaResultado(List<Producto> list)
    {
        ProductosActuales = list;
        ListarProductos();
    }

    /// <summary>
    /// When the list is empty, only a message is shown and paging is not rebuilt.
    /// </summary>
    public void ListarProductos()
    {
        LimpiarLista();
        if (ProductosActuales.Count == 0)
        {
            RespuestaConsulta("0 Productos encontrados.");
            return;
        }

        InicializarPaginacion(ProductosActuales.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista();
        if (ProductosActuales.Count == 0)
        {
            RespuestaConsulta("0 Productos encontrados.");
            return;
        }

        // The buttons are disabled at the ends, so they cannot request pages beyond the range.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();
        // Clamped so that a short last page does not index past the list; e.g. 23 items at 10 per
        // page gives page 3 indices 20..22.
        fin = Mathf.Min(fin, ProductosActuales.Count);

        for (int i = inicio; i < fin; i++)
        {
            var p = ProductosActuales[i];
            FilaProducto f = Instantiate(filaProducto, ColumnTransform);
            // Row numbers use the absolute index, so page 2 at 10 per page starts at 11.
            int pos = i + 1;
            PopularDatosProducto(pos, f, p);
            // Striping also uses the absolute index: the first item, index 0, gets evenColor.
            f.Background.color = (i % 2 == 0) ? evenColor : oddColor;
        }

        ActualizarTextoPaginacion();
    }

    /// <summary>
    /// Paginacion moves the page; the redraw then refreshes the rows, the button states and the
    /// labels.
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
    /// Null text fields are shown as a placeholder; empty OEM and part-number lists are too. The
    /// lists themselves are joined with "; ".
    /// </summary>
    private void PopularDatosProducto(int pos, FilaProducto f, Producto p)
    {
        f.Numero.text = pos.ToString();
        f.CodInterno.text = p.CodigoInterno ?? "No ingresado";
        f.CodRef.text = p.CodigoReferencia ?? "No ingresado";
        f.CodProveedor.text = p.CodigoProveedor ?? "No ingresado";
        f.Nombre.text = p.NombreCorto ?? "No ingresado";
        f.Descripcion.text = p.DescripcionProducto ?? "No ingresada";
        f.Medida.text = p.Medida ?? "No ingresada";
        // Shown as day-month-year, e.g. 05-03-2024.
        f.FechaModificacion.text = p.FechaModificacion.ToString("dd-MM-yyyy");
        f.OEMs.text = (p.Oems != null && p.Oems.Count > 0) ? string.Join("; ", p.Oems) : "No ingresado";
        f.NPartes.text = (p.NumerosParte != null && p.NumerosParte.Count > 0) ? string.Join("; ", p.NumerosParte) : "No ingresado";
        f.Marca.text = p.IdMarca.HasValue ? GetMarcaById(p.IdMarca.Value) : "No ingresada";
        f.Origen.text = p.IdOrigen.HasValue ? DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value) : "No ingresado";
        f.SetId(p.Id);
    }

    public string GetMarcaById(int id) => DataManager.Instance.GetMarca(id);
    public string GetCategoriaById(int id) => DataManager.Instance.GetCategoria(id);
    public string GetSubcategoriaById(int id, int idSubcat) => DataManager.Instance.GetSubcategoria(id, idSubcat);

    /// <summary>
    /// Sets the status label and also writes the message to the Unity console.
    /// </summary>
    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log("RespuestaConsulta " + mensaje);
        OutConsultaText.text = mensaje;
    }

    /// <summary>
    /// Sort key: the first number in the text, with a comma read as a decimal point, so "PASTILLA
    /// 12,5 MM" gives 12.5. Empty text or text without a number gives double.MaxValue, which sorts
    /// last.
    /// </summary>
    private double ObtenerValorNumericoDeDescripcion(string descripcion)
    {
        if (string.IsNullOrEmpty(descripcion)) return double.MaxValue;
        var match = System.Text.RegularExpressions.Regex.Match(descripcion, @"\d+([.,]\d+)?");
        if (match.Success)
        {
            if (double.TryParse(match.Value.Replace(',', '.'),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out double result))
            {
                return result;
            }
        }
        return double.MaxValue;
    }
}
