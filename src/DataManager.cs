/*
 * Holds in memory the catalog and session data the rest of the program reads: branches,
 * categories, brands, products, stock rows, documents, cash registers and similar lists, plus the
 * record currently being viewed of each kind. A single Unity component holds this data and is
 * reached through the static Instance. On Awake it registers itself and starts the startup
 * preload, which shows a loading panel and issues one ApiController request per catalog, counting
 * each as a pending task. A coroutine hides the panel once that count returns to zero. OnEnable
 * then restores the branch and cash register last chosen, saved as ids in PlayerPrefs. The
 * remaining methods are lookups over the lists, by id, name or code, that return null, a
 * placeholder object or a fixed message when nothing matches, and a few that empty lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ExcelDataReader;
using Ookii.Dialogs;
using UnityEngine;
using UnityEngine.Rendering;

public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Static handle to the active DataManager; Awake assigns it to the first instance that wakes,
    /// and other code reaches the shared lists through it.
    /// </summary>
    public static DataManager Instance;

    public GameEventSO OnCargaScreen;
    public GameEventSO OffCargaScreen;
    public GameObject CargaArranquePanel;
    public GameEventStringSO CargaText;

    /// <summary>
    /// Number of startup requests still outstanding; AgregarTarea raises it, the public
    /// CompletarTarea lowers it, and EsperarTareas hides the loading panel only when it equals zero
    /// exactly.
    /// </summary>
    private int tareasPendientes=0;
    [SerializeField] public List<Cliente> clientes = new List<Cliente>();
    /// <summary>
    /// Returned by ObtenerClientePorRut whenever clientes is empty, whatever rut is asked for.
    /// </summary>
    [SerializeField] public Cliente clienteConsultado=new Cliente();
    [SerializeField] public Empresa EmpresaConsultada = new Empresa();
    [SerializeField] public DatosParticular ParticularConsultado = new DatosParticular();
    [SerializeField] public List<Sucursal> sucursales = new List<Sucursal>();
    [SerializeField] public List<Categoria> categorias = new List<Categoria>();
    [SerializeField] public List<Medida> medidas = new List<Medida>();  
    [SerializeField] public List<Origen> origenes = new List<Origen>();
    [SerializeField] public List<Marca> marcas = new List<Marca>();
    [SerializeField] public List<Plaza> Plazas = new List<Plaza>();
    [SerializeField] public List<ProductoResultado> productosVenta = new List<ProductoResultado>();
    [SerializeField] public List<Producto> productos = new List<Producto>();
    [SerializeField] public List<Colaborador> colaboradores = new List<Colaborador>();
    [SerializeField] public List<Cargo> Cargos = new List<Cargo>();
    [SerializeField] public List<Negocio> historialNegocios= new List<Negocio>();
    [SerializeField] public List<Negocio> negociosConsultados= new List<Negocio>();
    /// <summary>
    /// Read by ObtenerStocksProductoPorId, ObtenerStocksProductoPorIdDeProducto,
    /// ObtenerCantidadTotalPorIdProducto, ObtenerStockSucursalPorIdDeProducto and
    /// ObtenerStockPorIdUbicacionStock; stockProductos on the next line feeds only
    /// ObtenerStockProductoPorId and ObtenerStockPorId.
    /// </summary>
    [SerializeField] public List<Stock> stockConsultado=new List<Stock>();
    [SerializeField] public List<Stock> stockProductos = new List<Stock>();
    [SerializeField] public List<Proveedor> proveedores = new List<Proveedor>();
    [SerializeField] public List<ListaItem> listas = new List<ListaItem>();
    [SerializeField] public ListaItem listaConsultada = new ListaItem();
    [SerializeField] public List<UbicacionStock> ubicaciones = new List<UbicacionStock>();
    [SerializeField] public List<Documento> documentos = new List<Documento>();
    [SerializeField] public List<Documento> factrurasIngresadas = new List<Documento>();
    [SerializeField] public Documento documentoConsultado = new Documento();
    [SerializeField] public Documento documentoParaImpresion = new Documento();
    [SerializeField] public List<DescuentoProductoViewModel> descuentosProductos = new List<DescuentoProductoViewModel>();
    [SerializeField] public List<DescuentoServicioViewModel> descuentosServicios = new List<DescuentoServicioViewModel>();
    [SerializeField] public List<DescuentoActivoProductoViewModel> descuentosProductosParticular = new List<DescuentoActivoProductoViewModel>();
    [SerializeField] public List<DescuentoActivoServicioViewModel> descuentosServiciosParticular = new List<DescuentoActivoServicioViewModel>();
    public AltaOModificacionDocumentoViewModel documentoAEmitir = new AltaOModificacionDocumentoViewModel();
    [SerializeField] public Descuento descuentoConsultado = new Descuento();
    [SerializeField] public List<Servicio> servicios = new List<Servicio>();
    [SerializeField] public Proveedor proveedorConsutlado = new Proveedor();
    [SerializeField] public List<UbicacionStock> ubicacionStockConsultado = new List<UbicacionStock>();
    [SerializeField] public List<int> proveedoresProductoConsultados = new List<int>();
    [SerializeField] public Negocio NegocioConsultado= new Negocio();
    public Persona PersonaConsultada = new Persona();

    public Producto ProductoConsultado = new Producto();

    public Servicio ServicioConsultado = new Servicio();

    public Colaborador ColaboradorConsultado = new Colaborador();

    public CredencialesColaborador Credenciales = new CredencialesColaborador();
    public CredencialesColaborador CredencialesAdmin = new CredencialesColaborador();

    /// <summary>
    /// Branch chosen for this session; AsignarSucursal replaces it with the matching entry of
    /// sucursales, or with null when none matches, and NombreSucursalActual and NombrePlazaActual
    /// read it.
    /// </summary>
    public Sucursal sucursalActual = new Sucursal();

    public Vehiculo VehiculoConsultado = new Vehiculo();

    public Servicio servicioParaDescuento = new Servicio();

    public ProductoResultado productoParaDescuento = new ProductoResultado();

    /// <summary>
    /// Cash register chosen for this session, set by AsignarCaja from cajasConsultadas the same way
    /// as the branch, so it becomes null when the id is not in that list.
    /// </summary>
    public Caja CajaActual = new Caja();
    public List<Caja> cajasConsultadas= new List<Caja>();

    [SerializeField] public List<OrdenDeTrabajo> ordenesConsultadas = new List<OrdenDeTrabajo>();
    public List<OperadorServicio> operadoresConsultados= new List<OperadorServicio>();

    public List<TipoServicio> tiposServicios = new List<TipoServicio>();

    public OrdenDeTrabajo ordenConsultada = new OrdenDeTrabajo();

    public List<PagosPorCajaYDiaViewModel> importesDelDia = new List<PagosPorCajaYDiaViewModel>();
    public List<TotalesRecaudadosPorDiaViewModel> importesDelMesPorDia= new List<TotalesRecaudadosPorDiaViewModel>();

    [SerializeField] public List<Descuento> descuentosSucursal = new List<Descuento>();
    
    [SerializeField] public List<StockResultado> stockProductoConsultado= new List<StockResultado>();

    [SerializeField] public List<RetiroResultViewModel> retirosDelDia= new List<RetiroResultViewModel>();

    [SerializeField] public List<RetiroResultViewModel> retirosDelMes = new List<RetiroResultViewModel>();

    public RetiroResultViewModel retiroIngresado= new RetiroResultViewModel();

    /// <summary>
    /// Fixed head-office issuer data built in code when the component is created; the startup
    /// preload does not load or change it.
    /// </summary>
    public Empresa CasaMatriz = new Empresa
    {
        rut_empresa = "11.111.111-1",
        razon_social = "EMPRESA DEMO SPA",
        giro = "SERVITECA, VENTA DE REPUESTOS Y ACCESORIOS DE VEHICULOS",
        direccion = new Direccion
        {
            direccion = "AVENIDA EJEMPLO 123",
            comuna = "COMUNA EJEMPLO",
            ciudad = "CIUDAD EJEMPLO"
        },
        contacto = new Contacto
        {
            telefono_principal = "+56900000000",
            telefono_secundario = "",
            email = "contacto@empresa-demo.example"
        }
    };

    //Items vendidos para el retiro
    public List<ItemVendidoViewModel> itemsVendidos= new List<ItemVendidoViewModel>();
    public List<Item> ListaActual = new List<Item>();

    public ListaItem CarroActual = new ListaItem();

    public AltaOrdenDeTrabajoViewModel OTActual=new AltaOrdenDeTrabajoViewModel();

    public int InstanciaOperador=0;

    public Pago pagoConsultado = new Pago();

    public Cliente ClienteCopiado = new Cliente();
    
    #region Preratacion

    /// <summary>
    /// Unity runs Awake before OnEnable on the same component, so this restore happens after
    /// DatosDeArranque has issued its requests, and the lookups read sucursales and
    /// cajasConsultadas as they stand at that moment.
    /// </summary>
    private void OnEnable()
    {
        CargarSucursalYCajaSeleccionadas();
    }

    private void CargarSucursalYCajaSeleccionadas()
    {
        // Each key is restored only when present; a saved id with no matching entry leaves the
        // current value null but keeps the key, since the Asignar methods write PlayerPrefs only
        // on a match.
        if (PlayerPrefs.HasKey("SucursalSeleccionada"))
        {
            var sucursalId = PlayerPrefs.GetInt("SucursalSeleccionada");
            AsignarSucursal(sucursalId); // Carga la sucursal guardada
        }

        if (PlayerPrefs.HasKey("CajaSeleccionada"))
        {
            int cajaId = PlayerPrefs.GetInt("CajaSeleccionada");
            AsignarCaja(cajaId);
        }
    }
    
    /// <summary>
    /// When a second DataManager wakes, Destroy(this) removes only this component, not its
    /// GameObject, and Instance keeps pointing at the first one; the preload call sits outside the
    /// if, so it runs in both branches.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
        }
        else
        {
            Instance = this;
        }
        
        //Cargar los datos de las listas para el arranque
        DatosDeArranque();
    }

    public string NombreSucursalActual()
    {
        return sucursalActual.Nombre;
    }

    /// <summary>
    /// Goes through the branch list by the current branch's id, so it yields "Plaza no encontrada"
    /// when that branch is absent from sucursales or has no Plaza.
    /// </summary>
    public string NombrePlazaActual()
    {
        return ObtenerNombrePlazaPorIdSucursal(sucursalActual.id);
    }

    /// <summary>
    /// Forces a 1920 by 1080 window each time the component starts; the false argument asks for
    /// non-fullscreen, matching the Windowed mode set just before.
    /// </summary>
    private void Start()
    {
        Screen.fullScreenMode = FullScreenMode.Windowed;
        Screen.SetResolution(1920, 1080, false);
    }

    #endregion

    #region ObtenerDatosPorId
    
    /// <summary>
    /// productosVenta can hold one row per product and stock location. With a location id both Id
    /// and IdUbicacionStock must match; without one the first row with that Id wins. For rows (Id
    /// 5, location 2, stock 3) and (Id 5, location 7, stock 10), asking for (5, 7) gives 10 and (5,
    /// null) gives 3. No match yields null rather than zero.
    /// </summary>
    public int? ObtenerTotalStockPorId(int id, int? idUbicacionStock)
    {
        ProductoResultado prod = new ProductoResultado();
        if (idUbicacionStock.HasValue)
        {
            
            prod = productosVenta.FirstOrDefault(p => p.Id == id && p.IdUbicacionStock == idUbicacionStock);

        }
        else
        {
            prod = productosVenta.FirstOrDefault(p => p.Id == id );
        }

        return prod?.TotalStock;
    }
    
    public Proveedor ObtenerProveedorPorId(int id)
    {
        return proveedores.FirstOrDefault(p => p.Id == id);
    }

    public OrdenDeTrabajo ObtenerOrdenPorId(int id)
    {
        return ordenesConsultadas.FirstOrDefault(o => o.Id == id);
    }

    /// <summary>
    /// Searches stockProductos by product id; with no match it returns a new Stock with zero
    /// quantity, zero critical level and DateTime.MinValue as modification date. That fallback is
    /// not added to the list, so changes made to it are not kept anywhere.
    /// </summary>
    public Stock ObtenerStockProductoPorId(int idProducto)
    {
        Stock stockProducto=stockProductos.FirstOrDefault(s => s.IdProducto == idProducto);
        if (stockProducto == null)
        {
            stockProducto= new Stock();
            stockProducto.Cantidad = 0;
            stockProducto.StockCritico=0;
            stockProducto.FechaModificacion = DateTime.MinValue;
        }
        return stockProducto;
    }
    
    /// <summary>
    /// Same zero-valued fallback as ObtenerStockProductoPorId, but matched on the stock row's own
    /// Id instead of its product id.
    /// </summary>
    public Stock ObtenerStockPorId(int id)
    {
        Stock stockProducto=stockProductos.FirstOrDefault(s => s.Id == id);
        if (stockProducto == null)
        {
            stockProducto= new Stock();
            stockProducto.Cantidad = 0;
            stockProducto.StockCritico=0;
            stockProducto.FechaModificacion = DateTime.MinValue;
        }
        return stockProducto;
    }

    /// <summary>
    /// Like ObtenerStockPorId, but searches stockConsultado rather than stockProductos.
    /// </summary>
    public Stock ObtenerStocksProductoPorId(int id)
    {
        Stock stockProducto=stockConsultado.FirstOrDefault(s => s.Id == id);
        if (stockProducto == null)
        {
            stockProducto= new Stock();
            stockProducto.Cantidad = 0;
            stockProducto.StockCritico=0;
            stockProducto.FechaModificacion = DateTime.MinValue;
        }
        return stockProducto;
    }
    
    /// <summary>
    /// Returns the first stockConsultado row of the product; when the product has rows in several
    /// branches, list order decides which one comes back, so ObtenerStockSucursalPorIdDeProducto is
    /// the one to use when the branch matters.
    /// </summary>
    public Stock ObtenerStocksProductoPorIdDeProducto(int id)
    {
        Stock stockProducto=stockConsultado.FirstOrDefault(s => s.IdProducto == id);
        if (stockProducto == null)
        {
            stockProducto= new Stock();
            stockProducto.Cantidad = 0;
            stockProducto.StockCritico=0;
            stockProducto.FechaModificacion = DateTime.MinValue;
        }
        return stockProducto;
    }


    /// <summary>
    /// Sums Cantidad over every stockConsultado row of the product except rows whose IdSucursal is
    /// 19. Rows of 4 in branch 2, 6 in branch 3 and 9 in branch 19 give 10. With no rows the result
    /// is 0, since Sum over an empty sequence is zero.
    /// </summary>
    public int ObtenerCantidadTotalPorIdProducto(int id)
    {
        int cantidadTotal = stockConsultado
            .Where( s => s.IdProducto==id && s.IdSucursal != 19)
            .Sum(s => s.Cantidad);
        return cantidadTotal;
    }

    /// <summary>
    /// Both product and branch must match; otherwise the zero-valued fallback Stock is returned.
    /// </summary>
    public Stock ObtenerStockSucursalPorIdDeProducto(int id, int idSucursal)
    {
        Stock stockProducto=stockConsultado.FirstOrDefault(s => s.IdProducto==id && s.IdSucursal==idSucursal);
        if (stockProducto == null)
        {
            stockProducto= new Stock();
            stockProducto.Cantidad = 0;
            stockProducto.StockCritico=0;
            stockProducto.FechaModificacion = DateTime.MinValue;
        }
        return stockProducto;
    }

    /// <summary>
    /// The result follows the order of productos, not of listaIds; a repeated id still yields its
    /// product once, and ids without a product are simply absent.
    /// </summary>
    public List<Producto> ObtenerProductosPorIds(List<int> listaIds)
    {
        return productos.Where(p => listaIds.Contains(p.Id)).ToList();
    }
    
    /// <summary>
    /// Case-insensitive substring match on DescripcionProducto that skips products without a
    /// description; an empty search string matches every product that has one, since every string
    /// contains the empty string.
    /// </summary>
    public List<Producto> ObtenerProductosPorDescripcionFactura(string descripcion)
    {
        return productos.Where(p => p.DescripcionProducto != null && p.DescripcionProducto.Contains(descripcion, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>
    /// A product matches when either given code is equal, so passing both returns the union of both
    /// matches; comparison is exact and case-sensitive, and with both codes null or empty the list
    /// is empty.
    /// </summary>
    public List<Producto> ObtenerProductosPorCodigo(string codigoInterno, string codigoReferencia)
    {
        return productos.Where(p =>
            (!string.IsNullOrEmpty(codigoInterno) && p.CodigoInterno == codigoInterno) ||
            (!string.IsNullOrEmpty(codigoReferencia) && p.CodigoReferencia == codigoReferencia)
        ).ToList();
    }
	
    public string GetNombreOrigenById(int id)
    {
        var origen = origenes.FirstOrDefault(o => o.Id == id);
        return origen != null ? origen.Nombre : "Origen no encontrado";
    }
    
    /// <summary>
    /// Returns the branch's stock locations in list order; an unknown branch gives an empty list.
    /// </summary>
    public List<UbicacionStock> ObtenerUbicacionesPorSucursal(int idSucursal)
    {
        return ubicaciones.Where(u => u.IdSucursal == idSucursal).ToList();
    }
    
    #endregion
    #region PrecargaDatos

    public void DatosDeArranque()
    {
        // Sets only the default UI culture to es-CL; CurrentCulture, which drives number and date
        // formatting, is not changed here.
        CultureInfo.DefaultThreadCurrentUICulture= new CultureInfo("es-CL");
        
        // The panel is shown before any request goes out so it covers the whole wait;
        // EsperarTareas is where it is hidden again.
        CargaArranquePanel.SetActive(true);
        CargaText.Raise("Precargando datos...");
        // Iniciar las tareas pendientes
        tareasPendientes = 0;

        // Agregar las tareas pendientes que se inician inmediatamente
        
       //Precargar sucursales
        AgregarTarea();
        // Each AgregarTarea runs before its request is issued, so the count already includes a
        // request by the time anything could report it complete; ten requests are counted this
        // way.
        ApiController.Instance.ListarSucursales();
        
        //Precargar Cargos
        AgregarTarea();
        ApiController.Instance.ListarCargos();
        
        //Precargar Categorias
        AgregarTarea();
        ApiController.Instance.ListarCategorias();
        
        //Precargar Tipos de Servicio
        AgregarTarea();
        ApiController.Instance.ObtenerTiposServicio();
        
        //Precargar Marcas
        AgregarTarea();       
        ApiController.Instance.ListarMarcas();
        
        //Precargar Origenes
        AgregarTarea();
        ApiController.Instance.ListarOrigenes();
        
        //Precargar Colaboradores
        AgregarTarea();
        ApiController.Instance.ListarColaboradores();
        
       //Precargar Proveedores
       AgregarTarea();
       ApiController.Instance.ListarProveedores();

       AgregarTarea();
       ApiController.Instance.ListarPlazas();

       //Precargar Ubicaciones
       AgregarTarea();
       // Last of the counted requests; the coroutine started next waits for all of them.
       ApiController.Instance.ListarUbicaciones();
        
        //Iniciar la tarea secundaria para esperar a que terminen las tareas pendientes
        StartCoroutine(EsperarTareas());
    }

    void AgregarTarea()
    {
        tareasPendientes++;
    }

    /// <summary>
    /// Public so that code handling a finished request can report it; the counter reaches zero only
    /// after one call per AgregarTarea, and any other number of calls leaves it away from zero,
    /// keeping the panel shown.
    /// </summary>
    public void CompletarTarea()
    {
        tareasPendientes--;
    }

    /// <summary>
    /// WaitUntil re-checks the condition once per frame, so the panel is hidden on the first frame
    /// after the last completion, and the text event is then raised with an empty string to clear
    /// the message.
    /// </summary>
    IEnumerator EsperarTareas()
    {
        yield return new WaitUntil(() => tareasPendientes == 0);
CargaArranquePanel.SetActive(false);
CargaText.Raise("");
    }

    /// <summary>
    /// On a match the id is stored in PlayerPrefs and flushed with Save, so
    /// CargarSucursalYCajaSeleccionadas can reapply it on the next start; no match leaves
    /// sucursalActual null and the saved id unchanged.
    /// </summary>
    public void AsignarSucursal(int id)
    {
        sucursalActual = sucursales.FirstOrDefault(c => c.id == id);
        if (sucursalActual != null)
        {
            // Guardar el ID de la sucursal en PlayerPrefs
            PlayerPrefs.SetInt("SucursalSeleccionada", id);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Mirrors AsignarSucursal for cash registers, searching cajasConsultadas; with no match
    /// CajaActual becomes null and the saved id stays as it was.
    /// </summary>
    public void AsignarCaja(int id)
    {
        
        CajaActual= cajasConsultadas.FirstOrDefault(c => c.Id == id);
        if (CajaActual!=null)
        {
            // Guardar el ID de la cajaActual en PlayerPrefs
            PlayerPrefs.SetInt("CajaSeleccionada", id);
            PlayerPrefs.Save();
        }
        
    }

    #endregion

    #region Limpiadores

    /// <summary>
    /// The Clear methods empty each list in place, so any code holding the same list reference sees
    /// it empty too.
    /// </summary>
    public void LimpiarCargos()
    {
        Cargos.Clear();
    }
    
    /// <summary>
    /// Replaces listaConsultada with a new object instead of clearing it, so references taken
    /// earlier still see the old contents.
    /// </summary>
    public void LimpiarItems()
    {
        listaConsultada = new ListaItem();
    }

    public void LimpiarClientes()
    {
        clientes.Clear();
    }

    public void LimpiarSucursales()
    {
        sucursales.Clear();
    }
    public void LimpiarMarcas()
    {
        marcas.Clear();
    }

    public void LimpiarCategorias()
    {
        categorias.Clear();
    }

    public void LimpiarMedias()
    {
        medidas.Clear();
    }
        
    public void LimpiarPlazas()
    {
        Plazas.Clear();
    }

    public void LimpiarOrigenes()
    {
        origenes.Clear();
    }

    #endregion

    #region ObtenerPorCampo

    /// <summary>
    /// With a non-empty clientes it returns the client with exactly that id_rut, or null; with an
    /// empty list it returns clienteConsultado without comparing its rut, so the result may belong
    /// to another rut.
    /// </summary>
    public Cliente ObtenerClientePorRut(string idRut)
    {
        if (clientes.Count > 0)
        {
            Cliente clienteRetorno = clientes.FirstOrDefault(c => c.id_rut == idRut);
            return clienteRetorno;
        }
        else
        {
            return clienteConsultado;
        }
        
    }

    /// <summary>
    /// Matches only on the location id, returning the first stockConsultado row there whatever its
    /// product, or the zero-valued fallback Stock.
    /// </summary>
    public Stock ObtenerStockPorIdUbicacionStock(int idUbicacionStock)
    {
        Stock stockProducto=stockConsultado.FirstOrDefault(s => s.IdUbicacionStock == idUbicacionStock);
        if (stockProducto == null)
        {
            stockProducto= new Stock();
            stockProducto.Cantidad = 0;
            stockProducto.StockCritico=0;
            stockProducto.FechaModificacion = DateTime.MinValue;
        }
        return stockProducto;
    }


    public Sucursal ObtenerSucursalPorId(int _id)
    {
        return sucursales.FirstOrDefault(c => c.id == _id);
    }
    public Colaborador ObtenerColaboradorPorId(int _id)
    {
        return colaboradores.FirstOrDefault(c => c.id == _id);
    }
    
    public Producto ObtenerProductoPorId(int _id)
    {
        return productos.FirstOrDefault(p => p.Id == _id);
    }
    
    public string GetMedida(int id)
    {
        
        // This and the next Get methods return the fixed text "No ingresada" for an unknown id,
        // where the Obtener...PorId lookups return null.
        Medida medidaFiltrada = medidas.FirstOrDefault(m => m.Id == id);
        return medidaFiltrada!=null?medidaFiltrada.UnidadMedida:"No ingresada";
    }

    //Marcas
    public string GetMarca(int id)
    {
        Marca marcaFiltrada = marcas.FirstOrDefault(m => m.Id == id);
        return marcaFiltrada!=null? marcaFiltrada.Nombre:"No ingresada";
    }

    //Categorias y Subcategorias
    public string GetCategoria(int id)
    {
        
        Categoria categoriaFiltrada = categorias.FirstOrDefault(c => c.Id == id);
        return categoriaFiltrada!=null? categoriaFiltrada.Nombre:"No ingresada";
    }

    /// <summary>
    /// Returns "No ingresada" both when the category is unknown and when it holds no subcategory
    /// with that id; the search stays inside the given category, so a subcategory id that belongs
    /// to another category also gives "No ingresada".
    /// </summary>
    public string GetSubcategoria(int idCat, int idSubcat)
    {
            Categoria categoriaSeleccionada = categorias.FirstOrDefault(c => c.Id == idCat);
            if (categoriaSeleccionada == null)
            {
                return "No ingresada";
            }
            Subcategoria subcategoria =
                categoriaSeleccionada?.Subcategorias.FirstOrDefault(sc => sc.Id == idSubcat);

            return subcategoria!=null?subcategoria.Nombre:"No ingresada";
    }

    /// <summary>
    /// Keeps the order of idsProveedores, repeats a supplier for a repeated id and skips unknown
    /// ids; for ids [4, 9, 4] with 9 unknown it returns supplier 4 twice.
    /// </summary>
    public List<Proveedor> ObtenerProveedoresPorIds(List<int> idsProveedores)
    {
        List<Proveedor> proveedoresFiltrados = new List<Proveedor>();
        foreach (var idProveedor in idsProveedores)
        {
            Proveedor prov = proveedores.FirstOrDefault(p => p.Id == idProveedor);
            if (prov != null)
            {
                proveedoresFiltrados.Add(prov);
            }            
        }
        return proveedoresFiltrados;
    }

    //Servicios
    public Servicio ObtenerServicioPorId(int id)
        {
            // An unknown id is logged as a warning and answered with null, so callers need to
            // check the result before using it.
            var servicioEncontrado= servicios.FirstOrDefault(servicio => servicio.Id == id);
            if (servicioEncontrado != null)
            {
                return servicioEncontrado;
            }
            else
            {
                Debug.LogWarning($"No se encontró ningún servicio con el ID: {id}");
                return null;
            }
        }

        //Sucursales
        public List<Sucursal> ObtenerSucursalesPorPlaza(int id_plaza)
        {
            // Branches without a Plaza are left out instead of being compared.
            return sucursales.Where(s => s.Plaza!=null && s.Plaza.Id == id_plaza).ToList();
        }

        public string ObtenerNombreSucursalPorId(int id)
        {
            Sucursal sucursal=sucursales.FirstOrDefault(s => s.id == id);
            return sucursal!=null?sucursal.Nombre:"Sucursal no encontrada";
        }

        public string ObtenerNombreUbicacionPorId(int id)
        {
            UbicacionStock ubicacion=ubicaciones.FirstOrDefault(u => u.Id == id);
            return ubicacion!=null?ubicacion.NombreUbicacion:"Ubicación no encontrada";
        }
            
        public string ObtenerCodigoInternoProductoPorId(int id)
        {
            
            Producto producto=productos.FirstOrDefault(p => p.Id==id);
           // Unlike the name lookups around it, this returns null rather than a message when the
           // product is unknown.
           return producto?.CodigoInterno;
        }
        
        public string ObtenerDescripcionFacturaProductoPorId(int id)
        {
            Producto producto=productos.FirstOrDefault(p => p.Id == id);
            return producto!=null?producto.DescripcionProducto:"Descripción de factura no encontrada";
        }

        public string ObtenerNombrePlazaPorIdSucursal(int idSucursal)
        {
            Sucursal sucursal=sucursales.FirstOrDefault(s => s.id == idSucursal);
            if (sucursal != null && sucursal.Plaza!=null)
            {
                return sucursal.Plaza.NombrePlaza;
            }
            return "Plaza no encontrada";
        }

        /// <summary>
        /// An unknown id yields a new UbicacionStock that carries only the not-found name, with its
        /// other members at their defaults, so the result is never null.
        /// </summary>
        public UbicacionStock ObtenerUbicacionStockPorId(int idUbicacionStock)
        {
            UbicacionStock ubicacion = ubicaciones.FirstOrDefault(u => u.Id == idUbicacionStock);
            if (ubicacion==null)
            {
                ubicacion = new UbicacionStock{NombreUbicacion="Ubicación no encontrada"}; 
            }
            return ubicacion;
        }

        public string ObtenerNombreColaboradorPorId(int idColaborador)
        {
            // Reuses ObtenerColaboradorPorId; only a missing collaborator gets the fallback text,
            // and the name is then read through its Persona.
            Colaborador colaborador = ObtenerColaboradorPorId(idColaborador);
            if (colaborador == null)
            {
                return "Sin Operador Asignado!";
            }

            return colaborador.Persona.nombre_completo;
        }

        public Plaza ObtenerPlazaPorId(int id)
        {

            Plaza plazaEncontrada= Plazas.FirstOrDefault(plaza => plaza.Id == id);
            if (plazaEncontrada != null)
            {
                return plazaEncontrada;
            }
            else
            {
                Debug.LogWarning($"No se encontró ninguna plaza con el ID: {id}");
                return null;
            }
        }

        /// <summary>
        /// Walks categories in list order and returns the IdCategoria stored on the first
        /// subcategory with that id, not the Id of the category that contains it; null when no
        /// category holds it.
        /// </summary>
        public int? ObtenerIdCategoriaPorIdSubcategoria(int idSubcategoria)
        {
            foreach (var categoria in categorias)
            {
                var subcategoria = categoria.Subcategorias.FirstOrDefault(s => s.Id == idSubcategoria);
                if (subcategoria != null)
                {
                    return subcategoria.IdCategoria;
                }
            }

            return null;
        }
        
        public string GetNombreSubcategoriaById(int idSubcategoria)
        {
            foreach (var categoria in categorias)
            {
                var subcategoria = categoria.Subcategorias.FirstOrDefault(s => s.Id == idSubcategoria);
                if (subcategoria != null)
                {
                    return subcategoria.Nombre;
                }
            }

            return "Subcategoría no encontrada"; // si no se encuentra
        }
        
        /// <summary>
        /// The name comes from the category that contains the subcategory, found by walking the
        /// lists, not from the subcategory's own IdCategoria field.
        /// </summary>
        public string GetNombreCategoriaBySubcategoriaId(int idSubcategoria)
        {
            foreach (var categoria in categorias)
            {
                var subcategoria = categoria.Subcategorias.FirstOrDefault(s => s.Id == idSubcategoria);
                if (subcategoria != null)
                {
                    return categoria.Nombre;
                }
            }

            return "Categoría no encontrada";
        }

        public ProductoResultado ObtenerProductoResultadoPorId(int id)
        {
            // Returns the first productosVenta row with that Id; when the product is listed in
            // several locations, the overload below picks a specific one.
            return productosVenta.FirstOrDefault(p => p.Id == id);
        }
        
        public ProductoResultado ObtenerProductoResultadoPorId(int id, int idUbicacionStock)
        {
            return productosVenta.FirstOrDefault(p => p.Id == id && p.IdUbicacionStock == idUbicacionStock);
        }

        public ListaItem ObtenerListaItemPorId(int idListaItem)
        {
            return listas.FirstOrDefault(lista => lista.IdListaItem == idListaItem);
        }

        public DescuentoActivoProductoViewModel ObtenerDescuentoProductoParticularPorId(int idDescuento)
        {
            return descuentosProductosParticular.FirstOrDefault(d => d.IdDescuento == idDescuento);
        }
        
        public DescuentoActivoServicioViewModel ObtenerDescuentoServicioParticularPorId(int idDescuento)
        {
            return descuentosServiciosParticular.FirstOrDefault(d => d.IdDescuento == idDescuento);
        }

        public Descuento ObtenerDescuentoSucursalPorId(int idDescuento)
        {
            return descuentosSucursal.FirstOrDefault(d => d.Id == idDescuento);
        }
        
        public string ObtenerNombreServicioPorId(int idServicio)
        {
            var servicio= servicios.FirstOrDefault(s => s.Id == idServicio);
            return servicio != null ? servicio.Nombre : "Servicio no encontrado";
        }
        
        public string ObtenerNombreCategoriaPorId(int idCategoria)
        {
            var categoria= categorias.FirstOrDefault(c => c.Id == idCategoria);
            return categoria != null ? categoria.Nombre : "Categoria no encontrado";
        }

        public string ObtenerDescripcionServicioPorId(int idServicio)
        {
            var servicio= servicios.FirstOrDefault(s => s.Id == idServicio);
            return servicio != null ? servicio.Descripcion : "Descripción no encontrada";
        }
        
        /// <summary>
        /// Logs and returns null for an unknown id, searching only documentos.
        /// </summary>
        public Documento ObtenerDocumentoPorId(int id)
        {
            var documentoEncontrado= documentos.FirstOrDefault(documento => documento.Id == id);
            if (documentoEncontrado != null)
            {
                return documentoEncontrado;
            }
            else
            {
                Debug.LogWarning($"No se encontró ningún documento con el ID: {id}");
                return null;
            }
        }
        
        /// <summary>
        /// Same as ObtenerDocumentoPorId but over factrurasIngresadas; the warning text is
        /// identical, so the log does not show which list was searched.
        /// </summary>
        public Documento ObtenerFacturaIngresadaPorId(int id)
        {
            var documentoEncontrado= factrurasIngresadas.FirstOrDefault(documento => documento.Id == id);
            if (documentoEncontrado != null)
            {
                return documentoEncontrado;
            }
            else
            {
                Debug.LogWarning($"No se encontró ningún documento con el ID: {id}");
                return null;
            }
        }
        
        public string ObtenerNombreTipoServicioPorId(int id)
        {
            var tipoServicio= tiposServicios.FirstOrDefault(ts => ts.Id == id);
            return tipoServicio != null ? tipoServicio.TipoServicioNombre : "Tipo de Servicio no encontrado";
        }

        /// <summary>
        /// An unknown id is logged and answered with a new Caja of Id 0, IdSucursal 0 and a
        /// not-found name instead of null; AsignarCaja runs its own search and does not use this
        /// placeholder.
        /// </summary>
        public Caja ObtenerCajaPorId(int id)
        {
            var caja= cajasConsultadas.FirstOrDefault(c => c.Id == id);
            if (caja != null)
            {
                return caja;
            }
            else
            {
                Debug.LogWarning($"No se encontró ninguna caja con el ID: {id}");
                return new Caja
                {
                    Id = 0,
                    NombreCaja = "Caja no encontrada",
                    IdSucursal=0
                };
            }
            
        }

        #endregion

        #region Relaciones

        /// <summary>
        /// Blank or whitespace-only names return null at once; otherwise the first
        /// case-insensitive, culture-independent match wins, and the input is not trimmed, so a
        /// name with a trailing space does not match.
        /// </summary>
        public int? GetIdMarcaByName(string nombre)
        {
            if (string.IsNullOrWhiteSpace(nombre)) return null;
            var marca = marcas.FirstOrDefault(m => m.Nombre.Equals(nombre, StringComparison.OrdinalIgnoreCase));
            return marca?.Id;
        }

        public int? GetIdOrigenByName(string nombre)
        {
            if (string.IsNullOrWhiteSpace(nombre)) return null;
            var origen = origenes.FirstOrDefault(o => o.Nombre.Equals(nombre, StringComparison.OrdinalIgnoreCase));
            return origen?.Id;
        }

        /// <summary>
        /// Searches subcategories across all categories in order, so the same subcategory name
        /// under two categories resolves to the one in the earlier category.
        /// </summary>
        public int? GetIdSubcategoriaByName(string nombre)
        {
            if (string.IsNullOrWhiteSpace(nombre)) return null;

            var subcategoria = categorias
                .SelectMany(c => c.Subcategorias)
                .FirstOrDefault(s => s.Nombre.Equals(nombre, StringComparison.OrdinalIgnoreCase));

            return subcategoria?.Id;
        }
        
        /// <summary>
        /// Only this name lookup trims its input, so " Frenos " matches a category stored as
        /// "Frenos"; stored names are compared untrimmed.
        /// </summary>
        public int? GetIdCategoriaByName(string nombreCategoria)
        {
            if (string.IsNullOrWhiteSpace(nombreCategoria)) return null;

            var categoria = categorias.FirstOrDefault(c =>
                c.Nombre.Equals(nombreCategoria.Trim(), StringComparison.OrdinalIgnoreCase));

            return categoria?.Id;
        }
        
        public int? GetIdTipoServicioByName(string nombre)
        {
            if (string.IsNullOrWhiteSpace(nombre)) return null;

            var tipoServicio = tiposServicios
                .FirstOrDefault(ts => ts.TipoServicioNombre.Equals(nombre, StringComparison.OrdinalIgnoreCase));

            return tipoServicio?.Id;
        }
        
        /// <summary>
        /// The branch id is part of the match, so a location with the same name in another branch
        /// is not returned.
        /// </summary>
        public int? GetIdUbicacionStockByName(string nombre, int idSucursal)
        {
            if (string.IsNullOrWhiteSpace(nombre)) return null;

            var ubicacion = ubicaciones
                .FirstOrDefault(u => 
                    u.NombreUbicacion.Equals(nombre, StringComparison.OrdinalIgnoreCase) &&
                    u.IdSucursal == idSucursal);

            return ubicacion?.Id;
        }

        /// <summary>
        /// Compares CodigoInterno exactly with case-sensitive ordinal equality, unlike the
        /// case-insensitive name lookups; a null or empty code returns null without logging, while
        /// an unknown code logs a warning and returns null.
        /// </summary>
        public string ObtenerCodigoProveedorPorCodigoInterno(string codigoInterno)
        {
            if (string.IsNullOrEmpty(codigoInterno))
            {
                return null;
            }

            var productoEncontrado = productos.FirstOrDefault(p => 
                p.CodigoInterno != null && p.CodigoInterno.Equals(codigoInterno));
            
            if (productoEncontrado == null)
            {
                Debug.LogWarning($"No se encontró ningún producto con el código interno: {codigoInterno}");
                return null;
            }

            return productoEncontrado.CodigoProveedor;
        }

        /// <summary>
        /// Uses the first record in negociosConsultados for the product; the result is null when
        /// there is none or when its CostoFacturaNeto is itself null.
        /// </summary>
        public decimal? ObtenerCostoFacturaNeto(int idProducto)
        {
            var negocio = negociosConsultados.FirstOrDefault(n => n.IdProducto == idProducto);
            return negocio?.CostoFacturaNeto;
        }


        /// <summary>
        /// Reads PrecioFinal from the same first matching record that ObtenerCostoFacturaNeto uses,
        /// with the same null cases.
        /// </summary>
        public decimal? ObtenerPrecioFinal(int idProducto)
        {
            var negocio = negociosConsultados.FirstOrDefault(n => n.IdProducto == idProducto);
            return negocio?.PrecioFinal;
        }


        #endregion
}
