using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Globalization;

public class POSServiciosHandler : MonoBehaviour 
{
    public GameEventSO OnCargaScreen;
    [Space]
    [Header("Inputs Busqueda")]
    public TMP_Dropdown FiltroCategorias;
    public TMP_InputField searchInputField;
    public TMP_InputField searchCodigo;
    public GameEventStringSO Modal;

    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    [SerializeField] private int elementosPorPagina = 10;
    private Paginacion paginacion;
    public FilaServicioVenta filaServicio;
    public Transform ServiciosTransform;

    public Color oddColor;
    public Color evenColor;

    private List<Servicio> serviciosActuales = new List<Servicio>();
    private List<Servicio> serviciosRegistrados = new List<Servicio>();

    //Filtros
    [SerializeField] public List<TipoServicio> categorias = new List<TipoServicio>();

    /// <summary>
    /// The dropdown is rebuilt before the service request, so AplicarFiltros can read the options
    /// while the data is loading.
    /// </summary>
    private void OnEnable()
    {
        ActualizarDropdowns();

        SolicitarListaDeServicios();

        // Listeners are added here and removed in OnDisable, so re-enabling the panel does not
        // subscribe a handler twice.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        searchInputField.onValueChanged.AddListener(OnCambioBusquedaGeneral);
        searchCodigo.onValueChanged.AddListener(OnCambioBusquedaCodigo);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        searchInputField.onValueChanged.RemoveListener(OnCambioBusquedaGeneral);
        searchCodigo.onValueChanged.RemoveListener(OnCambioBusquedaCodigo);
    }

    /// <summary>
    /// Both search fields re-run the full filter on every keystroke, so the list always reflects
    /// both texts together with the category dropdown.
    /// </summary>
    private void OnCambioBusquedaGeneral(string a)
    {
        AplicarFiltros();
    }

    private void OnCambioBusquedaCodigo(string a)
    {
        AplicarFiltros();
    }
    
    public void ActualizarDropdowns()
    {
        // The dropdown options are built from this same list in this order, so option k maps to
        // categorias[k - 1]; AplicarFiltros depends on that.
        categorias = DataManager.Instance.tiposServicios;

        List<string> options = new List<string>();
        // Index 0 is reserved for "Todas", which turns off the category filter.
        options.Add("Todas");

        foreach (TipoServicio tipo in categorias)
        {
            options.Add(tipo.TipoServicioNombre);
        }

        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(options);
        FiltroCategorias.value = 0;
    }

    public void SolicitarListaDeServicios()
    {
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id);
    }

    //Aqui se actualiza la lista de servicios pero sin resetear nada mas 
    //en caso de que se haya borrado uno de la sucursal actual
    public void ActualizarListaServicios()
    {

        // serviciosRegistrados is the unfiltered source that every filter starts from.
        serviciosRegistrados = DataManager.Instance.servicios;
        serviciosActuales = serviciosRegistrados;

        ListarServicios();
    }
    
    public void ListaResultado(List<Servicio> list)
    {
        serviciosActuales = list;
        ListarServicios();
    }

    public void ListarServicios()
    {
        LimpiarListaServicios();

        // An empty result clears the rows, resets the page texts and disables the paging buttons.
        if (serviciosActuales.Count == 0)
        {
            RespuestaConsulta("No se encontraron servicios.");
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
        } 
        else
        {
            InicializarPaginacion(serviciosActuales.Count);
            ActualizarPagina();
        }
        
    }

    /// <summary>
    /// Inicializa la paginación al cargar los servicios
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        // The pager always restarts at page 1, so a new filter result never opens on a page that
        // may no longer exist.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();

    }

    public void ActualizarPagina()
    {
        LimpiarListaServicios();

        if (serviciosActuales.Count == 0)
        {
            RespuestaConsulta("No hay servicios disponibles.");
        } 
        else
        {
            //Actualizar botones segun la pag actual
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

            //Indice posicion de la primera tarea en la pagina
            int inicio = paginacion.ObtenerIndiceInicio();

            //Indice posicion de la ultima tarea pagina
            int fin = paginacion.ObtenerIndiceFinal();

            //Asegurarse que el fin no sea mayor que el límite total de datos
            fin = Mathf.Min(fin, serviciosActuales.Count);

            //Populate the page when switching between pages.
            for (int i = inicio; i < fin; i++)
            {
                Servicio servicio = serviciosActuales[i];
                FilaServicioVenta s = Instantiate(filaServicio, ServiciosTransform);
                // The number shown is the absolute position, so the first row of page 2 shows 11.
                int posActual = i + 1;
                PopularDatosServicio(posActual, s, servicio);

                //Alternando colores en las filas
             
                s.Background.color = (i % 2 == 0) ? evenColor : oddColor;
            }

            // Actualiza el texto de las cajas de paginacion
            ActualizarTextoPaginacion();
        }
        
    }

    /// <summary>
    /// Esta rutina se encarga de las columnas de los servicios.
    /// </summary>
    private void PopularDatosServicio(int pos, FilaServicioVenta f, Servicio s)
    {
        f.Numero.text = pos.ToString();
        f.IdServicio.text = s.Id.ToString(); 
        f.Categoria.text = DataManager.Instance.ObtenerNombreTipoServicioPorId(s.IdTipoServicio); 
        f.Nombre.text = s.Nombre;
        f.Descripcion.text = s.Descripcion;
        // "N0" with es-ES gives whole numbers with dot grouping, so 15000 shows as "15.000".
        f.Precio.text = s.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); 
        // A missing duration is shown as 0 minutes, which displays "0 min".
        f.HH.text = ConvertirMinutosAHoras(s.Minutos.GetValueOrDefault());
        f.SetId(s.Id);
    }

    /// <summary>
    /// Avanza a la página siguiente.
    /// </summary>
    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    /// <summary>
    /// Retrocede a la página anterior.
    /// </summary>
    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    /// <summary>
    /// Actualiza los textos de paginación en la interfaz.
    /// </summary>
    private void ActualizarTextoPaginacion()
    {
        //Info de paginacion
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Limpia todos los items de servicios de la lista.
    /// </summary>
    private void LimpiarListaServicios()
    {
        // Child 0 is kept as the header row. Destroy takes effect at the end of the frame, so
        // childCount and the indices stay stable during this loop.
        if (ServiciosTransform.childCount > 1)
        {
            for (int i = 1; i < ServiciosTransform.childCount; i++)
            {
                Transform child = ServiciosTransform.GetChild(i);
                Destroy(child.gameObject); // Destruye el objeto hijo
            }

        }
    }

    /// <summary>
    /// Convierte minutos a formato legible (horas y minutos).
    /// </summary>
    public string ConvertirMinutosAHoras(int minutos)
    {
        // Example: 135 gives "2 Horas 15 min", 60 gives "1 Hora", and 45 gives "45 min".
        int horas = minutos / 60;  // Calcular las horas
        int minutosRestantes = minutos % 60;  // Calcular los minutos restantes

        string resultado = "";

        if (horas > 0)
            resultado += horas == 1 ? $"{horas} Hora" : $"{horas} Horas";  // Singular o plural de horas

        if (minutosRestantes > 0)
        {
            if (horas > 0)
                resultado += " ";  // Espacio entre horas y minutos
            resultado += $"{minutosRestantes} min";  // Minutos ser restantes
        }

        // A total of zero minutes, or any negative total, leaves both parts unwritten, so the
        // result is "0 min".
        return string.IsNullOrEmpty(resultado) ? "0 min" : resultado;  // Si no hay horas ni minutos, devolver 0 min
    }

    public void RespuestaConsulta(string mensaje)
    {
    }
    
    /// <summary>
    /// Realiza una comparación con wildcard utilizando Regex.
    /// Si el patrón está rodeado por comillas, se trata de forma literal.
    /// Los asteriscos ('*') se convierten en comodines que coinciden con cualquier cadena.
    /// </summary>
    private bool MatchesWildcard(string input, string pattern)
    {
        // A quoted pattern must match the whole input. Inside the quotes, '*' is the only
        // wildcard, so "\"ab*\"" matches "abc" but not "xabc".
        if (pattern.Length >= 2 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
        {
            // Si está entre comillas, se busca la cadena exacta.
            string exactPattern = pattern.Substring(1, pattern.Length - 2);
            // Regex.Escape turns '*' into "\*", which is replaced here by ".*" to restore it as a
            // wildcard.
            string regexPattern = "^" + Regex.Escape(exactPattern).Replace(@"\*", ".*") + "$";
            return Regex.IsMatch(input, regexPattern, RegexOptions.IgnoreCase);
        }
        else
        {
            // Elimina espacios extras en el patrón.
            pattern = pattern.Trim();

            // Verificamos si se inicia o termina con comodín para quitarlo temporalmente
            bool startsWithWildcard = pattern.StartsWith("*");
            bool endsWithWildcard = pattern.EndsWith("*");
            string core = pattern;

            if (startsWithWildcard)
                core = core.Substring(1);

            // When the pattern is a lone "*", core is already empty after the first cut. The
            // resulting ".*.*" then matches everything.
            if (endsWithWildcard && core.Length > 0)
                core = core.Substring(0, core.Length - 1);

            // Escapar caracteres especiales del 'core'
            string escapedCore = Regex.Escape(core);

            // Makeshift construimos la expresión regular:
            string regex;
            if (startsWithWildcard && !endsWithWildcard)
            {
                // "*ab" requires the input to end with "ab".
                regex = ".*" + escapedCore + "$";
            }
            else if (!startsWithWildcard && endsWithWildcard)
            {
                // "ab*" has no '$', so it is a prefix match: "abc" matches but "xab" does not.
                regex = "^" + escapedCore + ".*";
            }
            else if (startsWithWildcard && endsWithWildcard)
            {
                regex = ".*" + escapedCore + ".*";
            }
            else
            {
                // With no leading or trailing '*', the search is a plain substring search. Any '*'
                // in the middle is escaped and matched literally.
                regex = ".*" + Regex.Escape(pattern) + ".*";
            }

            // All unquoted forms ignore case, so "AB" matches "xabx".
            return Regex.IsMatch(input, regex, RegexOptions.IgnoreCase);
        }
    }

    // Ejecuta la búsqueda basada en los criterios de los inputs.
    public void EjecutarBusqueda()
    {
        AplicarFiltros();
    }

    // Limpia los textos de búsqueda.
    public void LimpiarFiltros()
    {
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;
        // This copies the list, so later changes to serviciosActuales do not touch the registered
        // list.
        serviciosActuales = new List<Servicio>(serviciosRegistrados);
        InicializarPaginacion(serviciosActuales.Count);
        ActualizarPagina();
    }

    public void AplicarFiltros()
    {
        string codigoFiltro = searchCodigo.text.Trim();
        string busquedaGeneral = searchInputField.text.Trim();

        // Filters always start from the full registered list, so clearing one field widens the
        // result again.
        serviciosActuales = serviciosRegistrados.Where(s =>
            (string.IsNullOrEmpty(codigoFiltro) || MatchesWildcard(s.Id.ToString(), codigoFiltro)) &&
            (string.IsNullOrEmpty(busquedaGeneral) || MatchesWildcard(s.Nombre, busquedaGeneral) || MatchesWildcard(s.Descripcion, busquedaGeneral)) &&
            (FiltroCategorias.value == 0 || s.IdTipoServicio == categorias[FiltroCategorias.value - 1].Id) 
        ).ToList();

        // ListarServicios rebuilds the pager from the filtered count before drawing; otherwise page
        // bounds would come from the previous list.
        ListarServicios();
    }
}
