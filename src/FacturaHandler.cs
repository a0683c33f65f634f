/*
 * Runs a purchase-invoice form in Unity. It clears the form for a new entry or fills it from a
 * Documento obtained through DataManager, shows the item rows one page at a time as FilaFactura
 * instances, and works out net, 19% VAT and total from those rows. Item objects in ListaActual
 * feed the rows through PopularDatosItem, and RecogerFilas copies row values back; every page
 * rebuild and every totals calculation runs RecogerFilas first, so typed edits survive when rows
 * are destroyed. Saving and stock loading each run a chain of checks that fills the shared
 * documento view model and adds reasons to the warning string, then either call ApiController or
 * raise the Modal event with that text. A loaded document with type id 8 puts the whole form into
 * read-only mode, and PageUp and PageDown step through DataManager's list of entered invoices.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZXing.QrCode.Internal;
/// <summary>
/// MonoBehaviour that owns the form's state: the current item list, the view model being built for
/// the API, and the rows shown for the current page.
/// </summary>
public class FacturaHandler : MonoBehaviour
{
    /// <summary>
    /// These numbers match IdTipoItem on Item; AgregarFila creates new items with 1, which is
    /// Producto here.
    /// </summary>
    public enum TipoItem { Producto = 1, Servicio = 2 }

    /// <summary>
    /// Status line written by RespuestaConsulta, for example with the empty-list notice;
    /// LimpiarFormulario blanks it.
    /// </summary>
    [SerializeField]
    private TMP_Text Output_Text;



    // Campos Factura
    [Header("Campos Factura")]
    [Space]
    public TMP_Dropdown TipoCliente;
    [SerializeField]
    private Campo Rut_field;
    [SerializeField]
    private Campo NombreRazonSocial_field;
    [SerializeField]
    private Campo Giro_field;
    [SerializeField]
    private Campo Vendedor_field;
    [SerializeField]
    private Campo telefono_principal_field;
    [SerializeField]
    private Campo Email_field;
    [SerializeField]
    private Campo NumeroFactura_field;
    [SerializeField]
    private Campo calle_field;
    [SerializeField]
    private Campo ciudad_field;
    [SerializeField]
    private Campo comuna_field;
    [SerializeField]
    private Campo ComentarioFactura_field;

    [SerializeField]
    private CustomDropdownWithScroll CiudadScroll;
    [SerializeField]
    private CustomDropdownWithScroll ComunaScroll;


    /// <summary>
    /// The inputs that LimpiarFormulario clears and that EnableCampos and DisableCampos switch as a
    /// group; a field left out of this array keeps its content and its interactivity through those
    /// calls.
    /// </summary>
    [SerializeField]
    private Campo[] Campos;
    [SerializeField]
    private Campo Dias_Credito_field;
    /// <summary>
    /// Registered with navigation before the rows are built, and BottomInputFields after them, so
    /// the tab order runs header inputs, then the rows of the current page, then footer inputs.
    /// </summary>
    [SerializeField]
    private TMP_InputField[] TopInputFields;
    [SerializeField]
    private TMP_InputField[] BottomInputFields;
    public DatePicker date;



    //Campos Totales
    [Header("Totales")]
    [Space]
    [SerializeField]
    private Campo Descuentos_field;
    [SerializeField]
    private Campo Neto_field;
    [SerializeField]
    private Campo IVA_field;
    [SerializeField]
    private Campo Total_field;
    /// <summary>
    /// Set by CalcularTotales: NETO is the sum of item ValorTotal, IVA is 19% of NETO and TOTAL is
    /// their sum; they keep the last calculated values until the next calculation.
    /// </summary>
    public decimal IVA = 0;
    public decimal TOTAL = 0;
    public decimal NETO = 0;

    public decimal TOTALDESCUENTOS = 0;

    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField]
    private TMP_Text paginaActualText;
    [SerializeField]
    private TMP_Text TotalPaginasText;
    [SerializeField]
    private TMP_Text totalElementosText;
    [SerializeField]
    private Button botonPaginaSiguiente;
    [SerializeField]
    private Button botonPaginaAnterior;
    /// <summary>
    /// Rows per page handed to Paginacion; only this many FilaFactura objects exist at one time.
    /// </summary>
    [SerializeField]
    private int elementosPorPagina = 50;

    public FilaFactura filaItemFactura;

    public Transform ItemsTransform;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    /// <summary>
    /// Filled by the validation methods: each one starts it with a heading, and each failing check
    /// adds a message ending in a comma, which the submit methods turn into a final period.
    /// </summary>
    private string warning;
    public GameEventSO OnCargaScreen;
    public GameEventSO OffCargaScreen;
    /// <summary>
    /// Last client fetched through DataManager; the populate methods read its nested contact and
    /// address objects.
    /// </summary>
    private Empresa EmpresaConsultada = new Empresa();

    private Persona ParticularConsultado = new Persona();


    /// <summary>
    /// Rows created for the current page only; RecogerFilas and BloquearEdicionDeItems walk this
    /// list, so they never reach items on other pages.
    /// </summary>
    private List<FilaFactura> FilasUI = new List<FilaFactura>();


    public Color oddColor;
    public Color evenColor;

    private Paginacion paginacion;

    /// <summary>
    /// Items of the whole invoice across all pages; after PopulateFactura this is the same list
    /// object as the loaded document's ListaItem.Items, so row edits also change that document's
    /// items.
    /// </summary>
    public List<Item> ListaActual = new List<Item>();
    private ListaItem FacturaActual = new ListaItem();
    /// <summary>
    /// View model sent to the API; PopulateFactura and LimpiarFactura replace it with a new one,
    /// and the validation methods fill it in piece by piece.
    /// </summary>
    private FacturaCompraViewModel documento = new FacturaCompraViewModel();

    /// <summary>
    /// Document now on screen; its Id is the key used to find its position in DataManager's invoice
    /// list for previous and next navigation.
    /// </summary>
    private Documento facturaConsultada = new Documento();

    public GameObject CargarStockButton;
    public GameObject CargarNegocioButton;
    public GameObject MoverStockButton;
    /// <summary>
    /// Buttons switched on or off together by DisableEnableAllButtons.
    /// </summary>
    public Button[] Botones;


    public TabNavigation navigation;
    public TMP_Dropdown TipoPago;
    public TMP_Dropdown TipoDTE;
    public Button ConsutlarRutBoton;
    [SerializeField] private GameObject BotonSiguienteDocumento;
    [SerializeField] private GameObject BotonAnteriorDocumento;

    /// <summary>
    /// Page number kept outside Paginacion, because InicializarPaginacion creates a new Paginacion
    /// on every list load or added row; passing this value in keeps the user on the same page.
    /// </summary>
    private int pagActual = 1;

    #region Carga de Factura Conulstada

    // Esta funcion popula los campos del Documento ya sea una factura de venta o de compra una vez que el DataManage ya ha buscado el documento
    // en cuestion.
    // La factura consultada es la variable local encargada de guardar un obejto de este tipo.
    private void Start()
    {
        // Start runs after OnEnable, so the paging listeners are attached before the first empty
        // row is built; DataManager.Instance must already exist here because LimpiarFactura uses
        // it.
        LimpiarFactura();
    }

    private void OnEnable()
    {
        // Listeners are added here and removed in OnDisable, so enabling the object again does not
        // attach a second copy of each handler, which would move two pages per click.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    void Update()
    {
        // Checked every frame; each key does something only when the current document's Id is
        // found in DataManager's list and has a neighbour in that direction.
        if (Input.GetKeyDown(KeyCode.PageUp))
        {
            CargarDocumentoAnterior();
        }

        if (Input.GetKeyDown(KeyCode.PageDown))
        {
            CargarDocumentoSiguiente();
        }
    }


    /// <summary>
    /// Shows the document already looked up and stored in DataManager, with the previous and next
    /// buttons hidden.
    /// </summary>
    public void PopulateFacturaDocumentoConsultado()
    {
        facturaConsultada = DataManager.Instance.documentoConsultado;
        PopulateFactura();
        DeshabilitarBotonesNavegacion(false);
    }

    public void PopulateFacturaSeleccionada(int id)
    {
        // The result is also written back to DataManager.documentoConsultado, so other code that
        // reads that property sees the document now on screen.
        facturaConsultada = new Documento();
        facturaConsultada = DataManager.Instance.ObtenerFacturaIngresadaPorId(id);
        DataManager.Instance.documentoConsultado = new Documento();
        DataManager.Instance.documentoConsultado = facturaConsultada;

        PopulateFactura();

        //nueva logica
        DeshabilitarBotonesNavegacion(true);
        // Both buttons are turned on just before this call, and this call then hides whichever one
        // has no neighbour.
        ActualizarBotonesNavegacion();
    }

    private void DeshabilitarBotonesNavegacion(bool state)
    {
        BotonAnteriorDocumento.SetActive(state);
        BotonSiguienteDocumento.SetActive(state);
    }

    private void ActualizarBotonesNavegacion()
    {
        List<Documento> facturas = DataManager.Instance.factrurasIngresadas;
        // FindIndex compares Id values. Example with three invoices: if the current one is at
        // index 0, only Next is shown; at index 2, only Previous is shown.
        int indiceActual = facturas.FindIndex(o => o.Id == facturaConsultada.Id);

        // Mostrar u ocultar el botón "Anterior" según la posición actual
        BotonAnteriorDocumento.SetActive(indiceActual > 0);

        // Mostrar u ocultar el botón "Siguiente" según la posición actual
        BotonSiguienteDocumento.SetActive(indiceActual < facturas.Count - 1); // Si no es el último elemento
    }

    public void CargarDocumentoAnterior()
    {
        // Steps back one position in DataManager's list by reloading through
        // PopulateFacturaSeleccionada, which also refreshes the navigation buttons.
        List<Documento> facturas = DataManager.Instance.factrurasIngresadas;

        // Buscar el índice del elemento actual
        int indiceActual = facturas.FindIndex(o => o.Id == facturaConsultada.Id);

        // Comprobar si hay un elemento anterior
        if (indiceActual > 0)
        {
            // Obtener el ID del elemento anterior
            int idAnterior = facturas[indiceActual - 1].Id.Value;

            // Cargar la factura anterior
            PopulateFacturaSeleccionada(idAnterior);
        }
    }

    public void CargarDocumentoSiguiente()
    {
        // The check indiceActual >= 0 covers a current document that is not in the list: FindIndex
        // then returns -1, and without the check index 0 would be loaded.
        List<Documento> facturas = DataManager.Instance.factrurasIngresadas;

        // Buscar el índice del elemento actual
        int indiceActual = facturas.FindIndex(o => o.Id == facturaConsultada.Id);

        // Comprobar si hay un siguiente elemento
        if (indiceActual >= 0 && indiceActual < facturas.Count - 1)
        {
            // Obtener el ID del siguiente elemento
            int idSiguiente = facturas[indiceActual + 1].Id.Value;

            // Cargar la factura siguiente
            PopulateFacturaSeleccionada(idSiguiente);
        }
    }

    private void PopulateFactura()
    {
        // A fresh view model is created so that nothing from the previously shown document carries
        // into the next save.
        documento = new FacturaCompraViewModel();
        documento.Id = facturaConsultada.Id;
        documento.NumeroDocumento = facturaConsultada.NumeroDocumento;
        documento.IdTipoDocumento = facturaConsultada.IdTipoDocumento;
        documento.IdTipoCliente = facturaConsultada.IdTipoCliente;
        documento.IdTipoPago = facturaConsultada.IdTipoPago;
        documento.IdTipoAfecto = facturaConsultada.IdTipoAfecto;
        documento.NombreVendedor = facturaConsultada.NombreVendedor;
        documento.DiasCredito = facturaConsultada.DiasCredito;

        documento.RutReceptor = facturaConsultada.RutReceptor;
        documento.NombreReceptor = facturaConsultada.NombreEmisor;
        documento.TelefonoReceptor = facturaConsultada.TelefonoReceptor;
        documento.EmailReceptor = facturaConsultada.EmailReceptor;
        documento.DireccionReceptor = facturaConsultada.DireccionReceptor;
        documento.ComunaReceptor = facturaConsultada.ComunaReceptor;
        documento.CiudadReceptor = facturaConsultada.CiudadReceptor;

        date.SetDate(facturaConsultada.FechaEmision.Value);

        NumeroFactura_field.SetInput(facturaConsultada.NumeroDocumento.ToString());
        // Dropdowns count from 0 while the ids count from 1: for example, IdTipoPago 3 selects
        // option index 2, and ValidacionesGenerales adds 1 back when saving. RefreshShownValue
        // updates the caption after the value is set from code.
        TipoCliente.value = (int) documento.IdTipoCliente - 1;
        TipoCliente.RefreshShownValue();
        TipoPago.value = (int) documento.IdTipoPago - 1;
        TipoPago.RefreshShownValue();
        TipoDTE.value = (int)documento.IdTipoAfecto - 1;
        TipoDTE.RefreshShownValue();


        // The emitter fields show the supplier; the receiver side is filled later from the head
        // office by PopulateEmpresaData.
        Rut_field.SetInput(facturaConsultada.RutEmisor);
        NombreRazonSocial_field.SetInput(facturaConsultada.NombreEmisor);
        Email_field.SetInput(facturaConsultada.EmailEmisor);
        telefono_principal_field.SetInput(facturaConsultada.TelefonoEmisor);
        calle_field.SetInput(facturaConsultada.DireccionEmisor);
        comuna_field.SetInput(facturaConsultada.ComunaEmisor);
        ciudad_field.SetInput(facturaConsultada.CiudadEmisor);
        Giro_field.SetInput(facturaConsultada.GiroEmisor);
        Dias_Credito_field.SetInput(facturaConsultada.DiasCredito.ToString());
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
        Vendedor_field.SetInput(facturaConsultada.NombreVendedor);
        ComentarioFactura_field.SetInput(facturaConsultada.Comentarios);



        FacturaActual = facturaConsultada.ListaItem;
        ListaActual = facturaConsultada.ListaItem.Items;

        // These show the totals stored with the document; CargarLista below then calls
        // CalcularTotales, which overwrites them from the item values whenever the list is not
        // empty. N0 with es-ES prints 1234567 as 1.234.567.
        Descuentos_field.SetInput(facturaConsultada.TotalDescuentos.Value.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        Neto_field.SetInput(facturaConsultada.Neto.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        IVA_field.SetInput(facturaConsultada.Iva.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        Total_field.SetInput(facturaConsultada.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));


        // documento.IdTipoDocumento is already set at this point, so ActualizarPagina locks the
        // new rows itself when the type is 8.
        CargarLista();

        // A type 8 document is shown read-only: buttons, fields, dropdowns, date picker and rows
        // are locked, and only the business-load button and possibly the move-stock button are
        // offered.
        if (documento.IdTipoDocumento == 8)
        {
            DisableEnableAllButtons(false);
            DisableCampos();
            EnableDisableDropDowns(false);
            CiudadScroll.inputField.interactable = false;
            ComunaScroll.inputField.interactable = false;
            date.SetDatePickerEnabled(false);
            BloquearEdicionDeItems();

            CargarNegocioButton.SetActive(true);
            ConsutlarRutBoton.interactable = false;
            // Only the first item's stock location decides whether the move-stock button appears;
            // its location name must be exactly "TRANSITO".
            if(DataManager.Instance.ObtenerNombreUbicacionPorId((int)ListaActual[0].IdUbicacionStock) == "TRANSITO")
            {
                MoverStockButton.SetActive(true);
            }
            else
            {
                MoverStockButton.SetActive(false);
            }
            
        }
        else
        {
            // Any other type reopens editing and offers the stock-load button, although
            // ValidadCargaStock accepts only type 7 documents.
            EnableFields();
            CargarStockButton.SetActive(true);
            CargarNegocioButton.SetActive(false);
            MoverStockButton.SetActive(false);
            ConsutlarRutBoton.interactable = true;
        }

    }

    private void EnableFields()
    {
        DisableEnableAllButtons(true);
        date.SetDatePickerEnabled(true);
        EnableCampos();
        CiudadScroll.inputField.interactable = true;
        ComunaScroll.inputField.interactable = true;

        EnableDisableDropDowns(true);
    }

    private void EnableDisableDropDowns(bool state)
    {
        TipoDTE.interactable = state;
        TipoCliente.interactable = state;
        TipoPago.interactable = state;
    }

    private void DisableEnableAllButtons(bool state)
    {
        foreach (Button button in Botones)
        {
            button.interactable = state;
        }
        
    }

    private void DisableCampos()
    {
        foreach (Campo campo in Campos)
        {
            campo.SetInteractable(false);
        }
    }

    private void EnableCampos()
    {
        foreach (Campo campo in Campos)
        {
            campo.SetInteractable(true);
        }
    }

    /// <summary>
    /// Only the rows of the current page exist, so ActualizarPagina calls this again after each
    /// rebuild for type 8.
    /// </summary>
    private void BloquearEdicionDeItems()
    {
        foreach (FilaFactura item in FilasUI)
        {
            item.BloquearEdicion();
        }
    }



    #endregion

    #region Carga de Datos a la Factura

    // Esta funcion limpia la variable local del objeto y la repuebla nuevamente con una nueva instancia. 
    public void LimpiarFactura()
    {
        // Rows are destroyed and inputs cleared before the data objects are replaced. CargarLista
        // with the empty list then shows the no-items message, and AgregarFila adds one blank
        // Item, so the form opens with a single editable row.
        DeshabilitarBotonesNavegacion(false);
        LimpiarListaItems();
        LimpiarFormulario();
        EnableFields();
        date.PreloadCurrentDate();
        
        CiudadScroll.inputField.interactable = true;
        ComunaScroll.inputField.interactable = true;
        CargarStockButton.SetActive(false);
        CargarNegocioButton.SetActive(false);
        date.SetDatePickerEnabled(true);
        FacturaActual = new ListaItem();
        ListaActual = new List<Item>();
        documento = new FacturaCompraViewModel();
        facturaConsultada = new Documento();
        // DataManager's consulted document is reset as well, so nothing else reads the previously
        // shown document after a clear.
        DataManager.Instance.documentoConsultado = new Documento();
        CargarLista();
        AgregarFila();

    }

    private void LimpiarFormulario()
    {
        foreach (Campo c in Campos)
        {
            c.LimpiarInput();
        }
        Output_Text.text = "";
        CerrarDropdowns();    
    }

    public void CerrarDropdowns()
    {
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    public void PopulateClientePersonaData()
    {
        // Unlike PopulateClienteEmpresaData, this does not write Giro_field, so any earlier value
        // there stays; Contacto and Direccion are read directly from the Persona.
        Debug.Log("PopulateClientePersonaData");
        // obtengo los datos del cliente que esta consultado por el DataManager.
        ParticularConsultado = DataManager.Instance.PersonaConsultada;

        // Los Populo en los campos de rut, Razon Social , etc.
        Rut_field.SetInput(ParticularConsultado.rut_persona);
        NombreRazonSocial_field.SetInput(ParticularConsultado.nombre_completo);
        Email_field.SetInput(ParticularConsultado.Contacto.email);
        telefono_principal_field.SetInput(ParticularConsultado.Contacto.telefono_principal);
        calle_field.SetInput(ParticularConsultado.Direccion.direccion);
        comuna_field.SetInput(ParticularConsultado.Direccion.comuna);
        ciudad_field.SetInput(ParticularConsultado.Direccion.ciudad);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    

    public void PopulateClienteEmpresaData()
    {
        Debug.Log("PopulateClienteEmpresaData");
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;
        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Giro_field.SetInput(EmpresaConsultada.giro);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    //Esta funcion solo agrega una fila a la lista de datos local (variable del Servicio), una vez que ya esta agregada
    // se hace un foreach en la lista de fila(Factura) y se popula con los datos necesarios.
    public void AgregarFila()
    {
        // New items start with quantity 1 and every amount at 0, so ValidateItems rejects the row
        // until it has a known CodigoInterno, a description and a positive ValorTotal. Paging is
        // rebuilt with the new count, so the page count grows when the row starts a new page.
        ListaActual.Add(new Item { IdTipoItem = 1, Cantidad = 1, DescuentoTotal = 0, ValorTotal = 0, PrecioUnitario = 0, DescuentoUnitario = 0, DescuentoPorcentaje = 0 });
        InicializarPaginacion(ListaActual.Count);
        ActualizarPagina();
    }

    // este metodo esta diseñado para inicializar la paginacion y luego atualizar la pagina.
    private void CargarLista()
    {
        InicializarPaginacion(ListaActual.Count);
        ActualizarPagina();
    }

    // este metodo recibe como parametro la lista de servicios almacenada localmente (Carga Actual) para ir creando poco a poco el copmponente UI.
    public void ActualizarPagina()
    {
        // Header inputs are registered with navigation again on every rebuild, ahead of the new
        // rows.
        navigation.AgregarInputFields(TopInputFields);

        // RecogerFilas must run before the rows are destroyed; otherwise values typed into the
        // current page would be lost when the page is rebuilt.
        RecogerFilas();

        // LimpiarListaItems keeps child 0, the header. FilasUI is cleared at the same time so it
        // never points at destroyed rows.
        LimpiarListaItems();
        FilasUI.Clear(); // Limpiar la lista de control

        // With no items the method stops here, and the paging buttons, page text and totals keep
        // their earlier state.
        if (ListaActual.Count == 0)
        {
            RespuestaConsulta("No hay Items disponibles.");
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Iterar a través de los elementos de servicio dentro del rango de paginación y actualizar la interfaz
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), ListaActual.Count); i++)
        {
            // The loop's end index is limited to ListaActual.Count, so a partly filled last page
            // never reads past the list.
            Item item = ListaActual[i];
            FilaFactura filaFactura = Instantiate(filaItemFactura, ItemsTransform);
            filaFactura.VincularItem(item); // Vincular el servicio a la fila

            
            filaFactura.cantidadItem = item.Cantidad;
            filaFactura.Handler = this;
            // i + 1 is the row number across the whole list, not within the page; on a page
            // starting at index 50 the first row shows 51.
            PopularDatosItem(filaFactura, item, i + 1);
            filaFactura.AgregarNavegacion();
            // AutoCalcularValor runs after the inputs are filled, so the row's computed value
            // comes from the loaded quantity, price and discount.
            filaFactura.AutoCalcularValor();

            // A location is set only when the item has one; otherwise the row keeps its default
            // selection.
            if (item.IdUbicacionStock != null)
            {
                filaFactura.EstablecerUbicacionPorId((int)item.IdUbicacionStock);
            }

            FilasUI.Add(filaFactura); // Añadir la fila instanciada a la lista de control
            // The colour uses the index across the whole list, so the stripes continue from page
            // to page instead of restarting.
            EstablecerColorFila(i, filaFactura);
        }

        navigation.AgregarInputFields(BottomInputFields);


        ActualizarTextoPaginacion(); // Actualizar el texto de paginación
        // CalcularTotales runs RecogerFilas again on the fresh rows before summing.
        CalcularTotales(); // Recalcular el total cada vez que se actualiza la página


        if (documento.IdTipoDocumento == 8)
        {
            BloquearEdicionDeItems();
        }
    }

    // en este metodo se toman los datos de Servicio recibidos en el parametro (que son los datos del API) y los coloca en cada campo de cada fila que se va creando.
    private void PopularDatosItem(FilaFactura f, Item i, int index)
    {
        f.idProducto = i.Codigo;
        f.Number_Text.text = index.ToString();
        f.SetCodigoInterno(i.CodigoInterno);
        // The supplier code is looked up from DataManager by internal code; when none is found, an
        // empty string is shown.
        string codigoProveedor = DataManager.Instance.ObtenerCodigoProveedorPorCodigoInterno(i.CodigoInterno) ?? "";
        f.SetCodigoProveedor(codigoProveedor);
        f.SetDescripcion(i.Descripcion);
        f.Cantidad_Input.text = i.Cantidad.ToString();
        // Row amounts use es-CL grouping while the total fields use es-ES; both use N0, so no
        // decimals are shown.
        f.PrecioUnitario_Input.text = i.PrecioUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-CL"));
        // DescuentoTotal is nullable and is read with .Value here.
        f.UpdateDescuento(i.DescuentoTotal.Value.ToString("N0", CultureInfo.GetCultureInfo("es-CL")));
        f.Valor_Input.text = i.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-CL")); // Inicializar el valor
    }

    // esta funcion recoge los datos de cada Fila UI para hacerlos al ListaAcutal que esta almacenada localmente 
    public void RecogerFilas()
    {
        // Copies each row's values back into the Item it is bound to; the items are the same
        // objects held in ListaActual, so their order in the list does not change.
        foreach (FilaFactura fila in FilasUI)
        {
            Item itemDto = fila.ItemAsociado;
            itemDto.Codigo = fila.idProducto;
            // Empty strings and non-positive numbers are not written back, so clearing a field or
            // typing 0 leaves the item's previous value. Discount and percentage are always
            // copied, so a zero discount is stored.
            if (fila.GetCodigoInterno() != "")
            {
                itemDto.CodigoInterno = fila.GetCodigoInterno();
            }
            if (fila.GetDescripcion() != "")
            {
                string descripcion = fila.GetDescripcion();
                // A description longer than 30 characters is cut to its first 30.
                itemDto.Descripcion = descripcion.Length > 30 ? descripcion.Substring(0, 30) : descripcion;
            }
            if (fila.cantidadItem > 0)
            {
                itemDto.Cantidad = fila.cantidadItem;
            }
            if (fila.GetPrecioUnitario() > 0)
            {
                itemDto.PrecioUnitario = fila.GetPrecioUnitario();
            }
            if (fila.GetTotal() > 0)
            {
                itemDto.ValorTotal = fila.GetTotal();
            }
            itemDto.DescuentoTotal = fila.GetTotalDescuento();
            itemDto.DescuentoPorcentaje = fila.GetDescuentoPorcentaje();
            // A null selection keeps the item's existing stock location.
            if (fila.ObtenerIdUbicacionSeleccionada() != null)
            { 
                itemDto.IdUbicacionStock = fila.ObtenerIdUbicacionSeleccionada();    
            }
        }
    }

    // Este metodo se encarga de definir el color de cada fila para que se deljiferncie en una lista cada fila.
    private void EstablecerColorFila(int index, FilaFactura fila)
    {
        // Index 0, 2, 4 get evenColor; index 1, 3, 5 get oddColor.
        fila.Background.color = (index % 2 == 0) ? evenColor : oddColor;
    }
    #endregion

    #region Calculo de Totales

    // esta funcion se encarga de calcular el total a pagar . se pasan a factores los porcentajes de impuestos de la venta y se almacenan en la 
    // variable local Totales.

    //Esta funcion se usa cada vez que se recarga la pagina por lo tanto se suma todos los campos ValorTotal de los items creados
    // y estos se coloca en neto despues se calcula el IVA y el Total.
    public void CalcularTotales()
    {
        // Reads the rows on screen first, so the sums include the latest edits on the current
        // page; items on other pages keep the values collected when their page was left.
        RecogerFilas();
        decimal totalSum = 0;
        decimal discountSum = 0;
        // This local rate hides the IVA field; this.IVA below is the field. Example: items worth
        // 10000 and 5000 give NETO 15000, IVA 2850 and TOTAL 17850.
        decimal IVA = 0.19m;
        decimal TOTALIVA = 0;
        foreach (Item servicio in ListaActual)
        {
            totalSum += servicio.ValorTotal;
            // Discounts are summed for display only and are not subtracted from NETO here.
            discountSum += servicio.DescuentoTotal.Value;
        }
        NETO = totalSum;
        TOTALDESCUENTOS = discountSum;
        TOTALIVA = NETO * IVA;
        TOTAL = NETO + TOTALIVA;
        this.IVA = TOTALIVA;
        Descuentos_field.SetInput(TOTALDESCUENTOS.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        Neto_field.SetInput(NETO.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        IVA_field.SetInput(this.IVA.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        Total_field.SetInput(TOTAL.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));


    }

    #endregion

    #region Paginacion

    /// <summary>
    /// Clears the data only; rows on screen stay until the next ActualizarPagina.
    /// </summary>
    public void ClearList()
    {
        ListaActual.Clear();
    }

    public void InicializarPaginacion(int total)
    {
        // A new Paginacion is created each time and starts at pagActual; the total count is also
        // shown in totalElementosText.
        paginacion = new Paginacion(total, elementosPorPagina,pagActual);
        totalElementosText.text = total.ToString();
    }

    public void SiguientePagina()
    {
        // pagActual and the Paginacion object are advanced together, so the page survives the next
        // InicializarPaginacion; ActualizarPagina disables these buttons on the first and last
        // page.
        pagActual++;
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        pagActual--;
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void LimpiarListaItems()
    {
        // No destruir el encabezado que es el primer hijo en el indice 0 del transform
        if (ItemsTransform.childCount > 1)
        {
            // Unity's Destroy takes effect only at the end of the frame, so childCount does not
            // shrink during this loop and every child from index 1 onward is visited.
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Transform child = ItemsTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }

    }
    #endregion

    #region RemoverFila
    /// <summary>
    /// The row is removed from FilasUI before the rebuild, so RecogerFilas no longer writes into
    /// the deleted item; the page is then rebuilt, and the numbering and stripes of the following
    /// rows move up.
    /// </summary>
    public void RemoverFila(FilaFactura fila)
    {
        if (FilasUI.Contains(fila))
        {
            FilasUI.Remove(fila);
            ListaActual.Remove(fila.ItemAsociado);
            Destroy(fila.gameObject);
        }
        // The rebuild runs even when the row was not tracked in FilasUI.
        ActualizarPagina();
    }

    #endregion

    #region Call APi Methods

    public void RespuestaConsulta(string _string)
    {
        Output_Text.text = _string;
    }

    public void SubirFacturaDeCompra()
    {
       

        // ValidarFactura fills documento as it checks, so on success the complete view model is
        // what goes to ApiController.
        bool validate = ValidarFactura();

        if (validate)
        {
            ApiController.Instance.CrearOModificarFacturaCompra(documento);
            
        }

        else
        {
            // The last character of warning, the comma after the last message, is replaced by a
            // period before the modal shows it. Example: "...de la empresa emisora," becomes
            // "...de la empresa emisora.". On failure this method also raises OffCargaScreen.
            warning = warning.Substring(0, warning.Length - 1)+".";
            Modal.Raise(warning);
            OffCargaScreen.Raise();
        }

        
    }

    public void CargarStockDeFacturaDeCompra()
    {
        bool validate = ValidadCargaStock();


        if (validate)
        {
            
            // documento.Id is not null here, because ValidadCargaStock returns false when it is.
            ApiController.Instance.AumentarStockPorDocumento((int)documento.Id);

        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
            OffCargaScreen.Raise();
        }

        

    }

    /// <summary>
    /// Runs its checks in order and stops at the first failing step; only ValidacionesGenerales can
    /// add several messages at once.
    /// </summary>
    public bool ValidadCargaStock()
    {
        bool resul = true;
        warning = "Revisar los siguientes valores : ";
        try
        {
            // If GetSelectedDate throws, the exception message becomes the warning text and
            // validation ends.
            documento.FechaActual = date.GetSelectedDate();
        }
        catch (System.Exception e)
        {

            warning += e.Message;
            resul = false;
            return resul;
        }
        // The receiver is always the head office taken from DataManager, whatever client fields
        // are on screen.
        PopulateEmpresaData();


        RecogerFilas();

        // Stock can be loaded only for a document saved as type 7 and having an Id; both failures
        // give the same message.
        if (documento.IdTipoDocumento != 7)
        {
            
            warning += " La Factura debe estar guardada.";
            resul = false;
            return resul;
        }

        if(documento.Id == null)
        {
            warning += " La Factura debe estar guardada.";
            resul = false;
            return resul;
        }

        // ACA debo validar que todos los Items Tengan un id de UbicacionStock.

        if(!ValidateItemsYUbicacion())
        {
            warning += "Debe elegir una ubicacion para cada item y luego guardar la factura para subir el stock.";
            resul = false;
            return resul;
        }

        

        documento.ListaItem.IdSucursal = DataManager.Instance.sucursalActual.id;

        documento.ListaItem.Items = ListaActual;

        if (!ValidacionesGenerales())
        {
            return false;
        }

        return resul;

    }

    /// <summary>
    /// Prepares documento for saving. Type 7, client type 1004 and the current branch are set
    /// before any check, so they are on the view model even when validation fails.
    /// </summary>
    public bool ValidarFactura()
    {
        bool resul = true;
        warning = "Revisar los siguientes valores : ";
        documento.IdTipoDocumento = 7; //Tipo Factura

        documento.IdTipoCliente = 1004; // Tipo Cliente General, si esta vacio el campo de RECEPTOR

        documento.IdSucursal = DataManager.Instance.sucursalActual.id;

        PopulateEmpresaData();

        RecogerFilas();

        try
        {
            documento.FechaActual = date.GetSelectedDate();
        }
        catch (System.Exception e)
        {

            warning += e.Message;
            resul = false;
            return resul;
        }

        // When ValidateItems fails, "Item con valores Incompletos." is added after its own
        // message; for an empty list it is the only item message.
        if (!ValidateItems())
        {
            warning += "Item con valores Incompletos.";
            resul = false;
            return resul;
        }
        // Reuses the loaded document's ListaItem, keeping whatever it holds besides the items,
        // then replaces its Items with the current list.
        if(facturaConsultada != null)
        {
            documento.ListaItem = facturaConsultada.ListaItem;
        }
        

        documento.ListaItem.IdSucursal = DataManager.Instance.sucursalActual.id;

        documento.ListaItem.Items = ListaActual;

        if (!ValidacionesGenerales())
        {
            return false;
        }

        return resul;



    }

    /// <summary>
    /// Copies the header fields into documento. A missing invoice number, supplier RUT or supplier
    /// name ends the method at the first failure. Phone, comment, email and giro are optional.
    /// Missing totals and bad credit days add messages but checking continues, so several can be
    /// reported together.
    /// </summary>
    public bool ValidacionesGenerales()
    {
        bool resul = true;
        // toda la informacion del recptor
        string rut = Rut_field.GetInput();
        string NombreRazonSocial = NombreRazonSocial_field.GetInput();
        string Giro = Giro_field.GetInput();
        string calle = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();
        string telefono = telefono_principal_field.GetInput();
        string Email = Email_field.GetInput();
        string NumeroFactura = NumeroFactura_field.GetInput();
        string comentario = ComentarioFactura_field.GetInput();
        string diascredito = Dias_Credito_field.GetInput();
        string vendedor= Vendedor_field.GetInput();

        string totalDescuentos = Descuentos_field.GetValue();
        string neto = Neto_field.GetValue();
        string iva = IVA_field.GetValue();
        string total = Total_field.GetValue();


        // toda la informacion de la Emisora. esta se obtiene desde el DataManager


        if (NumeroFactura != "")
        {
            int num;
            // Example: "1234" becomes 1234, while "12a" or a number beyond the int range falls to
            // the warning.
            if (int.TryParse(NumeroFactura, out num))
            {
                // La conversión fue exitosa, asignamos el valor o hacemos lo que necesitemos.
                documento.NumeroDocumento = num;
            }

            else
            {
                warning += " Debe ingresar el Numero de la Factura,";
                resul = false;
                return resul;
                
            }
        }
        else
        {
            warning += " Debe ingresar el Numero de la Factura,";
            resul = false;
            return resul;
            
        }


        // An empty RUT and one rejected by Rut.ValidaRut give the same message.
        if (rut != "" && Rut.ValidaRut(rut))
        {
            documento.RutEmisor = rut;
        }
        else
        {
            warning += " Debe ingresar el Rut de la empresa emisora,";
            resul = false;
            return resul;

        }


        if (NombreRazonSocial != "")
        {
            documento.NombreEmisor = NombreRazonSocial;
        }
        else
        {
            warning += " Debe ingresar la Razon Social de la empresa emisora,";
            resul = false;
            return resul;

        }


        if (telefono != "")
        {
            documento.TelefonoEmisor = telefono;
        }


        if (comentario != "")
        {
            documento.Comentarios = comentario;
        }


        // An email that fails EmailValidator is left out without a warning.
        if (Email != "" && EmailValidator.IsValidEmail(Email))
        {
            documento.EmailEmisor = Email;
        }



        if (Giro != "")
        {
            documento.GiroEmisor = Giro;
        }

        // The totals are read back from the fields that CalcularTotales filled with es-ES
        // grouping.
        if(totalDescuentos != "")
        {
            documento.TotalDescuentos = decimal.Parse(totalDescuentos);
        }
        else
        {
            documento.TotalDescuentos = 0;
        }

        
        if(iva != "")
        {
            documento.IVA = decimal.Parse(iva);
        }
        else
        {
            warning += "IVA no se puede enviar vacio,";
            resul= false;
        }

        if (neto != "")
        {
            documento.Neto = decimal.Parse(neto);
        }
        else
        {
            warning += "NETO no se puede enviar vacio,";
            resul = false;
        }

        if (total != "")
        {
            documento.Total = decimal.Parse(total);
        }
        else
        {
            warning += "TOTAL no se puede enviar vacio,";
            resul = false;
        }

        documento.DireccionEmisor = calle;
        documento.ComunaEmisor = comuna;
        documento.CiudadEmisor = ciudad;
        documento.NombreVendedor = vendedor;
        // Adding 1 reverses the index-to-id mapping used in PopulateFactura.
        documento.IdTipoAfecto = TipoDTE.value+1;
        documento.IdTipoPago = TipoPago.value+1;
        // Dropdown index 7, which is id 8 after the +1, is the payment type that requires a number
        // of credit days.
        if(TipoPago.value == 7)
        {
            if (diascredito != "")
            {
                // Parsed with the invariant culture as an integer: "30" gives 30, while "30,5" or
                // an empty result after a bad entry adds a message.
                if (int.TryParse(diascredito, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int numerocredito))
                {
                    documento.DiasCredito = numerocredito;
                }
                else
                {
                    warning += "El campo días de crédito debe ser un número entero,";
                    resul = false;
                }
            }
            else
            {
                warning += "Debe ingresar días para el tipo de pago Crédito Empresa,";
                resul = false;
            }
        }
        

        return resul;
    }

    /// <summary>
    /// Checks each item in order, and the first failure ends the method. Items that pass get Codigo
    /// set to the matching product Id, and this stays even if a later item fails.
    /// </summary>
    public bool ValidateItems()
    {
        bool resul = true;
        // En este caso el parametro CodigoInterno es un string se debe asegurar que este no se envie vacio

        if (!(ListaActual.Count > 0))
        {
            resul = false;
            return resul;
        }
        

        foreach (Item item in ListaActual)
        {
            if (item.CodigoInterno == "")
            {
                resul = false;
                warning += "Item con Codigo Interno Vacio,";
                return resul;
            }
            // Matches CodigoInterno ignoring case and skips products without a code; the first
            // match is used.
            var producto = DataManager.Instance.productos.FirstOrDefault(p => p.CodigoInterno != null && p.CodigoInterno.Equals(item.CodigoInterno, System.StringComparison.OrdinalIgnoreCase));
            
            if (producto == null)
            {
                resul = false;
                warning += "Item con Codigo Interno invalido,";
                return resul;
            }
            item.Codigo = producto.Id;
            // Only a negative quantity is rejected here.
            if (item.Cantidad < 0)
            {
                resul = false;
                warning += "Item con Cantidad 0,";
                return resul;
            }
            if (item.Descripcion == "")
            {
                resul = false;
                warning += "Item sin descripccion,";
                return resul;
            }
            if (item.ValorTotal <= 0)
            {
                resul = false;
                warning += "Item con valor 0,";
                return resul;
            }

        }


        return resul;
    }

    /// <summary>
    /// Same checks as ValidateItems, except that an empty list adds "Factura sin Items," and every
    /// item must also have a stock location.
    /// </summary>
    public bool ValidateItemsYUbicacion()
    {
        bool resul = true;
        // En este caso el parametro CodigoInterno es un string se debe asegurar que este no se envie vacio

        if (!(ListaActual.Count > 0))
        {
            resul = false;
            warning += "Factura sin Items,";
            return resul;
        }

        foreach (Item item in ListaActual)
        {
            if (item.CodigoInterno == "")
            {
                resul = false;
                warning += "Item con Codigo Interno Vacio,";
                return resul;
            }
            var producto = DataManager.Instance.productos.FirstOrDefault(p => p.CodigoInterno != null && p.CodigoInterno.Equals(item.CodigoInterno, System.StringComparison.OrdinalIgnoreCase));
            if (producto == null)
            {
                resul = false;
                warning += "Item con Codigo Interno invalido,";
                return resul;
            }
            item.Codigo = producto.Id;
            if (item.Cantidad < 0)
            {
                resul = false;
                warning += "Item con Cantidad 0,";
                return resul;
            }
            if (item.Descripcion == "")
            {
                resul = false;
                warning += "Item sin descripccion,";
                return resul;
            }
            if (item.ValorTotal <= 0)
            {
                resul = false;
                warning += "Item con valor 0,";
                return resul;
            }

            if(item.IdUbicacionStock == null)
            {
                resul = false;
                warning += "Item sin ubicacion para su Stock,";
                return resul;
            }

        }


        return resul;
    }

    /// <summary>
    /// For a purchase invoice the receiver is the company itself: every receiver field comes from
    /// DataManager's CasaMatriz, and its contacto and direccion objects are read directly.
    /// </summary>
    public void PopulateEmpresaData()
    {
        documento.RutReceptor = DataManager.Instance.CasaMatriz.rut_empresa;
        documento.NombreReceptor = DataManager.Instance.CasaMatriz.razon_social;
        documento.TelefonoReceptor = DataManager.Instance.CasaMatriz.contacto.telefono_principal;
        documento.EmailReceptor = DataManager.Instance.CasaMatriz.contacto.email;
        documento.DireccionReceptor = DataManager.Instance.CasaMatriz.direccion.direccion;
        documento.ComunaReceptor = DataManager.Instance.CasaMatriz.direccion.comuna;
        documento.CiudadReceptor = DataManager.Instance.CasaMatriz.direccion.ciudad;
    }

    #endregion


}
