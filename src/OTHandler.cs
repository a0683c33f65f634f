/*
 * Runs a Unity work-order screen: it starts blank orders, fills the form from orders held in
 * DataManager, steps through DataManager.ordenesConsultadas, and turns the form into an
 * AltaOrdenDeTrabajoViewModel or a tax document sent through ApiController. The validators share
 * one warning string. Each resets it, appends comma-ended messages, and leaves the caller to trim
 * the last comma, add a period and raise it on Modal. ValidarFormularioOT copies the form into
 * OTActual and VehiculoActual, and the closing, voucher and quotation checks read those fields
 * afterwards, so it must run before them. Loading an order counts four requests in
 * tareasPendientes and waits for CompletarTarea to bring the count back to zero.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

public class OTHandler : MonoBehaviour
{
    /// <summary>
    /// The order as it will be sent to the API. ValidarFormularioOT fills it from the form, and
    /// NuevaOTE replaces it with an empty instance.
    /// </summary>
    private AltaOrdenDeTrabajoViewModel OTActual = new AltaOrdenDeTrabajoViewModel();
    /// <summary>
    /// The order currently loaded. An Id of 0 marks a new, unsaved order (Start and the navigation
    /// lookups depend on this), and its IdEstadoOT is the saved state that ValidarOTCerrada and
    /// ValidarOTAbierta test.
    /// </summary>
    public OrdenDeTrabajo ordenConsultada = new OrdenDeTrabajo();
    private ClienteGenerico ClienteActual = new ClienteGenerico();
    private Vehiculo VehiculoActual = new Vehiculo();
    private AltaOModificacionDocumentoViewModel documento = new AltaOModificacionDocumentoViewModel();
    /// <summary>
    /// Tax, total, discount and net of the current document, rewritten together by
    /// CalcularTotalesCarro.
    /// </summary>
    private decimal IVA = 0;
    private decimal TOTAL = 0;
    private decimal TOTAL_DESCUENTOS = 0;
    private decimal NETO = 0;

    private ListaStockParaActualizarViewModel stockActualizado = new ListaStockParaActualizarViewModel();

    [SerializeField] private TMP_Text SucursalActual;
    [SerializeField] private TMP_Text PlazaActual;

    [SerializeField] private Campo Comentario_field;
    [SerializeField] private Campo Comentario_Salida_field;
    [SerializeField] private Campo Solicitante_field;
    /// <summary>
    /// Form fields that DesabilitarCampos and HabilitarCampos lock and unlock as one group.
    /// </summary>
    [SerializeField] private Campo[] Campos;

    [SerializeField] private TMP_Text TituloText;
    [SerializeField] private TMP_Text NumeroText;
    [SerializeField] private TMP_Text FechaText;
    [SerializeField] private TMP_Text Supervisor_Text;

    public Color NormalColor;
    public Color AtentionColor;

    public ServicioOperadorHandler ServicioOperador;
    public VehiculoHandler Vehiculo;
    public CarroOTHandler POS;
    public ClienteOTHandler ClienteOTH;

    /// <summary>
    /// Every button here is hidden by DesactivarBotones in NuevaOTE, before NuevaOTE shows the few
    /// a new order needs.
    /// </summary>
    [SerializeField]
    [Header("Botones")]
    [Space]
    private GameObject[] Botones;    
    [SerializeField] private GameObject BotonGuardarOT;
    [SerializeField] private GameObject BotonEditarOT;
    [SerializeField] private GameObject BotonCrearVoucher;
    [SerializeField] private GameObject BotonImprimirOT;
    [SerializeField] private GameObject BotonNuevaOT;
    [SerializeField] private GameObject BotonAgregarCargoExtraOT;
    [SerializeField] private GameObject BotonSiguienteOT;
    [SerializeField] private GameObject BotonAnteriorOT;


    /// <summary>
    /// When true, operators are not required and stock is not updated. NuevaOTE sets it back to
    /// false.
    /// </summary>
    private bool cotizacion = false;

    /// <summary>
    /// Count of outstanding load requests. AgregarTarea and CompletarTarea must balance, or
    /// EsperarTareas never resumes.
    /// </summary>
    private int tareasPendientes = 0;


    [Header("Eventos")][Space] public GameEventStringSO Modal;

    /// <summary>
    /// Message accumulated by whichever validator ran last.
    /// </summary>
    private string warning;

    public TMP_Dropdown EstadoOT;
    public TMP_Dropdown AvisoOT;

    public GameEventSO OffCargaScreen;

    public TabNavigation NavigationTabs;
public UnityEvent ModalAdmin;


    void OnEnable()
    {
        UpdateSucursalText();
    }

    /// <summary>
    /// Invokes whatever listeners are wired to ModalAdmin in the inspector.
    /// </summary>
    public void SolicitarAdminParaEditarOTBloqueda()
    {
        ModalAdmin.Invoke();
    }
    public void UpdateSucursalText()
    {
        SucursalActual.text = "SUCURSAL : " + DataManager.Instance.NombreSucursalActual();
        PlazaActual.text = "PLAZA : " + DataManager.Instance.NombrePlazaActual();
    }

    /// <summary>
    /// NavigationTabs is replaced with the TabNavigation on this same GameObject, which must exist
    /// before the input fields are registered with it.
    /// </summary>
    void Awake()
    {
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id);
        EstadoOT.onValueChanged.AddListener(OnEstadoOTChanged);
        NavigationTabs = GetComponent<TabNavigation>();
        NavigationTabs.AgregarInputField(Solicitante_field.Contenido);
        NavigationTabs.AgregarInputField(Comentario_field.Contenido);
        NavigationTabs.AgregarInputField(Comentario_Salida_field.Contenido);
        NavigationTabs.AgregarInputFields(ClienteOTH.inputFields);
        NavigationTabs.AgregarInputFields(Vehiculo.inputFields);
    }

    /// <summary>
    /// NuevaOTE clears this flag, so EsCotizacion has to be called after any NuevaOTE, PopulateOT
    /// or PopulateOTbyId, not before.
    /// </summary>
    public void EsCotizacion()
    {
        cotizacion = true;
        BotonGuardarOT.SetActive(false);
    }

    /// <summary>
    /// Passing true shows both navigation buttons and false hides them.
    /// </summary>
    private void DeshabilitarBotonesNavegacion(bool state)
    {
        BotonAnteriorOT.SetActive(state);
        BotonSiguienteOT.SetActive(state);
    }

    /// <summary>
    /// Dropdown index = IdEstadoOT - 1, so index 2 is state 3, which ConsultarEstadoOT treats as
    /// closed. The closing path is skipped when the loaded order is already in state 3. That holds
    /// when PopulateOTData sets the dropdown, because ordenConsultada is assigned first.
    /// </summary>
    public void OnEstadoOTChanged(int value)
    {
        CambiosSinGuardar();
        if (value == 2 && !(ordenConsultada.IdEstadoOT - 1 == 2)) {
            if (!ValidarCambioACerrada())
            {
                // Resetting the dropdown to index 1 fires this listener again with value 1, which
                // only marks the form as unsaved.
                warning = warning.TrimEnd(',') + ".";
                Modal.Raise(warning);
                EstadoOT.value = 1;
                EstadoOT.RefreshShownValue();
            }
            else
            {
                // The exit date is set before GenerarOT so that ValidarFormularioOT carries it in
                // OTActual to the API.
                OTActual.FechaSalida = DateTime.Now;
                ServicioOperador.FinalizarServicios();
                GenerarOT();
            }                              
        }
    }

    void Start()
    {
        // An order opened from the list before the screen's first frame is already filled, here and in VehiculoHandler.
        if (ordenConsultada.Id == 0) NuevaOTE();
    }

    /// <summary>
    /// PageUp and PageDown give the same navigation as the previous and next buttons.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.PageUp))
        {
            CargarOrdenAnterior();
        }
        if (Input.GetKeyDown(KeyCode.PageDown))
        {
            CargarOrdenSiguiente();
        }
    }

    public void SolicitarOTPorIdActual()
    {
        ApiController.Instance.ObtenerOTPorId(ordenConsultada.Id);
    }

    /// <summary>
    /// Navigation buttons are hidden here, and PopulateOTbyId shows them again.
    /// </summary>
    public void SolicitarOTPorId(int id)
    {
        ApiController.Instance.ObtenerOTPorId(id);
        DeshabilitarBotonesNavegacion(false);
    }

    /// <summary>
    /// NuevaOTE runs first because it replaces ordenConsultada with a blank order. Reading
    /// DataManager.ordenConsultada afterwards is what keeps the requested order.
    /// </summary>
    public void PopulateOT()
    {
        NuevaOTE();
        ordenConsultada = DataManager.Instance.ordenConsultada;
        PopulateOTData();
    }

    /// <summary>
    /// FindIndex returns -1 for an order not in the list, so index &gt; 0 rules out both that case
    /// and the first order. For ids [5, 8, 9] with 8 loaded, index 1 loads 5.
    /// </summary>
    public void CargarOrdenAnterior()
    {
        List<OrdenDeTrabajo> ordenes = DataManager.Instance.ordenesConsultadas;
        int index = ordenes.FindIndex(o => o.Id == ordenConsultada.Id);        

        if (index > 0)
        {
            int prevId = ordenes[index - 1].Id;            
            PopulateOTbyId(prevId);
        }
    }

    public void CargarOrdenSiguiente()
    {
        List<OrdenDeTrabajo> ordenes = DataManager.Instance.ordenesConsultadas;
        int index = ordenes.FindIndex(o => o.Id == ordenConsultada.Id);

        // At the last order the index equals Count-1, and a new order is not in the list (-1), so
        // nothing loads.
        if (index >= 0 && index < ordenes.Count-1)
        {
            int nextId = ordenes[index+1].Id;
            PopulateOTbyId(nextId);
        }
    }

    /// <summary>
    /// The lookup result is also written back to DataManager.ordenConsultada, so other readers of
    /// DataManager see the same order.
    /// </summary>
    public void PopulateOTbyId(int id)
    {
        NuevaOTE();
        ordenConsultada = DataManager.Instance.ObtenerOrdenPorId(id);
        DataManager.Instance.ordenConsultada = ordenConsultada; // Asignar la orden consultada al DataManager
        PopulateOTData();

        DeshabilitarBotonesNavegacion(true);

        ActualizarBotonesNavegacion();
    }

    /// <summary>
    /// For three orders, index 0 hides Anterior and shows Siguiente, and index 2 hides Siguiente.
    /// An order missing from the list (-1) hides Anterior and shows Siguiente whenever the list is
    /// not empty.
    /// </summary>
    private void ActualizarBotonesNavegacion()
    {
        List<OrdenDeTrabajo> ordenes = DataManager.Instance.ordenesConsultadas;
        int index = ordenes.FindIndex(o => o.Id == ordenConsultada.Id);

        // Mostrar o esconder los botones según el índice de la orden actual
        BotonAnteriorOT.SetActive(index > 0);
        BotonSiguienteOT.SetActive(index < ordenes.Count - 1);
    }


    /// <summary>
    /// Each of the four dependent requests is counted with AgregarTarea. EsperarTareas starts after
    /// all four are counted, then validates and stores the print copy.
    /// </summary>
    void PopulateOTData()
    {
        BotonImprimirOT.SetActive(false);
        OTActual.Id = ordenConsultada.Id;
        OTActual.FechaSalida = ordenConsultada.FechaSalida;
        Comentario_field.SetInput(ordenConsultada.Comentario);
        Comentario_Salida_field.SetInput(ordenConsultada.ComentarioSalida);
        Solicitante_field.SetInput(ordenConsultada.Solicitante);
        NumeroText.text = ordenConsultada.NumeroOrden.ToString();
        TituloText.text = "";
        // The culture is set on the current thread, so it applies to every later formatting call
        // on that thread, not just this date.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-ES");
        FechaText.text = ordenConsultada.FechaEntrada.ToString("dd-MM-yyyy");
        OTActual.FechaEntrada = ordenConsultada.FechaEntrada;

        AsignarSupervisor(ordenConsultada.IdSupervisor);
        Vehiculo.PopulateVehiculoConOT(ordenConsultada);
        AgregarTarea();
        PopulateCliente(ordenConsultada.IdTipoCliente, ordenConsultada.RutCliente);
        AgregarTarea();
        ServicioOperador.SolicitarListaDeOperadores(ordenConsultada.Id);
        AgregarTarea();
        POS.SolicitarLista(ordenConsultada.IdListaItem);
        AgregarTarea();

                
        StartCoroutine(EsperarTareas());

        // The stored notification id is one above the dropdown index, the inverse of the +1 in
        // ValidarFormularioOT. With no stored value, index 1 is shown.
        if (ordenConsultada.IdEstadoNotificacionOT != null)
        {
            AvisoOT.value = ordenConsultada.IdEstadoNotificacionOT.Value - 1;
            AvisoOT.RefreshShownValue();
        }
        else
        {
            AvisoOT.value = 1;
            AvisoOT.RefreshShownValue();
        }

        EstadoOT.value = ordenConsultada.IdEstadoOT - 1;
        EstadoOT.RefreshShownValue();

        // States 3 and 4 open the order read-only, with only Editar and voucher creation
        // available. Any other state is editable.
        if(ordenConsultada.IdEstadoOT == 3 || ordenConsultada.IdEstadoOT == 4)
        {
            DeshabilitarOT();
        }
        else
        {
            HabilitarOT();
        }
    }


    /// <summary>
    /// Undoes DeshabilitarOT for the dropdowns, buttons, this screen's fields and the vehicle,
    /// client and cart handlers.
    /// </summary>
    public void HabilitarOT()
    {
        EstadoOT.interactable = true;
        AvisoOT.interactable = true;
        BotonEditarOT.SetActive(false);
        BotonCrearVoucher.SetActive(false);
        BotonGuardarOT.SetActive(true);
        HabilitarCampos();
        Vehiculo.HabilitarCampos();
        ClienteOTH.HabilitarCampos();
        POS.HabilitarEdicion();
        BotonAgregarCargoExtraOT.SetActive(true);
    }

    public void DeshabilitarOT()
    {
        EstadoOT.interactable = false;
        AvisoOT.interactable = false;
        BotonAgregarCargoExtraOT.SetActive(false);
        BotonEditarOT.SetActive(true);
        BotonCrearVoucher.SetActive(true);
        BotonGuardarOT.SetActive(false);
        Vehiculo.DesabilitarCampos();
        ClienteOTH.DesabilitarCampos();
        DesabilitarCampos();
        POS.BloquearEdicion();
    }

    private void AgregarTarea()
    {
        tareasPendientes++;
    }

    public void CompletarTarea()
    {
        tareasPendientes--;
    }

    /// <summary>
    /// WaitUntil is checked once per frame and has no timeout, so an unmatched AgregarTarea keeps
    /// the coroutine waiting for as long as the object lives.
    /// </summary>
    IEnumerator EsperarTareas()
    {
        yield return new WaitUntil(() => tareasPendientes==0);
        if (ValidarFormularioOT())
        {
            GuardarOTParaImpresion();
        }
    }

   

    /// <summary>
    /// Returns -1 when no order is set. Otherwise it returns the saved state id, not the dropdown's
    /// current value.
    /// </summary>
    public int IdEstadoOT()
    {
        if (ordenConsultada != null)
        {
            return ordenConsultada.IdEstadoOT;
        }
        else
        {
            return -1;
        }
    }

    public void AsignarSupervisor(int idColaborador)
    {
        Supervisor_Text.text = DataManager.Instance.ObtenerColaboradorPorId(idColaborador).Persona.nombre_completo.ToUpper();
        OTActual.IdSupervisor = idColaborador;
    }

    /// <summary>
    /// Type 1004 selects dropdown index 1 and a company lookup. Type 1003 selects index 0 and a
    /// person lookup. Any other type selects index 0 with no lookup.
    /// </summary>
    public void PopulateCliente(int tipoCliente, string rutCliente)
    {
        ClienteOTH.TipoCliente.value = tipoCliente == 1004 ? 1 : 0;
        if(tipoCliente == 1003){
            ClienteOTH.consultarCliente.ConsultarPersona(rutCliente);
        }else if(tipoCliente == 1004){
            ClienteOTH.consultarCliente.ConsultarEmpresa(rutCliente);
        }
    }

    public void CambiosSinGuardar()
    {
        TituloText.text = "CAMBIOS SIN GUARDAR";
        BotonImprimirOT.SetActive(false);
    }

#region crear

    /// <summary>
    /// Setting EstadoOT.value fires OnEstadoOTChanged with 0, which only marks the form as unsaved.
    /// The supervisor defaults to the logged-in user's id from Credenciales.
    /// </summary>
    public void NuevaOTE()
    {UnityEngine.Debug.LogWarning("Nueva OT");
        DeshabilitarBotonesNavegacion(false);
        DataManager.Instance.LimpiarItems();
        POS.PopulateLista();
        cotizacion = false;
        tareasPendientes = 0;
        DesactivarBotones();
        BotonGuardarOT.SetActive(true);
        BotonNuevaOT.SetActive(true);
        BotonAgregarCargoExtraOT.SetActive(true);
        OTActual = new AltaOrdenDeTrabajoViewModel();
        ordenConsultada = new OrdenDeTrabajo();
        EstadoOT.value = ordenConsultada.IdEstadoOT = 0;
        AvisoOT.value = 0;
        HabilitarCampos();
        Vehiculo.HabilitarCampos();
        ClienteOTH.HabilitarCampos();
        POS.HabilitarEdicion();
        Solicitante_field.LimpiarInput();
        Comentario_field.LimpiarInput();
        Comentario_Salida_field.LimpiarInput();
        ClienteOTH.LimpiarCliente();
        ServicioOperador.LimpiarOperarios();
        ServicioOperador.HabilitarEdicion();
        POS.LimpiarCarro();
        Vehiculo.LimpiarVehiculo();
        AsignarSupervisor(DataManager.Instance.Credenciales.id);

        CambiosSinGuardar();

        NumeroText.text = "";
        FechaText.text = "";
        FechaText.color = AtentionColor;
        
    }

    /// <summary>
    /// Checks run in a fixed order and return at the first failure, so warning holds exactly one
    /// message. Fields copied before the failure stay in OTActual. VehiculoActual set here is what
    /// ValidarOTCerrada and ValidarVoucherOT read later.
    /// </summary>
    public bool ValidarFormularioOT()
    {
        bool validacionCorrecta = true;
        warning = "Revisar los siguientes valores : ";
        string comentarioIngreso = Comentario_field.GetInput();
        string comentarioSalida = Comentario_Salida_field.GetInput();

        string solicitante = Solicitante_field.GetInput();
        if (solicitante != "")
        {
            OTActual.Solicitante = solicitante;
        }
        else
        {
            validacionCorrecta = false;
            warning += " Debe el ingresar Solicitante y Guardar OT,";
            return validacionCorrecta;
        }

        if (comentarioIngreso != "")
        {
            OTActual.Comentario = comentarioIngreso;
        }
        else
        {
            validacionCorrecta = false;
            warning += " Debe el ingresar Comentario o motivo del Ingreso y Guardar OT,";
            return validacionCorrecta;
        }

        // GetCliente is called once for the test and again for the copy. Both results are read
        // from ClienteOTH at this moment.
        if (ClienteOTH.GetCliente() != null)
        {
            ClienteActual = ClienteOTH.GetCliente();
            OTActual.RutCliente = ClienteActual.RutCliente;
            OTActual.NombreCliente = ClienteActual.NombreCliente;
            OTActual.TipoCliente = ClienteActual.TipoCliente;
            OTActual.TelefonoCliente = ClienteActual.TelefonoCliente;
            OTActual.DireccionCliente = ClienteActual.DireccionCliente;
            OTActual.ComunaCliente = ClienteActual.ComunaCliente;
            OTActual.CiudadCliente = ClienteActual.CiudadCliente;
            OTActual.EmailCliente = ClienteActual.EmailCliente;
            OTActual.TelefonoSecundarioCliente = ClienteActual.TelefonoSecundarioCliente;
        }
        else
        {
            validacionCorrecta = false;
            warning += " Debe ingresar datos del cliente, y Guardar OT,";
            return validacionCorrecta;
        }


        if (Vehiculo.GetVehiculo() != null){
            VehiculoActual = Vehiculo.GetVehiculo();
            if(VehiculoActual.Id != null)
            {
                OTActual.IdVehiculo = VehiculoActual.Id;
            }else{
                OTActual.IdVehiculo = null;
            }

            OTActual.PatenteVehiculo = VehiculoActual.Patente;
            OTActual.Kilometraje = VehiculoActual.Kilometraje;
            OTActual.KilometrajeSalida = VehiculoActual.KilometrajeSalida;
            OTActual.Marca = VehiculoActual.Marca;
            OTActual.Year = VehiculoActual.Year;
            OTActual.Version = VehiculoActual.Version;
            OTActual.Modelo = VehiculoActual.Modelo;
            OTActual.Motor = VehiculoActual.Motor;
            OTActual.Chassis = VehiculoActual.Chassis;
            OTActual.Color = VehiculoActual.Color;
            OTActual.Faceite = VehiculoActual.Faceite;
            OTActual.Faire = VehiculoActual.Faire;
            OTActual.Fcomb = VehiculoActual.Fcomb;
            OTActual.Trasera = VehiculoActual.Trasera;
            OTActual.Delantera = VehiculoActual.Delantera;
            OTActual.ProximoServicio = VehiculoActual.ProximoServicio;
        }
        else
        {
            warning += " Debe ingresar datos del Vehiculo y Guardar OT,";
            validacionCorrecta = false;
            return validacionCorrecta;
        }

        if (POS.ObtenerListaActual()!=null)
        {
            OTActual.ListaItem = POS.ObtenerListaActual();
        }
        else
        {
            warning += " Debe ingresar Productos o Servicios y Guardar OT,";
            validacionCorrecta = false;
            return validacionCorrecta;
        }

        // Quotations skip this check entirely. Otherwise a null operator list passes only when the
        // cart has no services.
        if (ServicioOperador.GetOperarios() != null && !cotizacion)
        {
            OTActual.OperadoresServicios = ServicioOperador.GetOperarios();
        }
        else
        {
            if(POS.ContarServicios() > 0 && !cotizacion)
            {
                warning += " debe asociar Operadores a servicios y Guardar OT,";
                validacionCorrecta = false;
                return validacionCorrecta;
            }
        }


        // The state comes from ConsultarEstadoOT, which also finalizes services when the dropdown
        // is on closed.
        OTActual.TiempoEstimado = ServicioOperador.GetTotalEstimado();
        OTActual.ValorServicios = POS.CalcularTotalServicios();
        OTActual.IdEstadoOT = ConsultarEstadoOT();
        OTActual.IdEstadoNotificacionOT = AvisoOT.value + 1;
        OTActual.IdSucursal = DataManager.Instance.sucursalActual.id;
        OTActual.ComentarioSalida = comentarioSalida;


        return validacionCorrecta;

    }
 #endregion

    public void DesabilitarCampos()
    {
        foreach(Campo campo in Campos)
        {
            campo.SetInteractable(false);
        }
    }

    /// <summary>
    /// Unlike DesabilitarCampos, this also makes both dropdowns interactable. Locking them is left
    /// to DeshabilitarOT.
    /// </summary>
    public void HabilitarCampos()
    {
        EstadoOT.interactable = true;
        AvisoOT.interactable = true;
        foreach (Campo campo in Campos)
        {
            campo.SetInteractable(true);
        }
    }

    /// <summary>
    /// Maps dropdown index 0–3 to state ids 1–4, and any other index to 1. Only index 2 has the
    /// side effect of finalizing services.
    /// </summary>
    public int ConsultarEstadoOT()
    {
        if (EstadoOT.value == 0)
        {
            return 1;
        }else if(EstadoOT.value == 1)
        {
            return 2;
        }else if (EstadoOT.value == 2)
        {
            //### si es EstadoOT = Cerrado hacer esto:
            ServicioOperador.FinalizarServicios();
            return 3;
        }else if (EstadoOT.value == 3)
        {
            return 4;
        }
        return 1;
    }

    /// <summary>
    /// The kilometre checks keep going so that both messages can appear. The final state check
    /// replaces the whole warning instead of appending to it.
    /// </summary>
    public bool ValidarOTCerrada()
    {
        bool validacionCorrecta = true;
        warning = "Revisar los siguientes valores : ";

        // Kilometraje is nullable. Both 0 and null count as missing.
        if(VehiculoActual.Kilometraje != 0 && VehiculoActual.Kilometraje != null)
        {
            
        }
        else
        {
            
            warning += "Ingrese Kilometraje y luego Guarde OT,";
            validacionCorrecta = false;
        }

        // The lifted comparison is false when either value is null. Entry 1200 with exit 1150 also
        // fails.
        if (VehiculoActual.KilometrajeSalida != null && VehiculoActual.KilometrajeSalida>=VehiculoActual.Kilometraje)
        {
            
        }
        else
        {
            warning += " Revise el kilometraje de salida y luego Guarde OT,";
            validacionCorrecta = false;
        } 

        if (ServicioOperador.GetOperarios() != null)
        {
            OTActual.OperadoresServicios = ServicioOperador.GetOperarios();
        }
        else
        {
            if (POS.ContarServicios() > 0)
            {
                warning += " debe ingresar Operadores de servicios, y Guardar OT,";
                validacionCorrecta = false;
                return validacionCorrecta;
            }
        }

        // The saved state is tested, not the dropdown, so a closed state chosen but not yet saved
        // still fails.
        if (ordenConsultada.IdEstadoOT != 3)
        {
            warning = "Debe cambiar el estado de OT a Cerrado y guardar cambios antes generar voucher,";
            validacionCorrecta = false;
        }

        return validacionCorrecta;

    }

    public bool ValidarOTAbierta()
    {
        bool validacionCorrecta = true;
        warning = "Revisar los siguientes valores : ";

        if (ordenConsultada.IdEstadoOT == 3)
        {
            warning = "No se puede generar cotizacion sobre OT ya cerrada,";
            validacionCorrecta = false;
        }

        return validacionCorrecta;

    }

    /// <summary>
    /// VehiculoActual is refreshed only when the vehicle handler returns one. Otherwise the value
    /// left by an earlier validation is checked.
    /// </summary>
    public bool ValidarCambioACerrada()
    {
        bool validacionCorrecta = true;
        warning = "Revisar los siguientes valores : ";

        if (Vehiculo.GetVehiculo() != null)
        {
            VehiculoActual = Vehiculo.GetVehiculo();
        }

        if (VehiculoActual.Kilometraje != 0 && VehiculoActual.Kilometraje != null)
        {

        }
        else
        {
            warning += " Ingrese Kilometraje y luego Guarde OT,";
            validacionCorrecta = false;
        }

        // Unlike ValidarOTCerrada, an exit-kilometre failure returns at once, so the cart is not
        // checked.
        if (VehiculoActual.KilometrajeSalida != null && VehiculoActual.KilometrajeSalida >= VehiculoActual.Kilometraje)
        {
            
        }
        else
        {
            warning += " Revise el kilometraje de salida y luego Guarde OT,";
            validacionCorrecta = false;
            return validacionCorrecta;
        }


        if (POS.ValidarListaConItems() != null)
        {
            OTActual.ListaItem = POS.ValidarListaConItems();
        }
        else
        {
            warning += " Debe ingresar Productos o Servicios y Guardar OT,";
            validacionCorrecta = false;
            return validacionCorrecta;
        }

        return validacionCorrecta;

    }

    /// <summary>
    /// A fresh documento is built on each call. Issuer and seller are filled before the checks, and
    /// the order's NumeroDocumento, when present, becomes the document Id. Every failing check is
    /// appended before returning.
    /// </summary>
    public bool ValidarVoucherOT()
    {
        documento = new AltaOModificacionDocumentoViewModel();
        bool validacionCorrecta = true;
        warning = "Revisar los siguientes valores : ";
        PopulateEmisorData();
        PopulateVendedor();
        if(ordenConsultada.NumeroDocumento != null)
        {
            documento.Id = ordenConsultada.NumeroDocumento.Value;
        }

        if (OTActual.RutCliente != null && OTActual.RutCliente != "")
        {
            PopulateCliente();
        }
        else
        {
            warning += "Debe ingresar un rut de Cliente y Guardar OT,";
            validacionCorrecta = false;
        }

        if (OTActual.ListaItem != null)
        {
            PopulateCarroData();
        }
        else
        {
            warning += "Debe agregar al menos un item en el carro y Guardar OT,";
            validacionCorrecta = false;
        }

        if (VehiculoActual.Patente != "")
        {
            
        }
        else
        {
            warning += "Ingrese una Patente y luego Guarde OT,";
            validacionCorrecta = false;
        }

        if (OTActual.Solicitante != "")
        {
            
        }
        else
        {
            warning += "Ingrese el Solicitante luego Guarde OT,";
            validacionCorrecta = false;

        }

        // Document type 13 is set here, where ValidarCotizacionOT uses 4. The type is set even
        // when validation fails.
        documento.IdTipoDocumento = 13;
        return validacionCorrecta;
    }

    public bool ValidarCotizacionOT()
    {
        documento = new AltaOModificacionDocumentoViewModel();
        bool validacionCorrecta = true;
        warning = "Revisar los siguientes valores : ";
        PopulateEmisorData();
        PopulateVendedor();
        if (ordenConsultada.NumeroDocumento != null)
        {
            documento.Id = ordenConsultada.NumeroDocumento.Value;
        }

        if (OTActual.RutCliente != null && OTActual.RutCliente != "")
        {
            PopulateCliente();
        }
        else
        {
            warning += "Debe ingresar un rut de Cliente y Guardar OT,";
            validacionCorrecta = false;
        }

        if (OTActual.ListaItem != null)
        {
            PopulateCarroData();
            // Beyond ValidarVoucherOT, an empty cart also fails here, and the method returns
            // immediately without the patente and solicitante checks.
            if (documento.ListaItem.Items.Count <= 0)
            {
                warning += "Debe agregar al menos un item en el carro y Guardar OT,";
                validacionCorrecta = false;
                return validacionCorrecta;
            }
        }
        else
        {
            warning += "Debe agregar al menos un item en el carro y Guardar OT,";
            validacionCorrecta = false;
        }

        if (VehiculoActual.Patente != "")
        {
            
        }
        else
        {
            warning += "Ingrese una Patente y luego Guarde OT,";
            validacionCorrecta = false;
        }

        if (OTActual.Solicitante != "")
        {
            
        }
        else
        {
            warning += "Ingrese el Solicitante luego Guarde OT,";
            validacionCorrecta = false;

        }

        documento.IdTipoDocumento = 4;
        return validacionCorrecta;
    }

    /// <summary>
    /// documento.ListaItem and OTActual.ListaItem refer to the same ListaItem object, so the totals
    /// written per item are visible through both.
    /// </summary>
    public void PopulateCarroData()
    {
        documento.ListaItem = OTActual.ListaItem;
        CalcularTotalesCarro(documento.ListaItem.Items);
    }

    public void PopulateCliente()
    {
        documento.IdTipoCliente = OTActual.TipoCliente;
        documento.RutReceptor = OTActual.RutCliente;
        documento.NombreReceptor = OTActual.NombreCliente;
        documento.TelefonoReceptor = OTActual.TelefonoCliente;
        documento.DireccionReceptor = OTActual.DireccionCliente;
        documento.ComunaReceptor = OTActual.ComunaCliente;
        documento.CiudadReceptor = OTActual.CiudadCliente;
        documento.EmailReceptor = OTActual.EmailCliente;
    }

    public void PopulateVendedor()
    {
        documento.IdVendedor = OTActual.IdSupervisor;
        documento.NombreVendedor = DataManager.Instance.ObtenerNombreColaboradorPorId(OTActual.IdSupervisor);
    }

    public void PopulateEmisorData()
    {
        Empresa casamatriz = DataManager.Instance.CasaMatriz;
        documento.IdSucursal = DataManager.Instance.sucursalActual.id;
        documento.RutEmisor = casamatriz.rut_empresa;
        documento.NombreEmisor = casamatriz.razon_social;
        documento.GiroEmisor = casamatriz.giro;
        documento.DireccionEmisor = casamatriz.direccion.direccion;
        documento.ComunaEmisor = casamatriz.direccion.comuna;
        documento.CiudadEmisor = casamatriz.direccion.ciudad;
        documento.TelefonoEmisor = casamatriz.contacto.telefono_principal;
        documento.EmailEmisor = casamatriz.contacto.email;
    }

    /// <summary>
    /// Item totals include tax. NETO is the total divided by 1.19 and rounded to two decimals, and
    /// IVA is the remainder, so NETO + IVA always equals TOTAL. A total of 1000 gives a neto of
    /// 840.34 and IVA of 159.66. An empty list gives zero for all four values.
    /// </summary>
    public void CalcularTotalesCarro(List<Item> _listaActual)
    {
        decimal valortotal = 0;
        decimal totaldescuentos = 0;

        foreach (Item item in _listaActual)
        {
            CalcularValorItem(item);

            valortotal += item.ValorTotal;
            // DescuentoTotal.Value is set just before by CalcularValorItem, so it is never null
            // here.
            totaldescuentos += item.DescuentoTotal.Value;
        }

        TOTAL_DESCUENTOS = totaldescuentos;
        TOTAL = valortotal;
        NETO = Math.Round(valortotal / 1.19m, 2);
        IVA = TOTAL - NETO;

        documento.Neto = NETO;
        documento.Total = TOTAL;
        documento.Iva = IVA;
        documento.TotalDescuentos = TOTAL_DESCUENTOS;
    }

    /// <summary>
    /// A missing unit discount counts as 0. Price 5000, discount 500 and quantity 3 give
    /// DescuentoTotal 1500 and ValorTotal 13500, so ValorTotal is already net of the discount.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        decimal precioUnitario = item.PrecioUnitario - item.DescuentoUnitario.GetValueOrDefault();
        item.DescuentoTotal = item.DescuentoUnitario.GetValueOrDefault() * item.Cantidad;
        item.ValorTotal = precioUnitario * item.Cantidad;
    }

    /// <summary>
    /// On success the print copy is stored first, then the stock update is sent (unless this is a
    /// quotation), and the order goes last. GetStock is called up to three times, each with the
    /// same arguments.
    /// </summary>
    public void GenerarOT()
    {
        if (ValidarFormularioOT())
        {
            GuardarOTParaImpresion();
            if (POS.GetStock(DataManager.Instance.sucursalActual.id, OTActual.NumeroDocumento) != null && !cotizacion)
            {
                Debug.Log(POS.GetStock(DataManager.Instance.sucursalActual.id, OTActual.NumeroDocumento));
                ApiController.Instance.ActualizarStockMultiple(POS.GetStock(DataManager.Instance.sucursalActual.id, OTActual.NumeroDocumento));
            }
            else { Debug.LogWarning("Lista sin cambios!"); }           
            ApiController.Instance.CrearOModificarOrdenDeTrabajo(OTActual);
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);            
        }
    }

    /// <summary>
    /// Stores a separate copy with new item and operator lists, then enables printing.
    /// </summary>
    public void GuardarOTParaImpresion()
    {
        DataManager.Instance.OTActual = CopiarOTActual(OTActual);
        BotonImprimirOT.SetActive(true);
    }

    /// <summary>
    /// Id.Value throws InvalidOperationException if DataManager.documentoConsultado has no Id.
    /// </summary>
    public void InscribirDocumentoAOT()
    {       
        ApiController.Instance.AsignarDocumentoAOrden(ordenConsultada.Id,DataManager.Instance.documentoConsultado.Id.Value);
    }

    /// <summary>
    /// The three validators run in order and each resets warning, so only the failing stage's
    /// message is shown. The form validation must come first because the later two read OTActual
    /// and VehiculoActual.
    /// </summary>
    public void GenerarVoucher()
    {
        if (ValidarFormularioOT())
        {
            if (ValidarOTCerrada())
            {                
                if (ValidarVoucherOT())
                {
                    Debug.Log("GENERAR DOCUMENTO DE VOUCHER");
                    ApiController.Instance.CrearOModificarDocumento(documento);
                }
                else
                {
                    warning = warning.TrimEnd(',') + ".";
                    Modal.Raise(warning);
                }
            }
            else
            {
                warning = warning.TrimEnd(',') + ".";
                Modal.Raise(warning);
            }
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Builds new Item and OperadorServicio objects for the lists. When ListaItem or its Items is
    /// null, the copy holds a new ListaItem whose Items is null.
    /// </summary>
    public AltaOrdenDeTrabajoViewModel CopiarOTActual(AltaOrdenDeTrabajoViewModel otActual)
    {
        AltaOrdenDeTrabajoViewModel otCopia = new AltaOrdenDeTrabajoViewModel
        {
            Id = otActual.Id,
            NumeroDocumento = otActual.NumeroDocumento,
            RutCliente = otActual.RutCliente,
            NombreCliente = otActual.NombreCliente,
            TipoCliente = otActual.TipoCliente,
            DireccionCliente = otActual.DireccionCliente,
            ComunaCliente = otActual.ComunaCliente,
            CiudadCliente = otActual.CiudadCliente,
            TelefonoCliente = otActual.TelefonoCliente,
            TelefonoSecundarioCliente = otActual.TelefonoSecundarioCliente,
            EmailCliente = otActual.EmailCliente,
            IdVehiculo = otActual.IdVehiculo,
            PatenteVehiculo = otActual.PatenteVehiculo,
            Kilometraje = otActual.Kilometraje,
            Marca = otActual.Marca,
            Modelo = otActual.Modelo,
            Year = otActual.Year,
            Chassis = otActual.Chassis,
            Version = otActual.Version,
            Motor = otActual.Motor,
            Faire = otActual.Faire,
            Faceite = otActual.Faceite,
            Fcomb = otActual.Fcomb,
            Color = otActual.Color,
            Trasera = otActual.Trasera,
            Delantera = otActual.Delantera,
            ProximoServicio = otActual.ProximoServicio,
            KilometrajeSalida = otActual.KilometrajeSalida,
            IdEstadoOT = otActual.IdEstadoOT,
            Comentario = otActual.Comentario,
            ComentarioSalida = otActual.ComentarioSalida,
            FechaEntrada = otActual.FechaEntrada,
            FechaSalida = otActual.FechaSalida,
            IdSupervisor = otActual.IdSupervisor,
            TiempoEstimado = otActual.TiempoEstimado,
            ValorServicios = otActual.ValorServicios,
            IdSucursal = otActual.IdSucursal,
            Solicitante = otActual.Solicitante,                       
            ListaItem = new ListaItem
            {
                Items = otActual.ListaItem?.Items?.Select(item => new Item
                {
                    Id = item.Id,
                    CodigoInterno = item.CodigoInterno,
                    Descripcion = item.Descripcion,
                    Cantidad = item.Cantidad,
                    PrecioUnitario = item.PrecioUnitario,
                    DescuentoTotal = item.DescuentoTotal,
                    ValorTotal = item.ValorTotal,
                    IdTipoItem = item.IdTipoItem
                }).ToList()
            },
            OperadoresServicios = otActual.OperadoresServicios.Select(op => new OperadorServicio
            {
                IdOperador = op.IdOperador,
                IdServicio = op.IdServicio
            }).ToList()
        };

        return otCopia;
    
    }

    /// <summary>
    /// Null slots in the inspector array are skipped.
    /// </summary>
    public void DesactivarBotones()
    {
        // Iterar sobre el arreglo de botones y desactivarlos
        foreach (GameObject boton in Botones)
        {
            if (boton != null)
            {
                boton.SetActive(false);

            }
        }
    }

}
