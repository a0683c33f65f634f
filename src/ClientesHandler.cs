/*
 * Shows the customer list as numbered, alternately colored rows split into pages, with a live name
 * filter. ClientesRegistrados holds the full list and ClientesActuales the view being paged; the
 * filter builds a new view from the full list, and every page change runs ActualizarPagina, which
 * clears the rows and instantiates one FilaCliente per customer in the current page range. A
 * Paginacion object, replaced whenever the view changes, supplies the page number and index range.
 * Looking up a customer by RUT asks ApiController for company or person details according to its
 * type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RetailUtility;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class ClientesHandler : MonoBehaviour
{
    /// <summary>
    /// Full list from the last ListarClientes call; the search always filters this one.
    /// </summary>
    List<Cliente> ClientesRegistrados = new List<Cliente>();

    /// <summary>
    /// The list being paged: either the full list itself or a filtered copy.
    /// </summary>
    List<Cliente> ClientesActuales = new List<Cliente>();

    public GameEventSO OnCargaScreen;

    [SerializeField] private Cliente clienteSeleccionado;

    [SerializeField] private int elementosPorPagina = 10;

    public Color oddColor;
    public Color evenColor;

    [SerializeField] private TMP_Text OutConsultaText;
    [Header("Paginacion")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    private Paginacion paginacion;

    public FilaCliente clientePrefab;
    public Transform ColumnTransform;
    public TMP_InputField searchInputField;

    /// <summary>
    /// Listeners are paired with the removals in OnDisable; the list is requested anew on each
    /// enable.
    /// </summary>
    void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        searchInputField.onValueChanged.AddListener(OnBuscarPorNombre);

        SolicitarListaCliente();
    }
    void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        searchInputField.onValueChanged.RemoveListener(OnBuscarPorNombre);

    }


    private void OnBuscarPorNombre(string textoBusqueda)
    {
        // Si el input está vacío, volver a mostrar la lista completa
        if (string.IsNullOrWhiteSpace(textoBusqueda))
        {
            ClientesActuales = new List<Cliente>(ClientesRegistrados);
        }
        else
        {
            // Matching is a case-insensitive substring test on the trimmed text; customers with a
            // null name never match. Example: ' ana ' matches 'Mariana'.
            string texto = textoBusqueda.Trim().ToLower();

            ClientesActuales = ClientesRegistrados
                .Where(c => c.nombre != null && c.nombre.ToLower().Contains(texto))
                .ToList();
        }

        // With no match the old rows and page counters are cleared instead of building an empty
        // page.
        if (ClientesActuales.Count == 0)
        {
            RespuestaConsulta("0 Clientes encontrados.");
            LimpiarLista();
            LimpiarDatosPaginacion();
        }
        else
        {
            InicializarPaginacion(ClientesActuales.Count);
        }
    }

    public void SolicitarListaCliente()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarClientes();
    }

    public void ConsutlarMasDatosCliente(string rut)
    {
        clienteSeleccionado = DataManager.Instance.ObtenerClientePorRut(rut);

        // Particular and Colaborador customers both use the person query; any other type sends no
        // request.
        switch ((tipo_cliente)clienteSeleccionado.id_tipoCliente)
        {
            case tipo_cliente.Empresa:
                Debug.Log("Empresa");
                ApiController.Instance.ConsultarDatosEmpresa(rut);
                break;
            case tipo_cliente.Particular:
                ApiController.Instance.ConsultarDatosPersona(rut);
                Debug.Log("Particular");
                break;

            case tipo_cliente.Colaborador:
                ApiController.Instance.ConsultarDatosPersona(rut);
                Debug.Log("Colaborador");
                break;
        }

        OnCargaScreen.Raise();
    }



    #region Paginacion
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }
    public void InicializarPaginacion(int total)
    {
        // A new Paginacion is made for each view, so the page state of the previous view is
        // discarded.
        paginacion = new Paginacion(total, elementosPorPagina);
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
    #endregion



    public void RespuestaConsulta(string _string)
    {
        Debug.Log(_string);

        OutConsultaText.text = _string;
    }




    public void ListarCliente()
    {
        // A single consulted customer is shown as a one-item page; with none, the page is empty.
        ClientesActuales = new List<Cliente>();

        if (DataManager.Instance.clienteConsultado != null)
        {
            ClientesActuales.Add(DataManager.Instance.clienteConsultado);
        }

        InicializarPaginacion(ClientesActuales.Count);

    }


    public void ListarClientes()
    {
        LimpiarLista();

        if (DataManager.Instance.clientes.Count == 0)
        {
            RespuestaConsulta("0 Clietnes encontrados.");
            return;
        }

        // Both fields point at DataManager's own list, not a copy; the search later replaces
        // ClientesActuales with a new list, leaving that one untouched.
        ClientesActuales = DataManager.Instance.clientes;

        ClientesRegistrados = ClientesActuales;
        InicializarPaginacion(ClientesActuales.Count);
        // InicializarPaginacion has already built the page, so the rows are built a second time
        // here.
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {



        // Rows from the previous page are removed before the empty check, so an empty view shows
        // no stale rows.
        LimpiarLista();

        if (ClientesActuales.Count == 0)
        {
            RespuestaConsulta("0 Clientes encontrados.");
            return;
        }
        else
        {
            // Buttons are refreshed only for a non-empty view; LimpiarDatosPaginacion disables
            // them for an empty one.
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();
        }


        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();

        for (int i = inicio; i < fin; i++)
        {

            Cliente c = ClientesActuales[i];

            FilaCliente f = Instantiate(clientePrefab, ColumnTransform);

            int posVisual = i + 1; // para mostrar número de la fila

            // Because the number comes from the list index, numbering continues across pages:
            // index 12 shows 13.
            PopularDatosCliente(posVisual, f, c);


            // Color follows the index in the whole list, not on the page: index 0 gets evenColor,
            // index 1 oddColor, and the pattern continues across pages.
            if (i % 2 == 0)
            {
                f.Background.color = evenColor;
            }
            else
            {
                f.Background.color = oddColor;
            }
        }

        ActualizarTextoPaginacion();



    }
    private void PopularDatosCliente(int pos, FilaCliente f, Cliente c)
    {
        f.cliente = c;

        f.Numero.text = pos.ToString();
        f.IdCliente.text = c.id.ToString();
        f.Tipo.text = ParseTipoCliente(c.id_tipoCliente); ;
        f.Rut.text = c.id_rut;
        f.Nombre.text = c.nombre;
        f.Email.text = c.email;
        f.Telefono.text = c.telefono_principal;
        // Booleans are shown as Si/No for credit and De Alta/De Baja for status.
        f.Credito.text = c.posee_credito ? "Si" : "No";
        f.Estado.text = c.estado ? "De Alta" : "De Baja";
        f.SetRut(c.id_rut);

    }
    public void LimpiarLista()
    {

        // The first child of ColumnTransform is kept; only the rows after it are destroyed.
        // Destroy is deferred to the end of the frame, so the indices stay valid during the loop.
        if(ColumnTransform.childCount > 1)
        {
            for (var i = 1; i < ColumnTransform.childCount; i++)
            {

                var t = ColumnTransform.GetChild(i);
                Destroy(t.gameObject);
            }
        }


    }
    public void LimpiarDatosPaginacion()
    {
        // Resets paging to zero items and disables both page buttons, as after a search with no
        // match.
        paginacion = new Paginacion(0, elementosPorPagina);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";
        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;

    }

    public string ParseTipoCliente(int num)
    {
        string x = "";

        // Casts the code to tipo_cliente; a code matching none of the three cases yields an empty
        // string.
        switch ((tipo_cliente)num)
        {
            case tipo_cliente.Empresa:
                return "Empresa";

            case tipo_cliente.Particular:
                return "Particular";

            case tipo_cliente.Colaborador:
                return "Colaborador";

            default:
                return x;

        }
    }
}
