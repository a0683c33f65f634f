/*
 * Drives a supplier form that either registers a new supplier for a looked-up company or edits the
 * product list of an existing supplier. The company is read from
 * DataManager.Instance.EmpresaConsultada. Products are searched by code or invoice description
 * into one list, then picked into ProductosProveedor, which is shown in pages through Paginacion.
 * FormularioAltaProveedor or FormularioModificarProveedor sets up the visible buttons and the
 * state first. AltaProveedor and ModificarProveedor then validate into ProveedorIngresado and hand
 * it to ApiController, or raise the Modal event with the collected warning text.
 */
using TMPro;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class VistaProveedor : MonoBehaviour
{
    // MODO
    [SerializeField] private TMP_Text rutEmpresa;
    [SerializeField] private TMP_Text razonSocial;
    /// <summary>
    /// Set by PopulateEmpresa and emptied by LimpiarEmpresa; ValidarFormularioAltaProveedor reads
    /// it as the RUT of the new supplier.
    /// </summary>
    private string rutProveedor;
    /// <summary>
    /// Shared by the validation methods: each resets it to the header text and appends one fragment
    /// per failed check, and the caller trims it and sends it to the modal.
    /// </summary>
    private string warning;
    public GameEventStringSO Modal; //Evento de controllerModal

    // LISTAS TRANSFORMS
    public Transform ProductosTransform;

    // LISTA/FILAS PRODUCTOS
    public FilaProductoProveedor filaProductoParaProveedor;

    // RESULTADOS
    [SerializeField] private TMP_Text ResultadoProductos;
    [SerializeField] private TMP_Text ResultadoEmpresa;

    // BOTONES
    public Button VerEmpresa;
    public GameObject BuscarEmpresa;
    
    // HEADER BUSQUEDA
    [Header("Campos de Busqueda")]
    [Space]
    [SerializeField] private Campo CodigoProducto;
    [SerializeField] private Campo DescripccionProducto;

    // HEADER INFERIOR 2
    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones; // para recolectar los botones gigantes
    [SerializeField] private GameObject BotonAlta; // BotonProveedor
    [SerializeField] private GameObject BotonGuardar;
    [SerializeField] private GameObject BotonModificar;

    public GameEventStringSO ConsultarRut;

    [Header("Paginacion")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    [SerializeField] private int elementosPorPagina = 50;  // Puedes ajustar esto según tus necesidades
    /// <summary>
    /// Recreated by InicializarPaginacion whenever the selected product count changes;
    /// ActualizarPagina and the page buttons read it, so it must exist before a page is drawn or
    /// turned.
    /// </summary>
    private Paginacion paginacion;

    // LISTAS PRODUCTOS SELECCIONADOS
    private List<int> idProductosProveedor = new List<int>();
    /// <summary>
    /// Products chosen for the supplier: the source of the paged rows and of the ids sent in
    /// ProveedorIngresado. AgregarProductoAProveedor refuses a second entry with the same Id.
    /// </summary>
    private List<Producto> ProductosProveedor = new List<Producto>();
    public Transform ProductosProveedorTransform;
    public FilaProductoProveedor filaProductoProveedor;
    public Color oddColor;
    public Color evenColor;

    // CONSULTAS
    private List<Producto> ProductosEncontrados = new List<Producto>();
    private Empresa EmpresaConsultada = new Empresa();

    // OBJETOS A ENVIAR
    private AgregarOModificarProveedorViewModel ProveedorIngresado = new AgregarOModificarProveedorViewModel();
    private Proveedor proveedorSeleccionado = new Proveedor();

    // CARGA INICIAL
    private void OnEnable()
    {
        VerEmpresa.interactable = false; //Por cada vez que el script se activa, el boton vuelve a deshabilitarse.
        // Listeners are added on every enable and removed in OnDisable, so toggling the object
        // does not stack duplicate handlers on the page buttons.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void InicializarPaginacion(int total)
    {
        // Passes 1 as the starting page, so each change in the product count sends the view back
        // to the first page before redrawing.
        paginacion = new Paginacion(total, elementosPorPagina, 1);  // 1 es la pagina inicial
        totalElementosText.text = total.ToString();
        ActualizarPagina();
    }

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

    // BUTTONS
    public void LimpiarBuscador()
    {
        CodigoProducto.LimpiarInput();
        DescripccionProducto.LimpiarInput();
    }

    public void LimpiarEmpresa()
    {
        rutEmpresa.text = "";
        razonSocial.text = "";
        ResultadoEmpresa.text = "";
        ResultadoProductos.text = "";
        rutProveedor = "";
    }

    /// <summary>
    /// Sets up an empty add form: the big buttons are hidden except the add button, the company
    /// search is shown, and both result lists, the chosen products, the search fields and the
    /// company fields are emptied.
    /// </summary>
    public void FormularioAltaProveedor()
    {
        DesactivarBotones();

        BotonAlta.SetActive(true);
        BuscarEmpresa.SetActive(true);

        LimpiarLista(ProductosTransform);
        LimpiarLista(ProductosProveedorTransform);
        ProductosProveedor.Clear();

        LimpiarBuscador();
        LimpiarEmpresa();
    }

    public void FormularioModificarProveedor(int id)
    {
        DesactivarBotones();
        BotonGuardar.SetActive(true);
        BuscarEmpresa.SetActive(false);

        proveedorSeleccionado = new Proveedor();
        proveedorSeleccionado = DataManager.Instance.ObtenerProveedorPorId(id);

        // PopulateEmpresa reads the company from DataManager, so the supplier's company is stored
        // there before that call.
        DataManager.Instance.EmpresaConsultada = proveedorSeleccionado.Empresa;

        PopulateEmpresa();

        // The supplier's saved product ids are turned back into Producto objects;
        // InicializarPaginacion then rebuilds the pager and draws the first page.
        ProductosProveedor = DataManager.Instance.ObtenerProductosPorIds(proveedorSeleccionado.IdProductosProveedor);
        InicializarPaginacion(ProductosProveedor.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        // Clears the drawn rows, then creates one row per index from ObtenerIndiceInicio up to but
        // not including ObtenerIndiceFinal. With an empty list it returns right after clearing, so
        // the pager buttons and page text keep their previous state.
        LimpiarLista();

        if (ProductosProveedor.Count == 0)
            return;

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            var producto = ProductosProveedor[i];
            FilaProductoProveedor nuevaFilaProductoProveedor = Instantiate(filaProductoProveedor, ProductosProveedorTransform);
            // The row number is the position in the whole list, not on the page: if the start
            // index is 50, the first row on that page shows 51.
            var contador = i + 1;
            PopularDatosFilaProductoProveedor(contador, nuevaFilaProductoProveedor, producto);
            // Colour follows the list index, so index 0 (shown as 1) gets evenColor and index 1
            // gets oddColor.
            if (i % 2 == 0)
            {
                nuevaFilaProductoProveedor.Background.color = evenColor;
            }
            else
            {
                nuevaFilaProductoProveedor.Background.color = oddColor;
            }
        }



        ActualizarTextoPaginacion();
    }

    private void PopularDatosFilaProductoProveedor(int pos, FilaProductoProveedor f, Producto p)
    {
        f.Numero.text = pos.ToString();
        f.CodInterno.text = p.CodigoInterno.ToString();
        f.CodRef.text = p.CodigoReferencia.ToString();
        f.DescripcionFactura.text = p.DescripcionProducto.ToString();
        f.SetId(p.Id);
    }


    public void LimpiarLista() //Para solo limpiar la lista de node childs que no sean la Primera Fila
    {
        if (ProductosProveedorTransform.childCount > 1)
        {
            // Destroy takes effect only at the end of the frame, so childCount and the child
            // indices stay fixed while this loop runs. Every child after index 0 is reached, and
            // the child at index 0 is kept.
            for (int i = 1; i < ProductosProveedorTransform.childCount; i++)
            {
                Transform child = ProductosProveedorTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }
    // POPULATE

    public void PopulateEmpresa()
    {
        // Reads the company last stored in DataManager and copies its RUT into rutProveedor for
        // the add validation. It also enables VerEmpresa, which OnEnable had disabled.
        ResultadoEmpresa.text = "Empresa Encontrada";
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;
        rutProveedor = EmpresaConsultada.rut_empresa;
        rutEmpresa.text = rutProveedor;
        razonSocial.text = EmpresaConsultada.razon_social;

        VerEmpresa.interactable = true;
    }

    public bool ValidarFormularioModificarProveedor()
    {
        ProveedorIngresado = new AgregarOModificarProveedorViewModel();
        // The selected supplier's Id is sent here, where the add form sends null. The RUT is
        // copied from the supplier's company without a Rut.ValidaRut check.
        ProveedorIngresado.IdProveedor = proveedorSeleccionado.Id;

        bool validar = true;
        warning = "Revisar los siguientes valores : ";

        //RUT
        ProveedorIngresado.RutProveedor = proveedorSeleccionado.Empresa.rut_empresa;

        //PRODUCTOS
        if (ProductosProveedor.Count > 0)
        {
            foreach (var p in ProductosProveedor)
            {
                ProveedorIngresado.Productos.Add(p.Id);
            }
        }
        else
        {
            warning += " Debe al menos ingresar un producto por Proveedor";
            validar = false;
        }

        return validar;
    }

    public bool ValidarFormularioAltaProveedor()
    {
        ProveedorIngresado = new AgregarOModificarProveedorViewModel();
        ProveedorIngresado.IdProveedor = null;


        bool validar = true;
        warning = "Revisar los siguientes valores : ";

        //RUT
        string rp = rutProveedor;
        // An empty RUT fails before Rut.ValidaRut is called. A failed check appends " Rut," and
        // the product check still runs, so both problems can be reported together.
        if (rp != "" && Rut.ValidaRut(rp))
        {

            ProveedorIngresado.RutProveedor = rp;
        }
        else
        {
            warning += " Rut,";
            validar = false;
        }

        //PRODUCTOS
        if (ProductosProveedor.Count > 0)
        {
            foreach (var p in ProductosProveedor)
            {
                ProveedorIngresado.Productos.Add(p.Id);
            }
        }
        else
        {
            warning += " Debe al menos ingresar un producto por Proveedor";
            validar = false;
        }

        return validar;
    }

    public bool ValidarBusqueda()
    {
        bool validar = true;
        warning = "Revisar los siguientes valores : ";

        var c = CodigoProducto.GetInput();
        var d = DescripccionProducto.GetInput();

        // The search fails only when both fields are empty; either one filled is enough.
        if (c == "" && d == "")
        {
            validar = false;
            warning += " Al menos un criterio de busqueda debe ser ingresado,";
        }

        return validar;
    }


    public void BuscarProducto()
    {
        bool validar = ValidarBusqueda();
        if (validar)
        {
            // Code takes priority: when both fields are filled, the description is ignored. The
            // code text is passed as both arguments of ObtenerProductosPorCodigo.
            if (CodigoProducto.GetInput() != "")
            {
                ProductosEncontrados = DataManager.Instance.ObtenerProductosPorCodigo(CodigoProducto.GetInput(), CodigoProducto.GetInput());
            }
            else if (DescripccionProducto.GetInput() != "")
            {
                ProductosEncontrados = DataManager.Instance.ObtenerProductosPorDescripcionFactura(DescripccionProducto.GetInput());
            }
            // When nothing matches, only the message is set, and rows from an earlier search stay
            // in ProductosTransform.
            if (ProductosEncontrados.Count > 0)
            {
                PopulateList(ProductosTransform, filaProductoParaProveedor, ProductosEncontrados);
            }
            else
            {
                ResultadoProductos.text = "No se encontraron coincidencias.";
            }
        }
        else
        {
            // Replaces the last character of the collected text with a period, so " Al menos un
            // criterio de busqueda debe ser ingresado," ends in "ingresado.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    public void LimpiarLista(Transform content) //Para solo limpiar la lista de node childs que no sean la Primera Fila
    {

        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Transform child = content.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }
    public void AltaProveedor()
    {

        if (ValidarFormularioAltaProveedor())
        {
            ApiController.Instance.AgregarOModificarProveedor(ProveedorIngresado);
        }
        else
        {
            // When the last fragment is " Rut,", its comma becomes a period before the modal is
            // raised.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }

    }

    public void ModificarProveedor()
    {
        if (ValidarFormularioModificarProveedor())
        {
            ApiController.Instance.AgregarOModificarProveedor(ProveedorIngresado);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }

    }
    // CRUD - PRODUCTO

    public void AgregarProductoAProveedor(int id)
    {
        // Products are compared by Id, so the same product cannot be selected twice.
        if (ProductosProveedor.Any(producto => producto.Id == id))
        {
            ResultadoProductos.text = "El producto ya ha sido agregado.";
            return;
        }
        ResultadoProductos.text = "";
        ProductosProveedor.Add(DataManager.Instance.ObtenerProductoPorId(id));
        // Redraws the whole list without the alternating row colours and rebuilds the pager.
        PopulateList(ProductosProveedorTransform, filaProductoProveedor, ProductosProveedor);
        // The pager rebuild calls ActualizarPagina, which destroys every row after the first child
        // again, including the ones PopulateList just made. Only the current page remains, with
        // alternating colours.
        InicializarPaginacion(ProductosProveedor.Count);
    }
    public void QuitarProductoAProveedor(int id)
    {
        // An unknown id makes FirstOrDefault return null, so Remove removes no product and the
        // list is redrawn unchanged.
        ProductosProveedor.Remove(ProductosProveedor.FirstOrDefault(p => p.Id == id));
        PopulateList(ProductosProveedorTransform, filaProductoProveedor, ProductosProveedor);
        InicializarPaginacion(ProductosProveedor.Count);
    }

    // POPULATE LISTAS

    public void PopulateList(Transform content, FilaProductoProveedor _f, List<Producto> Productos)
    {            // Esto saca todo menos la primera
        LimpiarLista(content);

        // Rows are numbered from 1 in list order; no background colour is set here.
        for (int i = 0; i < Productos.Count; i++)
        {
            FilaProductoProveedor fila = Instantiate(_f, content);
            var contador = i + 1;
            PopularDatosProducto(contador, fila, Productos[i]);
        }
    }

    private void PopularDatosProducto(int pos, FilaProductoProveedor f, Producto c)
    {
        f.Numero.text = pos.ToString();
        f.CodInterno.text = c.CodigoInterno.ToString();
        f.CodRef.text = c.CodigoReferencia.ToString();
        f.DescripcionFactura.text = c.DescripcionProducto.ToString();
        f.SetId(c.Id);
    }

    //OTROS

    public void DesactivarBotones()
    {
        // Hides every object in Botones; each form then re-enables only the button it needs.
        foreach (GameObject boton in Botones)
        {
            boton.SetActive(false);
        }
    }

}
