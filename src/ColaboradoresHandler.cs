/*
 * Lists employees as numbered, alternately colored rows split into pages, rebuilt by
 * ActualizarPagina from the current page range of a Paginacion object. Enabling the object
 * requests the employee list together with branches, positions and the services of the current
 * branch from ApiController. ListarColaboradores takes the list from DataManager and starts
 * paging; the page buttons move through it while the object is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using RetailUtility;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ColaboradoresHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    List<Colaborador> ColaboradoresRegistrados = new List<Colaborador>();

    /// <summary>
    /// The list being paged; ListarColaboradores points it at the same list as
    /// ColaboradoresRegistrados.
    /// </summary>
    List<Colaborador> ColabroadoresActuales = new List<Colaborador>();

    public Colaborador colaboradorSelecionado;

    public Color oddColor;
    public Color evenColor;

    public FilaColaborador filaColaborador;
    public Transform ColumnTransform;

    [SerializeField] private TMP_Text OutConsultaText;
    [Header("Paginacion")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    [SerializeField] private int elementosPorPagina = 10;
    private Paginacion paginacion;

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    private void OnEnable()
    {
        SolicitarListaColaboradores();

        ApiController.Instance.ListarSucursales();
        ApiController.Instance.ListarCargos();
        // Requires DataManager.Instance.sucursalActual to be set before this object is enabled.
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id);

        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);



    }



    public void SolicitarListaColaboradores()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarColaboradores();
    }
    public void ListarColaboradores()
    {
        LimpiarLista();
        if (DataManager.Instance.colaboradores.Count == 0)
        {
            RespuestaConsulta("0 Colaboradores encontrados.");
            return;
        }

        // Both fields reference DataManager's list directly; no copy is made.
        ColaboradoresRegistrados = DataManager.Instance.colaboradores;
        ColabroadoresActuales = ColaboradoresRegistrados;

        InicializarPaginacion(ColabroadoresActuales.Count);

        // InicializarPaginacion already builds the page, so this call builds it a second time.
        ActualizarPagina();
    }
    public void ActualizarPagina()
    {
        LimpiarLista();

        if (ColabroadoresActuales.Count == 0)
        {
            RespuestaConsulta("0 Colaboradores encontrados.");
            return;
        }
        else
        {
            // Previous is locked on the first page and Next on the last.
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();
        }


        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();

        for (int i = inicio; i < fin; i++)
        {

            Colaborador c = ColabroadoresActuales[i];
            var f = Instantiate(filaColaborador, ColumnTransform);

            int posVisual = i + 1; // para mostrar número de la fila

            PopularDatosColaborador(posVisual, f, c);


            // Row color and number come from the index in the whole list: index 0 is row 1 with
            // evenColor, index 11 is row 12 with oddColor.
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

    public void LimpiarLista()
    {
        // Keeps the first child of ColumnTransform and destroys the rest; because Destroy is
        // deferred to the end of the frame, the loop indices stay valid.
        if (ColumnTransform.childCount > 1)
        {

            for (var i = 1; i < ColumnTransform.childCount; i++)
            {
                var t = ColumnTransform.GetChild(i);

                Destroy(t.gameObject);
            }

        }


    }
    private void PopularDatosColaborador(int pos, FilaColaborador f, Colaborador c)
    {
        // Expects Persona with its Contacto, Cargo and Sucursal to be set; a missing one throws a
        // NullReferenceException and stops the page from being built.
        f.Numero.text = pos.ToString();
        f.IdColaborador.text = c.id.ToString();
        f.Nombre.text = c.Persona.nombre_completo;
        f.Rut.text = c.rut_persona;
        f.Cargo.text = c.Cargo.cargo;
        f.Sucursal.text = c.Sucursal.Nombre;
        f.Email.text = c.Persona.Contacto.email;
        f.Telefono.text = c.Persona.Contacto.telefono_principal;
        f.Estado.text = c.estado ? "De Alta" : "De Baja";
        f.SetId(c.id);

    }
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }
    public void InicializarPaginacion(int total)
    {
        // Each new Paginacion replaces the previous one along with its page state.
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
        ActualizarPagina();
    }
    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);
        OutConsultaText.text = _string;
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

}
