/*
 * Shows a paged, filterable table of stock records. Enabling the component raises a loading event,
 * asks ApiController for the latest stock and fills the category dropdowns. ActualizarStock then
 * takes DataManager's stock as stockRegistrado, copies it into stockActual and lists it.
 * AplicarFiltros and LimpiarFiltrosDeBusqueda rebuild stockActual from stockRegistrado and call
 * ListarStock, which creates a new Paginacion. ActualizarPagina then instantiates one FilaStock
 * row per record on the current page. In both dropdowns option 0 is "Todas", so option n maps to
 * list index n - 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Utils;
using System;
using System.Linq;

public class StockHandler : MonoBehaviour
{
    /// <summary>
    /// The page size passed to each new Paginacion created in InicializarPaginacion.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10;
    public GameEventSO OnCargaScreen;
    public Color oddColor ;
    public Color evenColor ;
    /// <summary>
    /// The row prefab, cloned once for each record on the current page. Its texts and Background
    /// color are filled in after it is instantiated.
    /// </summary>
    public FilaStock filaStock;
    /// <summary>
    /// The parent of the rows. Its first child is the header, which LimpiarLista never destroys.
    /// </summary>
    public Transform ColumnTransform;
    [SerializeField] private TMP_Text OutConsultaText;
    [Header("Paginación")]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Only created in InicializarPaginacion. The page buttons and ActualizarPagina therefore
    /// depend on ListarStock having run once with a non-empty stockActual.
    /// </summary>
    private Paginacion paginacion;
    public UbicacionesHandler ubicacionesHandler;


    /// <summary>
    /// The unfiltered source. Filtering reads from it and builds new lists, leaving it unchanged.
    /// </summary>
    public List<Stock> stockRegistrado = new List<Stock>();
    /// <summary>
    /// The records being paged and drawn. It is always a separate list, either copied from
    /// stockRegistrado or produced by a filter.
    /// </summary>
    public List<Stock> stockActual = new List<Stock>();

    [Header("Inputs de Búsqueda")]
    public TMP_Dropdown FiltroCategorias;
    public TMP_Dropdown FiltroSubcategorias;
    public TMP_InputField searchInputField;
    public TMP_InputField searchCodigo;

    /// <summary>
    /// Holds categories in dropdown order: option n of FiltroCategorias is categorias[n - 1].
    /// </summary>
    [SerializeField]
    public List<Categoria> categorias = new List<Categoria>();
    /// <summary>
    /// The subcategories of the selected category, in the same order as the FiltroSubcategorias
    /// options that follow "Todas".
    /// </summary>
    List<Subcategoria> currentSubcategorias = new List<Subcategoria>();



    /// <summary>
    /// Unity calls the first OnEnable before Start, so this listener is attached after the
    /// dropdowns are first filled. Start runs only once, so re-enabling the component does not add
    /// the listener again.
    /// </summary>
    private void Start()
    {
        // Configurar dropdowns
        // Each category change rebuilds the subcategory options.
        FiltroCategorias.onValueChanged.AddListener(value => OnCategoriaChanged());

        // Leaves the single "Todas" option, which is the same state OnCategoriaChanged produces
        // for category 0.
        FiltroSubcategorias.ClearOptions();
        FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
        FiltroSubcategorias.value = 0;
    }
   /// <summary>
   /// The button listeners are added here and removed in OnDisable, so each enable leaves exactly
   /// one handler on each button.
   /// </summary>
   private void OnEnable()
    {
        // Asegurarse de que los listeners están registrados
        SoliciartStock();
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        ActualizarDropdowns();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SoliciartStock()
    {
        // The loading event is raised before the request is sent, so its listeners run first.
        OnCargaScreen.Raise();
        ApiController.Instance.TraerTodosLosUltimosStock();
    }
    public void ActualizarStock()
    {
        // Replaces both lists with DataManager's current stock. Any earlier filter is dropped, but
        // the filter inputs keep their values.
        stockRegistrado = DataManager.Instance.stockProductos;
        stockActual = new List<Stock>(stockRegistrado);
        // UbicacionesHandler is refreshed before this table is redrawn.
        ubicacionesHandler.ActualizarStock();
        ListarStock();
    }

    public void ListarStock()
    {
        // Clears the rows first, so an empty result shows only the header and the message.
        LimpiarLista();

        if (stockActual.Count == 0)
        {
            RespuestaConsulta("0 Stock encontrados.");
        }
        else
        {
            // A new Paginacion is built for the new count on every listing, so the previous
            // current page is discarded.
            InicializarPaginacion(stockActual.Count);
            ActualizarPagina();
        }
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
    }
  
    public void ActualizarPagina()
    {
        LimpiarLista();

        if (stockActual.Count == 0)
        {
            RespuestaConsulta("0 Stock encontrado.");
        }
        else
        {
            // Disables "previous" on the first page and "next" on the last page.
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

            int startIndex = paginacion.ObtenerIndiceInicio();
            // Min caps the end at the list size. For example, a computed end of 30 with 23 records
            // stops the loop at index 22.
            int endIndex = Mathf.Min(paginacion.ObtenerIndiceFinal(), stockActual.Count);
            Debug.Log("Listar Stock");
            for (int i = startIndex; i < endIndex; i++)
            {

                Stock stock = stockActual[i];
                FilaStock f = Instantiate(filaStock, ColumnTransform);

                // Row numbers count from 1 across all pages. For example, with 10 per page, the
                // page starting at index 10 begins at row 11.
                int position = i + 1;                
                PopulateDatosStock(position, f, stock);

                // The stripe color follows the global index, not the position on the page. Index
                // 0, shown as row 1, uses evenColor.
                f.Background.color = ((i % 2 == 0) ? evenColor : oddColor);
            }

            // The page labels are refreshed only when there are records to show.
            ActualizarTextoPaginacion();
        }
    }
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void SiguientePagina()
    {
        // Paginacion changes its current page, and the redraw reads the new start and end indices
        // from it.
        paginacion.SiguientePagina();
        ActualizarPagina();
    }
    
    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    private void LimpiarLista()
    {
        // El primero es el dropdown con los titulos
        for (int i = 1; i < ColumnTransform.childCount; i ++)
        {
            // Destroy takes effect at the end of the frame, so childCount stays the same during
            // this loop and index i reaches every row.
            Destroy(ColumnTransform.GetChild(i).gameObject);
        }
    }
    /// <summary>
    /// Fills one row. Number, quantities and date come from the record and its position, and names
    /// come from DataManager lookups by id. Plaza and branch names are both looked up by
    /// IdSucursal.
    /// </summary>
    private void PopulateDatosStock(int pos, FilaStock f, Stock s)
    {
        // Obtener detalles del producto y ubicación consultando DataManager
        // Establecer el ID para opererar después
        f.SetId(s.Id);
        // Número de Orden
        f.Numero.text = pos.ToString();
        // Nombre de Plaza
        f.Plaza.text = DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(s.IdSucursal);
        // Nombre de la Sucursal
        f.Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(s.IdSucursal);
        // Nombre de Ubicación
        f.NombreUbicacion.text = DataManager.Instance.ObtenerNombreUbicacionPorId(s.IdUbicacionStock);
        // Nombre de Producto (Descripción)
        f.DescripcionProducto.text = DataManager.Instance.ObtenerDescripcionFacturaProductoPorId(s.IdProducto).ToString();
        // Nombre de Producto (Código interno)
        f.CodIntProducto.text = DataManager.Instance.ObtenerCodigoInternoProductoPorId(s.IdProducto);
        // Cantidad
        f.Cantidad.text = s.Cantidad.ToString();
        // Cantidad crítica del stock
        f.CantidadCritica.text = s.StockCritico.ToString();
        // Fecha de modificación
        f.FechaModificacion.text = s.FechaModificacion.ToString();
    }

    /// <summary>
    /// Used by the listing methods to report an empty result.
    /// </summary>
    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log("RespuestaConsulta " + mensaje);
        OutConsultaText.text = mensaje;
    }


    public void AplicarFiltros()
    {
        // Both texts are trimmed, so input made only of spaces counts as no filter. The
        // comparisons below ignore case, so lowercasing the search does not change the result.
        string codigoFiltro = searchCodigo.text.Trim();
        string busquedaGeneral = searchInputField.text.Trim().ToLower();

        // Filtra desde la lista original
        stockActual = stockRegistrado.Where(s =>
        {
            // Stock whose product id is missing from DataManager.productos is dropped, even when
            // every filter is empty.
            Producto producto = DataManager.Instance.productos.FirstOrDefault(p => p.Id == s.IdProducto);
            if (producto == null) return false;

            // An empty code matches everything. Otherwise any one of the internal, supplier or
            // reference codes may match, following FiltrarPorCriterio's partial or trailing-'*'
            // exact rule.
            bool esCoincidenciaCodigo = string.IsNullOrEmpty(codigoFiltro) ||
                FiltrarPorCriterio(producto.CodigoInterno, codigoFiltro) ||
                FiltrarPorCriterio(producto.CodigoProveedor, codigoFiltro) ||
                FiltrarPorCriterio(producto.CodigoReferencia, codigoFiltro);

            bool esCoincidenciaBusqueda = string.IsNullOrEmpty(busquedaGeneral) ||
                FiltrarBusquedaGeneral(producto, busquedaGeneral);

            // Option 0 accepts every product. Option n compares against categorias[n - 1].Id, and
            // a product without a category never matches a chosen category.
            bool esCoincidenciaCategoria = FiltroCategorias.value == 0 ||
                (producto.IdCategoria.HasValue && producto.IdCategoria.Value == categorias[FiltroCategorias.value - 1].Id);

            // Option n maps to currentSubcategorias[n - 1], which OnCategoriaChanged keeps aligned
            // with the dropdown.
            bool esCoincidenciaSubcategoria = FiltroSubcategorias.value == 0 ||
                (producto.IdSubcategoria.HasValue && currentSubcategorias.Count > 0 &&
                 producto.IdSubcategoria.Value == currentSubcategorias[FiltroSubcategorias.value - 1].Id);

            // A record is kept only when all four conditions hold.
            return esCoincidenciaCodigo && esCoincidenciaBusqueda && esCoincidenciaCategoria && esCoincidenciaSubcategoria;
        }).ToList();

        ListarStock();
    }

  
    public void LimpiarFiltrosDeBusqueda()
    {
        // Clears the inputs. Setting FiltroCategorias to 0 fires the Start listener when the value
        // actually changes, which rebuilds the subcategory options.
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;
        FiltroCategorias.value = 0; // Restablece a "Todas"
        FiltroSubcategorias.value = 0;
        // Restaurar la lista original
        stockActual = new List<Stock>(stockRegistrado);
        ListarStock();
    }
    /// <summary>
    /// A null field never matches. "ABC*" matches only a field equal to "abc", ignoring case. "ABC"
    /// matches any field that contains it, such as "xABCx".
    /// </summary>
    private bool FiltrarPorCriterio(string campo, string filtro)
    {
        if (campo == null) return false;

        // Evalúa según el operador presente en el filtro
        if (filtro.EndsWith("*"))
        {
            return campo.Equals(filtro.TrimEnd('*'), StringComparison.OrdinalIgnoreCase); // Coincidencia exacta
        }
        return campo.Contains(filtro, StringComparison.OrdinalIgnoreCase); // Búsqueda parcial
    }
    
    /// <summary>
    /// Checks for a partial match on name, description, measure, brand, origin, category,
    /// subcategory, OEM codes and part numbers. When the filter ends in '*', the partial result is
    /// discarded and EsCoincidenciaExacta decides, using the filter with the '*' removed.
    /// </summary>
    private bool FiltrarBusquedaGeneral(Producto p, string filtro)
    {
        bool match =
            (!string.IsNullOrEmpty(p.NombreCorto) && p.NombreCorto.Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (!string.IsNullOrEmpty(p.DescripcionProducto) && p.DescripcionProducto.Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (!string.IsNullOrEmpty(p.Medida) && p.Medida.Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdMarca.HasValue && DataManager.Instance.GetMarca(p.IdMarca.Value).Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdOrigen.HasValue && DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value).Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdCategoria.HasValue && DataManager.Instance.GetCategoria(p.IdCategoria.Value).Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdSubcategoria.HasValue &&
            (p.IdCategoria.HasValue &&
             DataManager.Instance.GetSubcategoria(p.IdCategoria.Value, p.IdSubcategoria.Value).Contains(filtro, StringComparison.OrdinalIgnoreCase))) ||
            (p.Oems != null && p.Oems.Any(oem => oem.Contains(filtro, StringComparison.OrdinalIgnoreCase))) ||
            (p.NumerosParte != null && p.NumerosParte.Any(np => np.Contains(filtro, StringComparison.OrdinalIgnoreCase)));

        // Opcional: Si se usa '*' para coincidencias exactas
        return filtro.EndsWith("*") ? EsCoincidenciaExacta(p, filtro.TrimEnd('*')) : match;
    }
    /// <summary>
    /// Checks the same fields as FiltrarBusquedaGeneral, but each one must equal the filter,
    /// ignoring case. Subcategory is checked only when the product also has a category, because its
    /// name is looked up by both ids.
    /// </summary>
    private bool EsCoincidenciaExacta(Producto p, string filtro)
    {
        return
            (!string.IsNullOrEmpty(p.NombreCorto) && p.NombreCorto.Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (!string.IsNullOrEmpty(p.DescripcionProducto) && p.DescripcionProducto.Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (!string.IsNullOrEmpty(p.Medida) && p.Medida.Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdMarca.HasValue && DataManager.Instance.GetMarca(p.IdMarca.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdOrigen.HasValue && DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdCategoria.HasValue && DataManager.Instance.GetCategoria(p.IdCategoria.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdSubcategoria.HasValue &&
             (p.IdCategoria.HasValue &&
              DataManager.Instance.GetSubcategoria(p.IdCategoria.Value, p.IdSubcategoria.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase))) ||
            (p.Oems != null && p.Oems.Any(oem => oem.Equals(filtro, StringComparison.OrdinalIgnoreCase))) ||
            (p.NumerosParte != null && p.NumerosParte.Any(np => np.Equals(filtro, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Runs on every enable, so the category options follow DataManager's current list, and the
    /// selection returns to "Todas".
    /// </summary>
    public void ActualizarDropdowns()
    {
        // Actualizar listas internas desde DataManager
        categorias = DataManager.Instance.categorias;

        List<string> catOpciones = new List<string> { "Todas" };
        foreach (Categoria categoria in categorias)
        {
            catOpciones.Add(categoria.Nombre);
        }

        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(catOpciones);
        FiltroCategorias.value = 0;

        // Called directly because setting value to 0 raises onValueChanged only when the value
        // changes. On the first enable, Start has not attached the listener yet either.
        OnCategoriaChanged();
    }

    /// <summary>
    /// Rebuilds the subcategory options for the selected category. Category 0 gives just "Todas"
    /// and an empty currentSubcategorias.
    /// </summary>
    public void OnCategoriaChanged()
    {
        if (FiltroCategorias.value == 0)
        {
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
            FiltroSubcategorias.value = 0;

            // Limpiar la lista de subcategorías actuales
            currentSubcategorias = new List<Subcategoria>();
        }
        else
        {
            // Actualizar subcategorías basadas en la categoría seleccionada
            Categoria categoriaSeleccionada = categorias[FiltroCategorias.value - 1];
            // Uses the category's own list, so currentSubcategorias and the new options share the
            // same order.
            currentSubcategorias = categoriaSeleccionada.Subcategorias;

            List<string> subOpciones = new List<string> { "Todas" };
            foreach (Subcategoria subcat in currentSubcategorias)
            {
                subOpciones.Add(subcat.Nombre);
            }

            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(subOpciones);
            // The subcategory selection always returns to "Todas" after a category change.
            FiltroSubcategorias.value = 0;
        }
    }
}
