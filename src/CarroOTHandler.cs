/*
 * Keeps the item cart for an OT screen, holding products (IdTipoItem 1), services (2) and
 * unregistered extras (3) in ListaActual. It draws them as rows in two paged lists: products and
 * extras together, services apart. Item edits are gated by CheckearEdicion. The add, remove,
 * quantity and discount methods mark unsaved changes on OTHandler and call ActualizarLista.
 * ActualizarLista clears the rows, rebuilds both pagers, redraws the current pages and recomputes
 * totals, treating prices as including 19% IVA. The Validar methods copy the list and comment into
 * CarroActual for ApiController. GetStock compares the list as loaded with the list as last taken
 * and builds per-location stock movements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CarroOTHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text NetoText;
    [SerializeField] private TMP_Text TotalText;
    [SerializeField] private TMP_Text TotalDescuentosText;
    [SerializeField] private TMP_Text IVAText;
    /// <summary>
    /// IVA, TOTAL, NETO and TOTALDESCUENTOS are written by CalcularTotalesCarro after each redraw.
    /// TOTAL is the gross sum including tax. LimpiarTotales zeroes IVA, TOTAL and NETO.
    /// </summary>
    public decimal IVA = 0;
    public decimal TOTAL = 0;
    public decimal NETO = 0;
    public decimal TOTALDESCUENTOS = 0;
    /// <summary>
    /// Page sizes used each time the product and service pagers are rebuilt.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;
    [SerializeField] private int elementosPorPaginaServicios = 50;
    /// <summary>
    /// Working list for all item types, read by the pagers, totals and Validar methods. After
    /// CargarLista it is the same list object as CarroActual.Items, so edits show up in both.
    /// </summary>
    public List<Item> ListaActual = new List<Item>();
    /// <summary>
    /// The ListaItem handed to ApiController. The Validar methods either replace it or point it at
    /// DataManager.listaConsultada.
    /// </summary>
    private ListaItem CarroActual  = new ListaItem();
    public GameEventSO OnCargaScreen;

    //Paginacion General
    [Header("Paginacion General")]
    [Space]
    public Transform ItemsTransform;
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosTextProductos;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Pages the rows of every type except services, so products and extras share these pages.
    /// </summary>
    private Paginacion paginacion;

    public Color oddColor;
    public Color evenColor;

    /// <summary>
    /// Set by AplicarDescuentoProducto and read again by QuitarDescuentoProducto, so the removal
    /// acts on the product that last received a discount.
    /// </summary>
    public ProductoResultado productoConDescuento = new ProductoResultado();

    //Paginacion Servicios
    [Header("Paginacion Servicios")]
    [Space]
    public Transform ItemsTransformServicios;
    [SerializeField] private TMP_Text paginaActualTextServicios;
    [SerializeField] private TMP_Text TotalPaginasTextServicios;
    [SerializeField] private TMP_Text totalElementosTextServicios;
    [SerializeField] private Button botonPaginaSiguienteServicios;
    [SerializeField] private Button botonPaginaAnteriorServicios;
    /// <summary>
    /// Pages service rows (IdTipoItem 2) only.
    /// </summary>
    private Paginacion paginacionServicios;

    [SerializeField] private TMP_Text totalElementosTextServiciosYProductos;

    /// <summary>
    /// Set by AplicarDescuentoServicio and read by QuitarDescuentoServicio, which acts on the
    /// service that last received a discount.
    /// </summary>
    public Servicio servicioConDescuento = new Servicio();

    /// <summary>
    /// Row prefab for products and services. filaItemExtra is used for type 3 rows, which get no
    /// increment or decrement handlers.
    /// </summary>
    public FilaItem filaItem;
    public FilaItem filaItemExtra;
    public GameEventStringSO Modal;
    private string warning;
    public TMP_InputField ComentarioLista;
    public GameEventSO ModalGuardarCarro;
    public GameEventSO ModalAltaVoucherCarro;
    public GameEventIntSO RemoverServicioOperario;
    public GameEventIntSO AgregarServicioOperario;
    public GameEventIntSO QuitarTodosOperarioServicio;

    /// <summary>
    /// Checked through CheckearEdicion at the start of the add, increment and decrement methods.
    /// Removing rows and applying discounts do not check it.
    /// </summary>
    private bool PermitirEdicion = true;
    /// <summary>
    /// stockRecibido holds Clone results of the items as loaded in PopulateLista. stockActual is
    /// the item list captured by ObtenerListaActual or ValidarListaConItems. GetStock compares the
    /// two.
    /// </summary>
    private List<Item> stockRecibido = new List<Item>();
    private List<Item> stockActual = new List<Item>();
    public ListaStockParaActualizarViewModel GetStock(int idSucursal,int? numeroDocumento)
    {
        // Operation type 5 is passed through unchanged into every generated entry. The result is
        // null when there is nothing to move.
        return GenerarListaStockParaActualizar(idSucursal, 5, stockRecibido, stockActual, numeroDocumento);
    }
    

    //Botones
    [Header("Botones")]
    [Space]
    [SerializeField] GameObject[] Botones;
    public OTHandler OTHandler;
    /// <summary>
    /// Listeners are added here and removed in OnDisable, so repeated enable cycles do not attach a
    /// handler twice.
    /// </summary>
    private void OnEnable()
    {
        // Añade escuchadores de clics para los botones
        botonPaginaSiguiente.onClick.AddListener(SiguientePaginaGeneral);
        botonPaginaAnterior.onClick.AddListener(PaginaAnteriorGeneral);

        botonPaginaSiguienteServicios.onClick.AddListener(SiguientePaginaServicios);
        botonPaginaAnteriorServicios.onClick.AddListener(PaginaAnteriorServicios);
    }
    private void OnDisable()
    {
        // Quita escuchadores de clics de los botones
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePaginaGeneral);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnteriorGeneral);

        botonPaginaSiguienteServicios.onClick.RemoveListener(SiguientePaginaServicios);
        botonPaginaAnteriorServicios.onClick.RemoveListener(PaginaAnteriorServicios);
    }
    /// <summary>
    /// Each pager button moves only its own pager. ActualizarPagina still redraws both lists,
    /// because it clears and rebuilds every row.
    /// </summary>
    public void SiguientePaginaGeneral()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnteriorGeneral()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }
    public void SiguientePaginaServicios()
    {
        paginacionServicios.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnteriorServicios()
    {
        paginacionServicios.PaginaAnterior();
        ActualizarPagina();
    }
    public void InicializarPaginacion()
    {
        // The product count here sums quantities, not rows, and type 3 extras are left out. The
        // pagers count the rows that ActualizarPagina draws, and are rebuilt here, when the list
        // changes, so the page buttons can move past page 1.
        int sumCantidad = ListaActual.Where(item => item.IdTipoItem == 1).Sum(item => item.Cantidad);
        int sumCantidad2 = ListaActual.Where(item => item.IdTipoItem == 2).Sum(item => item.Cantidad);

        int total = sumCantidad + sumCantidad2;

        // Example: three product rows with quantity 2 each plus one extra give a pager of 4 rows,
        // while the product label shows 6.
        paginacion = new Paginacion(ListaActual.Count(item => item.IdTipoItem != 2), elementosPorPagina, 1);
        totalElementosTextProductos.text = sumCantidad.ToString();

        paginacionServicios = new Paginacion(ListaActual.Count(item => item.IdTipoItem == 2), elementosPorPaginaServicios, 1);
        totalElementosTextServicios.text = sumCantidad2.ToString();

        // The combined label is product plus service quantities; extras are not counted.
        totalElementosTextServiciosYProductos.text = total.ToString();
    }
    public void Start()
    {
        // Clears the cart on start, so the panel begins with no rows, zeroed pagers and blank
        // totals.
        LimpiarCarro();
    }
    public void LimpiarCarro()
    {
        // Sets editing back to allowed and swaps in new list objects. Lists that other objects
        // still reference, such as an earlier CarroActual.Items, are left untouched. stockRecibido
        // is not reset here.
        PermitirEdicion = true;
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();
        stockActual = new List<Item>();
        ComentarioLista.text = "";
        DesactivarBotones();
        ClearList();
        LimpiarTotales();
        LimpiarListaItemsGeneral();
        LimpiarListaItemsServicios();
        LimpiarDatosPaginacion();
        LimpiarDatosPaginacionServicios();
    }
    public void LimpiarTotales()
    {
        IVA = 0;
        TOTAL = 0;
        NETO = 0;
        NetoText.text = "";
        TotalText.text = "";
        IVAText.text = "";
        TotalDescuentosText.text = "";
    }
    public void BloquearEdicion()
    {
        ComentarioLista.interactable = false;
        PermitirEdicion = false;
    }
    public void HabilitarEdicion()
    {
        ComentarioLista.interactable = true;
        PermitirEdicion = true;
    }
    public bool CheckearEdicion()
    {
        // When editing is locked this shows the modal and returns false, so callers only need to
        // return early.
        if (!PermitirEdicion)
        {
            Modal.Raise("No es posible modificar la los items de una OT Cerrada.");
        }
        return PermitirEdicion;
    }
    public void CalcularTotalesCarro()
    {
        // Each item is recomputed first, so totals follow the current quantities and unit
        // discounts even for rows not on the visible page.
        decimal total = 0;
        decimal totalDescuentos = 0;
        foreach (Item item in ListaActual)
        {
            CalcularValorItem(item);
            total += item.ValorTotal;
            totalDescuentos += (decimal)item.DescuentoTotal;
        }

        TOTAL = total;
        TOTALDESCUENTOS = totalDescuentos;
        // Prices are treated as including 19% IVA. Example: TOTAL 11900 gives NETO 10000.00 and
        // IVA 1900. The labels use "N0" in es-ES, so cents are not shown.
        NETO = Math.Round(total / 1.19m, 2);
        IVA = TOTAL - NETO;

        TotalDescuentosText.text = TOTALDESCUENTOS.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        NetoText.text = NETO.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalText.text = TOTAL.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        IVAText.text = IVA.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }
    public void ClearList()
    {
        ListaActual.Clear();
    }
    public void AgregarItemProducto(int Id, int IdUbicacionStock)
    {
        if (!CheckearEdicion()) return;
        // Product rows are keyed by code plus stock location, so the same product taken from two
        // locations becomes two rows.
        Item i = ListaActual.FirstOrDefault(item => item.Codigo == Id && item.IdTipoItem == 1 && item.IdUbicacionStock == IdUbicacionStock);
        if (i != null)
        {
            // Example: Cantidad 4 with 4 in stock gives 5 > 4 and shows the modal. If the stock
            // lookup returns null, the lifted comparison is false and the quantity still rises.
            if (i.Cantidad + 1 > DataManager.Instance.ObtenerTotalStockPorId(Id, IdUbicacionStock))
            {
                Modal.Raise("Stock Insuficiente");
            }
            else
            {
                i.Cantidad = i.Cantidad + 1;
                CalcularValorItem(i);
            }
        }
        else
        {
            // A new row starts with zero discount and ValorTotal 0. CalcularValorItem fills in the
            // value when ActualizarLista redraws.
            Item newItem = new Item();
            ProductoResultado Resultado = new ProductoResultado();
            Resultado = DataManager.Instance.ObtenerProductoResultadoPorId(Id, IdUbicacionStock);

            if (Resultado.Precio <= 0)
            {
                Modal.Raise("No se puden agregar productos con Precio 0");
                return;
            }
            // Products are refused when their price is 0 or below, or when their location is the
            // one named "TRANSITO". Both cases return before marking changes.
            if(DataManager.Instance.ObtenerNombreUbicacionPorId(IdUbicacionStock)== "TRANSITO")
            {
                Modal.Raise("No se puden agregar productos en TRANSITO");
                return;
            }

            newItem.Id = null;
            newItem.IdTipoItem = 1;
            newItem.Codigo = Resultado.Id;
            newItem.CodigoInterno = Resultado.CodigoInterno;
            newItem.Descripcion = TruncarTexto(Resultado.DescripcionProducto,30);
            newItem.Cantidad = 1;
            newItem.PrecioUnitario = Resultado.Precio;
            newItem.DescuentoTotal = 0;
            newItem.DescuentoUnitario = 0;
            newItem.ValorTotal = 0;
            newItem.Estado = true;
            newItem.IdUbicacionStock = Resultado.IdUbicacionStock;
            ListaActual.Add(newItem);
        }
        // Reached on both branches above, including the insufficient-stock case, so the list is
        // redrawn either way.
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }
    public void AgregarItemServicio(int id)
    {
        if (!CheckearEdicion()) return;
        Debug.Log("AgregarItemServicio");
        // Services merge by code alone, with no location, stock or price check. Each code
        // therefore has at most one row when added through here.
        Item i = ListaActual.FirstOrDefault(item => item.Codigo == id && item.IdTipoItem == 2);
        if (i != null)
        {
            i.Cantidad++;
            CalcularValorItem(i);

        }
        else
        {
            Item newItem = new Item();
            Servicio servicio = new Servicio();
            servicio = DataManager.Instance.ObtenerServicioPorId(id);

            newItem.Id = null;
            newItem.IdTipoItem = 2;
            newItem.Codigo = servicio.Id;
            newItem.CodigoInterno = servicio.Id.ToString();
            newItem.Descripcion = TruncarTexto(servicio.Descripcion,30);
            newItem.Cantidad = 1;
            newItem.PrecioUnitario = servicio.Precio;
            newItem.DescuentoTotal = 0;
            newItem.DescuentoUnitario = 0;
            newItem.ValorTotal = 0;
            newItem.Estado = true;
            newItem.IdUbicacionStock = null;
            ListaActual.Add(newItem);
        }
        OTHandler.CambiosSinGuardar();
        ActualizarLista();

    }
    /// <summary>
    /// Every call adds a separate row and never merges. Codigo is null, so the code-based lookups
    /// in IncrementarCantidad and DecrementarCantidad never match an extra.
    /// </summary>
    public void AgregarItemExtraNoRegistrado(int monto, string descripcion)
    {
        if (!CheckearEdicion()) return;
        Debug.Log("AgregarItemServicio");
        Item newItem = new Item();

        newItem.Id = null;
        newItem.IdTipoItem = 3;
        newItem.Codigo = null;
        newItem.CodigoInterno = "";
        newItem.Descripcion = descripcion;
        newItem.Cantidad = 1;
        newItem.PrecioUnitario = monto;
        newItem.DescuentoTotal = 0;
        newItem.DescuentoUnitario = 0;
        newItem.ValorTotal = 0;
        newItem.Estado = true;
        newItem.IdUbicacionStock = null;
        ListaActual.Add(newItem);
        OTHandler.CambiosSinGuardar();
        ActualizarLista();

    }

    private string TruncarTexto(string texto, int maxLength)
    {
        // Null or empty text gives an empty string. Example: a 35-character description keeps only
        // its first 30 characters.
        if (string.IsNullOrEmpty(texto)) return string.Empty;
        return texto.Length > maxLength ? texto.Substring(0, maxLength) : texto;
    }

    public void SolicitarLista(int idLista)
    {
        // Raises the loading screen event and sends the request. This method does not wait for the
        // result or read it.
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerListaPorId(idLista);
    }
    public void PopulateLista()
    {
        ListaActual = new List<Item>();
        stockActual = new List<Item>();
        CarroActual = new ListaItem();
        // CarroActual becomes DataManager's own object, so later writes to CarroActual change
        // listaConsultada.
        CarroActual = DataManager.Instance.listaConsultada;
        // This baseline is taken before any editing. It is what GetStock compares against to work
        // out stock changes made in this session.
        stockRecibido = DataManager.Instance.listaConsultada.Items.Select(item => item.Clone()).ToList();
        // The new List holds the same Item objects as listaConsultada.Items, so quantity and
        // discount edits also reach DataManager's items.
        ListaActual = new List<Item>(DataManager.Instance.listaConsultada.Items);
        ComentarioLista.text = CarroActual.Comentario;
        ActualizarLista();
        DesactivarBotones();
        OTHandler.CompletarTarea();
    }
    public void CargarLista(int id)
    {
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();
        CarroActual = DataManager.Instance.ObtenerListaItemPorId(id);
        // ListaActual is now the same list object as CarroActual.Items, not a copy.
        ListaActual = CarroActual.Items;
        ComentarioLista.text = CarroActual.Comentario;
        ActualizarLista();
        foreach (Item item in ListaActual.Where(i => i.IdTipoItem == 2))
            for (int n = 0; n < item.Cantidad; n++) AgregarServicioOperario.Raise((int)item.Codigo.Value);
        DesactivarBotones();
    }
    /// <summary>
    /// Same as the id overload but takes the ListaItem directly and raises no operator events.
    /// </summary>
    public void CargarLista(ListaItem _carroActual)
    {
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();
        CarroActual = _carroActual;
        ListaActual = CarroActual.Items;
        ComentarioLista.text = CarroActual.Comentario;
        ActualizarLista();
        DesactivarBotones();
    }
    public void DesactivarBotones()
    {
        // Null entries in Botones are skipped; every other entry is hidden.
        foreach (GameObject boton in Botones)
        {
            if (boton != null)
            {
                boton.SetActive(false);
            }
        }
    }
    public void AplicarDescuentoProducto(int idDescuento)
    {
        productoConDescuento = DataManager.Instance.productoParaDescuento;
        // Buscar el descuento en la lista de descuentos aplicados
        var descuento = DataManager.Instance.descuentosProductosParticular.FirstOrDefault(d => d.IdDescuento == idDescuento);
        if (descuento == null)
        {
            throw new Exception("El descuento no se encontró.");
        }

        // Buscar el producto en la lista actual
        var productosActuales = ListaActual.Where(i => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1).ToList();
        if (productosActuales.Count == 0)
        {
            throw new Exception("El producto no se encuentra en la lista actual.");
        }
        decimal porcentajeDescuento = (decimal)descuento.PorcentajeDescuento;

        foreach (var item in productosActuales)
        {
            // Calcular el descuento total
            item.DescuentoUnitario = (item.PrecioUnitario * porcentajeDescuento) / 100;

            item.DescuentoTotal = item.DescuentoUnitario * item.Cantidad;


            // Actualizar el valor total del producto
            item.ValorTotal = (item.PrecioUnitario * item.Cantidad) - item.DescuentoTotal.Value;

            // Asegurarse de que el valor total no sea negativo
            if (item.ValorTotal < 0)
            {
                throw new Exception("El valor total no puede ser negativo.");
            }
        }
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }
    public void QuitarDescuentoProducto()
    {
        // Uses the product stored by the last AplicarDescuentoProducto, not an argument.
        var productosActuales = ListaActual.Where(i => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1).ToList();
        if (productosActuales.Count == 0)
        {
            throw new Exception("El producto no se encuentra en la lista actual.");
        }

        foreach (var item in productosActuales)
        {
            // Calcular el descuento total
            item.DescuentoUnitario = 0;

            item.DescuentoTotal = 0;


            // Actualizar el valor total del producto
            item.ValorTotal = (item.PrecioUnitario * item.Cantidad);

            // Asegurarse de que el valor total no sea negativo
            if (item.ValorTotal < 0)
            {
                throw new Exception("El valor total no puede ser negativo.");
            }
        }
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }
    public void QuitarDescuentoServicio()
    {
        // Only the first matching service row is changed. Services merge by code when added, so
        // one row per code is expected.
        var servicioActuales = ListaActual.FirstOrDefault(i => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);
        if (servicioActuales == null)
        {
            throw new Exception("El servicio no se encuentra en la lista actual.");
        }

        // Calcular el descuento total
        servicioActuales.DescuentoUnitario = 0;

        servicioActuales.DescuentoTotal = 0;

        // Actualizar el valor total del servicio
        servicioActuales.ValorTotal = (servicioActuales.PrecioUnitario * servicioActuales.Cantidad) - (servicioActuales.DescuentoTotal ?? 0);//quitar el descuento;

        // Asegurarse de que el valor total no sea negativo
        if (servicioActuales.ValorTotal < 0)
        {
            throw new Exception("El valor total no puede ser negativo.");
        }

        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }
    public void AplicarDescuentoServicio(int idDescuento)
    {
        servicioConDescuento = DataManager.Instance.servicioParaDescuento;
        // Buscar el descuento en la lista de descuentos aplicados
        var descuento = DataManager.Instance.descuentosServiciosParticular.FirstOrDefault(d => d.IdDescuento == idDescuento);
        if (descuento == null)
        {
            throw new Exception("El descuento no se encontró.");
        }

        // Buscar el servicio en la lista actual
        var servicioActual = ListaActual.FirstOrDefault(i => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);
        if (servicioActual == null)
        {
            throw new Exception("El servicio no se encuentra en la lista actual.");
        }
        // The field is read as ProcentajeDescuento on service discounts, unlike
        // PorcentajeDescuento on product discounts.
        decimal porcentajeDescuento = (decimal)descuento.ProcentajeDescuento;

        // Calcular el descuento total
        servicioActual.DescuentoUnitario = (servicioActual.PrecioUnitario * porcentajeDescuento) / 100 ;

        servicioActual.DescuentoTotal = servicioActual.DescuentoUnitario * servicioActual.Cantidad;

        // Actualizar el valor total del servicio
        servicioActual.ValorTotal = (servicioActual.PrecioUnitario * servicioActual.Cantidad) - (servicioActual.DescuentoTotal ?? 0);

        // Asegurarse de que el valor total no sea negativo
        if (servicioActual.ValorTotal < 0)
        {
            throw new Exception("El valor total no puede ser negativo.");
        }

        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }

    public void ListarItems()
    {
        var Listaya = ListaActual.Where(item => item.IdTipoItem != 2).ToList();
        var Listayita = ListaActual.Where(item => item.IdTipoItem == 2).ToList();
        // With no rows left, LimpiarCarro resets the pagers, labels and totals, and also sets
        // PermitirEdicion back to true. RespuestaConsulta has an empty body.
        if (Listaya.Count == 0 && Listayita.Count == 0)
        {
            RespuestaConsulta("0 Items encontrados.");
            LimpiarCarro();
        }
        else
        {
            InicializarPaginacion();
            ActualizarPagina();
        }
    }

    public void ActualizarPagina()
    {

        LimpiarListaItemsGeneral();
        LimpiarListaItemsServicios();

        bool esEditable = true;
        // States 3 and 4 draw the rows read-only. -1 leaves them editable.
        int estadoOt = OTHandler.IdEstadoOT();
        if (estadoOt != -1)
        {
            if (estadoOt == 4 || estadoOt == 3)
            {
                esEditable = false;
            }
        }


        // Obtener elementos para la página actual
        List<Item> itemsEnPagina = ListaActual.Where(item => item.IdTipoItem != 2).ToList();

        // i is the index into the filtered list, not the page, so row colours keep alternating
        // across pages. The upper bound is clipped to the list count, so the last page stops at
        // the final row.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), itemsEnPagina.Count); i++)
        {
            Item item = itemsEnPagina[i];

            CalcularValorItem(item);
            // Extra rows get only a remove handler. Products get increment and decrement handlers
            // as well.
            if (item.IdTipoItem == 3)
            {
                FilaItem filaItems = Instantiate(filaItemExtra, ItemsTransform);
                filaItems.cantidadItem = item.Cantidad;
                PopularDatosItem(filaItems, item);
                EstablecerStockDisponible(item, filaItems);
                EstablecerColorFila(i, filaItems);
                filaItems.thisItem = item;
                filaItems.OnRemoverItem = EliminarItemDelCarro;

                if (!esEditable) filaItems.BloquearEdicion();
            }
            else
            {
                FilaItem fila = Instantiate(filaItem, ItemsTransform);
                fila.cantidadItem = item.Cantidad;
                PopularDatosItem(fila, item);
                EstablecerStockDisponible(item, fila);
                EstablecerColorFila(i, fila);
                fila.thisItem = item;
                fila.OnRemoverItem = EliminarItemDelCarro;
                fila.OnIncrement = IncrementarCantidad;
                fila.OnDecrement = DecrementarCantidad;
                if (!esEditable) fila.BloquearEdicion();
            }
        }

        // Actualizar UI de paginación
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
        /////PAGINACION SERVICIOS
        List<Item> itemsEnPaginaServicios = ListaActual.Where(item => item.IdTipoItem == 2).ToList();

        for (int i = paginacionServicios.ObtenerIndiceInicio(); i < Mathf.Min(paginacionServicios.ObtenerIndiceFinal(), itemsEnPaginaServicios.Count); i++)
        {
            Item item = itemsEnPaginaServicios[i];

            CalcularValorItem(item);
            {
                FilaItem fila = Instantiate(filaItem, ItemsTransformServicios);
                fila.cantidadItem = item.Cantidad;
                PopularDatosItem(fila, item);
                EstablecerStockDisponible(item, fila);
                EstablecerColorFila(i, fila);
                fila.thisItem = item;
                fila.OnRemoverItem = EliminarItemDelCarro;
                fila.OnIncrement = IncrementarCantidad;
                fila.OnDecrement = DecrementarCantidad;
                if (!esEditable) fila.BloquearEdicion();
            }
        }
        paginaActualTextServicios.text = paginacionServicios.PaginaActual.ToString();
        TotalPaginasTextServicios.text = paginacionServicios.TotalPaginas.ToString();
        // Totals are recomputed after every redraw and cover all rows, not just the visible pages.
        CalcularTotalesCarro();
    }

    public void LimpiarListaItemsGeneral()
    {
        // Keeps child 0 and destroys the rest, from last to first. Destroy takes effect at the end
        // of the frame, so childCount does not change during the loop.
        if (ItemsTransform.childCount > 1)
        {
            for (int i = ItemsTransform.childCount - 1; i >= 1; i--)
            {
                Transform child = ItemsTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }
    public void LimpiarListaItemsServicios()
    {
        if (ItemsTransformServicios.childCount > 1)
        {
            for (int i = ItemsTransformServicios.childCount - 1; i >= 1; i--)
            {
                Transform child = ItemsTransformServicios.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void ActualizarLista()
    {
        LimpiarListaItemsGeneral();
        LimpiarListaItemsServicios();
        ListarItems();
    }
    private void PopularDatosItem(FilaItem f, Item i)
    {
        f.thisItem = i;
        // Type letters: 1 is "P", 2 is "S", 3 is "E", and any other value is "NN".
        if (i.IdTipoItem == 1)
        {
            f.Tipo.text = "P";
        }
        else if (i.IdTipoItem == 2)
        {
            f.Tipo.text = "S";
        }
        else if (i.IdTipoItem == 3)
        {
            f.Tipo.text = "E";
        }
        else
        {
            f.Tipo.text = "NN";
        }
        f.CodInterno.text = i.CodigoInterno;
        f.Descripcion.text = i.Descripcion;
        f.PrecioUnitario.text = i.PrecioUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.cantidad.text = i.Cantidad.ToString();
        f.Valor.text = i.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        // These casts need both discount fields to be non-null. Every add path sets them to 0, and
        // CalcularValorItem has already run for the row.
        decimal DescuentoUnitario = (decimal)i.DescuentoUnitario;
        decimal DescuentoTotal = (decimal)i.DescuentoTotal;
        f.Descuento.text = DescuentoUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.DescuentoTotal.text = DescuentoTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }
    private void EstablecerStockDisponible(Item item, FilaItem fila)
    {
        // Products get the DataManager stock for their code and location, with 99 when the lookup
        // returns null. Services and extras always get 99. A null Codigo is looked up as 0.
        fila.stockDisponible = item.IdTipoItem == 1 ? (DataManager.Instance.ObtenerTotalStockPorId(item.Codigo ?? 0, item.IdUbicacionStock) ?? 99) : 99;
    }

    private void EstablecerColorFila(int index, FilaItem fila)
    {
        // Even indexes use evenColor and odd ones use oddColor.
        fila.Background.color = index % 2 == 0 ? evenColor : oddColor;
    }
    private void EliminarItemDelCarro(Item item)
    {
        // For a service, its operator assignments are cleared before the row is removed.
        if(item.IdTipoItem == 2)
        {
            QuitarTodosOperarioServicio.Raise((int)item.Codigo.Value);
        }
        ListaActual.Remove(item);
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }

    public void IncrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        if (!CheckearEdicion()) return;
        Item itemModificado = new Item();
        if (idUbicacionStock != null)
        {
            // With a location, the match uses code, type and location. Without one, it uses code
            // and type, which is how services are found.
            itemModificado = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo && item.IdUbicacionStock == idUbicacionStock);
        }
        else
        {
            itemModificado = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo);
        }
        if(itemModificado != null)
        {
            itemModificado.Cantidad++;
            CalcularValorItem(itemModificado);
            ActualizarLista();
            // Raised after the redraw, once per added unit, matching the per-unit replay in
            // CargarLista.
            if (itemModificado.IdTipoItem == 2)
            {
               
                AgregarServicioOperario.Raise((int)itemModificado.Codigo.Value);
            }
        }
        
        OTHandler.CambiosSinGuardar();
    }
    public void DecrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        if (!CheckearEdicion()) return;
        Item itemModificado = new Item();
        if(idUbicacionStock != null)
        {
            // With a location, this match uses code and location only, without the type.
            itemModificado = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdUbicacionStock == idUbicacionStock);
        }
        else
        {
            itemModificado = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo);
        }
        if (itemModificado != null)
        {
            itemModificado.Cantidad--;
            CalcularValorItem(itemModificado);
            ActualizarLista();
            if (itemModificado.IdTipoItem == 2)
            {
                
                // Removes one operator assignment per unit taken away, mirroring
                // IncrementarCantidad.
                RemoverServicioOperario.Raise((int)itemModificado.Codigo.Value);
            }
        }
        OTHandler.CambiosSinGuardar();
    }

    private void ActualizarTextoPaginacion()
    {
        // Writes only the product pager labels.
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }
    public void LimpiarListaItems()
    {

        // Same cleanup as LimpiarListaItemsGeneral: keeps child 0 of ItemsTransform.
        if (ItemsTransform.childCount > 1)
        {
            for (int i = ItemsTransform.childCount - 1; i >= 1; i--)
            {
                Transform child = ItemsTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void CalcularValorItem(Item item)
    {
        // Calcular el valor total del item
        decimal precioConDescuento = item.PrecioUnitario - item.DescuentoUnitario.Value;
        item.DescuentoTotal = item.DescuentoUnitario.Value * item.Cantidad;
        item.ValorTotal = precioConDescuento * item.Cantidad;
    }

    public void SwipeToModifyMode()
    {
        DesactivarBotones();
    }

    public void RespuestaConsulta(string mensaje)
    {

    }

    // Actualizar la paginación cuando se reciban los datos
    public void InicializarPaginacion(int total)
    {
        // Rebuilds only the product pager, from an external row count that is also shown as the
        // product total.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosTextProductos.text = total.ToString();
    }

    public void ModalGuardarLista()
    {
        ModalGuardarCarro.Raise();
    }
    public bool ValidarGuardarLista()
    {
        bool isResult = true;
        // The warning text is reset here; the other Validar methods append to it. The new
        // ListaItem has a null id, which is then sent to CrearOModificarListaItem.
        warning = "Revisar los siguientes valores : ";
        CarroActual = new ListaItem();
        CarroActual.IdListaItem = null; //Api Response
        string comentario = ComentarioLista.text;
        CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;

        if (ListaActual.Count > 0)
        {
            CarroActual.Items = ListaActual;
        }
        else
        {
            warning += "Debe haber al menos un item en el carro,";
            isResult = false;
        }
        if (comentario != "")
        {
            CarroActual.Comentario = comentario;
        }
        else
        {
            // An empty comment is replaced by today's date, for example "05-03-2024"-style text in
            // the dd-MM-yyyy format.
            CarroActual.Comentario = DateTime.Now.ToString("dd-MM-yyyy");
        }
        return isResult;
    }
    public bool ValidarCarroParaOT()
    {
        bool isResult = true;
        string comentario = ComentarioLista.text;
        // Always returns true. It writes the branch, comment and items into
        // DataManager.listaConsultada itself, because CarroActual is that object.
        CarroActual = DataManager.Instance.listaConsultada;
        CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;
        CarroActual.Comentario = comentario;
        CarroActual.Items = ListaActual;
        return isResult;
    }
    public bool ValidarCarroConItems()
    {
        bool isResult = true;
        if (ListaActual.Count > 0)
        {
            string comentario = ComentarioLista.text;
            // Like ValidarCarroParaOT but requires at least one item. It also writes into
            // DataManager.listaConsultada.
            CarroActual = DataManager.Instance.listaConsultada;
            CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;
            CarroActual.Comentario = comentario;
            CarroActual.Items = ListaActual;
        }
        else
        {
            warning += "Debe haber al menos un item en el carro,";
            isResult = false;
        }

        return isResult;
    }
    public bool ValidarModificarLista()
    {
        bool isResult = true;
        if (ListaActual.Count > 0)
        {
            // Keeps the current CarroActual, with its id and comment as loaded, and only replaces
            // its items.
            CarroActual.Items = ListaActual;
        }
        else
        {
            warning += "Debe haber al menos un item en el carro,";
            isResult = false;
        }
        return isResult;
    }
    public void AltaLista()
    {
        if (ValidarGuardarLista())
        {
            ApiController.Instance.CrearOModificarListaItem(CarroActual);
        }
        else
        {
            // Turns the trailing comma into a period, for example "…en el carro," becomes "…en el
            // carro.".
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    public void ModificarLista()
    {
        if (ValidarModificarLista())
        {
            ApiController.Instance.CrearOModificarListaItem(CarroActual);
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }
    public ListaItem ObtenerListaActual()
    {
        if (ValidarCarroParaOT())
        {
            // stockActual becomes the same list object as ListaActual. This is the current side of
            // the GetStock comparison.
            stockActual = CarroActual.Items;
            return CarroActual;
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
            return null;
        }
    }
    public ListaItem ValidarListaConItems()
    {
        if (ValidarCarroConItems())
        {
            stockActual = CarroActual.Items;
            return CarroActual;
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
            return null;
        }
    }
    public decimal CalcularTotalServicios()
    {
        // Sums ValorTotal as last computed, so the result follows the latest CalcularValorItem or
        // redraw.
        if (ListaActual == null || ListaActual.Count == 0)
            return 0;

        // Filtrar por IdTipoItem = 2 y sumar los ValorTotal
        decimal sumaTotal = ListaActual
            .Where(item => item.IdTipoItem == 2)
            .Sum(item => item.ValorTotal);

        return sumaTotal;
    }
    public int ContarServicios()
    {
        if (ListaActual == null || ListaActual.Count == 0)
            return 0;
        return ListaActual
            .Where(item => item.IdTipoItem == 2)
            .Count();
    }

    public ListaStockParaActualizarViewModel GenerarListaStockParaActualizar(int idSucursal, int idTipoOperacion, List<Item> stockRecibido, List<Item> stockActual,int? idDocumento = null)
    {
        // Filtrar elementos cuyo IdTipoItem sea igual a 1
        var itemsFiltradosRecibidos = stockRecibido.Where(x => x.IdTipoItem == 1 && x.Codigo != null && x.IdUbicacionStock != null).ToList();
        var itemsFiltradosActuales = stockActual.Where(x => x.IdTipoItem == 1 && x.Codigo != null && x.IdUbicacionStock != null).ToList();

        // Verificar si alguna de las listas está vacía
        if (itemsFiltradosRecibidos.Count == 0 && itemsFiltradosActuales.Count == 0)
        {
            Debug.LogWarning("Ambas Listas Vacias");
            return null; // Retornar null o manejar según la lógica deseada
        }
        else
        {
            Debug.LogWarning("Elementos Recibidos " + itemsFiltradosRecibidos.Count.ToString() + " Elementos Actuales " + itemsFiltradosActuales.Count.ToString());

        }
        // Crear un nuevo objeto ListaStockParaActualizarViewModel
        ListaStockParaActualizarViewModel listaStock = new ListaStockParaActualizarViewModel();


        // With no baseline, each current product is emitted with its own positive quantity. The
        // result is null only when there are none.
        if (itemsFiltradosRecibidos.Count == 0)
        {
            // Si la lista de elementos recibidos está vacía, se descuenta todo lo que está en stockActual
            foreach (Item itemActual in itemsFiltradosActuales)
            {
                listaStock.ListaStock.Add(new ItemStockViewModel
                {
                    Codigo = (int)itemActual.Codigo.Value,
                    Cantidad = itemActual.Cantidad,
                    IdUbicacionStock = (int)itemActual.IdUbicacionStock.Value,
                    IdSucursal = idSucursal,
                    IdTipoOperacion = idTipoOperacion,
                    IdDocumento = idDocumento
                });
            }

            return listaStock.ListaStock.Count > 0 ? listaStock : null;
        }
        // Diccionario para comparación eficiente usando el código y la ubicación como clave
        var itemsRecibidos = itemsFiltradosRecibidos.ToDictionary(
            x => (x.Codigo.Value, x.IdUbicacionStock.Value),
            x => x
        );

        var itemsActuales = itemsFiltradosActuales.ToDictionary(
            x => (x.Codigo.Value, x.IdUbicacionStock.Value),
            x => x
        );

        // Paso 1: Procesar ítems en stockActual
        foreach (var itemKey in itemsActuales.Keys)
        {
            var codigo = itemKey.Item1;
            var ubicacionStock = itemKey.Item2;
            var cantidadActual = itemsActuales[itemKey].Cantidad;

            Item itemRecibido;

            if (itemsRecibidos.TryGetValue(itemKey, out itemRecibido))
            {
                // Calcula la diferencia usando los valores explícitos del tipo Item
                int cantidadRecibida = (itemRecibido as Item)?.Cantidad ?? 0;
                // The amount is current minus received. Example: 5 received and 3 now gives -2,
                // and an unchanged quantity gives no entry.
                int diferenciaCantidad = cantidadActual - cantidadRecibida;

                if (diferenciaCantidad != 0)
                {
                    listaStock.ListaStock.Add(new ItemStockViewModel
                    {
                        Codigo = codigo,
                        Cantidad = diferenciaCantidad,
                        IdUbicacionStock = ubicacionStock,
                        IdSucursal = idSucursal,
                        IdTipoOperacion = idTipoOperacion,
                        IdDocumento = idDocumento
                    });
                }
            }
            else
            {
                // Si el ítem no está en itemsRecibidos, significa que se eliminó de stockActual
                listaStock.ListaStock.Add(new ItemStockViewModel
                {
                    Codigo = codigo,
                    Cantidad = cantidadActual,
                    IdUbicacionStock = ubicacionStock,
                    IdSucursal = idSucursal,
                    IdTipoOperacion = idTipoOperacion,
                    IdDocumento = idDocumento
                });
            }
        }

        // Paso 2: Procesar ítems que están en itemsRecibidos pero no en itemsActuales
        foreach (var itemKey in itemsRecibidos.Keys)
        {
            if (!itemsActuales.ContainsKey(itemKey))
            {
                // Si el ítem recibido no está en stockActual, significa que se agregó nuevo ítem y se debe descontar
                var codigo = itemKey.Item1;
                var ubicacionStock = itemKey.Item2;
                var cantidadRecibida = itemsRecibidos[itemKey].Cantidad;

                listaStock.ListaStock.Add(new ItemStockViewModel
                {
                    Codigo = codigo,
                    Cantidad = -cantidadRecibida, // Descontar la cantidad del nuevo ítem
                    IdUbicacionStock = ubicacionStock,
                    IdSucursal = idSucursal,
                    IdTipoOperacion = idTipoOperacion,
                    IdDocumento = idDocumento
                });
            }
        }

        // Verificar si la lista de ítems está vacía y devolver null si es el caso
        if (listaStock.ListaStock.Count == 0)
        {
            return null;
        }

        return listaStock;
    }
    /// <summary>
    /// Converts products to stock entries one to one, with no comparison. Rows without a code or
    /// location are dropped, and the result is null when none remain.
    /// </summary>
    public ListaStockParaActualizarViewModel ConvertirListaAStockParaActualizar(int idSucursal, int idTipoOperacion, List<Item> items, int? idDocumento = null)
    {
        // Filtrar elementos cuyo IdTipoItem sea igual a 1 y que tengan Codigo y IdUbicacionStock no nulos
        var itemsFiltrados = items.Where(x => x.IdTipoItem == 1 && x.Codigo != null && x.IdUbicacionStock != null).ToList();

        // Verificar si la lista está vacía
        if (itemsFiltrados.Count == 0)
        {
            Debug.LogWarning("Lista de ítems vacía");
            return null; // Retornar null o manejar según la lógica deseada
        }

        // Crear un nuevo objeto ListaStockParaActualizarViewModel
        ListaStockParaActualizarViewModel listaStock = new ListaStockParaActualizarViewModel();

        // Convertir cada ítem de la lista a ItemStockViewModel
        foreach (var item in itemsFiltrados)
        {
            listaStock.ListaStock.Add(new ItemStockViewModel
            {
                Codigo = (int)item.Codigo.Value,
                Cantidad = item.Cantidad,
                IdUbicacionStock = (int)item.IdUbicacionStock.Value,
                IdSucursal = idSucursal,
                IdTipoOperacion = idTipoOperacion,
                IdDocumento = idDocumento
            });
        }

        return listaStock;
    }
    public void LimpiarDatosPaginacion()
    {
        // Gives a zero-row pager and "0" labels, matching an empty cart.
        paginacion = new Paginacion(0, elementosPorPagina, 1);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosTextProductos.text = "0";
    }
    public void LimpiarDatosPaginacionServicios()
    {
        // Same reset for the service pager and its labels.
        paginacionServicios = new Paginacion(0, elementosPorPaginaServicios, 1);
        paginaActualTextServicios.text = "0";
        TotalPaginasTextServicios.text = "0";
        totalElementosTextServicios.text = "0";
    }
}
