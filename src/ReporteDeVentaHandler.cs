/*
 * Shows a sales report for a chosen branch and date range. Enabling the object clears the tables
 * and totals, then asks ApiController for sold items using the two date pickers and the selected
 * branch id. ListarItemsReporte reads DataManager.Instance.itemsVendidos, keeps it as the full
 * result and renders it. Two lists are kept: ventasRegistradas holds the full result and
 * ventasActuales the sorted or filtered view. Every sort and filter rebuilds the pagination, the
 * current page of item rows and the per-category summary from ventasActuales, while the branch
 * dropdown only records the id used by the next request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReporteDeVentaHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    /// <summary>
    /// Item rows are coloured by their zero-based list index and category rows by their one-based
    /// order, so the first item row gets evenColor and the first category row gets oddColor.
    /// </summary>
    public Color oddColor;
    public Color evenColor;
    public FilaVentaItemReporte filaItemReporte;
    public FilaCategoriaReporte filaCateogriaReporte;
    public Transform CategoriasTransform;
    public Transform ItemsTransform;

    [SerializeField] private TMP_Text OutConsultaText;

    [Header("Totales por Tipo")] [Space] [SerializeField]
    private TMP_Text TotalVendidoServicio;

    [SerializeField] private TMP_Text TotalVendidoProductos;

    [SerializeField] private TMP_Text TotalVendidoExtras;

    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField]
    private TMP_Text paginaActualText;

    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Rows per page, passed to every new Paginacion built in InicializarPaginacion.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10;
    private Paginacion paginacion;

    /// <summary>
    /// Full result of the last load; sorting and filtering never change it, and
    /// FiltrarVentasPorCodigo and LimpiarFiltrosDeBusqueda rebuild the view from copies of it.
    /// </summary>
    List<ItemVendidoViewModel> ventasRegistradas = new List<ItemVendidoViewModel>();
    /// <summary>
    /// The view that pages, category rows and totals are built from; after a load it is the same
    /// list object as ventasRegistradas until a sort or filter replaces it with a new list.
    /// </summary>
    List<ItemVendidoViewModel> ventasActuales = new List<ItemVendidoViewModel>();

    [Header("Inputs Busqueda")] [Space] public TMP_Dropdown Sucursales;
    public TMP_InputField searchCodigo;

    [SerializeField] public List<Categoria> categorias = new List<Categoria>();

    /// <summary>
    /// Branch id sent with each report request; set from DataManager's current branch on enable and
    /// when the dropdown is filled, and from the dropdown afterwards.
    /// </summary>
    private int sucursalSeleccionada = 0;

    [Header("Filtros de Fecha")] public DatePicker
        datePickerInicio;

    public DatePicker datePickerFin;

    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        // The screen starts empty before the request is sent, so rows and totals from an earlier
        // visit are not shown.
        LimpiarListaItems();
        LimpiarListaCategorias();
        LimpiarTotales();
        // Every enable resets the branch to DataManager's current branch before requesting, so an
        // earlier dropdown choice is not used for this request.
        sucursalSeleccionada = DataManager.Instance.sucursalActual.id;
        SolicitarReporteDeVentas();
    }


    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }


    /// <summary>
    /// Unity runs Start after the first OnEnable, so the first request has already been sent with
    /// the current branch before the dropdown is filled.
    /// </summary>
    private void Start()
    {
        PopulateSucursalesDropdown();
        // The listener is added after PopulateSucursalesDropdown sets the value, so filling the
        // dropdown does not call OnSucursalDropdownChanged.
        Sucursales.onValueChanged.AddListener(OnSucursalDropdownChanged);
    }


    public void PopulateSucursalesDropdown()
    {
        List<string> nombresSucursales = new List<string>();

        // This local list shadows the dropdown field, which is why the dropdown is reached through
        // this.Sucursales below.
        List<Sucursal> Sucursales = DataManager.Instance.sucursales;

        // Encontrar el índice de la sucursal actual
        int indiceSucursalActual = 0;

        // Recorrer la lista de sucursales y guardar los nombres
        for (int i = 0; i < Sucursales.Count; i++)
        {
            nombresSucursales.Add(Sucursales[i].Nombre);

            if (Sucursales[i].id == DataManager.Instance.sucursalActual.id)
            {
                indiceSucursalActual = i;
            }
        }

        // Limpiar el TMP_Dropdown antes de añadir nuevas opciones
        this.Sucursales.ClearOptions();

        // Añadir los nombres de las sucursales al dropdown
        this.Sucursales.AddOptions(nombresSucursales);

        // Establecer el valor actual al índice de la sucursal que está asociada
        this.Sucursales.value = indiceSucursalActual;

        // Forzar la actualización del dropdown para mostrar el texto de la opción actual
        this.Sucursales.RefreshShownValue();

        // Reads the local branch list, not the dropdown; the id is DataManager's current branch,
        // or the first branch when none matches.
        sucursalSeleccionada = Sucursales[indiceSucursalActual].id;
    }

    /// <summary>
    /// Only records the id; no new request is made until SolicitarReporteDeVentas runs again. An
    /// out-of-range index keeps the previous selection.
    /// </summary>
    public void OnSucursalDropdownChanged(int index)
    {
        List<Sucursal> sucursales = DataManager.Instance.sucursales;

        // Verificar que el índice esté dentro de los límites
        if (index >= 0 && index < sucursales.Count)
        {
            sucursalSeleccionada = sucursales[index].id;
            Debug.Log("Sucursal seleccionada: " + sucursalSeleccionada);
        }
    }

    public void SolicitarReporteDeVentas()
    {
        // Clears the previous status message, such as the empty-result notice written by
        // RespuestaConsulta.
        OutConsultaText.text = "";
        ApiController.Instance.ObtenerItemsVendidos(datePickerInicio.GetSelectedDate(), datePickerFin.GetSelectedDate(),
            sucursalSeleccionada);
    }

    /// <summary>
    /// Paginacion exists only after a result has been loaded through ListarItemsReporte
    /// or one of the sort and filter methods.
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

    void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void ListarTotalesPorCategorias()
    {
        LimpiarTotales();

        // TipoItem 1 adds to products, 2 to services, and any other value, 3 included, to others.
        // With N0 and es-ES, 1234567 is shown as 1.234.567.
        var sumaProductos = ventasActuales.Where(item => item.TipoItem == 1).Sum(item => item.ValorTotal);
        var sumaServicios = ventasActuales.Where(item => item.TipoItem == 2).Sum(item => item.ValorTotal);
        var sumaOtros = ventasActuales.Where(item => item.TipoItem != 1 && item.TipoItem != 2)
            .Sum(item => item.ValorTotal);

        TotalVendidoProductos.text = "Total vendido en Productos " +
                                     sumaProductos.ToString("N0",
                                         System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalVendidoServicio.text = "Total vendido en Servicios " +
                                    sumaServicios.ToString
                                        ("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        TotalVendidoExtras.text = "Total vendido en Otros " + sumaOtros.ToString("N0",
            System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
    }

    public void ListarCategoriasReporte()
    {
        LimpiarListaCategorias();

        // Groups by display name, so a product category and a service type with the same
        // uppercased name share one row, and all uncategorised items share one row. Groups come
        // out in order of first appearance in ventasActuales, so the sort methods also reorder
        // this summary.
        var categoriasAgrupadas = ventasActuales.GroupBy(item => ObtenerNombreCategoria(item));
        int ordenCategoria = 1;
        foreach (var grupoCategoria in categoriasAgrupadas)
        {
            string nombreCategoria = grupoCategoria.Key;
            var cantidadTotal = grupoCategoria.Sum(item => item.Cantidad);
            var valorTotal = grupoCategoria.Sum(item => item.ValorTotal);

            FilaCategoriaReporte filaConsulta = Instantiate(filaCateogriaReporte, CategoriasTransform);
            filaConsulta.Numero.text = ordenCategoria.ToString();
            filaConsulta.Categoria.text = nombreCategoria;
            filaConsulta.CantidadTotal.text = cantidadTotal.ToString();
            filaConsulta.ValorTotal.text =
                valorTotal.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));

            filaConsulta.Background.color = (ordenCategoria % 2 == 0) ? evenColor : oddColor;
            ordenCategoria++;
        }

        // The totals are refreshed here, so every caller of this method also updates the three
        // totals.
        ListarTotalesPorCategorias();
    }

    /// <summary>
    /// Products resolve through the category lookup and services through the service type lookup,
    /// both uppercased; a null Categoria or any other TipoItem gives Sin categoría.
    /// </summary>
    private string ObtenerNombreCategoria(ItemVendidoViewModel item)
    {
        if (item.TipoItem == 1)
        {
            return item.Categoria != null
                ? DataManager.Instance.ObtenerNombreCategoriaPorId((int)item.Categoria).ToUpper()
                : "Sin categoría";
        }
        else if (item.TipoItem == 2)
        {
            return item.Categoria != null
                ? DataManager.Instance.ObtenerNombreTipoServicioPorId((int)item.Categoria).ToUpper()
                : "Sin categoría";
        }

        // Si no coincide con ningún tipo, devolver "Sin categoría"
        return "Sin categoría";
    }

    public void ListarItemsReporte()
    {
        LimpiarListaItems();

        // An empty result clears every list and total, resets the pagination and returns early.
        if (DataManager.Instance.itemsVendidos.Count == 0)
        {
            ventasActuales = new List<ItemVendidoViewModel>();
            InicializarPaginacion(0);
            LimpiarListaItems();
            LimpiarListaCategorias();
            LimpiarTotales();
            RespuestaConsulta("0 Items encontrados en el rango de fechas.");
            return;
        }

        // Keeps a reference to DataManager's list rather than a copy; the sort and filter methods
        // assign new lists to ventasActuales instead of reordering this one.
        ventasRegistradas = DataManager.Instance.itemsVendidos;
        ventasActuales = this.ventasRegistradas;

        InicializarPaginacion(ventasActuales.Count);

        ListarCategoriasReporte();
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void ActualizarPagina()
    {
        LimpiarListaItems();
        // Button state is recomputed on every page change from the pagination's first and last
        // page checks.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        // Asegurar que indiceFinal no exceda la cantidad de elementos
        indiceFinal = Mathf.Min(indiceFinal, ventasActuales.Count);

        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            ItemVendidoViewModel item = ventasActuales[i];
            FilaVentaItemReporte filaConsulta = Instantiate(filaItemReporte, ItemsTransform);
            // pos is the index in ventasActuales plus one, so numbering continues across pages
            // instead of restarting at 1.
            int pos = i + 1;
            PopularItemReporte(pos, filaConsulta, item);
            filaConsulta.Background.color = (i % 2 == 0) ? evenColor : oddColor;
        }

        ActualizarTextoPaginacion();
    }


    private void PopularItemReporte(int pos, FilaVentaItemReporte f, ItemVendidoViewModel p)
    {
        f.Numero.text = pos.ToString();
        // Null codes are shown as No ingresado.
        f.CodigoInterno.text = p.CodigoInterno ?? "No ingresado";
        f.CodigoProveedor.text = p.CodigoProveedor ?? "No ingresado";
        f.CantidadTotal.text = p.Cantidad.ToString() ?? "No ingresado";
        // A null discount is shown as 0.
        decimal descuentoReal = p.DescuentoTotal ?? 0;
        f.DescuentoTotal.text = descuentoReal.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        f.ValorTotal.text = p.ValorTotal.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        if (p.TipoItem == 1)
        {
            f.TipoItem.text = "Producto";
        }
        else if (p.TipoItem == 2)
        {
            f.TipoItem.text = "Servicio";
        }
        else if (p.TipoItem == 3)
        {
            f.TipoItem.text = "No especificado";
        }
        else
        {
            f.TipoItem.text = "NN";
        }

        // With a non-null Categoria and a TipoItem other than 1, 2 or 3, no branch sets the
        // category text, so it keeps what the row prefab holds.
        if (p.Categoria != null)
        {
            if (p.TipoItem == 1)
            {
                f.Categoria.text = DataManager.Instance.ObtenerNombreCategoriaPorId((int)p.Categoria).ToUpper();
            }
            else if (p.TipoItem == 2)
            {
                // Busca el tipo servicio por su id y retorna su nombre
                f.Categoria.text = DataManager.Instance.ObtenerNombreTipoServicioPorId((int)p.Categoria).ToUpper();
            }
            else if (p.TipoItem == 3)
            {
                f.Categoria.text = "Sin categoria";
            }
        }
        else
        {
            f.Categoria.text = "Sin categoria";
        }

        f.Fecha.text = p.Fecha.ToString("dd-MM-yyyy");
        f.SetId(p.IdDocumento);
    }

    public void LimpiarListaItems()
    {
        // Index 0 is kept, so the container's first child is never removed. Destroy takes effect
        // at the end of the frame, so childCount does not shrink during the loop and every later
        // child is reached.
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Transform child = ItemsTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void LimpiarListaCategorias()
    {
        // Same rule as LimpiarListaItems: the first child stays and all later children are
        // destroyed.
        if (CategoriasTransform.childCount > 1)
        {
            for (int i = 1; i < CategoriasTransform.childCount; i++)
            {
                Transform child = CategoriasTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void LimpiarTotales()
    {
        TotalVendidoServicio.text = "";
        TotalVendidoProductos.text = "";
        TotalVendidoExtras.text = "";
    }

    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);
        OutConsultaText.text = _string;
    }

    public void OrdenarPorFecha()
    {
        // OrderBy is stable, so items with equal keys keep their previous relative order; ToList
        // makes a new list and leaves ventasRegistradas unchanged.
        ventasActuales = ventasActuales.OrderBy(item => item.Fecha).ToList();
        // Pagination is rebuilt for the new list, then the page is redrawn and the category
        // summary is rebuilt in the new order.
        InicializarPaginacion(ventasActuales.Count);
        ActualizarPagina();
        ListarCategoriasReporte();
    }

    public void OrdenarPorCategoria()
    {
        // Sorts by the same display name used for the category summary, so the item order follows
        // the summary rows.
        ventasActuales = ventasActuales.OrderBy(item => ObtenerNombreCategoria(item)).ToList();
        InicializarPaginacion(ventasActuales.Count);
        ActualizarPagina();
        ListarCategoriasReporte();
    }

    public void OrdenarPorTipo()
    {
        // Sorts numerically by TipoItem, so products (1) come before services (2).
        ventasActuales = ventasActuales.OrderBy(item => item.TipoItem).ToList();
        InicializarPaginacion(ventasActuales.Count);
        ActualizarPagina();
        ListarCategoriasReporte();
    }

    public void FiltrarVentasPorCodigo()
    {
        // The search text is trimmed, and an empty search restores a copy of the full result.
        string filtro = searchCodigo.text.Trim();
        if (string.IsNullOrEmpty(filtro))
            this.ventasActuales = new List<ItemVendidoViewModel>(ventasRegistradas);
        else
        {
            // An item matches when either code contains the text, ignoring case; null or empty
            // codes never match. For example, a search of ab matches the code XAB12.
            this.ventasActuales = this.ventasRegistradas.Where(item =>
                    (!string.IsNullOrEmpty(item.CodigoInterno) &&
                     item.CodigoInterno.Contains(filtro, StringComparison.OrdinalIgnoreCase))
                    || (!string.IsNullOrEmpty(item.CodigoProveedor) &&
                        item.CodigoProveedor.Contains(filtro, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        InicializarPaginacion(ventasActuales.Count);
        ActualizarPagina();
        ListarCategoriasReporte();
    }

    /// <summary>
    /// Clears the search box and status message and rebuilds the view from a copy of the full
    /// result, in its load order.
    /// </summary>
    public void LimpiarFiltrosDeBusqueda()
    {
        searchCodigo.text = "";
        this.ventasActuales = new List<ItemVendidoViewModel>(ventasRegistradas);
        InicializarPaginacion(ventasActuales.Count);
        LimpiarListaItems();
        LimpiarListaCategorias();
        LimpiarTotales();
        ActualizarPagina();
        ListarCategoriasReporte();
        OutConsultaText.text = "";
    }
}
