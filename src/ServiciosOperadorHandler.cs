using System; // Required for date and time formatting
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

/// <summary>
/// Shows one employee's services with a date filter, totals for finished services and paged rows.
/// </summary>
public class ServiciosOperadorHandler : MonoBehaviour
{
    [Header("Producto")]
    [Space]

    Colaborador ColaboradorSeleccionado;
    [SerializeField] TMP_Text NombreColaborador_Text;
    [SerializeField] TMP_Text CodColaborador_Text;
    [SerializeField] TMP_Text CantidadServicios_Text;
    [SerializeField] TMP_Text MontoTotalServicios_Text;
    [SerializeField] TMP_Text MontoTotalBonos_Text;

    [SerializeField] private int elementosPorPagina = 50;

    public FilaServicoOperador filaServicoOperador;
    public Transform StockContent;
    [SerializeField] private TMP_Text OutText;

    [Header("Paginación")]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText; // Texto de página
    [SerializeField] private TMP_Text totalElementosText; // Texto para el total de elementos
    [SerializeField] private UnityEngine.UI.Button botonPaginaSiguiente; // Botón para la siguiente página
    [SerializeField] private UnityEngine.UI.Button botonPaginaAnterior; // Botón para la página anterior

    public Color oddColor, evenColor; // Colores para filas impares y pares
    private Paginacion paginacion; // Instancia del script de paginación

    [Header("Filtros de Fecha")]
    public DatePicker datePickerInicio;
    public DatePicker datePickerFin;
    [SerializeField] private UnityEngine.UI.Button botonFiltrarFechas;

    /// <summary>
    /// Only the count and amount are cleared; the bonus total and the employee labels are kept.
    /// </summary>
    public void LimpiarDatos()
    {
        CantidadServicios_Text.text = "";
        MontoTotalServicios_Text.text = "";
    }

    void OnEnable()
    {
        // Configurar listeners para los botones de paginación
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        botonFiltrarFechas.onClick.AddListener(FiltrarPorFecha);

        LimpiarLista(StockContent);
        LimpiarDatos();
    }

    void OnDisable()
    {
        // Eliminar listeners para los botones de paginación cuando el objeto se desactiva
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        botonFiltrarFechas.onClick.RemoveListener(FiltrarPorFecha);
    }

    /// <summary>
    /// The employee labels are filled straight away, while the service list arrives later through
    /// ServiciosOperadorRecibido.
    /// </summary>
    public void SolicitarServiciosPorOperador(int id)
    {
        ApiController.Instance.ObtenerServiciosPorOperador(id);
        ColaboradorSeleccionado = DataManager.Instance.ObtenerColaboradorPorId(id);
        PopulateColaboradorData();
    }

    public void PopulateColaboradorData()
    {
        // Throws if the id is not found in DataManager, because ColaboradorSeleccionado is null.
        NombreColaborador_Text.text = ColaboradorSeleccionado.Persona.nombre_completo;
        CodColaborador_Text.text = ColaboradorSeleccionado.id.ToString();
    }

    List<OperadorServicio> serviciosConsultados = new List<OperadorServicio>();
    List<OperadorServicio> serviciosFiltrado = new List<OperadorServicio>();

    public void ServiciosOperadorRecibido()
    {
        // The DataManager list is referenced directly, not copied.
        serviciosConsultados = DataManager.Instance.operadoresConsultados;
        if (serviciosConsultados.Count > 0)
        {
            // With no filter applied, the filtered view is the whole list itself.
            serviciosFiltrado = serviciosConsultados; 
            ListarServicios();
        }
        else
        {
            serviciosFiltrado = serviciosConsultados;
            LimpiarFormulario();
            MontoTotalBonos_Text.text = "";
            OutText.text = "0 Servicos proporcioando por el Colaborador .";
        }
    }

    public void FiltrarPorFecha()
    {
        // Obtener la fecha seleccionada en los DatePicker
        DateTime fechaInicio = datePickerInicio.GetSelectedDate();
        // The picker dates are taken as midnight; stepping one day forward and one second back
        // includes every record on the end date.
        DateTime fechaFin = datePickerFin.GetSelectedDate();

        // Ajustar la fechaFin al final del día (23:59:59)
        fechaFin = fechaFin.AddDays(1).AddSeconds(-1);

        // Filtrar la lista de servicios por la fecha seleccionada
        serviciosFiltrado = serviciosConsultados
            .Where(s => s.Fecha >= fechaInicio && s.Fecha <= fechaFin)
            .ToList();

        // Llamar a la función para listar los servicios filtrados
        ListarServicios();
    }


    /// <summary>
    /// Totals and rows are always computed from the filtered list, not from everything received.
    /// </summary>
    public void ListarServicios()
    {
        LimpiarFormulario();
        // Only state 4 counts toward the totals; every filtered row is still listed.
        var serviciosTerminados = serviciosFiltrado.Where(s => s.IdEstadoServicio == 4);

        // Contar la cantidad de servicios
        CantidadServicios_Text.text = "Servicios realizados : " + serviciosTerminados.Count().ToString();
        
        // Calcular la sumatoria de ValorServicio
        MontoTotalServicios_Text.text = "Monto total : " + serviciosTerminados.Sum(s => s.ValorServicio).ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        // Calcular la sumatoria de Bonos
        decimal montoTotalBonos = serviciosTerminados.GroupBy(s => s.IdServicio) // Agrupar por IdServicio
            .Sum(g =>
            {
                // Obtener el servicio de la lista de servicios
                var servicio = DataManager.Instance.servicios
                    .FirstOrDefault(serv => serv.Id == g.Key);

                // Calcular el bono sumando BonificacionTotal del servicio por la cantidad de servicios del grupo
                return (servicio?.BonificacionTotal ?? 0) * g.Count(); // Multiplicar la bonificación por la cantidad de servicios
            });

        // Mostrar el monto total en bonos
        MontoTotalBonos_Text.text = "Monto total en bonos : " + montoTotalBonos.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        
        // The totals are written before this check, so an empty range shows zeros together with
        // the message.
        if (serviciosFiltrado.Count == 0)
        {
            OutText.text = $"0 Servicos proporcioando por el Colaborador entre las fechas seleccionadas.";
            return;
        }

        OutText.text = "";
        InicializarPaginacion(serviciosFiltrado.Count);
        ActualizarPagina();
    }

    // Este método actualiza la vista según la página actual
    public void ActualizarPagina()
    {
        if (serviciosFiltrado.Count == 0)
        {
            LimpiarFormulario();
            return;
        }

        // Habilitar/deshabilitar los botones de paginación según corresponda
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Obtener los índices de inicio y fin según la página actual
        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();
        LimpiarLista(StockContent);

        // Verificar que los índices no excedan la cantidad de elementos en la lista
        for (int i = indiceInicio; i < Mathf.Min(indiceFinal, serviciosFiltrado.Count); i++)
        {
            OperadorServicio s = serviciosFiltrado[i];
            FilaServicoOperador f = Instantiate(filaServicoOperador, StockContent);

            int pos = i + 1;
            // Populate Dates
            PopulateDatosStock(pos, f, s);

            // Cambia el color de fondo según si la fila es par o impar
            if (i % 2 == 0) // Fila par
            {
                f.Background.color = evenColor;
            }
            else // Fila impar
            {
                f.Background.color = oddColor;
            }
        }

        // Actualizar el texto de la paginación (página actual y total de páginas)
        ActualizarTextoPaginacion();
    }

    private void PopulateDatosStock(int pos, FilaServicoOperador f, OperadorServicio s)
    {
        f.SetId(s.IdOT);
        f.Numero.text = pos.ToString();
        f.Nombre.text = s.NombreServicio;
        f.Estado.text = ParsearIdEstadoServicio(s.IdEstadoServicio);
        f.Valor.text = s.ValorServicio.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        DateTime fechaObjeto = (DateTime) s.Fecha;
        // Sets the culture for the whole thread as a side effect, which affects all later
        // culture-sensitive formatting on the main thread.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
        f.Fecha.text = fechaObjeto.ToString("dd-MM-yyyy HH:mm");
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    // Métodos para la paginación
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
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
  
    public void LimpiarFormulario()
    {  
        LimpiarLista(StockContent);
        LimpiarDatos(); 
    }

    /// <summary>
    /// The first child of content is kept; Destroy is deferred, so the count stays stable during
    /// the loop.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        if(content.childCount > 1){
            for(int i=1; i < content.childCount; i++ )
            {
                Transform child = content.GetChild(i);
                Destroy(child.gameObject);
            }
        }   
    }

    /// <summary>
    /// Unknown state ids show "-".
    /// </summary>
    private string ParsearIdEstadoServicio(int idEstadoServicio)
    {
        return idEstadoServicio switch
        {
            1 => "Sin Iniciar",
            2 => "En Progreso",
            3 => "En Pausa",
            4 => "Reliazado",
            _ => "-"
        };
    }
}
