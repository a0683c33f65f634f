/*
 * Keeps the services of an OT with their assigned operators in operadoresActuales and shows them
 * as paged rows under ItemsTransform. The list arrives from DataManager through
 * ActualizarListaOperadores after SolicitarListaDeOperadores, and is then edited by the add,
 * remove, assign and state methods, which mark unsaved changes through OTHandler. ActualizarLista
 * clears the rows and rebuilds the pagination and current page; each render tags rows through
 * instanciaCounter, recomputes time and count totals over the whole list, locks editing for some
 * OT states and calls OTHandler.CompletarTarea. GetOperarios hands the list out only when every
 * entry has an operator.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ServicioOperadorHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;

    [SerializeField]
    private int elementosPorPagina = 50;
    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField]
    private TMP_Text paginaActualText;      // Texto para mostrar página actual
    [SerializeField]
    private TMP_Text TotalPaginasText;      // Texto para total de páginas
    [SerializeField]
    private TMP_Text totalElementosText;    // Texto para total de elementos
    [SerializeField]
    private Button botonPaginaSiguiente;   // Botón para página siguiente
    [SerializeField]
    private Button botonPaginaAnterior;    // Botón para página anterior

    private Paginacion paginacion;
    /// <summary>
    /// Holds only the rows of the current page; it is cleared and refilled on each render, so
    /// DeshabilitarEdicion reaches just these rows.
    /// </summary>
    public List<Fila_ServicioOperador> Filas = new List<Fila_ServicioOperador>();
    public List<OperadorServicio> operadoresActuales = new List<OperadorServicio>();

    [Header("Totales")]
    [Space]
    [SerializeField]
    private TMP_Text TiempoTotalEstimado;
    [SerializeField]
    private TMP_Text CantidadTotalServicios;
    private int totalTiempo = 0;
    /// <summary>
    /// Reset to 0 on each render and incremented before each row, so rows on any page get
    /// InstanciaId 1, 2, 3 and so on; the ids repeat from page to page.
    /// </summary>
    private int instanciaCounter = 0;
    private int cantidadTotalSerivios = 0;

    public OperadorServicio OperadorSeleccionado = new OperadorServicio();

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    private string warning;
 
   public Transform ItemsTransform;
    public Fila_ServicioOperador filaServicioOperador;
    public Button CambiarSupervisor;
    public OTHandler OTHandler;
    public void AsignarOperarioAServicio(int idColaborador,int idServicio)
    {      
        // A row is found by its service id plus DataManager.Instance.InstanciaOperador, because
        // AgregarItemOperadorServicio allows the same service several times and InstanciaId tells
        // those rows apart within the page.
        Fila_ServicioOperador filaEspecifica = ItemsTransform.GetComponentsInChildren<Fila_ServicioOperador>()
            .FirstOrDefault(f => f.idServicio == idServicio && f.InstanciaId == DataManager.Instance.InstanciaOperador);

        if (filaEspecifica != null)
        {
            // The match also requires the very entry the row was filled from, so only that
            // occurrence of the service receives the operator.
            OperadorServicio servicioActualizado = operadoresActuales.FirstOrDefault(o => o.IdServicio == idServicio && o == filaEspecifica._operadorServicio);

            if (servicioActualizado != null)
            {
                servicioActualizado.IdOperador = idColaborador;
                this.OTHandler.CambiosSinGuardar();
                // Rebuilding the rows shows the assigned operator's name in blue on its row.
                ActualizarLista();
            }
            else
            {
                Modal.Raise("Servicio no encontrado");
            }
        }
        else
        {
            Modal.Raise("Instancia específica no encontrada");
        }
    }
    public void ActualizarEstadoServicio(int idServicio, int estado)
    {
        OperadorServicio servicioActualizado = ItemsTransform.GetComponentsInChildren<Fila_ServicioOperador>()
            .FirstOrDefault(f => f.idServicio == idServicio && f.InstanciaId == DataManager.Instance.InstanciaOperador)?._operadorServicio;

        if (servicioActualizado != null)
        {
            // Only the entry changes; the rows are not rebuilt here.
            servicioActualizado.IdEstadoServicio = estado;            
        }
        else
        {
            Modal.Raise("Servicio no encontrado");
        }
        this.OTHandler.CambiosSinGuardar();
    }
    public void AgregarItemOperadorServicio(int id)
    {
        Debug.Log("AgregarOperadorServicio");
        OperadorServicio n = new OperadorServicio();
        Servicio s = DataManager.Instance.ObtenerServicioPorId(id);
        // A new entry has no Id and no operator and starts in state 1, so ValidarOperadores
        // rejects the list until an operator is assigned to it.
        n.Id = null;
        n.IdOperador = null;
        n.IdServicio = id;
        n.IdEstadoServicio = 1;
        n.ValorServicio = s.Precio;
        n.NombreServicio = s.Nombre;

        operadoresActuales.Add(n); this.OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }
    public void RemoverOperadorServicio(int id)
    {
        Debug.Log("RemoverOperadorServicio : " + id);
        // Removes only the last entry with this service id; when there is none, LastOrDefault
        // returns null and nothing is removed.
        operadoresActuales.Remove(operadoresActuales.LastOrDefault(o => o.IdServicio == id));
        ActualizarLista();
        this.OTHandler.CambiosSinGuardar();
    }
    public void RemoverTodosLosOperadoresDelServicio(int idServicio)
    {

        // Unlike RemoverOperadorServicio, this drops every entry of the service at once.
        operadoresActuales.RemoveAll(o => o.IdServicio == idServicio);
        ActualizarLista();
        this.OTHandler.CambiosSinGuardar();
    }
    public void SolicitarListaDeOperadores(int idOT)
    {
        OnCargaScreen.Raise();
        // The list itself is read later by ActualizarListaOperadores from
        // DataManager.Instance.operadoresConsultados.
        ApiController.Instance.ObtenerOperadoresPorOrdenDeTrabajo(idOT);
    }
    public void ActualizarListaOperadores()
    {
        if (DataManager.Instance.operadoresConsultados.Count > 0)
        {
            PopulateOperadores(DataManager.Instance.operadoresConsultados);
        }
        else
        {         
            // With no operators ActualizarPagina never runs, so CompletarTarea is called here
            // directly; operadoresActuales keeps its previous contents.
            OTHandler.CompletarTarea();
        }
       
    }
    public void PopulateOperadores(List<OperadorServicio> operadores)
    {
        // The same list object is kept rather than a copy, so later additions and removals here
        // also change DataManager.Instance.operadoresConsultados.
        operadoresActuales = operadores;
        ActualizarLista();

    }

    public void ActualizarLista()
    {
        LimpiarListaOperadores();
        ListarItems();
    }
    public void LimpiarListaOperadores()
    {
        // Keeps the child at index 0; Destroy is deferred to the end of the frame, so childCount
        // holds steady while the loop runs.
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Transform child = ItemsTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }
    public void ListarItems()
    {
        if (operadoresActuales.Count == 0)
        {
            RespuestaConsulta("0 Operadores encontrados.");
            // Empties the list, totals and rows; the paging texts and buttons keep their last
            // values.
            LimpiarOperarios();
        }
        else
        {
            InicializarPaginacion(operadoresActuales.Count);
            ActualizarPagina();
        }
    }
    public void ActualizarPagina()
    {
        if (operadoresActuales.Count == 0)
        {
            RespuestaConsulta("0 Operadores encontrados.");
            LimpiarOperarios();
        }
        else
        {
            // Actualizar los botones según la página
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

            int inicio = paginacion.ObtenerIndiceInicio();
            int final = paginacion.ObtenerIndiceFinal();
            instanciaCounter = 0;
            Filas.Clear();
            for (int i = inicio; i < final; i++)
            {
                OperadorServicio os = operadoresActuales[i];
                Fila_ServicioOperador x = Instantiate(filaServicioOperador, ItemsTransform);
                int num = i + 1;
                PopularDatosItem(x, os);
                // State ids start at 1 and dropdown options at 0, so state 4 selects option 3;
                // RefreshShownValue makes the caption show the new choice.
                x.EstadoServicio.value = (os.IdEstadoServicio) - 1;
                x.EstadoServicio.RefreshShownValue();
                if (i % 2 == 0)
                {
                    x.Background.color = evenColor;
                }
                else
                {
                    x.Background.color = oddColor;
                }
                Filas.Add(x);
            }

            ActualizarTextoPaginacion();
            CalcularTotalesCarro();
            int ot = OTHandler.IdEstadoOT();
            // OT states 3 and 4 lock the rows and the supervisor button; any other value,
            // including -1, leaves them as created.
            if (ot != -1 )
            {
                if (ot == 4 || ot == 3)
                {
                    DeshabilitarEdicion();
                }
            }
            // Runs after every render, including page changes and local edits, not only after a
            // server response.
            OTHandler.CompletarTarea();
        }
    }

    public Color oddColor;
    public Color evenColor;
    private void PopularDatosItem(Fila_ServicioOperador f, OperadorServicio os)
    {
        Servicio s =DataManager.Instance.ObtenerServicioPorId(os.IdServicio);
        f.SetId(s.Id);
        f.InstanciaId = ++instanciaCounter;
        f.Codigo.text = os.IdServicio.ToString();
        if (os.IdOperador.HasValue)
        {
            f.NombreOperario.text = DataManager.Instance.ObtenerNombreColaboradorPorId(os.IdOperador.Value);
            f.NombreOperario.color = Color.blue;
        }
        else
        {
            f.NombreOperario.text = "Sin Operador Asignado!";
            f.NombreOperario.color = Color.red;
        }
        f.Nombre.text = s.Nombre;
        f._operadorServicio = os;
        // A service without Minutos is shown as "0 min".
        f.TiempoEstimado.text = ConvertirMinutosAHoras(s.Minutos.GetValueOrDefault());
    }

    public void CalcularTotalesCarro()
    {
        totalTiempo = 0;
        cantidadTotalSerivios = 0;
        foreach (var d in operadoresActuales)
        {
            // This sums every entry across all pages, not only the visible one. A service without
            // Minutos counts as 0.
            totalTiempo += DataManager.Instance.ObtenerServicioPorId(d.IdServicio).Minutos.GetValueOrDefault();
            cantidadTotalSerivios++;
        }
        CantidadTotalServicios.text = cantidadTotalSerivios.ToString();
        TiempoTotalEstimado.text =(ConvertirMinutosAHoras(totalTiempo)).ToString();
    }
    public int GetTotalEstimado()
    {
        // Recomputes before returning so the value matches the current list even if no page was
        // drawn since the last change; it also rewrites both total texts.
        CalcularTotalesCarro();
        return totalTiempo;
    }
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }
    public void LimpiarOperarios()
    {

        ClearList();
        LimpiarTotales();
        LimpiarListaOperadores();
    }
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);

        totalElementosText.text = total.ToString();
    }
    public void LimpiarTotales()
    {
        totalTiempo = 0;
        cantidadTotalSerivios = 0;
        TiempoTotalEstimado.text = "";
        CantidadTotalServicios.text = "";
    }
    public void ClearList()
    {
        operadoresActuales.Clear();
    }

    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log(mensaje);
    }

    /// <summary>
    /// Splits minutes into hours and remainder: 125 gives "2 Horas 5 min", 60 gives "1 Hora" and 0
    /// gives "0 min". Negative input also gives "0 min", since both parts are then zero or below.
    /// </summary>
    public string ConvertirMinutosAHoras(int minutos)
    {
        // Calcular las horas y los minutos restantes
        int horas = minutos / 60;
        int minutosRestantes = minutos % 60;

        // Crear una cadena que muestre las horas y minutos
        string resultado = "";

        if (horas > 0)
        {
            resultado += horas == 1 ? $"{horas} Hora" : $"{horas} Horas";
        }

        if (minutosRestantes > 0)
        {
            if (horas > 0) resultado += " "; // Añadir espacio si hay horas previas
            resultado += $"{minutosRestantes} min";
        }

        // Manejando el caso en que no haya horas ni minutos restantes
        return string.IsNullOrEmpty(resultado) ? "0 min" : resultado;
    }

    public bool ValidarOperadores()
    {
        bool b = true;

        // The message is reset on each call and replaced at the first entry without an operator,
        // where the loop stops; an empty list passes.
        warning = "Revisar los siguientes valores : ";

        if (operadoresActuales.Count > 0)
        {
            foreach (var d in operadoresActuales)
            {
                if (!d.IdOperador.HasValue)
                {
                    warning = "Debe asignar un operador por servicio : ";
                    b = false;
                    return b;
                }
            }
        }
        return b;
    }

    /// <summary>
    /// Listeners are paired with OnDisable so they are never registered twice.
    /// </summary>
    private void OnEnable()
    {
        // Configura el listener directamente en el botón
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }
    private void OnDisable()
    {
        // Quita los listeners de los botones
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    public void SiguientePagina()
    {
        // Rows are cleared first because ActualizarPagina only adds rows and would stack the new
        // page under the old one.
        paginacion.SiguientePagina();
        LimpiarListaOperadores();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        LimpiarListaOperadores();
        ActualizarPagina();
    }
    public List<OperadorServicio> GetOperarios()
    {
        // On failure the warning is shown and null is returned, so callers must check the result
        // before using it.
        if (ValidarOperadores())
        {
            return operadoresActuales;
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
            return null;
        }
    }

    public void FinalizarServicios()
    {
        foreach (var os in operadoresActuales)
        {
            // Every entry gets state 4, and the rebuild then shows it as dropdown option 3 on each
            // row.
            os.IdEstadoServicio = 4;
        }
        ActualizarLista();
    }

    /// <summary>
    /// Only rows of the current page are locked; rows built later are locked again by
    /// ActualizarPagina when the OT state is 3 or 4.
    /// </summary>
    public void DeshabilitarEdicion()
    {
        foreach (var item in Filas)
        {
            item.DesabilitarEdicion();
        }
        CambiarSupervisor.interactable = false;
    }
    /// <summary>
    /// Only the supervisor button is re-enabled; the rows are left as they are.
    /// </summary>
    public void HabilitarEdicion()
    {
        CambiarSupervisor.interactable = true;
    }

}
