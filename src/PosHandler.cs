/*
 * Runs a Unity point-of-sale cart screen. Products, services and free-form extra items are held in
 * ListaActual, drawn as paged rows under ItemsTransform, and summed into NETO, IVA, TOTAL and
 * TOTAL_DESCUENTOS. Each item change ends in ActualizarLista, which destroys the old rows and
 * rebuilds the current page through ListarItems and ActualizarPagina, recalculating every item and
 * the cart totals there. A loaded list makes ListaActual the same List object as
 * CarroActual.Items, and CargarLista(ListaItem) also keeps cloned items in stockRecibido so that
 * GetStock can diff them against the edited items into stock adjustments. Save, voucher and
 * quotation actions first call a Validar method that fills CarroActual and appends any problem to
 * warning, then either call ApiController or show warning through the Modal event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PosHandler : MonoBehaviour
{
    //app panel items
    [SerializeField]
    private TMP_Text SucursalActual;

    [SerializeField]
    private TMP_Text PlazaActual;

    [SerializeField]
    private TMP_Text DescuentoAdicionalText;

    //total panel items
    [SerializeField]
    private TMP_Text NetoText;

    [SerializeField]
    private TMP_Text TotalText;

    [SerializeField]
    private TMP_Text TotalDescuentosText;

    [SerializeField]
    private TMP_Text IVAText;

    [Header("Textos Documento")]
    [Space]
    [SerializeField]
    private TMP_Text NumeroDocumentoText;

    [Header("Campos Receptor")]
    [Space]
    [SerializeField]
    private TMP_Text Rut_Text;

    [SerializeField]
    private TMP_Text NombreCliente_Text;

    //Otros
    public TMP_Dropdown TipoAfecto;

    //Eventos
    public GameEventSO OnCargaScreen;
    public Color oddColor;
    public Color evenColor;

    [Header("Paginacion Servicios")]
    [Space]

    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText; // Texto para mostrar el número total de elementos

    /// <summary>
    /// Cart totals as last written by CalcularTotalesCarro. PopulateDocumento and
    /// PopulateDocumentoEliminacion copy them as they stand, so they reflect the last
    /// recalculation, not necessarily the last item change.
    /// </summary>
    public decimal IVA = 0;
    public decimal TOTAL = 0;
    public decimal NETO = 0;
    public decimal TOTAL_DESCUENTOS = 0;

    /// <summary>
    /// Page size passed to every Paginacion built here; with 50, ActualizarPagina instantiates at
    /// most 50 rows however many items the cart holds.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;  // Número de elementos por página
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    private Paginacion paginacion;  // Instancia de la clase de paginación
    public FilaItem filaItem;
    public FilaItem filaItemExtra;
    public Transform ItemsTransform;

    public GameEventStringSO Modal;

    /// <summary>
    /// Message built up by the Validar and Populate methods. Only ValidarGuardarLista starts it
    /// afresh; the others append to whatever it already holds, and callers end it with a full stop
    /// before raising Modal.
    /// </summary>
    private string warning;
    public TMP_InputField ComentarioLista;

    /// <summary>
    /// Cart rows. After a list or voucher is loaded, this is the same List object as
    /// CarroActual.Items, so adding, removing or changing items here also changes that ListaItem.
    /// </summary>
    public List<Item> ListaActual = new List<Item>();

    /// <summary>
    /// ListaItem handed to the API and to DataManager. ValidarGuardarLista replaces it with a new
    /// one, while ValidarDocumento and ValidarModificarLista update the existing one in place.
    /// </summary>
    private ListaItem CarroActual = new ListaItem();

    public ProductoResultado productoConDescuento = new ProductoResultado();

    public Servicio servicioConDescuento = new Servicio();

    public GameEventSO ModalGuardarCarro;
    public GameEventSO ModalAltaVoucherCarro;
    public GameEventSO ModalAltaCotizacionCarro;

    //Eventos Subtarea al agregar/remover resultado
    public GameEventIntSO RemoverServicioOperario;
    public GameEventIntSO AgregarServicioOperario;

    /// <summary>
    /// Amount in currency units taken once off the cart total rather than off any item. It is set
    /// by AgregarDescuentoExtraEnValor and reset to 0 by LimpiarTotales and
    /// QuitarDescuentoAdicional.
    /// </summary>
    decimal DESCUENTO_EXTRA = 0;
    /// <summary>
    /// Checked by CheckearEdicion before items are added or quantities are changed; LimpiarCarro
    /// sets it back to true.
    /// </summary>
    bool PermitirEdicion = true;
    /// <summary>
    /// Percentage currently folded into every item's DescuentoUnitario, kept so that
    /// QuitarDescuentoAdicional can subtract the same amount from each item.
    /// </summary>
    float DescuentoAdicional = 0;

    [Header("Botones")]
    [Space]
    [SerializeField]
    private GameObject[] Botones;

    [SerializeField] private GameObject BotonAltaCarro;
    [SerializeField] private GameObject BotonCotizacion;
    [SerializeField] private GameObject BotonGenerarVoucher;
    [SerializeField] private GameObject BotonModificarVoucher;
    [SerializeField] private GameObject BotonAnularVoucher;
    public GameObject DescuentoAdicionalPanel;

    /// <summary>
    /// stockRecibido holds the item quantities as loaded and stockActual the quantities after
    /// editing. GetStock diffs the two, and ValidarDocumento points stockActual at ListaActual.
    /// </summary>
    List<Item> stockRecibido = new List<Item>();
    List<Item> stockActual = new List<Item>();
    ListaStockParaActualizarViewModel ListaStock = new ListaStockParaActualizarViewModel();
    AltaOModificacionDocumentoViewModel documentoActualizado = new AltaOModificacionDocumentoViewModel();


    /// <summary>
    /// Diffs stockRecibido against stockActual with the fixed operation type 5, passing
    /// numeroDocumento as the document id. ValidarDocumento is what points stockActual at
    /// ListaActual, so it runs before this in ModificarVoucher.
    /// </summary>
    public ListaStockParaActualizarViewModel GetStock(int idSucursal, int? numeroDocumento = null)
    {
        return GenerarListaStockParaActualizar(idSucursal, 5, stockRecibido, stockActual, numeroDocumento);
    }

    public float GetDescuentoAdicional()
    {
        return DescuentoAdicional;
    }

    /// <summary>
    /// Each enable empties the cart, totals, texts and paging before the page buttons are wired, so
    /// the screen opens with no items. LimpiarCarro also creates paginacion through
    /// LimpiarDatosPaginacion, so the button handlers have an instance to use.
    /// </summary>
    private void OnEnable()
    {
        LimpiarCarro();
        UpdateSucursalText();
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);

        if (TipoAfecto != null)
        {
            // Switching between afecto and exento only changes how the totals are split, so the
            // dropdown just re-runs CalcularTotalesCarro.
            TipoAfecto.onValueChanged.AddListener(a => { CalcularTotalesCarro(); });
        }
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);

        if (TipoAfecto != null)
        {
            // RemoveAllListeners drops every listener on the dropdown, including any added outside
            // this class, since the lambda added in OnEnable is not kept for removal by reference.
            TipoAfecto.onValueChanged.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Index 0 of TipoAfecto, or no dropdown or options at all, counts as afecto; every other index
    /// counts as exento. Afecto() below returns the same value.
    /// </summary>
    public bool EsAfecto
    {
        get
        {
            if (TipoAfecto == null || TipoAfecto.options == null || TipoAfecto.value == 0)
            {
                return true;
            }
            return false;
        }
    }



    public bool Afecto()
    {
        return EsAfecto;
    }


    /// <summary>
    /// Next and previous keep the existing paginacion instance; only ListarItems builds a new one.
    /// Old rows are cleared before ActualizarPagina draws the new page.
    /// </summary>
    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        LimpiarListaItems();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        LimpiarListaItems();
        ActualizarPagina();
    }

    /// <summary>
    /// Resets cart, consulted document, buttons, dropdown, totals, rows and paging. The alta,
    /// voucher and quotation buttons come back on, while the modify and void buttons are hidden.
    /// ListarItems and ActualizarPagina call this when the list is empty, and it does not call them
    /// back, so no loop arises.
    /// </summary>
    public void LimpiarCarro() //LimpiarList()
    {
        PermitirEdicion = true;
        // The consulted document becomes a new empty Documento rather than null, so the null
        // checks in PopulateDocumento and PopulateDocumentoEliminacion pass after a clear.
        DataManager.Instance.documentoConsultado = new Documento();
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();
        stockActual = new List<Item>();
        stockRecibido = new List<Item>();
        ComentarioLista.text = "";
        DesactivarBotones();
        LimpiarTextos();
        if (BotonAltaCarro != null)
        {
            BotonAltaCarro.SetActive(true);
        }
        if (BotonGenerarVoucher != null)
        {
            BotonGenerarVoucher.SetActive(true);
        }
        if (BotonCotizacion != null)
        {
            BotonCotizacion.SetActive(true);
        }
        if (BotonModificarVoucher != null)
        {
            BotonModificarVoucher.SetActive(false);
        }
        if (BotonAnularVoucher != null)
        {
            BotonAnularVoucher.SetActive(false);
        }

        if (TipoAfecto != null)
        {
            // Index 0 is afecto, as read by EsAfecto; RefreshShownValue updates the caption to
            // match.
            TipoAfecto.value = 0;
            TipoAfecto.RefreshShownValue();
        }
        // Totals, rows and paging are cleared last, once the item list is already empty.
        ClearList();
        LimpiarTotales();
        LimpiarListaItems();
        LimpiarDatosPaginacion();
    }

    public void LimpiarTextos()
    {
        if (NumeroDocumentoText != null)
        {
            NumeroDocumentoText.text = "-";
        }
        if (Rut_Text != null)
        {
            Rut_Text.text = "-";
        }
        if (NombreCliente_Text != null)
        {
            NombreCliente_Text.text = "-";
        }
    }

    /// <summary>
    /// Zeroes the figures and blanks the total texts until the next CalcularTotalesCarro writes
    /// them again. DescuentoAdicional is cleared without touching item discounts, so in
    /// LimpiarCarro it goes together with a new empty item list.
    /// </summary>
    public void LimpiarTotales()
    {
        IVA = 0;
        TOTAL = 0;
        NETO = 0;
        DESCUENTO_EXTRA = 0;
        DescuentoAdicional = 0;


        if (DescuentoAdicionalText != null)
        {
            DescuentoAdicionalText.text = "";

        }
        NetoText.text = "";
        TotalText.text = "";
        IVAText.text = "";
        TotalDescuentosText.text = "";
    }

    /// <summary>
    /// Returns PermitirEdicion and, when editing is blocked, also tells the user through Modal.
    /// Callers simply return on false.
    /// </summary>
    public bool CheckearEdicion()
    {
        if (!PermitirEdicion)
        {
            Modal.Raise("No es posible modificar la los items de una OT Cerrada.");
        }
        return PermitirEdicion;
    }

    /// <summary>
    /// Recomputes every item, then splits the summed value. valor already has item discounts
    /// removed, because each ValorTotal is net of its DescuentoTotal. TOTAL_DESCUENTOS adds the
    /// item discounts to DESCUENTO_EXTRA.
    /// </summary>
    public void CalcularTotalesCarro() //VerificarTotales
    {
        //valor es el total de todos los items del documento
        decimal valor = 0;
        decimal descuentos = 0;

        // Each item is recalculated here so that a quantity or discount change made without
        // CalcularValorItem is still counted. DescuentoTotal.Value is safe because
        // CalcularValorItem has just set it.
        foreach (Item item in ListaActual)
        {
            CalcularValorItem(item);
            valor += item.ValorTotal;
            descuentos += item.DescuentoTotal.Value;
        }

        // This first TOTAL is overwritten in both branches below.
        TOTAL = valor - DESCUENTO_EXTRA;
        // Example: two items with DescuentoTotal 300 and 0 and DESCUENTO_EXTRA 500 give
        // TOTAL_DESCUENTOS 800.
        TOTAL_DESCUENTOS = descuentos + DESCUENTO_EXTRA;

        // calcular neto
        decimal auxiliar = System.Math.Round((valor / 1.19m), 0);

        //calcular IVA
        decimal auxiliar2 = System.Math.Round(valor - auxiliar, 0);


        // When the cart is afecto, TOTAL is the item value less the extra discount. When it is
        // exento, TOTAL is the neto less the extra discount, with no IVA; item discounts are
        // already in valor.
        if (EsAfecto)
        {
            // valor is split so that NETO plus IVA equals valor: valor 11900 gives auxiliar =
            // Round(11900 / 1.19) = 10000 and auxiliar2 = 1900. Math.Round with no mode rounds
            // halves to even, so 0.5 becomes 0 and 1.5 becomes 2.
            NETO = auxiliar;
            IVA = auxiliar2;
            TOTAL = valor - DESCUENTO_EXTRA;
        }
        else
        {
            // exento
            NETO = auxiliar;
            IVA = 0;
            // Example: valor 11900 with DESCUENTO_EXTRA 500 gives NETO 10000, IVA 0 and TOTAL
            // 9500, whereas the afecto branch would give TOTAL 11400.
            TOTAL = NETO - DESCUENTO_EXTRA;
        }

        // N0 with es-ES prints whole numbers with dot grouping, so 1234567 shows as 1.234.567.
        TotalDescuentosText.text = TOTAL_DESCUENTOS.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        NetoText.text = NETO.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalText.text = TOTAL.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        IVAText.text = IVA.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        if (DescuentoAdicionalText != null)
        {
            DescuentoAdicionalText.text = DESCUENTO_EXTRA.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        }
    }


    /// <summary>
    /// Replaces any earlier amount instead of adding to it, then recalculates. Example: 1000
    /// followed by 300 leaves DESCUENTO_EXTRA at 300.
    /// </summary>
    public void AgregarDescuentoExtraEnValor(decimal _decsuentoValor)
    {
        DESCUENTO_EXTRA = _decsuentoValor;
        CalcularTotalesCarro();
    }

    /// <summary>
    /// Example: PrecioUnitario 1000, Cantidad 3 and porcentaje 10 add 100 to DescuentoUnitario, so
    /// CalcularValorItem gives DescuentoTotal 300 and ValorTotal 2700.
    /// </summary>
    public void AgregarDescuentoAdicional(float porcentaje)
    {
        // Any earlier additional percentage is removed first, so percentages do not stack on one
        // another; a discount in value stays.
        if (DescuentoAdicional > 0)
        {
            // QuitarDescuentoAdicional zeroes DESCUENTO_EXTRA, so the value discount is saved
            // before the call and restored after it.
            decimal descuentoEnValor = DESCUENTO_EXTRA;
            QuitarDescuentoAdicional();
            DESCUENTO_EXTRA = descuentoEnValor;
        }

        DescuentoAdicional = porcentaje;
        foreach (Item item in ListaActual)
        {
            // The amount is taken from PrecioUnitario, not from the already discounted price, so a
            // 15 percent product discount plus a 10 percent additional one come to 25 percent of
            // the unit price.
            decimal nuevoDescuento = item.PrecioUnitario * ((decimal)porcentaje / 100);
            item.DescuentoUnitario += nuevoDescuento;
            CalcularValorItem(item);
        }
        ActualizarLista();
        CalcularTotalesCarro();
    }

    /// <summary>
    /// Undoes the percentage by subtracting PrecioUnitario × DescuentoAdicional / 100 from each
    /// current item. Items added after the percentage was applied never received it, and the clamp
    /// below keeps their discount at 0 instead of letting it go negative.
    /// </summary>
    public void QuitarDescuentoAdicional()
    {
        foreach (Item item in ListaActual)
        {
            decimal porcentaje = item.PrecioUnitario * ((decimal)DescuentoAdicional / 100);
            item.DescuentoUnitario -= porcentaje;

            if (item.DescuentoUnitario < 0)
            {
                item.DescuentoUnitario = 0;
            }

            CalcularValorItem(item);
        }
        DescuentoAdicional = 0;
        // Clearing DESCUENTO_EXTRA here also drops any discount in value;
        // AgregarDescuentoAdicional puts it back when it calls this method.
        DESCUENTO_EXTRA = 0;
        ActualizarLista();
        CalcularTotalesCarro();
    }

    //LimpiarLista
    public void ClearList()
    {
        ListaActual.Clear();
    }

    /// <summary>
    /// Products are merged by code, type 1 and stock location, so the same product from two
    /// locations gives two rows. Only a repeated add is checked against stock; a first add is
    /// checked for price and for the TRANSITO location instead.
    /// </summary>
    public void AgregarItemProducto(int Id, int IdUbicacionStock)
    {
        if (!CheckearEdicion()) return;
        Item existingItem = ListaActual.FirstOrDefault(item => item.Codigo == Id && item.IdTipoItem == 1
        && item.IdUbicacionStock == IdUbicacionStock);

        if (existingItem != null)
        {
            int cantidad = existingItem.Cantidad + 1;
            int? total = DataManager.Instance.ObtenerTotalStockPorId(Id, IdUbicacionStock);

            // If ObtenerTotalStockPorId returns null, the lifted comparison cantidad > null is
            // false, so the quantity is still raised.
            if (cantidad > total)
            {
                Modal.Raise("Stock Insuficiente");
            }
            else
            {
                existingItem.Cantidad++;
                CalcularValorItem(existingItem);
            }
        }
        else
        {
            Item item = new Item();
            ProductoResultado resultado = DataManager.Instance.ObtenerProductoResultadoPorId(Id, IdUbicacionStock);

            // Both checks return before anything is added. resultado must not be null here, since
            // its Precio is read directly.
            if (resultado.Precio <= 0)
            {
                Modal.Raise("No se puden agregar productos con Precio 0");
                return;
            }

            if (DataManager.Instance.ObtenerNombreUbicacionPorId(IdUbicacionStock) == "TRANSITO")
            {
                Modal.Raise("No se puden agregar productos en TRANSITO");
                return;
            }

            item.Id = null;
            item.IdTipoItem = 1; //Producto
            item.Codigo = resultado.Id;
            item.CodigoInterno = resultado.CodigoInterno;
            // Descriptions longer than 30 characters are cut to their first 30 for the row.
            item.Descripcion = TruncarTexto(resultado.DescripcionProducto, 30);
            item.Cantidad = 1;
            item.PrecioUnitario = resultado.Precio;
            item.DescuentoTotal = 0;
            item.DescuentoUnitario = 0;
            item.ValorTotal = 0;
            item.Estado = true;
            // The location stored is the one in the lookup result, which is also what later stock
            // diffs key on.
            item.IdUbicacionStock = resultado.IdUbicacionStock;

            ListaActual.Add(item);
        }

        // ValorTotal was left at 0; ActualizarLista reaches CalcularValorItem and
        // CalcularTotalesCarro, which fill it.
        ActualizarLista();
    }

    /// <summary>
    /// Services are merged by code and type 2 only, with no stock or price check and no location.
    /// This path does not raise AgregarServicioOperario, unlike IncrementarCantidad.
    /// </summary>
    public void AgregarItemServicio(int id)
    {
        if (!CheckearEdicion()) return;
        Debug.Log("AgregarItemServicio");

        Item existingItem = ListaActual.FirstOrDefault(item => item.Codigo == id && item.IdTipoItem == 2);


        if (existingItem != null)
        {
            existingItem.Cantidad++;
            CalcularValorItem(existingItem);
        }
        else
        {
            Item item = new Item();
            Servicio resultado = DataManager.Instance.ObtenerServicioPorId(id);

            item.Id = null;
            item.IdTipoItem = 2; //Servicio
            item.Codigo = resultado.Id;
            // CodigoInterno is the service Id as text, so that is what the row shows as internal
            // code.
            item.CodigoInterno = resultado.Id.ToString();
            item.Descripcion = TruncarTexto(resultado.Descripcion, 30);
            item.Cantidad = 1;
            item.PrecioUnitario = resultado.Precio;
            item.DescuentoTotal = 0;
            item.DescuentoUnitario = 0;
            item.ValorTotal = 0;
            item.Estado = true;
            item.IdUbicacionStock = null;

            ListaActual.Add(item);
        }

        ActualizarLista();
    }

    /// <summary>
    /// Every call adds a new type 3 row, even for the same description and amount. Its description
    /// is not truncated and its Codigo is null, so it is left out of stock diffs, and
    /// ActualizarPagina gives it no increment or decrement callbacks.
    /// </summary>
    public void AgregarItemExtraNoRegistrado(int monto, string descripcion)
    {
        if (!CheckearEdicion()) return;
        Debug.Log("AgregarItemServicio");


        Item item = new Item();

        item.Id = null;
        item.IdTipoItem = 3; //Extra
        item.Codigo = null;
        item.CodigoInterno = "";
        item.Descripcion = descripcion;
        item.Cantidad = 1;
        item.PrecioUnitario = monto;
        item.DescuentoTotal = 0;
        item.DescuentoUnitario = 0;
        item.ValorTotal = 0;
        item.Estado = true;
        item.IdUbicacionStock = null;

        ListaActual.Add(item);


        ActualizarLista();
    }

    /// <summary>
    /// Null or empty input gives an empty string; "ABCDEFGHIJ" with maxLength 4 gives "ABCD".
    /// </summary>
    private string TruncarTexto(string texto, int maxLength)
    {
        if (string.IsNullOrEmpty(texto)) return string.Empty;
        return texto.Length > maxLength ? texto.Substring(0, maxLength) : texto;
    }

    /// <summary>
    /// Raises the loading-screen event, then asks ApiController for the list. The reply is not
    /// handled in this method; PopulateLista reads DataManager.Instance.listaConsultada.
    /// </summary>
    public void SolicitarLista(int idLista)
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerListaPorId(idLista);
    }

    /// <summary>
    /// Shows the list held in DataManager.Instance.listaConsultada. stockRecibido is left as it is,
    /// and afterwards only the voucher and quotation buttons are shown.
    /// </summary>
    public void PopulateLista()
    {
        Debug.LogWarning("LimpiarCarro !");

        ListaActual = new List<Item>();
        CarroActual = new ListaItem();

        CarroActual = DataManager.Instance.listaConsultada;
        // ListaActual now shares its list object with CarroActual.Items, so row edits change the
        // loaded ListaItem directly.
        ListaActual = CarroActual.Items;

        ComentarioLista.text = CarroActual.Comentario;
        ActualizarLista();
        DesactivarBotones();

        if (BotonGenerarVoucher != null)
        {
            BotonGenerarVoucher.SetActive(true);
        }
        if (BotonCotizacion != null)
        {
            BotonCotizacion.SetActive(true);
        }
    }

    /// <summary>
    /// Same as PopulateLista, but the list comes from
    /// DataManager.Instance.ObtenerListaItemPorId(id). stockRecibido is not reset here either.
    /// </summary>
    public void CargarLista(int id)
    {
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();

        CarroActual = DataManager.Instance.ObtenerListaItemPorId(id);
        ListaActual = CarroActual.Items;

        ComentarioLista.text = CarroActual.Comentario;

        ActualizarLista();
        DesactivarBotones();

        if (BotonGenerarVoucher != null)
        {
            BotonGenerarVoucher.SetActive(true);
        }
        if (BotonCotizacion != null)
        {
            BotonCotizacion.SetActive(true);
        }
    }

    /// <summary>
    /// stockRecibido is emptied here, so a later GetStock takes the branch that reports every
    /// product as added with its full quantity. No buttons are turned back on after
    /// DesactivarBotones.
    /// </summary>
    public void CargarListaCotizacion(ListaItem _carroActual)
    {
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();
        stockRecibido = new List<Item>();

        CarroActual = _carroActual;
        ListaActual = CarroActual.Items;

        ComentarioLista.text = CarroActual.Comentario;

        ActualizarLista();
        DesactivarBotones();
    }


    /// <summary>
    /// Loads a document's items for editing. stockRecibido becomes a new list of Item.Clone()
    /// results, built before ListaActual is tied to _carroActual.Items, so that
    /// GenerarListaStockParaActualizar can compare the loaded quantities with the edited ones.
    /// </summary>
    public void CargarLista(ListaItem _carroActual)
    {
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();
        stockRecibido = new List<Item>();
        stockRecibido = _carroActual.Items.Select(item => item.Clone()).ToList();
        CarroActual = _carroActual;
        ListaActual = CarroActual.Items;

        ComentarioLista.text = CarroActual.Comentario;

        ActualizarLista();
        DesactivarBotones();
    }

    /// <summary>
    /// Takes the product from DataManager.Instance.productoParaDescuento and the rate from the
    /// matching entry in descuentosProductosParticular, keeping the product in productoConDescuento
    /// for QuitarDescuentoProducto. Example: PrecioUnitario 5000, 15 percent and Cantidad 2 give
    /// DescuentoUnitario 750, DescuentoTotal 1500 and ValorTotal 8500.
    /// </summary>
    public void AplicarDescuentoProducto(int idDescuento)
    {
        productoConDescuento = DataManager.Instance.productoParaDescuento;

        // Encuentra el producto basado en el descuento
        var producto = DataManager.Instance.descuentosProductosParticular
            .FirstOrDefault(d => d.IdDescuento == idDescuento);

        // Both lookups throw before any item is changed.
        if (producto == null)
        {
            throw new Exception("El descuento no se encontró.");
        }

        // Encuentra todos los items que coinciden con el producto
        var items = ListaActual.Where(i => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1).ToList();

        if (items.Count == 0)
        {
            throw new Exception("El producto no se encuentra en la lista actual.");
        }

        // Calcula el descuento en porcentaje
        decimal descuentoPorcentaje = (decimal)producto.PorcentajeDescuento;

        // Aplica el descuento a cada item
        foreach (var item in items)
        {
            // This replaces the unit discount rather than adding to it, so an additional
            // percentage applied earlier is overwritten on these items. Items are matched by
            // Codigo across every location.
            item.DescuentoUnitario = item.PrecioUnitario * descuentoPorcentaje / 100;
            item.DescuentoTotal = item.DescuentoUnitario * item.Cantidad;

            // Actualiza el valor total basado en el nuevo precio con descuento
            item.ValorTotal = item.PrecioUnitario * item.Cantidad - item.DescuentoTotal.Value;

            // Only a rate above 100 makes ValorTotal negative. The throw then leaves the items
            // earlier in this loop already changed and skips ActualizarLista.
            if (item.ValorTotal < 0)
            {
                throw new Exception("El valor total no puede ser negativo.");
            }
        }

        // ActualizarLista redraws the rows and, through ActualizarPagina, recalculates the cart
        // totals.
        ActualizarLista();
    }

    /// <summary>
    /// Works on the product last set by AplicarDescuentoProducto and zeroes the unit discount of
    /// every row with that code, which also removes any additional percentage on those rows.
    /// </summary>
    public void QuitarDescuentoProducto()
    {
        // Encuentra el producto basado en el descuento
        var items = ListaActual.Where(i => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1).ToList();

        if (items.Count == 0)
        {
            throw new Exception("El producto no se encuentra en la lista actual.");
        }

        // Aplica el descuento a cada item
        foreach (var item in items)
        {
            item.DescuentoUnitario = 0;
            item.DescuentoTotal = 0;

            // Actualiza el valor total basado en el nuevo precio con descuento
            item.ValorTotal = item.PrecioUnitario * item.Cantidad;

            if (item.ValorTotal < 0)
            {
                throw new Exception("El valor total no puede ser negativo.");
            }
        }

        ActualizarLista();

    }

    /// <summary>
    /// Works on servicioConDescuento, as set by the last AplicarDescuentoServicio, and zeroes its
    /// discount, including any additional percentage.
    /// </summary>
    public void QuitarDescuentoServicio()
    {
        // Only the first service with a matching Codigo is changed.
        var item = ListaActual.FirstOrDefault(i => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);

        if (item == null)
        {
            throw new Exception("El servicio no se encuentra en la lista actual.");
        }

        // Aplica el descuento a cada item
        item.DescuentoUnitario = 0;
        item.DescuentoTotal = 0;

        // Actualiza el valor total basado en el nuevo precio con descuento
        item.ValorTotal = item.PrecioUnitario * item.Cantidad - item.DescuentoTotal.GetValueOrDefault();

        if (item.ValorTotal < 0)
        {
            throw new Exception("El valor total no puede ser negativo.");
        }

        ActualizarLista();

    }


    /// <summary>
    /// Like AplicarDescuentoProducto but for services: the rate comes from
    /// descuentosServiciosParticular and replaces the unit discount of the first matching service
    /// only. Example: Precio 20000, 10 percent and Cantidad 1 give DescuentoUnitario 2000 and
    /// ValorTotal 18000.
    /// </summary>
    public void AplicarDescuentoServicio(int idDescuento)
    {
        servicioConDescuento = DataManager.Instance.servicioParaDescuento;

        // Encuentra el producto basado en el descuento
        var servicio = DataManager.Instance.descuentosServiciosParticular
            .FirstOrDefault(d => d.IdDescuento == idDescuento);

        if (servicio == null)
        {
            throw new Exception("El descuento no se encontró.");
        }

        // Encuentra todos los items que coinciden con el producto
        var item = ListaActual.FirstOrDefault(i => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);

        if (item == null)
        {
            throw new Exception("El servicio no se encuentra en la lista actual.");
        }

        // Calcula el descuento en porcentaje
        decimal descuentoPorcentaje = (decimal)servicio.ProcentajeDescuento;

        // Aplica el descuento a cada item
        item.DescuentoUnitario = item.PrecioUnitario * descuentoPorcentaje / 100;
        item.DescuentoTotal = item.DescuentoUnitario * item.Cantidad;

        // Actualiza el valor total basado en el nuevo precio con descuento
        item.ValorTotal = item.PrecioUnitario * item.Cantidad - item.DescuentoTotal.GetValueOrDefault();

        // Only a rate above 100 reaches this throw, which leaves the changed values on the item
        // without a redraw.
        if (item.ValorTotal < 0)
        {
            throw new Exception("El valor total no puede ser negativo.");
        }

        ActualizarLista();
    }

    /// <summary>
    /// Hides every non-null entry of Botones; callers turn back on the ones they need afterwards.
    /// </summary>
    public void DesactivarBotones()
    {
        foreach (GameObject boton in Botones)
        {
            if (boton != null)
            {
                boton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Destroys the current rows and redraws them. This is the path through which ListarItems
    /// rebuilds paginacion for the current item count.
    /// </summary>
    public void ActualizarLista()
    {
        LimpiarListaItems();
        ListarItems();
    }

    /// <summary>
    /// An empty list resets the whole cart through LimpiarCarro. Otherwise paging is rebuilt for
    /// the current count before the page is drawn.
    /// </summary>
    public void ListarItems()
    {
        if (ListaActual.Count == 0)
        {
            RespuestaConsulta("0 Items encontrados.");
            LimpiarCarro();
        }
        else
        {
            InicializarPaginacion(ListaActual.Count);  // Inicializa la paginación con el conteo total
            ActualizarPagina();
        }
    }

    /// <summary>
    /// Draws the current page. The empty check also covers SiguientePagina and PaginaAnterior,
    /// which reach this method without going through ListarItems.
    /// </summary>
    public void ActualizarPagina()
    {
        if (ListaActual.Count == 0)
        {
            RespuestaConsulta("No hay Items disponibles.");
            LimpiarCarro();
            return;
        }

        // The page buttons are disabled on the first and last page respectively.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Mostrar solo los elementos de la página actual
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), ListaActual.Count); i++)
        {
            // Indices run from ObtenerIndiceInicio up to ObtenerIndiceFinal, capped at
            // ListaActual.Count, so a short last page stops at the final item. Each shown item is
            // recalculated before its row is filled.
            Item item = new Item();
            item = ListaActual[i];
            CalcularValorItem(item);

            // Extra items of type 3 use the filaItemExtra prefab and get only a remove callback;
            // every other type also gets increment and decrement callbacks.
            if (item.IdTipoItem == 3)
            {
                FilaItem filaItemExtra = Instantiate(this.filaItemExtra, ItemsTransform);
                filaItemExtra.cantidadItem = item.Cantidad;
                PopularDatosItem(filaItemExtra, item);
                EstablecerStockDisponible(item, filaItemExtra);
                // The colour uses the item's index in ListaActual, not its place on the page.
                EstablecerColorFila(i, filaItemExtra);
                filaItemExtra.thisItem = item;
                filaItemExtra.OnRemoverItem = EliminarItemDelCarro;
            }
            else
            {
                FilaItem filaItem = Instantiate(this.filaItem, ItemsTransform);
                filaItem.cantidadItem = item.Cantidad;
                PopularDatosItem(filaItem, item);
                EstablecerStockDisponible(item, filaItem);
                EstablecerColorFila(i, filaItem);
                filaItem.thisItem = item;
                filaItem.OnRemoverItem = EliminarItemDelCarro;
                filaItem.OnIncrement = IncrementarCantidad;
                filaItem.OnDecrement = DecrementarCantidad;
            }
        }

        ActualizarTextoPaginacion();
        // The totals cover all of ListaActual, not just this page.
        CalcularTotalesCarro();  // Actualiza el cálculo total si es necesario
    }

    /// <summary>
    /// Fills a row's texts. The type letter is P, S or E for types 1, 2 and 3, and NN for any
    /// other. DescuentoUnitario and DescuentoTotal must hold values, since .Value throws on null.
    /// </summary>
    private void PopularDatosItem(FilaItem f, Item i)
    {
        f.thisItem = i;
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
        var dcu = i.DescuentoUnitario.Value;
        var dto = i.DescuentoTotal.Value;
        f.Descuento.text = dcu.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.DescuentoTotal.text = dto.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    /// <summary>
    /// Products get their stock total from DataManager for their code and location, or 99 when none
    /// is returned; every other type gets 99.
    /// </summary>
    private void EstablecerStockDisponible(Item item, FilaItem fila)
    {

        fila.stockDisponible = (item.IdTipoItem == 1)
            ? DataManager.Instance.ObtenerTotalStockPorId(item.Codigo.GetValueOrDefault(), item.IdUbicacionStock) ?? 99
            : 99; // Para servicios, asigna un valor alto
    }

    /// <summary>
    /// Even indices use evenColor and odd ones use oddColor.
    /// </summary>
    private void EstablecerColorFila(int index, FilaItem fila)
    {
        fila.Background.color = index % 2 == 0 ? evenColor : oddColor;
    }

    /// <summary>
    /// Removes the whole row whatever its quantity, and raises RemoverServicioOperario once for a
    /// service.
    /// </summary>
    private void EliminarItemDelCarro(Item item)
    {
        if (item.IdTipoItem == 2) // Si el tipo es servicio
        {
            RemoverServicioOperario.Raise(item.Codigo.Value); // Raise del evento "removeServicio"
        }

        // Lógica para eliminar el ítem del carro
        ListaActual.Remove(item);
        ActualizarLista();
    }

    /// <summary>
    /// Finds the row by code and type, and also by location when one is given, then adds one,
    /// redraws, and for a service raises AgregarServicioOperario once per increment. No stock check
    /// is made here, and a call with no matching row does nothing.
    /// </summary>
    public void IncrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        if (!CheckearEdicion()) return;
        Debug.LogWarning("Incrementar Cantidad IdItem : " + idItem + " IdUbicacion : " + idUbicacionStock);
        Item existingItem;
        if (idUbicacionStock.HasValue)
        {
            existingItem = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo
        && item.IdUbicacionStock == idUbicacionStock);
        }
        else
        {
            Debug.LogWarning("idUbicacionStock NULL");
            existingItem = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo);
        }

        if (existingItem != null)
        {
            Debug.LogWarning("Nuevo Item");
            existingItem.Cantidad++;
            CalcularValorItem(existingItem);
            ActualizarLista();
            if (existingItem.IdTipoItem == 2)
            {
                AgregarServicioOperario.Raise(existingItem.Codigo.Value);
            }
        }
    }

    /// <summary>
    /// Like IncrementarCantidad, but subtracts one and raises RemoverServicioOperario for a
    /// service. When a location is given, the match is by code and location without the type.
    /// </summary>
    public void DecrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        if (!CheckearEdicion()) return;

        Item existingItem = new Item();
        if (idUbicacionStock.HasValue)
        {
            existingItem = ListaActual.FirstOrDefault(item => item.Codigo == idItem
            && item.IdUbicacionStock == idUbicacionStock);
        }
        else
        {
            existingItem = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo);
        }

        if (existingItem != null)
        {
            Debug.Log("POS DecrementarCantidad");
            existingItem.Cantidad--;
            CalcularValorItem(existingItem);
            ActualizarLista();

            if (existingItem.IdTipoItem == 2)
            {
                RemoverServicioOperario.Raise(existingItem.Codigo.Value);
            }
        }
    }

    /// <summary>
    /// Shows the current page and the page count held by paginacion.
    /// </summary>
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Keeps the child at index 0 and destroys every later child of ItemsTransform.
    /// </summary>
    public void LimpiarListaItems()
    {
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Transform child = ItemsTransform.GetChild(i);
                // Destroy takes effect at the end of the frame, so childCount does not shrink
                // while the loop runs and every later child is reached. The old rows remain in
                // place until then.
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Example: PrecioUnitario 1000, DescuentoUnitario 100 and Cantidad 3 give DescuentoTotal 300
    /// and ValorTotal 2700. DescuentoUnitario must not be null.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        decimal valorDescuento = item.PrecioUnitario - item.DescuentoUnitario.Value;
        item.DescuentoTotal = item.DescuentoUnitario.Value * item.Cantidad;
        item.ValorTotal = valorDescuento * item.Cantidad;
    }


    /// <summary>
    /// Reads the current branch and plaza names from DataManager; OnEnable calls this on each
    /// enable.
    /// </summary>
    public void UpdateSucursalText()
    {
        SucursalActual.text = "SUCURSAL : " + DataManager.Instance.NombreSucursalActual();
        PlazaActual.text = "PLAZA : " + DataManager.Instance.NombrePlazaActual();
    }

    /// <summary>
    /// Shows only the voucher and quotation buttons, after hiding the rest.
    /// </summary>
    public void SwipeToModifyMode()
    {
        DesactivarBotones();

        BotonGenerarVoucher.SetActive(true);

        if (BotonCotizacion != null)
        {
            BotonCotizacion.SetActive(true);
        }
    }

    /// <summary>
    /// Only writes the message to the Unity log.
    /// </summary>
    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log(mensaje);
    }

    /// <summary>
    /// Rebuilds paging for a new item count and shows that count.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
    }

    public void ModalGuardarLista()
    {
        ModalGuardarCarro.Raise();
    }

    /// <summary>
    /// Starts warning afresh and builds a new CarroActual with no IdListaItem for the current
    /// branch. Items are attached only when there are any, and an empty comment becomes the current
    /// date as dd-MM-yyyy.
    /// </summary>
    public bool ValidarGuardarLista()
    {
        bool validacion = true;
        warning = "Revisar los siguientes valores : ";
        CarroActual = new ListaItem();
        CarroActual.IdListaItem = null;
        string comentario = ComentarioLista.text;
        CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;

        if (ListaActual.Count > 0)
        {
            CarroActual.Items = ListaActual;
        }
        else
        {
            warning += "Debe haber al menos un item en el carro,";
            validacion = false;
        }

        if (comentario != "")
        {
            CarroActual.Comentario = comentario;
        }
        else
        {
            CarroActual.Comentario = System.DateTime.Now.ToString("dd-MM-yyyy");
        }

        return validacion;
    }

    /// <summary>
    /// Sends the new CarroActual to the API when it is valid; otherwise shows the warnings.
    /// </summary>
    public void AltaLista()
    {
        if (ValidarGuardarLista())
        {
            ApiController.Instance.CrearOModificarListaItem(CarroActual);
        }
        else
        {
            // Example: "Revisar los siguientes valores : Debe haber al menos un item en el carro,"
            // ends in "carro." once TrimEnd removes the trailing comma.
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Keeps the existing CarroActual with its id and sends it with the edited comment and items.
    /// </summary>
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

    /// <summary>
    /// On success, ValidarDocumento has already handed CarroActual to DataManager, and the voucher
    /// modal is raised.
    /// </summary>
    public void GenerarVoucher()
    {
        if (ValidarDocumento())
        {
            ModalAltaVoucherCarro.Raise();
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// ValidarDocumento must run first, since it sets CarroActual and points stockActual at
    /// ListaActual; the &amp;&amp; runs PopulateDocumento only after validation passes. Stock
    /// adjustments are sent only when the diff has any, but the document is sent either way.
    /// </summary>
    public void ModificarVoucher()
    {
        if (ValidarDocumento() && PopulateDocumento())
        {
            // Each GetStock call rebuilds the diff from the same two lists, so the three calls
            // give the same entries. No document number is passed, so IdDocumento is null on every
            // entry.
            if (GetStock(DataManager.Instance.sucursalActual.id) != null)
            {
                Debug.Log(GetStock(DataManager.Instance.sucursalActual.id));
                ApiController.Instance.ActualizarStockMultiple(GetStock(DataManager.Instance.sucursalActual.id));
            }
            else
            {
                Debug.LogWarning("Lista sin cambios!");
            }

            ApiController.Instance.CrearOModificarDocumento(documentoActualizado);
        }
        else
        {
            // Substring drops the last character, whether it is a comma or a full stop, before the
            // final full stop is added.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Validation runs first, then PopulateDocumentoEliminacion fills documentoActualizado. The
    /// stock update is requested before the document.
    /// </summary>
    public void EliminarVoucher()
    {
        if (ValidarDocumento() && PopulateDocumentoEliminacion())
        {
            // An empty stockActual before GetStock makes every original product count as removed,
            // so each one is sent with its quantity negated. It is a new list, because the old one
            // is ListaActual, the cart list that the voided voucher keeps.
            stockActual = new List<Item>();
            if (GetStock(DataManager.Instance.sucursalActual.id) != null)
            {
                ApiController.Instance.ActualizarStockMultiple(GetStock(DataManager.Instance.sucursalActual.id));
            }
            ApiController.Instance.CrearOModificarDocumento(documentoActualizado);

        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Same copy as PopulateDocumento, except that IdTipoDocumento is set to 16 instead of being
    /// copied.
    /// </summary>
    public bool PopulateDocumentoEliminacion()
    {
        Documento DocNuevo = DataManager.Instance.documentoConsultado;

        if (DocNuevo == null)
        {
            warning += "Voucher cosultado no disponle para modificacion.";
            return false;
        }
        else
        {
            // Every field of documentoActualizado is overwritten on each call, since the same
            // instance is reused.
            documentoActualizado.Id = DocNuevo.Id;
            documentoActualizado.RutEmisor = DocNuevo.RutEmisor;
            documentoActualizado.NombreEmisor = DocNuevo.NombreEmisor;
            documentoActualizado.RutReceptor = DocNuevo.RutReceptor;
            documentoActualizado.NombreReceptor = DocNuevo.NombreReceptor;
            documentoActualizado.GiroEmisor = DocNuevo.GiroEmisor;
            documentoActualizado.GiroReceptor = DocNuevo.GiroReceptor;
            documentoActualizado.ComunaEmisor = DocNuevo.ComunaEmisor;
            documentoActualizado.ComunaReceptor = DocNuevo.ComunaReceptor;
            documentoActualizado.CiudadEmisor = DocNuevo.CiudadEmisor;
            documentoActualizado.CiudadReceptor = DocNuevo.CiudadReceptor;
            documentoActualizado.DireccionEmisor = DocNuevo.DireccionEmisor;
            documentoActualizado.DireccionReceptor = DocNuevo.DireccionReceptor;
            documentoActualizado.EmailEmisor = DocNuevo.EmailEmisor;
            documentoActualizado.EmailReceptor = DocNuevo.EmailReceptor;
            documentoActualizado.TelefonoEmisor = DocNuevo.TelefonoEmisor;
            documentoActualizado.TelefonoReceptor = DocNuevo.TelefonoReceptor;
            documentoActualizado.IdVendedor = DocNuevo.IdVendedor;
            documentoActualizado.NombreVendedor = DocNuevo.NombreVendedor;
            documentoActualizado.Comentarios = DocNuevo.Comentarios;
            // The totals come from the last CalcularTotalesCarro, not from DocNuevo.
            documentoActualizado.TotalDescuentos = TOTAL_DESCUENTOS;
            documentoActualizado.Neto = NETO;
            documentoActualizado.Total = TOTAL;
            documentoActualizado.Iva = IVA;
            documentoActualizado.IdTipoDocumento = 16;
            documentoActualizado.IdSucursal = DataManager.Instance.documentoConsultado.IdSucursal;
            documentoActualizado.IdTipoCliente = DocNuevo.IdTipoCliente;
            documentoActualizado.ListaItem = CarroActual;
            return true;
        }
    }

    /// <summary>
    /// Copies issuer, receiver, seller, comments and client type from the consulted document, and
    /// totals and items from this cart, into documentoActualizado. It returns false only when
    /// documentoConsultado is null.
    /// </summary>
    public bool PopulateDocumento()
    {
        Documento DocNuevo = DataManager.Instance.documentoConsultado;

        if (DocNuevo == null)
        {
            warning += "Voucher cosultado no disponle para modificacion.";
            return false;
        }
        else
        {
            documentoActualizado.Id = DocNuevo.Id;
            documentoActualizado.RutEmisor = DocNuevo.RutEmisor;
            documentoActualizado.NombreEmisor = DocNuevo.NombreEmisor;
            documentoActualizado.RutReceptor = DocNuevo.RutReceptor;
            documentoActualizado.NombreReceptor = DocNuevo.NombreReceptor;
            documentoActualizado.GiroEmisor = DocNuevo.GiroEmisor;
            documentoActualizado.GiroReceptor = DocNuevo.GiroReceptor;
            documentoActualizado.ComunaEmisor = DocNuevo.ComunaEmisor;
            documentoActualizado.ComunaReceptor = DocNuevo.ComunaReceptor;
            documentoActualizado.CiudadEmisor = DocNuevo.CiudadEmisor;
            documentoActualizado.CiudadReceptor = DocNuevo.CiudadReceptor;
            documentoActualizado.DireccionEmisor = DocNuevo.DireccionEmisor;
            documentoActualizado.DireccionReceptor = DocNuevo.DireccionReceptor;
            documentoActualizado.EmailEmisor = DocNuevo.EmailEmisor;
            documentoActualizado.EmailReceptor = DocNuevo.EmailReceptor;
            documentoActualizado.TelefonoEmisor = DocNuevo.TelefonoEmisor;
            documentoActualizado.TelefonoReceptor = DocNuevo.TelefonoReceptor;
            documentoActualizado.IdVendedor = DocNuevo.IdVendedor;
            documentoActualizado.NombreVendedor = DocNuevo.NombreVendedor;
            documentoActualizado.Comentarios = DocNuevo.Comentarios;
            documentoActualizado.TotalDescuentos = TOTAL_DESCUENTOS;
            documentoActualizado.Neto = NETO;
            documentoActualizado.Total = TOTAL;
            documentoActualizado.Iva = IVA;
            documentoActualizado.IdTipoDocumento = DocNuevo.IdTipoDocumento;
            documentoActualizado.IdSucursal = DataManager.Instance.documentoConsultado.IdSucursal;
            documentoActualizado.IdTipoCliente = DocNuevo.IdTipoCliente;
            documentoActualizado.ListaItem = CarroActual;
            return true;

        }
    }

    /// <summary>
    /// Writes branch and comment into the existing CarroActual and attaches the items when there
    /// are any. It always hands CarroActual to DataManager.CarroActual and OTActual.ListaItem, even
    /// when it returns false.
    /// </summary>
    public bool ValidarDocumento()
    {
        bool validacion = true;
        string comentario = ComentarioLista.text;
        CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;
        CarroActual.Comentario = comentario;

        if (ListaActual.Count > 0)
        {
            CarroActual.Items = ListaActual;
            // stockActual becomes the same list as ListaActual, which GetStock compares with
            // stockRecibido.
            stockActual = ListaActual;
        }
        else
        {
            warning += "Debe haber al menos un item en el carro,";
            validacion = false;
        }

        DataManager.Instance.CarroActual = CarroActual;
        DataManager.Instance.OTActual.ListaItem = CarroActual;
        return validacion;
    }




    /// <summary>
    /// Updates the comment and items of the existing CarroActual without touching its id or branch.
    /// </summary>
    public bool ValidarModificarLista()
    {
        bool validacion = true;
        CarroActual.Comentario = ComentarioLista.text;

        if (ListaActual.Count > 0)
        {
            CarroActual.Items = ListaActual;
        }
        else
        {
            warning += "Debe haber al menos un item en el carro,";
            validacion = false;
        }

        return validacion;
    }


    /// <summary>
    /// Empties CarroActual.Items when the cart has items, and always returns true.
    /// </summary>
    public bool ValidarEliminarLista()
    {
        bool validacion = true;

        if (ListaActual.Count > 0)
        {
            CarroActual.Items = new List<Item>();
        }

        return validacion;
    }

    /// <summary>
    /// Same validation path as GenerarVoucher, then raises the quotation modal.
    /// </summary>
    public void GenerarCotizacion()
    {
        if (ValidarDocumento())
        {
            ModalAltaCotizacionCarro.Raise();
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Returns CarroActual after ValidarModificarLista, or null once the warning has been shown.
    /// </summary>
    public ListaItem ObtenerListaActualizada()
    {
        if (ValidarModificarLista())
        {
            return CarroActual;
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
            return null;
        }
    }

    /// <summary>
    /// Sums the stored ValorTotal of the service rows, which hold discounted values after the last
    /// recalculation. Example: services worth 18000 and 5000 give 23000.
    /// </summary>
    public decimal CalcularTotalServicios()
    {
        if (ListaActual == null || !ListaActual.Any())
        {
            Debug.LogWarning("La lista de ítems está vacía o no ha sido inicializada.");
            return 0;
        }

        decimal totalServicios = ListaActual
            .Where(item => item.IdTipoItem == 2)
            .Sum(item => item.ValorTotal);

        Debug.Log($"El total de servicios es: {totalServicios}");

        return totalServicios;


    }

    /// <summary>
    /// Counts service rows, not quantities, so one service with Cantidad 3 counts as 1.
    /// </summary>
    public int ContarServicios()
    {
        if (ListaActual == null || !ListaActual.Any())
            return 0;

        return ListaActual.Count(item => item.IdTipoItem == 2);
    }


    /// <summary>
    /// Compara dos listas de Stock y retorna la lista de items a ajustar.
    /// </summary>
    /// <param name="idSucursal">ID de la sucursal donde se realiza la operación.</param>
    /// <param name="idTipoOperacion">ID del tipo de operación que se está realizando.</param>
    /// <param name="stockRecibido">Lista original de Stock.</param>
    /// <param name="stockActual">Lista actual de Stock después de la modificación.</param>
    /// <param name="idDocumento">ID del documento asociado (opcional).</param>
    /// <returns>Objeto ListaStockParaActualizarViewModel con los items a ajustar o null si no hay cambios.</returns>
    public ListaStockParaActualizarViewModel GenerarListaStockParaActualizar(
    int idSucursal,
    int idTipoOperacion,
    List<Item> stockRecibido,
    List<Item> stockActual,
    int? idDocumento = null)
    {
        // Filtrar solo los productos con IdUbicacionStock y tipo 1 (productos/insumos)
        var productosRecibidos = stockRecibido.Where(item => item.IdTipoItem == 1 && item.Codigo.HasValue && item.IdUbicacionStock.HasValue).ToList();
        var productosActuales = stockActual.Where(item => item.IdTipoItem == 1 && item.Codigo.HasValue && item.IdUbicacionStock.HasValue).ToList();

        // Si ambas listas están vacías, no hay cambios que hacer
        if (productosRecibidos.Count == 0 && productosActuales.Count == 0)
        {
            // Items that are not products, or that lack a code or a location, never produce an
            // adjustment.
            return null;
        }

        var resultado = new ListaStockParaActualizarViewModel();

        // Si stockRecibido está vacía, añadimos todos los ítems de stockActual
        if (productosRecibidos.Count == 0)
        {
            // With nothing received, every current product is an addition with its full quantity,
            // as happens after CargarListaCotizacion.
            foreach (var item in productosActuales)
            {
                resultado.ListaStock.Add(new ItemStockViewModel
                {
                    Codigo = item.Codigo.Value,
                    // Cantidad positiva porque todos agregan stock
                    Cantidad = item.Cantidad,
                    IdUbicacionStock = item.IdUbicacionStock.Value,
                    IdSucursal = idSucursal,
                    IdTipoOperacion = idTipoOperacion,
                    IdDocumento = idDocumento
                });
            }
            return resultado.ListaStock.Count > 0 ? resultado : null;
        }

        // Crear diccionarios para mapear cada (Codigo, IdUbicacionStock) a su respectivo Item
        // Utilizando una tupla como clave para facilitar la comparación
        Dictionary<(int Codigo, int IdUbicacionStock), Item> mapaRecibidos = productosRecibidos
            .ToDictionary(x => (x.Codigo.Value, x.IdUbicacionStock.Value), x => x);

        // ToDictionary throws ArgumentException if two rows in either list share the same code and
        // location. AgregarItemProducto merges such rows into one.
        Dictionary<(int Codigo, int IdUbicacionStock), Item> mapaActuales = productosActuales
            .ToDictionary(x => (x.Codigo.Value, x.IdUbicacionStock.Value), x => x);

        // Identificar Productos Afectados (Modificados)
        foreach (var productKey in mapaActuales.Keys)
        {
            // Example: received A at location 1 with 3 and B with 2; current A with 5 and a new C
            // with 1. This loop gives A +2 and C +1, the next loop gives B −2, and an unchanged
            // quantity gives no entry.
            int codigo = productKey.Codigo;
            int idUbicacionStock = productKey.IdUbicacionStock;
            int cantidadNueva = mapaActuales[productKey].Cantidad;

            if (mapaRecibidos.TryGetValue(productKey, out Item itemRecibido))
            {
                int cantidadOriginal = itemRecibido.Cantidad;
                int cantidadAjuste = cantidadNueva - cantidadOriginal;

                if (cantidadAjuste != 0)
                {
                    resultado.ListaStock.Add(new ItemStockViewModel
                    {
                        Codigo = codigo,
                        Cantidad = cantidadAjuste,
                        IdUbicacionStock = idUbicacionStock,
                        IdSucursal = idSucursal,
                        IdTipoOperacion = idTipoOperacion,
                        IdDocumento = idDocumento
                    });
                }
            }
            else
            {
                // Producto nuevo añadido en stockActual
                resultado.ListaStock.Add(new ItemStockViewModel
                {
                    Codigo = codigo,
                    Cantidad = cantidadNueva, // Positivo porque se añade
                    IdUbicacionStock = idUbicacionStock,
                    IdSucursal = idSucursal,
                    IdTipoOperacion = idTipoOperacion,
                    IdDocumento = idDocumento
                });
            }
        }

        // Identificar Productos Eliminados
        foreach (var productKey in mapaRecibidos.Keys)
        {
            if (!mapaActuales.ContainsKey(productKey))
            {
                int codigo = productKey.Codigo;
                int idUbicacionStock = productKey.IdUbicacionStock;
                int cantidadOriginal = mapaRecibidos[productKey].Cantidad;

                resultado.ListaStock.Add(new ItemStockViewModel
                {
                    Codigo = codigo,
                    Cantidad = -cantidadOriginal, // Negativo porque se elimina
                    IdUbicacionStock = idUbicacionStock,
                    IdSucursal = idSucursal,
                    IdTipoOperacion = idTipoOperacion,
                    IdDocumento = idDocumento
                });
            }
        }

        // Retornar el resultado o null si no hay cambios
        return resultado.ListaStock.Count > 0 ? resultado : null;
    }

    /// <summary>
    /// Like ObtenerListaActualizada, but goes through ValidarDocumento, so it also sets stockActual
    /// and hands CarroActual to DataManager.
    /// </summary>
    public ListaItem ObtenerListaActual()
    {
        if (ValidarDocumento())
        {
            return CarroActual;
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
            return null;
        }
    }

    public ListaStockParaActualizarViewModel ConvertirListaAStockParaActualizar(
    int idSucursal,
    int? idDocumento,
    int idTipoOperacion,
    List<Item> items)
    {
        // Filtrar solo los productos (IdTipoItem = 1) con IdUbicacionStock

        var productosFiltrados = items.Where(x => x.IdTipoItem == 1 && x.Codigo.HasValue && x.IdUbicacionStock.HasValue).ToList();

        // Every product row is returned with its quantity unchanged and positive, with no diff
        // made. Here idDocumento comes before idTipoOperacion, the reverse of
        // GenerarListaStockParaActualizar.
        if (productosFiltrados.Count == 0)
        {
            Debug.LogWarning("Lista de ítems vacía");
            return null;
        }

        // Crear la lista de stock para actualizar
        var listaStock = new ListaStockParaActualizarViewModel();

        foreach (var item in productosFiltrados)
        {
            listaStock.ListaStock.Add(new ItemStockViewModel
            {
                Codigo = item.Codigo.Value,
                Cantidad = item.Cantidad,
                IdUbicacionStock = item.IdUbicacionStock.Value,
                IdSucursal = idSucursal,
                IdTipoOperacion = idTipoOperacion,
                IdDocumento = idDocumento
            });
        }

        return listaStock;
    }

    /// <summary>
    /// Gives paginacion an instance with zero items, so the page handlers have one before any list
    /// is drawn, and resets the counters to 0.
    /// </summary>
    public void LimpiarDatosPaginacion()
    {
        paginacion = new Paginacion(0, elementosPorPagina);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";
    }
}
