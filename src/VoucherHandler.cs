/*
 * Drives a point-of-sale voucher screen. It requests registers, the day's documents, products and
 * services for the current branch, and lists the documents in pages of rows. It can load one
 * document into a header, a client form and the POS cart. documentoConsultado holds the document
 * read from DataManager, and CargarDocumento copies it into documentoAEmitir. ValidarComprobante
 * refills that model from the form and cart, and ValidarVoucher sends it to ApiController.
 * documentosActuales is the list being paged; filters replace it and ListarVoucher restarts
 * paging, while CalcularTotalesCarro may hand off to AplicarDescuentoTotalPorcentaje for an extra
 * percentage discount.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Networking;
using System;
using System.Globalization;



public class VoucherHandler : MonoBehaviour
{
    //Declaraciones de Variables Locales

    private List<Documento> documentosActuales = new List<Documento>();
    /// <summary>
    /// Document last loaded by CargarVoucher; its Id also anchors the previous/next voucher
    /// navigation.
    /// </summary>
    private Documento documentoConsultado = new Documento();
    /// <summary>
    /// Model sent on save; VaciarVoucher replaces it with a new one, CargarDocumento fills it from
    /// documentoConsultado, and ValidarComprobante and the totals methods overwrite parts of it.
    /// </summary>
    private AltaOModificacionDocumentoViewModel documentoAEmitir = new AltaOModificacionDocumentoViewModel();
    private Empresa EmpresaConsultada = new Empresa();
    private Persona ParticularConsultado = new Persona();
    private ClienteGenerico ClienteActual = new ClienteGenerico();
    /// <summary>
    /// Running cart amounts shared by CalcularTotalesCarro and AplicarDescuentoTotalPorcentaje;
    /// they keep the last computed values until the next calculation.
    /// </summary>
    private decimal IVA = 0;
    private decimal TOTAL = 0;
    private decimal TOTAL_DESCUENTOS = 0;
    private decimal NETO = 0;
    private int idTipoDocumento = 2; // 1 = Boleta // 2 = NVentaE

    // * UI ELEMENTS * //

    [SerializeField] private TMP_Text TituloText;
    [SerializeField] private TMP_Text Output_Text;
    [SerializeField] private TMP_Text CajaActual_Text;
    public GameEventSO OnCargaScreen;
    public GameEventSO OnCargaProductos;//Evento que carga la screen de  ProductosSearch
    public Color oddColor; // Color para filas impares
    public Color evenColor; // Color para filas pares

    [Space]
    [Header("Campos Receptor")]
    public TMP_Dropdown TipoCliente;
    public bool dniExtranjero = false;
    public TMP_Dropdown TipoDocumento;
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreRazonSocial_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    [SerializeField] private CustomDropdownWithScroll CiudadScroll;
    [SerializeField] private CustomDropdownWithScroll ComunaScroll;
    [SerializeField] private Campo[] Campos;

    [Space]
    [Header("Textos Documento")]
    [SerializeField] private TMP_Text NumeroDocumentoText;

    [SerializeField] private TMP_Text SucursalText;
    [SerializeField] private TMP_Text VendedorText;
    [SerializeField] private TMP_Text ComunaEmisorText;
    [SerializeField] private TMP_Text CiudadEmisorText;
    [SerializeField] private TMP_Text DireccionEmisorText;
    [SerializeField] private TMP_Text TelefonoEmisorText;
    [SerializeField] private TMP_Text EmailEmisorText;



    [Space]
    [Header("Paginacion Voucher")]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Page size passed to each new Paginacion in InicializarPaginacion.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;
    /// <summary>
    /// Created by InicializarPaginacion, so it stays null until a non-empty list has been shown.
    /// </summary>
    private Paginacion paginacion;

    //Creacion prefab de lista voucher
    public FilaVoucher filaVoucher;
    public Transform ColumnTransform;
    public PosHandler POS;

    [Space]
    [Header("Eventos")]
    public GameEventStringSO Modal;
    /// <summary>
    /// Message built by ValidarComprobante and shown by ValidarVoucher when validation fails.
    /// </summary>
    private string warning;
    public GameEventSO IngresarPago;
    public GameObject BotonIngresarPago;

    [Space]
    [Header("Inputs Busqueda")]
    public TMP_InputField searchNombre;
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;
    [SerializeField] private GameObject BotonSiguienteVoucher;
    [SerializeField] private GameObject BotonAnteriorVoucher;
    public Toggle Extranjero;

    /// <summary>
    /// Sets only the flag; the Extranjero toggle is not changed here.
    /// </summary>
    public void EsExtranjero(bool state)
    {
        dniExtranjero = state;
    }

    /// <summary>
    /// Clears the model, header texts, form and cart once when the component loads, so POS and the
    /// form fields must already be assigned.
    /// </summary>
    private void Awake()
    {
        VaciarVoucher();
    }

    public void UpdateCajaActual()
    {
        // With no current register, the saved one is taken if the branch has it, else the first one
        // returned for the branch; with none at all, only a modal is shown and the label keeps its old text.
        if (DataManager.Instance.CajaActual == null)
        {
            if (DataManager.Instance.cajasConsultadas.Count > 0)
            {
                DataManager.Instance.AsignarCaja(PlayerPrefs.GetInt("CajaSeleccionada"));
                if (DataManager.Instance.CajaActual == null)
                {
                    DataManager.Instance.AsignarCaja(DataManager.Instance.cajasConsultadas[0].Id);
                }
                CajaActual_Text.text = "CAJA : " + DataManager.Instance.CajaActual.NombreCaja;
            }
            else
            {
                Modal.Raise("Debe crear o Solicitar creacion de caja para operar!");
            }


        }
        else
        {
            CajaActual_Text.text = "CAJA : " + DataManager.Instance.CajaActual.NombreCaja;
        }
    }

    /// <summary>
    /// Resets everything tied to one document: a fresh model, placeholder texts, the empty form and
    /// the POS cart; documentoConsultado is left as it was.
    /// </summary>
    public void VaciarVoucher()
    {
        documentoAEmitir = new AltaOModificacionDocumentoViewModel();
        LimpiarTextos();
        LimpiarFormulario();
        POS.LimpiarCarro();
    }

    /// <summary>
    /// Each activation re-requests registers, the day's documents, products and services, and
    /// subscribes the dropdown and paging handlers; the register label is refreshed here only when
    /// a register is already chosen.
    /// </summary>
    void OnEnable()
    {
        SolicitarCajas();
        if (DataManager.Instance.CajaActual != null)
        {
            UpdateCajaActual();
        }  
        SolicitarVouchersDia();
        SolicitarProductos();
        SolicitarServicios();//Necesario para pagos
        TipoCliente.onValueChanged.AddListener(OnTipoClienteChanged);
        TipoDocumento.onValueChanged.AddListener(OnTipoDocumentoChanged);
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }




    void OnDisable()
    {
        TipoCliente.onValueChanged.RemoveListener(OnTipoClienteChanged);
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    /// <summary>
    /// Enter re-applies the search filters whichever field has focus, and PageUp/PageDown step
    /// through the vouchers in DataManager's document order.
    /// </summary>
    private void Update()
    {
        // Detectar si se presionó una tecla
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltrosVoucher();
        }

        if (Input.GetKeyDown(KeyCode.PageUp))
        {
            CargarVoucherAnterior();
        }

        if (Input.GetKeyDown(KeyCode.PageDown))
        {
            CargarVoucherSiguiente();
        }
    }

    /// <summary>
    /// Changing client type clears the form before storing the new type on the model, so fields
    /// filled for the other type are lost.
    /// </summary>
    private void OnTipoClienteChanged(int value)
    {
        LimpiarFormulario();
        AsignarTipoCliente();
    }

    private void OnTipoDocumentoChanged(int value)
    {
        AsignarTipoDocumento();
    }

    // Metodos que se alimentan FROM ADMIN :

    public void CargarVoucher(int idVoucher)
    {
        // Reads the document by id, shares it through DataManager and shows its number before the
        // model, cart, header and form are filled.
        documentoConsultado = DataManager.Instance.ObtenerDocumentoPorId(idVoucher);
        DataManager.Instance.documentoConsultado = documentoConsultado;
        NumeroDocumentoText.text = documentoConsultado.NumeroDocumento.ToString();
        CargarDocumento();
        POS.CargarLista(documentoConsultado.ListaItem);
        // Setting TipoCliente.value fires onValueChanged when the value differs, and
        // OnTipoClienteChanged then clears the form; PopulateClienteData must therefore run after
        // this line.
        SetTipoClienteDropdown(documentoConsultado.IdTipoCliente);
        PopulateSucursal();
        PopulateClienteData();
        BotonIngresarPago.SetActive(true);
        // LimpiarFormulario, reached through the dropdown change, hides the navigation buttons;
        // they are shown again here and then narrowed to the directions that exist.
        DeshabilitarBotonesNavegacion(true);
        ActualizarBotonesNavegacion();
    }

    private void DeshabilitarBotonesNavegacion(bool state)
    {
        BotonAnteriorVoucher.SetActive(state);
        BotonSiguienteVoucher.SetActive(state);
    }

    private void ActualizarBotonesNavegacion()
    {
        // With three documents and the loaded one at index 2, only the previous button shows; at
        // index 0 only the next one does.
        var documentos = DataManager.Instance.documentos;
        // FindIndex returns -1 when the loaded voucher is not in the list; then both are hidden.
        int currentIndex = documentos.FindIndex(o => o.Id == documentoConsultado.Id);

        // Actualiza el estado de los botones según si se puede navegar
        BotonAnteriorVoucher.SetActive(currentIndex > 0);
        BotonSiguienteVoucher.SetActive(currentIndex >= 0 && currentIndex < documentos.Count - 1);
    }

    public void CargarVoucherAnterior()
    {
        var documentos = DataManager.Instance.documentos;
        int currentIndex = documentos.FindIndex(o => o.Id == documentoConsultado.Id);

        if (currentIndex > 0)
        {
            // Id is read with .Value, so each listed document is expected to carry an id.
            int prevVoucherId = documentos[currentIndex - 1].Id.Value;
            CargarVoucher(prevVoucherId);
        }
    }

    public void CargarVoucherSiguiente()
    {
        var documentos = DataManager.Instance.documentos;
        int currentIndex = documentos.FindIndex(o => o.Id == documentoConsultado.Id);

        // A voucher that is not in the list (-1) loads nothing.
        if (currentIndex >= 0 && currentIndex < documentos.Count - 1)
        {
            int nextVoucherId = documentos[currentIndex + 1].Id.Value;
            CargarVoucher(nextVoucherId);
        }
    }

    public void SolicitarCajas()
    {
        OnCargaScreen.Raise();
        // This and the other requests below read sucursalActual.id, so a branch must be selected
        // before the screen is enabled.
        ApiController.Instance.TraerCajasPorSucursal((int)DataManager.Instance.sucursalActual.id);
    }

    /// <summary>
    /// Copies the loaded document field by field into the model, keeping its Id so that a later
    /// save targets the same document; CiudadReceptor is not copied here and is set from the form
    /// during validation.
    /// </summary>
    public void CargarDocumento()
    {
        documentoAEmitir.Id = documentoConsultado.Id;
        documentoAEmitir.RutEmisor = documentoConsultado.RutEmisor;
        documentoAEmitir.NombreEmisor = documentoConsultado.NombreEmisor;
        documentoAEmitir.RutReceptor = documentoConsultado.RutReceptor;
        documentoAEmitir.NombreReceptor = documentoConsultado.NombreReceptor;
        documentoAEmitir.GiroEmisor = documentoConsultado.GiroEmisor;
        documentoAEmitir.GiroReceptor = documentoConsultado.GiroReceptor;
        documentoAEmitir.ComunaEmisor = documentoConsultado.ComunaEmisor;
        documentoAEmitir.ComunaReceptor = documentoConsultado.ComunaReceptor;
        documentoAEmitir.CiudadEmisor = documentoConsultado.CiudadEmisor;
        documentoAEmitir.DireccionEmisor = documentoConsultado.DireccionEmisor;
        documentoAEmitir.DireccionReceptor = documentoConsultado.DireccionReceptor;
        documentoAEmitir.EmailEmisor = documentoConsultado.EmailEmisor;
        documentoAEmitir.EmailReceptor = documentoConsultado.EmailReceptor;
        documentoAEmitir.TelefonoEmisor = documentoConsultado.TelefonoEmisor;
        documentoAEmitir.TelefonoReceptor = documentoConsultado.TelefonoReceptor;
        documentoAEmitir.IdVendedor = documentoConsultado.IdVendedor;
        documentoAEmitir.NombreVendedor = documentoConsultado.NombreVendedor;
        documentoAEmitir.Comentarios = documentoConsultado.Comentarios;
        documentoAEmitir.TotalDescuentos = (decimal)documentoConsultado.TotalDescuentos;
        documentoAEmitir.Neto = documentoConsultado.Neto;
        documentoAEmitir.Iva = documentoConsultado.Iva;
        documentoAEmitir.Total = documentoConsultado.Total;
        documentoAEmitir.FechaVencimiento = documentoConsultado.FechaVencimiento;
        documentoAEmitir.IdTipoDocumento = documentoConsultado.IdTipoDocumento;
        documentoAEmitir.IdSucursal = documentoConsultado.IdSucursal;
        documentoAEmitir.IdTipoCliente = documentoConsultado.IdTipoCliente;
        documentoAEmitir.ListaItem = documentoConsultado.ListaItem;
    }

    public void PopulateClienteData()
    {
        // A receptor RUT that passes Rut.ValidaRut turns the foreign-ID toggle off; any other
        // value turns it on.
        if (Rut.ValidaRut(documentoConsultado.RutReceptor))
        {
            Extranjero.isOn = false;
        }
        else
        {
            Extranjero.isOn = true;
        }
        Rut_field.SetInput(documentoConsultado.RutReceptor);
        NombreRazonSocial_field.SetInput(documentoConsultado.NombreReceptor);
        Email_field.SetInput(documentoConsultado.EmailReceptor);
        telefono_principal_field.SetInput(documentoConsultado.TelefonoReceptor);
        calle_field.SetInput(documentoConsultado.DireccionReceptor);
        comuna_field.SetInput(documentoConsultado.ComunaReceptor);
        ciudad_field.SetInput(documentoConsultado.CiudadReceptor);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    public void PopulateSucursal()
    {
        SucursalText.text = documentoConsultado.RutReceptor;
        VendedorText.text = documentoConsultado.NombreVendedor;
        ComunaEmisorText.text = documentoConsultado.ComunaEmisor;
        CiudadEmisorText.text = documentoConsultado.CiudadEmisor;
        DireccionEmisorText.text = documentoConsultado.DireccionEmisor;
        TelefonoEmisorText.text = documentoConsultado.TelefonoEmisor;
        EmailEmisorText.text = documentoConsultado.EmailEmisor;
    }

    /// <summary>
    /// Maps dropdown index 0 to 1003 and 1 to 1004, the same codes the Populate methods store on
    /// ClienteActual; any other index yields 0.
    /// </summary>
    public int ConsultarTipoCliente()
    {
        // Retorna els tipus de client seleccionat
        if (TipoCliente.value == 0)
        {
            return 1003;

        }
        else if (TipoCliente.value == 1)
        {
            return 1004;
        }
        return 0;
    }

    /// <summary>
    /// Inverse of ConsultarTipoCliente; codes other than 1003 and 1004 leave the dropdown where it
    /// is.
    /// </summary>
    public void SetTipoClienteDropdown(int _tipoCliente)
    {
        if (_tipoCliente == 1003)
        {
            TipoCliente.value = 0;
            TipoCliente.RefreshShownValue();
        }
        else if (_tipoCliente == 1004)
        {
            TipoCliente.value = 1;
            TipoCliente.RefreshShownValue();
        }
    }

    /// <summary>
    /// Uses the same index mapping as ConsultarTipoCliente, but other indexes leave the model's
    /// IdTipoCliente unchanged.
    /// </summary>
    public void AsignarTipoCliente()
    {
        // Asigna el tipus de client a la variable local
        if (TipoCliente.value == 0)
        {
            documentoAEmitir.IdTipoCliente = 1003;

        }
        else if (TipoCliente.value == 1)
        {
            documentoAEmitir.IdTipoCliente = 1004;
        }
    }

    /// <summary>
    /// Index 0 gives 2 and index 1 gives 1; any other index keeps the previous idTipoDocumento,
    /// which is written to the model either way.
    /// </summary>
    public void AsignarTipoDocumento()
    {
        // Asigna el tipus de document a la variable local
        if (TipoDocumento.value == 0)
        {
            idTipoDocumento = 2;

        }
        else if (TipoDocumento.value == 1)
        {
            idTipoDocumento = 1;
        }

        documentoAEmitir.IdTipoDocumento = idTipoDocumento;
    }

    public int GetTipoDocumento()
    {
        return idTipoDocumento;
    }

    /// <summary>
    /// Clears every Campo in Campos, closes both scroll dropdowns and hides the voucher navigation
    /// buttons; the foreign flag and toggle are both set back to false.
    /// </summary>
    public void LimpiarFormulario()
    {
        foreach (Campo c in Campos)
        {
            c.LimpiarInput();
        }
        Output_Text.text = "";
        CiudadScroll.CerrarDropdown();
        // Only the field is reset; AsignarTipoDocumento overwrites it from the dropdown at the
        // next change or validation.
        idTipoDocumento = 2;
        ComunaScroll.CerrarDropdown();
        DeshabilitarBotonesNavegacion(false);
        dniExtranjero = false;
        Extranjero.isOn = dniExtranjero;
    }

    public void SolicitarProductos()
    {
        // Products are requested only when none are cached, so re-enabling the screen reuses an
        // existing list.
        if (DataManager.Instance.productosVenta == null || DataManager.Instance.productosVenta.Count == 0)
        {
            OnCargaProductos.Raise();//Carga a todos los productos de Arriendo
            ApiController.Instance.ListarProductosNegocio((int)DataManager.Instance.sucursalActual.id);
        }

    }

    public void SolicitarServicios()
    {
        ApiController.Instance.ObtenerServicios((int)DataManager.Instance.sucursalActual.id);

    }

    public void SolicitarVouchersDia()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosDiaActual((int)DataManager.Instance.sucursalActual.id);
    }

    public void SolicitarVoucherSemana()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosConListaItems((int)DataManager.Instance.sucursalActual.id);
    }

    public void ActualizarListaVoucher()
    {
        // Assigns the shared list itself, not a copy, which also drops any filter in effect.
        documentosActuales = DataManager.Instance.documentos;
        ListarVoucher();
    }

    public void PopulateClientePersonaData()
    {
        // Fills the form from the person held in DataManager; its Contacto and Direccion must be
        // set.
        ParticularConsultado = DataManager.Instance.PersonaConsultada;

        Rut_field.SetInput(ParticularConsultado.rut_persona);
        NombreRazonSocial_field.SetInput(ParticularConsultado.nombre_completo);
        Email_field.SetInput(ParticularConsultado.Contacto.email);
        telefono_principal_field.SetInput(ParticularConsultado.Contacto.telefono_principal);
        calle_field.SetInput(ParticularConsultado.Direccion.direccion);
        comuna_field.SetInput(ParticularConsultado.Direccion.comuna);
        ciudad_field.SetInput(ParticularConsultado.Direccion.ciudad);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
        // Only ClienteActual records the type; the model's IdTipoCliente still comes from the
        // dropdown at validation.
        ClienteActual.TipoCliente = 1003;
    }

    public void PopulateClienteEmpresaData()
    {
        Debug.LogWarning("PopulateClienteEmpresaData");
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;

        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);
        // 1004 matches dropdown index 1 in ConsultarTipoCliente.
        ClienteActual.TipoCliente = 1004;
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }


    /// <summary>
    /// Rebuilds the table from documentosActuales: an empty list resets counters and disables
    /// paging, otherwise a new Paginacion starts at page 1 and that page is drawn.
    /// </summary>
    public void ListarVoucher()
    {
        LimpiarLista();
        // When the list is empty, the page texts are reset and the paging buttons disabled.
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Vouchers encontrados.";
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
        }
        else
        {
            InicializarPaginacion(documentosActuales.Count); // Inicializa la paginación con el total de vouchers
            ActualizarPagina();

        }
    }

    /// <summary>
    /// Draws the current page of documentosActuales; paginacion must already exist, which
    /// ListarVoucher ensures for a non-empty list.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarLista();
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Vouchers encontradas.";
        }
        else
        {

            TituloText.text = ".";

            // Habilitar/deshabilitar botones de navegación
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

            // Calcular rango de elementos para la página actual
            int indiceInicio = paginacion.ObtenerIndiceInicio();
            int indiceFinal = paginacion.ObtenerIndiceFinal();

            // Cargar los items para la página actual
            for (int i = indiceInicio; i < indiceFinal; i++)
            {
                Documento o = documentosActuales[i];
                FilaVoucher fila = Instantiate(filaVoucher, ColumnTransform);

                int posicion = i + 1;
                PopularDatosVoucher(posicion, fila, o);
                // Colors follow the absolute index i: index 0 gets evenColor and index 1 oddColor,
                // and with 50 rows per page every page starts on evenColor.
                if (i % 2 == 0)
                {
                    fila.Background.color = evenColor;
                }
                else
                {
                    fila.Background.color = oddColor;
                }
            }

            // Actualizar UI de paginación
            ActualizarTextoPaginacion();

        }
    }

    private void PopularDatosVoucher(int pos, FilaVoucher f, Documento o)
    {
        // FechaEmision is cast directly, so each listed document needs an emission date; it is
        // shown as day-month-year with 24-hour time.
        DateTime f_fecha = (DateTime)o.FechaEmision;
        f.Numero.text = o.NumeroDocumento.ToString();
        f.Fecha.text = f_fecha.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        // N0 with es-ES drops decimals and groups thousands with dots, so 1234567 shows as
        // 1.234.567.
        f.Total.text = o.Total.ToString("N0", (CultureInfo.GetCultureInfo("es-ES")));
        f.SetId((int)o.Id);
    }

    private void ActualizarTextoPaginacion()
    {
        // Mostrar información sobre los elementos y la página actual
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void LimpiarLista()
    {
        // Child 0 of ColumnTransform is the header row and is kept; every later child is a voucher
        // row.
        if (ColumnTransform.childCount > 1)//por el titulo
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Transform child = ColumnTransform.GetChild(i);
                // Destroy takes effect at the end of the frame, so childCount stays the same while
                // this loop runs and every row is reached.
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Paginacion decides how far the page can move; the page is then redrawn and the button states
    /// refreshed.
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

    public void InicializarPaginacion(int total)
    {
        // Starts on page 1 each time, so filtering or reloading always returns to the first page.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void LimpiarTextos()
    {
        NumeroDocumentoText.text = "-";
        SucursalText.text = "-";
        VendedorText.text = "-";
        ComunaEmisorText.text = "-";
        CiudadEmisorText.text = "-";
        DireccionEmisorText.text = "-";
        TelefonoEmisorText.text = "-";
        EmailEmisorText.text = "-";
    }

    public bool ValidarComprobante()
    {
        bool ok = true;

        // Failure messages are appended with a trailing comma, which ValidarVoucher replaces with
        // a period before showing them.
        warning = "Revisar los siguientes valores : ";

        // Recolección de datos de los campos de entrada
        string rut = Rut_field.GetInput();
        string nombre_razon_social = NombreRazonSocial_field.GetInput();
        string calle = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();
        string telefono_principal = telefono_principal_field.GetInput();
        string email = Email_field.GetInput();

        // Validaciones
        if (rut != "")
        {
            documentoAEmitir.RutReceptor = rut;
        }
        else
        {
            warning += " Rut,";
            ok = false;
        }





        // Like the RUT above, the name is only checked for being non-empty; a present value is
        // written to the model at once, even when a later check fails.
        if (nombre_razon_social != "")
        {
            documentoAEmitir.NombreReceptor = nombre_razon_social;
        }
        else
        {
            warning += " Nombre completo,";
            ok = false;
        }


        // The phone passes only if non-empty and accepted by CheckNumber; on failure the checks
        // below pick the hints, so "12345" gets both the length hint and the missing '+' hint.
        if (telefono_principal != "" && telefono_principal_field.CheckNumber(telefono_principal))
        {
            documentoAEmitir.TelefonoReceptor = telefono_principal;
        }
        else
        {
            if (telefono_principal.Length < 8)
            {
                warning += " Telefono principal debe tener al menos 10 digitos despues del '+',";
            }
            if (telefono_principal.StartsWith("+") && telefono_principal.Length > 1)
            {
                // Elimina el '+' para la validación
                string numeroSinMas = telefono_principal.Substring(1);

                // Valida que el resto del número solo contenga dígitos
                if (!NumericValidator.IsNumeric(numeroSinMas))
                {
                    warning += " Telefono principal solo debe tener números despues del '+',";
                }
            }
            else
            {
                warning += " Telefono principal debe incluir simbolo '+',";
            }

            ok = false;
        }

        // An empty or invalid email does not fail validation; an empty one is sent empty, and an
        // invalid one keeps the model's earlier email.
        if (email != "")
        {
            if (EmailValidator.IsValidEmail(email))
            {
                documentoAEmitir.EmailReceptor = email;
            }

        }
        else
        {
            documentoAEmitir.EmailReceptor = "";
        }


        // Address parts are copied as typed, including empty strings.
        documentoAEmitir.DireccionReceptor = calle;
        documentoAEmitir.ComunaReceptor = comuna;
        documentoAEmitir.CiudadReceptor = ciudad;

        // The cart list and POS totals replace the model's items and amounts; a null list ends
        // validation early, before the client and document types are assigned.
        if (POS.ObtenerListaActual() != null)
        {
            //Actualizar valores en DocumentoViewModel
            documentoAEmitir.ListaItem = POS.ObtenerListaActual();
            documentoAEmitir.Neto = POS.NETO;
            documentoAEmitir.Total = POS.TOTAL;
            documentoAEmitir.Iva = POS.IVA;
            documentoAEmitir.TotalDescuentos = POS.TOTAL_DESCUENTOS;
        }
        else
        {
            warning += " debe ingresar Productos o Servicios y Guardar OT,";
            ok = false;
            return ok;
        }

        // Types are read from the dropdowns last, so they reflect the current selection rather
        // than a loaded document.
        AsignarTipoCliente();
        AsignarTipoDocumento();

        return ok;
    }

    /// <summary>
    /// Sums each item's total and discount after CalcularValorItem recalculates them, then derives
    /// NETO and IVA from TOTAL, or lets AplicarDescuentoTotalPorcentaje do it when POS reports an
    /// extra discount.
    /// </summary>
    public void CalcularTotalesCarro(List<Item> _listaActual)
    {

        Debug.Log("CalcularTotalesCarro");
        decimal ValorTotalFinal = 0;
        decimal ValorTotalDescuentos = 0;


        foreach (Item i in _listaActual)
        {
            CalcularValorItem(i);
            ValorTotalFinal += i.ValorTotal;
            ValorTotalDescuentos += (decimal)i.DescuentoTotal;
        }
        TOTAL = ValorTotalFinal;
        TOTAL_DESCUENTOS = ValorTotalDescuentos;

        // A percentage above 100 reaches AplicarDescuentoTotalPorcentaje, which rejects it and
        // returns, so the model keeps its previous amounts while TOTAL and TOTAL_DESCUENTOS hold
        // the new sums.
        float descuentoAdicional = POS.GetDescuentoAdicional();
        if (descuentoAdicional > 0)
        {
            AplicarDescuentoTotalPorcentaje(descuentoAdicional);
        }
        else
        {

            // For a TOTAL of 11900, NETO is 11900 / 1.19 = 10000.00 and IVA is 1900.00.
            NETO = Math.Round((ValorTotalFinal / 1.19m), 2);
            IVA = TOTAL - NETO;
            // Asignar valores al documento
            documentoAEmitir.Neto = NETO;
            documentoAEmitir.Total = TOTAL;
            documentoAEmitir.Iva = IVA;
            documentoAEmitir.TotalDescuentos = TOTAL_DESCUENTOS;
        }
    }

    /// <summary>
    /// Reduces the TOTAL left by CalcularTotalesCarro; because that method resets TOTAL first,
    /// recalculating the cart does not stack the discount, but calling this method twice in a row
    /// would.
    /// </summary>
    public void AplicarDescuentoTotalPorcentaje(float porcentaje)
    {
        // Zero, negative and above-100 values are logged and ignored; 100 is accepted and brings
        // TOTAL, NETO and IVA to zero.
        if (porcentaje <= 0 || porcentaje > 100)
        {
            Debug.LogError("El porcentaje de descuento debe estar entre 0 y 100.");
            return;
        }

        // Calcular el valor del descuento total
        decimal descuentoTotal = TOTAL * (decimal)(porcentaje / 100);

        // Actualizar el descuento total
        TOTAL_DESCUENTOS += descuentoTotal;

        // Ajustar el total
        TOTAL = TOTAL - descuentoTotal;

        // Recalcular valores relacionados
        NETO = Math.Round((TOTAL / 1.19m), 2);
        // With TOTAL 10000 and 10%, the discount is 1000, TOTAL becomes 9000, NETO is 9000 / 1.19
        // rounded to 7563.03, and IVA is 1436.97.
        IVA = TOTAL - NETO;

        // Asignar valores al documento
        documentoAEmitir.TotalDescuentos = TOTAL_DESCUENTOS;
        documentoAEmitir.Total = TOTAL;
        documentoAEmitir.Neto = NETO;
        documentoAEmitir.Iva = IVA;

        Debug.Log($"Descuento aplicado: {descuentoTotal} ({porcentaje}%). Total actualizado: {TOTAL}, Neto: {NETO}, IVA: {IVA}, Total Descuentos: {TOTAL_DESCUENTOS}");
    }


    /// <summary>
    /// PrecioUnitario 1000, DescuentoUnitario 100 and Cantidad 3 give DescuentoTotal 300 and
    /// ValorTotal 2700; a null unit discount counts as 0.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        //Calcular valores
        decimal valorConDescuento = item.PrecioUnitario - item.DescuentoUnitario.GetValueOrDefault();

        item.DescuentoTotal = item.DescuentoUnitario.GetValueOrDefault() * item.Cantidad;
        item.ValorTotal = valorConDescuento * item.Cantidad;

    }

    /// <summary>
    /// On success, stock changes for the current branch are sent first, then the model is stored in
    /// DataManager and sent for create or update; on failure only the warning modal appears.
    /// </summary>
    public void ValidarVoucher()
    {
        if (ValidarComprobante())
        {
            if (POS.GetStock(DataManager.Instance.sucursalActual.id) != null)
            {
                Debug.Log(POS.GetStock(DataManager.Instance.sucursalActual.id));
                ApiController.Instance.ActualizarStockMultiple(POS.GetStock(DataManager.Instance.sucursalActual.id));
            }
            else
            {
                Debug.LogWarning("Lista sin cambios!");
            }
            DataManager.Instance.documentoAEmitir = documentoAEmitir;
            ApiController.Instance.CrearOModificarDocumento(documentoAEmitir);

        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Names and RUTs match case-insensitively against either emitter or receiver, and the number
    /// filter as a substring of NumeroDocumento, so "12" matches 120 and 312; empty filters match
    /// everything.
    /// </summary>
    public void AplicarFiltrosVoucher()
    {
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();

        // The single & between the three groups evaluates all of them, giving the same result as
        // && since each group is a plain bool.
        List<Documento> documentosFiltrados = DataManager.Instance.documentos
        .Where(doc =>
            // Coincidencia parcial para nombre
            (
                string.IsNullOrEmpty(filtroNombre) ||
                (!string.IsNullOrEmpty(doc.NombreEmisor) && doc.NombreEmisor.ToLower().Contains(filtroNombre)) ||
                (!string.IsNullOrEmpty(doc.NombreReceptor) && doc.NombreReceptor.ToLower().Contains(filtroNombre))
            ) &
            // Coincidencia parcial para N° Documento
            (string.IsNullOrEmpty(filtroNDocumento) || doc.NumeroDocumento.ToString().Contains(filtroNDocumento)) &
            // Coincidencia parcial para Rut
            (
                string.IsNullOrEmpty(filtroNRut) ||
                (!string.IsNullOrEmpty(doc.RutEmisor) && doc.RutEmisor.ToLower().Contains(filtroNRut)) ||
                (!string.IsNullOrEmpty(doc.RutReceptor) && doc.RutReceptor.ToLower().Contains(filtroNRut))
            )
        )
        .ToList();
        // The filtered copy replaces the table list and paging restarts at page 1.
        documentosActuales = documentosFiltrados;
        ListarVoucher();
    }

    /// <summary>
    /// Empties the search inputs and shows the full shared list again from page 1.
    /// </summary>
    public void LimpiarFiltrosVoucher()
    {
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";
        documentosActuales = DataManager.Instance.documentos;
        ListarVoucher();
    }

}
