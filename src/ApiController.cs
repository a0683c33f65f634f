/*
 * Acts as a single scene-wide client for a JSON web API covering payments, daily and monthly
 * takings, and work orders. Each public method starts a coroutine, which joins DEFAULT_API with a
 * path constant, sends a request body through CreateRequestData, and waits for the response. The
 * body is parsed with SimpleJSON. A false "success" flag sends the "error" text to the Modal
 * event. Otherwise "objetoGenerico" is converted into model objects, stored on
 * DataManager.Instance, and then a GameEventSO is raised so listeners read the stored value. Awake
 * has to run before any request, because it sets both the singleton and the base address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using TMPro;

public partial class ApiController : MonoBehaviour
{
    public DataManager DataManager;

    /// <summary>
    /// The one live instance, set in Awake, so other scripts can call these methods without holding
    /// a scene reference.
    /// </summary>
    public static ApiController Instance;

    /// <summary>
    /// Receives every user-facing message from the coroutines below, both the server's "error" text
    /// and local success or exception texts.
    /// </summary>
    public GameEventStringSO Modal;

    /// <summary>
    /// Raised when a coroutine finishes handling a response, on the success, server-error and
    /// exception paths.
    /// </summary>
    public GameEventSO OffCargaScreen;

    /// <summary>
    /// In the coroutines shown here, a result is written to a DataManager.Instance field before its
    /// GameEventSO is raised. Listeners therefore find the new data already stored when the event
    /// fires, and the event itself carries no payload.
    /// </summary>
    [Header("Eventos Clientes")]
    [Space]
    public GameEventSO ListaClientesRecibida;
    public GameEventStringSO RespuestaConsultaCliente;

    public GameEventStringSO RespuestaConsultaClientes;
    public GameEventSO RespuestaDatosPersona;
    public GameEventSO RespuestaDatosEmpresa;
    public GameEventSO AltaClientesExitosa;

    [Header("Eventos Sucursales")]
    [Space]
    public GameEventSO ListaSucursalesRecibida;
    public GameEventSO SucursalModificacionOAltaExitoso;
    public GameEventSO ListaCajasRecibida;
    public GameEventSO CajaModificacionOAltaExitoso;
    public GameEventStringSO RespuestaConsultaSucursales;

    
    [Header("Eventos Cargos")]
    [Space]
    public GameEventSO ListaCargosRecibida;
    public GameEventStringSO RespuestaConsultaCargos;

    [Header("Eventos Persona")]
    [Space]
    public GameEventSO PersonaConsultadaRecibida;
    public GameEventStringSO RespuestaConsultaPersona;

    [Header("Eventos Colaboradores")]
    [Space]
    public GameEventSO ListaColaboradoresRecibida;
    public GameEventSO ColaboradorModificacionOAltaExitoso;
    public GameEventSO AdministradorAutorizado;
    public GameEventSO AdministradorAutorizaRetiro;
    public GameEventSO AdministradorAutorizaDescuentoValor;
    public GameEventSO ServiciosOperadorRecibidos;

    [Header("Eventos Categorías")]
    [Space]
    public GameEventSO ListaCategoriasRecibida;
    public GameEventSO CategoriaModificacionOAltaExitoso;
    public GameEventSO SubcategoriaModificacionOAltaExitoso;

    [Header("Eventos Clasificacion de Productos")]
    [Space]
    public GameEventSO ListaMedidasRecibida;
    public GameEventSO MedidaModificacionOAltaExitoso;
    public GameEventSO ListaOrigenesRecibida;
    public GameEventSO OrigenModificacionOAltaExitoso;
    public GameEventSO ListaMarcasRecibida;
    public GameEventSO MarcaModificacionOAltaExitoso;

    [Header("Eventos Descuentos")]
    [Space]
    public GameEventSO DescuentoCreacionOModificacionExitoso;
    public GameEventSO DescuentoBajaExitosa;
    public GameEventSO DescuentoServicioCreacionOModificacionExitoso;
    public GameEventSO DescuentoProductoCreacionOModificacionExitoso;
    public GameEventSO DescuentosServiciosRecibidos;
    public GameEventSO DescuentosProductosRecibidos;
    public GameEventSO DescuentosServiciosParticularRecibidos;
    public GameEventSO DescuentosProductosParticularRecibidos;
    public GameEventSO StockDocumentoActualizadoConExito;
    public GameEventSO DescuentoSucursalCreacionExitosa;
    public GameEventSO DescuentosSucursalRecibidos;

    [Header("Eventos Negocio")]
    [Space]
    public GameEventSO NegocioModificacionOAltaExitoso;
    public GameEventSO UltimoNegocioRecibido;
    public GameEventSO HistorialNegocioRecibido;
    public GameEventSO NegociosConsultadosRecibido;
    public GameEventStringSO RespuestaConsultaNegocio;

    [Header("Eventos Stock")]
    [Space]
    public GameEventSO StockModificacionOAltaExitoso;
    public GameEventSO StockPorProductoRecibido;
    public GameEventSO ListaStockGlobalRecibida;
    public GameEventSO StockRotacionRecibido;
    public GameEventSO StockDocumentoModificacionOAltaExitoso;
    
    [Header("Eventos UbicacionStock")]
    [Space]
    public GameEventSO UbicacionStockModificacionOAltaExitoso;
    public GameEventSO ListaUbicacionesRecibida;

    [Header("Eventos Productos")]
    [Space]
    public GameEventSO ListaProductosRecibida;
    public GameEventSO ProductoModificacionOAltaExitoso;

    [Header("Eventos Productos Venta")]
    [Space]
    public GameEventSO ListaProductosVentaRecibida;

    /// <summary>
    /// These SerializeField fields can be set in the Inspector but stay private, so only this class
    /// can raise them.
    /// </summary>
    [Header("Eventos Plazas")]
    [Space]
    [SerializeField] GameEventSO ListaPlazasRecibida;
    [SerializeField] GameEventSO PlazaModificacionOAltaExitoso;

    [Header("Eventos Lista")]
    [Space]
    [SerializeField] GameEventSO ListaRecibida;
    [SerializeField] GameEventSO ListasRecibidas;
    [SerializeField] GameEventSO ListaItemModificacionOAltaExitoso;

    [Header("Eventos Proveedor")]
    [Space]
    public GameEventSO ListaProveedoresProductoRecibida;
    public GameEventSO ProveedorModificacionOAltaExitoso;
    public GameEventSO ListaProveedoresRecibida;

    [Header("Eventos Servicios")]
    [Space]
    public GameEventSO ServicioModificacionOAltaExitoso;
    public GameEventSO ServiciosRecibidos;
    public GameEventSO TipoServicioModificacionOAltaExitoso;
    public GameEventSO TiposServiciosRecibidos;

    [Header("Eventos Vehiculo")]
    [Space]
    public GameEventSO VehiculoModificacionOAltaExitoso;
    public GameEventSO VehiculoRecibido;

    public GameEventStringSO RespuestaConsultaPatente;
    
    [Header("Documentos")]
    [Space]
    public GameEventSO DocumentoModificacionOAltaExitoso;
    public GameEventSO CotizacionRecibida;
    public GameEventSO ReservaDeStockRecibida;
    public GameEventSO FacturaCompraAltaExitosa;
    public GameEventSO DocumentosRecibidos;
    public GameEventSO CotizacionesRecibidas;
    public GameEventSO DocumentosFactura7Recibidos;
    public GameEventSO DocumentosFactura8Recibidos;
    public GameEventSO FacturasPorProductoYSucursalRecibidas;
    public GameEventSO DocumentoRecibido;
    public GameEventSO ItemsVendidosRecibidos;
    public GameEventSO VoucherAnulado;
    
    [Header("Ordenes")]
    [Space]
    public GameEventSO OrdenModificacionOAltaExitoso;
    public GameEventSO OrdenesRecibidas;
    public GameEventSO OperadoresRecibidos;
    public GameEventSO OrdenRecibida;

    [Header("Cargas Masivas")]
    [Space]
    public GameEventStringSO CargaMasivaExitosa;

    [Header("Pagos")]
    [Space]
    public GameEventSO PagoExitoso;
    public GameEventSO listaRecaudacionesDelMesRecibida;
    public GameEventSO ListaRecaudacionDiariaRecibida;

    public GameEventSO RetirosDiariosRecibidos;

    public GameEventSO RetirosMensualesRecibidos;

    public GameEventSO RetiroExitoso;


    [Header("Eventos Login")]
    [Space]
    public GameEventSO LoginSuccessful;

    /// <summary>
    /// The base address put in front of every endpoint path. The paths all begin with "/", so a
    /// base ending in a slash would produce a double slash. If this is still null when a URI is
    /// built, string concatenation yields only the bare path.
    /// </summary>
    private string DEFAULT_API;

    /// <summary>
    /// Endpoint paths, relative to DEFAULT_API. The public ones can be reused by other classes, and
    /// the private ones are used only inside ApiController.
    /// </summary>
    private const string MODIFICAR_STOCK = "/api/Stock/ModificarStock";
    private const string TRAER_UBICACIONES = "/api/Stock/TraerTodasLasUbicacionesStock";
    public const string TRAER_TODOS_LOS_ULTIMOS_STOCK = "/api/Stock/TraerTodosLosUltimosStock";
    public const string MOVER_STOCK = "/api/Stock/MoverStock";
    public const string ACTUALIZAR_STOCK_MULTIPLE = "/api/Stock/ActualizarStockMultiple";
    public const string MOVER_STOCK_MULTIPLE = "/api/Stock/MoverStockMultiple";
    public const string OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL = "/api/Stock/ObtenerHistorialStockPorProductoYSucursal";
    public const string OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL_Y_UBICACION = "/api/Stock/ObtenerHistorialStockPorProductoYSucursalYUbicacion";

    private const string LISTAR_TODOS_LOS_PRODUCTOS = "/api/Producto/ListarTodosLosProductos";

    private const string OBTENER_DOCUMENTO = "/api/Documento/ObtenerDocumentoConListaItems";
    private const string UPDATE_STOCK = "/api/Documento/ActualizarStockPorDocumento";
    private const string ASIGNAR_DOCUMENTO_A_ORDEN = "/api/Documento/AsignarDocumentoAOrden";
    private const string GET_ITEMS_VENDIDOS = "/api/Documento/ObtenerItemsVendidos";
    private const string OBTENER_DOCUMENTOS_POR_TIPO = "/api/Documento/ObtenerDocumentosPorTipoYSucursal";
    private const string OBTENER_DOCUMENTO_POR_NUMERO = "/api/Documento/ObtenerDocumentosPorNumero";
    private const string OBTENER_DOCUMENTOS_POR_TIPOS = "/api/Documento/ObtenerDocumentosPorTipos";

    private const string POST_AGREGAR_O_MODIFICAR_PROVEEDOR = "/api/Proveedor/AgregarOModificarProveedor";
    private const string GET_PROVEEDORES = "/api/Proveedor/TraerProveedores";

    private const string GET_PLANILLA_SERVICIOS = "/api/Servicio/GenerarPlantillaCargaMasivaServicios";
    private const string POST_CARGA_MASIVA_SERVICIOS = "/api/Servicio/CargaMasivaServicios";

    private const string LISTA_ITEMS = "/api/Lista/ObtenerListaItemPorId";
    private const string LISTA_ITEMS_POR_SUCURSAL = "/api/Lista/TraerListaItemsConItemsPorSucursal";
    private const string CREAR_MODIFICAR_LISTA_ITEM = "/api/Lista/CrearOModificarListaItem";

    private const string LISTA_DESCUENTOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosActivosPorSucursal";
    private const string LISTA_DESCUENTOS_SERVICIOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosServiciosPorSucursal";
    /// <summary>
    /// Holds the same path as LISTA_DESCUENTOS_ACTIVOS, so both constants reach the same endpoint.
    /// </summary>
    private const string LISTA_DESCUENTOS_SUCURSAL = "/api/Descuento/ObtenerDescuentosActivosPorSucursal";
    private const string LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS = "/api/Descuento/ObtenerDescuentosProductosPorSucursal";
    private const string LISTA_DESCUENTOS_SERVICIOS_ACTIVOS_PARTICULAR = "/api/Descuento/ObtenerDescuentosActivosPorServicioYSucursal";
    private const string LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS_PARTICULAR = "/api/Descuento/ObtenerDescuentosActivosPorProductoYSucursal";
    private const string BAJA_DESCUENTO = "/api/Descuento/DarBajaDescuento";
    private const string ALTA_DESCUENTO = "/api/Descuento/CrearOModificarDescuento";
    private const string ALTA_DESCUENTO_SUCURSAL = "/api/Descuento/CrearDescuentoSucursal";
    private const string RELACION_PRODUCTO_DESCUENTO = "/api/Descuento/EstablecerRelacionDescuentoProducto";
    private const string RELACION_SERVICIO_DESCUENTO = "/api/Descuento/EstablecerRelacionDescuentoServicio";
    private const string ALTA_DESCUENTO_PRODUCTO = "/api/Descuento/CrearDescuentoYRelacionarProducto";
    private const string ALTA_DESCUENTO_SERVICIO = "/api/Descuento/CrearDescuentoYRelacionarServicio";

    private const string ALTA_VEHICULO = "/api/Vehiculo/AltaOModificarVehiculo";
    private const string TRAER_VEHICULO_PATENTE = "/api/Vehiculo/TraerVehiculoPorPatente";
    private const string TRAER_VEHICULO_ID = "/api/Vehiculo/TraerVehiculoPorId";

    private const string ALTA_OT = "/api/OrdenDeTrabajo/CrearOModificarOrdenDeTrabajo";
    private const string TRAER_OTS_DIA = "/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoDiaActual";
    private const string TRAER_OTS_SEMANA = "/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoSemanaActual";
    private const string TRAER_OTS = "/api/OrdenDeTrabajo/ObtenerOTsPorSucursal";
    private const string TRAER_OPERADORES = "/api/OrdenDeTrabajo/ObtenerOperadoresPorOrdenDeTrabajo";
    private const string TRAER_SERVICIOS_OPERADOR = "/api/OrdenDeTrabajo/ObtenerServiciosPorOperador";
    private const string TRAER_OT_ID = "/api/OrdenDeTrabajo/ObtenerOTPorId";

    private const string TRAER_IMPORTESDELMES_CAJA = "/api/Pago/ObtenerTotalesRecaudadosPorDiaYCaja";
    private const string GET_PAGO = "/api/Pago/ObtenerPagoPorIdDocumento";

    private const string TRAER_IMPORTESDELMES = "/api/Pago/ObtenerTotalesRecaudadosPorDia";
    private const string TRAER_IMPORTESDIA = "/api/Pago/ObtenerPagosPorCajaYDia";

    private const string TRAER_FACTURAS7 = "/api/Factura/TraerDocumentosConListaItemsTipo7";
    private const string TRAER_FACTURAS8 = "/api/Factura/TraerDocumentosConListaItemsTipo8";
    private const string TRAER_FACTURAS_NEGOCIO = "/api/Factura/ObtenerFacturasPorProductoYSucursal";
    private const string CARGARFACTURACOMPRA = "/api/Factura/CrearOModificarFacturaCompra";
    private const string CARGARSTOCKFACTURASCOMPRA = "/api/Factura/AumentarStockPorDocumento";

    /// <summary>
    /// Enforces a single ApiController and picks the base address. Requests made before this runs
    /// would build URIs without DEFAULT_API.
    /// </summary>
    private void Awake()
    {
        // A second ApiController appearing in the scene hits this branch, while the first one
        // stays as Instance.
        if (Instance != null && Instance != this)
        {
            // Destroy(this) removes only this component, not its GameObject, and Unity defers the
            // removal to the end of the frame. The lines after this still run on the doomed copy.
            Destroy(this);
        }
        else
        {
            Instance = this;
        }

        // useLocalAPI is read at this point, so the chosen base address is fixed when the
        // component wakes.
        if (useLocalAPI) DEFAULT_API = LOCAL_API;
        else DEFAULT_API = CLOUD_API;
    }

    /// <summary>
    /// Returns at once, and the result arrives later through listaRecaudacionesDelMesRecibida. The
    /// nullable mes, anio and idCaja are copied into the request as given, including null.
    /// </summary>
    public void ObtenerTotalesRecaudadosPorDiaYCaja(int idSucursal, int? mes, int? anio, int? idCaja)
    {
        StartCoroutine(ObtenerTotalesRecaudadosPorDiaYCajaAPI(idSucursal, mes, anio, idCaja));
    }

    /// <summary>
    /// Shares the result field and event with ObtenerTotalesRecaudadosPorDiaAPI. If both are
    /// running at once, whichever response is handled last overwrites importesDelMesPorDia.
    /// </summary>
    IEnumerator ObtenerTotalesRecaudadosPorDiaYCajaAPI(int idSucursal, int? mes, int? anio, int? idCaja)
    {
        // Example: with a base address B, the request goes to B followed by
        // "/api/Pago/ObtenerTotalesRecaudadosPorDiaYCaja".
        string uri = DEFAULT_API + TRAER_IMPORTESDELMES_CAJA;

        TotalesRecaudadosPorDiaYCajaRequest request = new TotalesRecaudadosPorDiaYCajaRequest
        {
            IdSucursal = idSucursal,
            Mes = mes,
            Anio = anio,
            IdCaja = idCaja
        };

        // Everything up to the first yield runs synchronously inside StartCoroutine, so the
        // request is built and sent in the same frame as the public call.
        UnityWebRequest webRequest = CreateRequestData(uri, RequestType.POST, request);

        yield return webRequest.SendWebRequest();
        string result = PrintResult(webRequest, uri);
        // The body is read whatever the transfer outcome was. A failed transfer is therefore
        // handled through the same parse-and-check path as any other response.
        string jsonResponse = webRequest.downloadHandler.text;

        try
        {
            // A body whose root is not a JSON object fails this cast and ends in the catch block
            // below.
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

            // A missing "success" key reads as false through SimpleJSON, so it is treated the same
            // as a reported failure.
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
                // Leaving the iterator this way still runs the finally block, so the request is
                // disposed and OffCargaScreen is raised on this path too.
                yield break;
            }

            // If any entry has a malformed or missing date, the converter throws. The whole list
            // is then discarded, and the previous importesDelMesPorDia is kept.
            List<TotalesRecaudadosPorDiaViewModel> totales = ConvertirJSONATotalesPorDia(data["objetoGenerico"]);

            // Stored before the event is raised, so listeners of listaRecaudacionesDelMesRecibida
            // read this list. An empty array from the server still replaces the old data.
            DataManager.Instance.importesDelMesPorDia = totales;
            listaRecaudacionesDelMesRecibida.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerTotalesRecaudadosPorDiaYCajaAPI: " + ex.Message);
        }
        finally
        {
            // Runs after the body text has already been copied out, so disposing the request here
            // cannot affect the parsed data.
            webRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Returns at once. On success the result is placed in DataManager.Instance.pagoConsultado, and
    /// no GameEventSO is raised for it, only the Modal message.
    /// </summary>
    public void ObtenerPagoPorIdDocumento(int idDocumento)
    {
        StartCoroutine(ObtenerPagoPorIdDocumentoAPI(idDocumento));
    }

    IEnumerator ObtenerPagoPorIdDocumentoAPI(int idDocumento)
    {
        string uri = DEFAULT_API + GET_PAGO;

        var requestModel = new IdDocumentoViewModel
        {
            IdDocumento = idDocumento
        };

        UnityWebRequest pagoRequest = CreateRequestData(uri, RequestType.POST, requestModel);

        yield return pagoRequest.SendWebRequest();

        // Unlike the other coroutines in this class, this one does not call PrintResult before
        // reading the body.
        string jsonResponse = pagoRequest.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
                yield break;
            }
            else
            {
                Pago pago = ConvertirJSONAPago(data["objetoGenerico"]);

                // Overwrites any earlier queried payment. A later call replaces it even if the
                // earlier value has not been read yet.
                DataManager.Instance.pagoConsultado = pago;

                Modal.Raise("Pago obtenido con éxito.");
            }
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerPagoPorIdDocumentoAPI: " + ex.Message);
        }
        finally
        {
            pagoRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }
    /// <summary>
    /// Maps one payment object. The keys mix snake_case and capitalised parts ("id_ListaItem",
    /// "total_Pagado"), and SimpleJSON key lookup is case-sensitive, so they must match the
    /// server's spelling exactly.
    /// </summary>
    Pago ConvertirJSONAPago(JSONNode data)
    {
        // DateTime.Parse uses the current culture and throws on an empty or unparseable
        // "fecha_modificacion". That exception propagates into the caller's catch, and nothing
        // gets stored.
        Pago pago = new Pago
        {
            Id = data["id"].AsInt,
            IdDocumento = data["id_documento"].AsInt,
            IdColaborador = data["id_colaborador"].AsInt,
            IdSucursal = data["id_sucursal"].AsInt,
            IdCaja = data["id_caja"].AsInt,
            IdListaItem = data["id_ListaItem"].AsInt,
            IdEstadoPago = data["id_estado_pago"].AsInt,
            FechaModificacion = DateTime.Parse(data["fecha_modificacion"]),
            TotalPagado = data["total_Pagado"].AsDecimal
        };
        return pago;
    }

    /// <summary>
    /// Sends the payment, and on success takes back the updated document the server returns.
    /// Results arrive through the Modal message and PagoExitoso.
    /// </summary>
    public void RegistrarPagoYActualizarDocumento(PagoViewModel pagoViewModel)
    {
        StartCoroutine(RegistrarPagoYActualizarDocumentoAPI(pagoViewModel));
    }

    IEnumerator RegistrarPagoYActualizarDocumentoAPI(PagoViewModel pagoViewModel)
    {
        // The path comes from ALTA_PAGO, which is not among the constants listed above but lives
        // on this partial class.
        string uri = DEFAULT_API + ALTA_PAGO;

        UnityWebRequest pagoRequest = CreateRequestData(uri, RequestType.POST, pagoViewModel);

        yield return pagoRequest.SendWebRequest();
        string result = PrintResult(pagoRequest, uri);

        string jsonResponse = pagoRequest.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
                yield break;
            }

            // The response holds the updated document rather than the payment itself, so it is
            // converted with ConvertirJSONADocumento.
            Documento documentoActualizado = ConvertirJSONADocumento(data["objetoGenerico"]);
            DataManager.Instance.documentoConsultado = documentoActualizado;
            // The same converted value goes into both fields, so the screen that shows the
            // document and the one that prints it see the post-payment state.
            DataManager.Instance.documentoParaImpresion = documentoActualizado;


            Modal.Raise("Pago registrado y documento actualizado con éxito.");
            // Raised after both stores and after the Modal message, so PagoExitoso listeners
            // already have the new document available.
            PagoExitoso.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en RegistrarPagoYActualizarDocumentoAPI: " + ex.Message);
        }
        finally
        {
            pagoRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }
    /// <summary>
    /// Same flow as ObtenerTotalesRecaudadosPorDiaYCaja, but without a cash-register filter, and
    /// month and year cannot be null.
    /// </summary>
    public void ObtenerTotalesRecaudadosPorDia(int idSucursal, int mes, int anio)
    {
        StartCoroutine(ObtenerTotalesRecaudadosPorDiaAPI(idSucursal, mes, anio));
    }

    IEnumerator ObtenerTotalesRecaudadosPorDiaAPI(int idSucursal, int mes, int anio)
    {
        // Unlike the per-register variant, the request object is built before the URI. Order does
        // not matter here, because nothing is sent until SendWebRequest.
        var request = new TotalesRecaudadosPorMesRequest
        {
            IdSucursal = idSucursal,
            Mes = mes,
            Anio = anio
        };

        string uri = DEFAULT_API + TRAER_IMPORTESDELMES;
        UnityWebRequest totalesRequest = CreateRequestData(uri, RequestType.POST, request);

        yield return totalesRequest.SendWebRequest();

        string jsonResponse = totalesRequest.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

            // No yield break is used here, so the rest of the try block still runs after a server
            // error.
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                List<TotalesRecaudadosPorDiaViewModel> totales = ConvertirJSONATotalesPorDia(data["objetoGenerico"]);

                DataManager.Instance.importesDelMesPorDia = totales;
                listaRecaudacionesDelMesRecibida.Raise();
            }
            // In this coroutine OffCargaScreen is raised in both the try and the catch instead of
            // in finally, so each path raises it exactly once.
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerTotalesRecaudadosPorDiaAPI: " + ex.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            // The finally block only releases the request, because the screen event is already
            // handled on both paths above.
            totalesRequest.Dispose();
        }
    }
    /// <summary>
    /// Returns at once. The payment list for one register and day arrives later in
    /// DataManager.Instance.importesDelDia, signalled by ListaRecaudacionDiariaRecibida.
    /// </summary>
    public void ObtenerPagosPorCajaYDia(int idCaja, DateTime fecha)
    {
        StartCoroutine(ObtenerPagosPorCajaYDiaAPI(idCaja, fecha));
    }

    IEnumerator ObtenerPagosPorCajaYDiaAPI(int idCaja, DateTime fecha)
    {
        string uri = DEFAULT_API + TRAER_IMPORTESDIA;

        // The DateTime is handed to CreateRequestData as is, so its wire format is decided there.
        var request = new PagosPorCajaYDiaRequest
        {
            IdCaja = idCaja,
            Fecha = fecha
        };

        UnityWebRequest pagosRequest = CreateRequestData(uri, RequestType.POST, request);

        yield return pagosRequest.SendWebRequest();
        string result = PrintResult(pagosRequest, uri);

        string jsonResponse = pagosRequest.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                List<PagosPorCajaYDiaViewModel> pagos = ConvertirJSONAPagosPorCajaYDia(data["objetoGenerico"]);

                // Replaces the previous day's list completely, including with an empty list when
                // the server returns no payments.
                DataManager.Instance.importesDelDia = pagos;
                ListaRecaudacionDiariaRecibida.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerPagosPorCajaYDiaAPI: " + ex.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            pagosRequest.Dispose();
        }
    }

    /// <summary>
    /// Converts the "objetoGenerico" array into one entry per element, in the same order. An array
    /// of 3 objects yields a list of 3 items.
    /// </summary>
    private List<TotalesRecaudadosPorDiaViewModel> ConvertirJSONATotalesPorDia(JSONNode data)
    {
        List<TotalesRecaudadosPorDiaViewModel> totales = new List<TotalesRecaudadosPorDiaViewModel>();
        // AsArray gives null when the node is not an array. The foreach then throws, and the
        // caller's catch reports the error.
        foreach (var item in data.AsArray)
        {
            // Enumerating a SimpleJSON node yields key/value pairs, and for an array element only
            // Value holds the data.
            JSONNode totalItem = item.Value;
            // The keys here are camelCase, unlike the snake_case keys used for a single Pago. A
            // bad "fecha" throws and abandons the whole list.
            totales.Add(new TotalesRecaudadosPorDiaViewModel
            {
                Fecha = DateTime.Parse(totalItem["fecha"]),
                TotalRecaudado = totalItem["totalRecaudado"].AsDecimal,
                Efectivo = totalItem["efectivo"].AsDecimal,
                TarjetaCredito = totalItem["tarjetaCredito"].AsDecimal,
                TarjetaDebito = totalItem["tarjetaDebito"].AsDecimal,
                TransferenciaBancaria = totalItem["transferenciaBancaria"].AsDecimal,
                Cheque = totalItem["cheque"].AsDecimal,
                CuentaCorriente = totalItem["cuentaCorriente"].AsDecimal
            });
        }
        return totales;
    }

    /// <summary>
    /// Builds one row per payment, keeping the array order. All amount fields are read as decimals
    /// to avoid floating-point rounding.
    /// </summary>
    private List<PagosPorCajaYDiaViewModel> ConvertirJSONAPagosPorCajaYDia(JSONNode data)
    {
        List<PagosPorCajaYDiaViewModel> pagos = new List<PagosPorCajaYDiaViewModel>();
        foreach (var item in data.AsArray)
        {
            JSONNode pagoItem = item.Value;
            // NumerosComprobante is kept as the raw string value, while every id is read as an
            // int.
            pagos.Add(new PagosPorCajaYDiaViewModel
            {
                FechaHoraPago = DateTime.Parse(pagoItem["fechaHoraPago"]),
                TotalPagado = pagoItem["totalPagado"].AsDecimal,
                IdDocumento = pagoItem["idDocumento"].AsInt,
                IdSucursal = pagoItem["idSucursal"].AsInt,
                IdColaborador = pagoItem["idColaborador"].AsInt,
                Efectivo = pagoItem["efectivo"].AsDecimal,
                TarjetaCredito = pagoItem["tarjetaCredito"].AsDecimal,
                TarjetaDebito = pagoItem["tarjetaDebito"].AsDecimal,
                TransferenciaBancaria = pagoItem["transferenciaBancaria"].AsDecimal,
                Cheque = pagoItem["cheque"].AsDecimal,
                CuentaCorriente = pagoItem["cuentaCorriente"].AsDecimal,
                NumerosComprobante = pagoItem["numerosComprobante"].Value
            });
        }
        return pagos;
    }

    #region Ordenes
    /// <summary>
    /// Returns at once. The order lands in DataManager.Instance.ordenConsultada, and both the Modal
    /// message and OrdenRecibida are raised.
    /// </summary>
    public void ObtenerOTPorId(int idOrdenTrabajo)
    {
        StartCoroutine(ObtenerOTPorIdAPI(idOrdenTrabajo));
    }

    IEnumerator ObtenerOTPorIdAPI(int idOrdenTrabajo)
    {
        string uri = DEFAULT_API + TRAER_OT_ID;

        IdOrdenTrabajoViewModel model = new IdOrdenTrabajoViewModel
        {
            IdOrdenTrabajo = idOrdenTrabajo
        };

        UnityWebRequest ordenRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return ordenRequest.SendWebRequest();

        string jsonResponse = ordenRequest.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

            // Every Exception raised in this try block is caught below, so the Dispose after the
            // try/catch is reached on both the success and failure paths.
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                JSONNode ordenNode = data["objetoGenerico"];
                OrdenDeTrabajo orden = ConvertirJSONAOrden(ordenNode);
                // This is the same field CrearOModificarOrdenDeTrabajoAPI writes, so whichever
                // response is handled last determines the stored order.
                DataManager.Instance.ordenConsultada = orden;
                Modal.Raise("Orden de Trabajo obtenida exitosamente.");
                OrdenRecibida.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error: " + ex.Message);
            OffCargaScreen.Raise();
        }
        // The request is disposed here after the try/catch instead of in a finally block.
        ordenRequest.Dispose();
    }

    /// <summary>
    /// Sends a new or edited work order. The saved version returned by the server becomes
    /// DataManager.Instance.ordenConsultada before OrdenModificacionOAltaExitoso is raised.
    /// </summary>
    public void CrearOModificarOrdenDeTrabajo(AltaOrdenDeTrabajoViewModel ordenDeTrabajo)
    {
        StartCoroutine(CrearOModificarOrdenDeTrabajoAPI(ordenDeTrabajo));
    }

    IEnumerator CrearOModificarOrdenDeTrabajoAPI(AltaOrdenDeTrabajoViewModel ordenDeTrabajo)
    {
        string uri = DEFAULT_API + ALTA_OT;

        UnityWebRequest ordenRequest = CreateRequestData(uri, RequestType.POST, ordenDeTrabajo);

        yield return ordenRequest.SendWebRequest();

        string jsonResponse = ordenRequest.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                JSONNode ordenNode = data["objetoGenerico"];
                OrdenDeTrabajo orden = ConvertirJSONAOrden(ordenNode);
                // Storing the server's copy, not the submitted view model, means listeners see the
                // values the server actually saved.
                DataManager.Instance.ordenConsultada = orden;

                Modal.Raise("Orden de trabajo Guardada.");
                OrdenModificacionOAltaExitoso.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error: " + ex.Message);
            OffCargaScreen.Raise();
        }

        OffCargaScreen.Raise();
        ordenRequest.Dispose();
    }

    /// <summary>
    /// These three entry points each take a branch id and start their coroutine on this component.
    /// Unity stops such coroutines if the GameObject is deactivated or the component is destroyed
    /// before the response arrives.
    /// </summary>
    public void ObtenerOrdenesDiaActual(int idSucursal)
    {
        StartCoroutine(ObtenerOrdenesDiaActualAPI(idSucursal));
    }

    public void ObtenerOrdenesSemanaActual(int idSucursal)
    {
        StartCoroutine(ObtenerOrdenesSemanaActualAPI(idSucursal));
    }

    public void ObtenerTodasLasOrdenes(int idSucursal)
    {
        StartCoroutine(ObtenerTodasLasOrdenesAPI(idSucursal));
    }
    #endregion
}
