using System; // Required for date and time formatting
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

/// <summary>
/// Lists the services of one branch a page at a time, with rows built from
/// DataManager.Instance.servicios after the API reports them loaded.
/// </summary>
public class ServiciosHandler : MonoBehaviour
{
    [SerializeField] private int elementosPorPagina = 10; // Tamaño de página fijo, ajustable desde el inspector

    public GameEventSO OnCargaScreen;
    public Color oddColor, evenColor; // Colores para filas impares y pares   

    public FilaServicio filaServicio;
    
    public Transform ColumnTransform;
    [SerializeField] private TMP_Text OutConsultaText;

    [SerializeField] DropdownControllerWithSearch PlazasDropdown;
    [SerializeField] DropdownControllerWithSearch SucursalDropdown;
    
    [Header("Paginacion")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText; // Texto de página
    [SerializeField] private TMP_Text totalElementosText; // Texto para el total de elementos
    [SerializeField] private UnityEngine.UI.Button botonPaginaSiguiente; // Botón para la siguiente página
    [SerializeField] private UnityEngine.UI.Button botonPaginaAnterior; // Botón para la página anterios
    private Paginacion paginacion; // Instancia del script de paginación    

    /// <summary>
    /// Listeners are added on every enable and removed in OnDisable, so a re-enabled screen never
    /// holds a button handler twice.
    /// </summary>
    void OnEnable()
    {
        SolicitarListaDeServicios();
        PopulateDropdownPlazas();
        SucursalDropdown.InitializeWithNoOptions();
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
        // Configurar listeners para los botones de paginación
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        
        // The plaza must be selected before PopulateDropdownSucursales runs, because that method
        // reads PlazasDropdown.SelectedId.Value and the branch id is only found in the list it
        // builds.
        PlazasDropdown.SelectById(DataManager.Instance.sucursalActual.Plaza.Id);
        PopulateDropdownSucursales();
        SucursalDropdown.SelectById(DataManager.Instance.sucursalActual.id);
    }

    void OnDisable()
    {
        PlazasDropdown.OnValueChanged.RemoveListener(OnPlazaDropdownValueChanged);
        // Quitar listeners de los botones de paginación
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);      
    }

    public void CerrarDropdowns()
    {
        PlazasDropdown.CerrarDropdown(); 
        SucursalDropdown.CerrarDropdown();   
    }

    /// <summary>
    /// Always restarts on page 1; each new service list resets the position.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void RecargarSucursales()
    {
        // A missing selection and -1 are both treated as "no branch", and neither reaches the API.
        if(SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1){
            RespuestaConsulta("Debe seleccionar una sucursal.");
            return;
        }
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerServicios(SucursalDropdown.SelectedId.Value);
    }
    
    public void SolicitarListaDeServicios()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id); 
    }

    public void SolicitarTipoDeServicios()
    {
        ApiController.Instance.ObtenerTiposServicio();
    }

    /// <summary>
    /// An empty list resets the page labels and disables the paging buttons.
    /// </summary>
    public void ListarServicios()
    {
        LimpiarLista();

        if (DataManager.Instance.servicios.Count == 0)
        {
            RespuestaConsulta($"0 Servicios encontrados.");
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
            return;
        }

        InicializarPaginacion(DataManager.Instance.servicios.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista();

        if (DataManager.Instance.servicios.Count == 0)
        {
            RespuestaConsulta($"0 Servicios encontrados.");
            return;
        }

        // Habilitar/deshabilitar los botones de paginación según corresponda
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // The end index comes from Paginacion and is used without clamping, so it must never
        // exceed the list count.
        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            Servicio s = DataManager.Instance.servicios[i];
            FilaServicio f = Instantiate(filaServicio, ColumnTransform);
            // The number shown is 1-based across all pages, so row 1 of page 2 with 10 per page
            // reads 11.
            int pos = i + 1;

            PopularDatosServicio(pos, f, s);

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
        
        ActualizarTextoPaginacion();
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

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    private void PopularDatosServicio(int pos, FilaServicio f, Servicio s)
    {
        f.Numero.text = pos.ToString();
        f.IdServicio.text = s.Id.ToString();
        f.Categoria.text = DataManager.Instance.ObtenerNombreTipoServicioPorId(s.IdTipoServicio);
        f.Nombre.text = s.Nombre;
        f.Descripcion.text = s.Descripcion;
        // Shown with es-ES grouping and no decimals, so 12500 reads "12.500".
        f.Precio.text = s.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        if (s.BonificacionTotal.HasValue)
        {
            decimal bonificacionTotal = s.BonificacionTotal.Value; // Obtener el valor nullable
            f.Bonificacion.text = bonificacionTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        }
        else
        {
            f.Bonificacion.text = "No ingresada"; // O lo que quieras mostrar si es null
        }
        
        // A service without a duration shows "No ingresada".
        f.HH.text = s.Minutos.HasValue ? ConvertirMinutosAHoras(s.Minutos.Value) : "No ingresada";
        f.SetId(s.Id);
    }

    /// <summary>
    /// Child 0 is kept, and only the rows after it are destroyed.
    /// </summary>
    public void LimpiarLista()
    {
        if(ColumnTransform.childCount > 1){
            // Destroy is deferred to the end of the frame, so childCount stays the same while the
            // loop runs and every row after index 0 is reached.
            for(int i=1; i < ColumnTransform.childCount; i++ )
            {
                Transform child = ColumnTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }   
    }

    public void RespuestaConsulta(string _string)
    {
        Debug.Log(_string);
        OutConsultaText.text = _string;
    }

        // Poblar el dropdown de Plazas al inicio
    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> options = new List<DropdownOption>();

        foreach (var plaza in DataManager.Instance.Plazas)
        {
            // Crear una opción con el nombre y el ID de la plaza
            DropdownOption option = new DropdownOption(plaza.NombrePlaza, plaza.Id);
            options.Add(option);
        }

        PlazasDropdown.SetOptions(options);
    }

    // Poblar el dropdown de Sucursales basado en la plaza seleccionada
    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        
        // Requires a plaza to be selected; a null SelectedId throws here.
        int selectedPlazaId = PlazasDropdown.SelectedId.Value;

        // Obtener las sucursales correspondientes a la plaza seleccionada
        List<Sucursal> sucursales = DataManager.Instance.ObtenerSucursalesPorPlaza(selectedPlazaId);

        // An empty result still goes to SetOptions below, which clears the branch options; a null
        // list would throw in the foreach.
        if (sucursales == null || sucursales.Count <= 0){
            OutConsultaText.text = "No hay sucursales disponibles";
        }
        else{
            OutConsultaText.text = "";
        }

        foreach (var sucursal in sucursales)
        {
            // Crear una opción para cada sucursal (puedes agregar más información si quieres)
            DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
            options.Add(option);
        }

        // Actualizar el dropdown de Sucursales
        SucursalDropdown.SetOptions(options);
    }

    // Lógica para manejar el cambio de la plaza en el dropdown de Plazas
    private void OnPlazaDropdownValueChanged(int? selectedId)
    {
        // A cleared plaza selection keeps the branch options that are already listed.
        if (selectedId != null)
        {
            // Si se selecciona una plaza válida, poblar las sucursales correspondientes
            PopulateDropdownSucursales();
        }
    }

    /// <summary>
    /// Returns 125 as "2 Horas 5 min", 60 as "1 Hora", 45 as "45 min" and 0 as "0 min".
    /// </summary>
    public string ConvertirMinutosAHoras(int minutos )
    {
        // Calcular las horas y los minutos restantes
        int horas = minutos / 60;
        int minutosRestantes = minutos % 60;

        // Construir el texto en función de los valores
        string resultado = "";

        // Si hay horas, agregamos la parte de las horas
        if (horas > 0)
        {
            resultado += horas == 1 ? $"{horas} Hora" : $"{horas} Horas";
        }

        // Si hay minutos restantes, los añadimos también
        if (minutosRestantes > 0)
        {
            if (horas > 0) // Si ya se añadieron horas, añadimos un espacio
                resultado += " ";
            resultado += $"{minutosRestantes} min";
        }

        // Devolver el resultado, o "0 min" si no hay tiempo
        return string.IsNullOrEmpty(resultado) ? "0 min" : resultado;
    }

}
