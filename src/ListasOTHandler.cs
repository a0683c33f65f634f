/*
 * Shows the current branch's work orders as a paged, searchable table of rows. On enable it asks
 * ApiController for all orders; ActualizarListaOrdenes then copies the fetched orders from
 * DataManager and ListarOrdenes builds a Paginacion, after which ActualizarPagina instantiates one
 * row per order on the current page. The search fields always filter the full loaded set in
 * ordenesRegistradas and write the result to ordenesActuales, so clearing the search restores
 * every order without another request. Enter applies the search and Delete clears it, and both
 * rebuild the pagination. Each row's text colour follows the order's state id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ListasOTHandler : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Status line above the table: an empty-list message, a zero-results message or "." when rows
    /// are shown.
    /// </summary>
    [SerializeField] private TMP_Text OutText_OTs;

    [Header("Paginacion")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText; // Mostrar página actual
    [SerializeField] private TMP_Text TotalPaginasText; // Mostrar total de páginas
    [SerializeField] private TMP_Text totalElementosText; // Número total de ordenes
    [SerializeField] private Button botonPaginaSiguiente; // Botón para siguiente página
    [SerializeField] private Button botonPaginaAnterior; // Botón para página anterior
    /// <summary>
    /// Passed to every new Paginacion, so changing it in the Inspector changes how many rows each
    /// page shows.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10; // 10 elementos por página
    /// <summary>
    /// The subset currently listed and paged; filtering and clearing replace it with a new list.
    /// </summary>
    public List<OrdenDeTrabajo> ordenesActuales = new List<OrdenDeTrabajo>();
    /// <summary>
    /// The full set last loaded from DataManager, which every search starts from.
    /// </summary>
    public List<OrdenDeTrabajo> ordenesRegistradas = new List<OrdenDeTrabajo>();

    [Header("Colores por Estado")]
    [SerializeField] private Color colorSinIniciar = Color.yellow;
    [SerializeField] private Color colorEnProceso = Color.green;
    [SerializeField] private Color colorCerrado = Color.red;
    [SerializeField] private Color colorCancelado = Color.magenta;
    [SerializeField] private Color colorDefault = Color.white;
    /// <summary>
    /// Chosen by the absolute list index, not by the row's place on the page.
    /// </summary>
    public Color oddColor, evenColor;
    /// <summary>
    /// Row prefab; each copy is placed under ColumnTransform, whose first child is the header row
    /// and is never destroyed.
    /// </summary>
    public FilaOrdenTrabajo filaOrden;
    public Transform ColumnTransform;
    /// <summary>
    /// Null while the list is empty, which makes the page buttons do nothing.
    /// </summary>
    private Paginacion paginacion;
    public GameEventSO OnCargaScreen;

    [Header("Campos de Busqueda")]
    [Space]
    public TMP_InputField NumeroOT_Input;
    public TMP_InputField Rut_Input;
    public TMP_InputField Solicitante_Input;
    public TMP_InputField Descripcion_Input;
    public TMP_InputField CodigoInterno_Input;
    public TMP_InputField Patente_Input;
    public TMP_InputField Marca_Input;
    public TMP_InputField Year_Input; // Año
    public TMP_InputField Version_Input;
    public TMP_InputField Modelo_Input;
    public TMP_InputField Motor_Input;
    public TMP_InputField FAire_Input;
    public TMP_InputField FAceite_Input;
    public TMP_InputField FCabina_Input;
    public TMP_InputField FComb_Input;
    #endregion
    #region Interaccion de userInterface

    /// <summary>
    /// The request only starts loading; the table is rebuilt later, when ActualizarListaOrdenes is
    /// invoked from outside this class.
    /// </summary>
    private void OnEnable()
    {
        SolicitarTodasOTs();

        OnCargaScreen.Raise();

        // Añadir listeners para los botones de navegación
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    /// <summary>
    /// Removing the listeners here keeps repeated enables from stacking duplicate handlers on the
    /// buttons.
    /// </summary>
    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    /// <summary>
    /// Keys are polled every frame, so Enter reapplies the search and Delete resets it whichever
    /// input is selected.
    /// </summary>
    private void Update()
    {
        // Detectar si se apriora enter y se aplican los cambios de busqueda
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltros();
        }

        // Detecta la tecla suprimir para limpiar los filtros
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            LimpiarFiltros();
        }
    }
    #endregion

    #region solicitudes de datos

    /// <summary>
    /// Each request method uses the id of DataManager's current branch.
    /// </summary>
    public void SolicitarTodasOTs()
    {
        ApiController.Instance.ObtenerTodasLasOrdenes(DataManager.Instance.sucursalActual.id);
    }

    /// <summary>
    /// Like the other requests, this leaves the table untouched until ActualizarListaOrdenes runs.
    /// </summary>
    public void SolicitarOTsDia()
    {
        ApiController.Instance.ObtenerOrdenesDiaActual(DataManager.Instance.sucursalActual.id);
    }

    public void SolicitarOTsSemana()
    {
        ApiController.Instance.ObtenerOrdenesSemanaActual(DataManager.Instance.sucursalActual.id);
    }

    #endregion

    #region Mostrar Data
    /// <summary>
    /// Reads whatever DataManager holds at the moment of the call and discards any active filter.
    /// </summary>
    public void ActualizarListaOrdenes()
    {
        ordenesRegistradas = DataManager.Instance.ordenesConsultadas;        
        // Both fields now refer to the same list object until a search or a clear assigns a new
        // list to ordenesActuales.
        ordenesActuales = ordenesRegistradas;
        ListarOrdenes();
    }

    /// <summary>
    /// Rebuilds the table from ordenesActuales, creating a fresh Paginacion so the previous page
    /// position is dropped.
    /// </summary>
    public void ListarOrdenes()
    {
        LimpiarLista();

        // An empty list skips pagination and resets the page text, total and button states.
        if (ordenesActuales.Count == 0)
        {
            OutText_OTs.text = "No hay Ordenes registradas este dia.";
            paginacion = null;
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
        }
        else
        {
            // Also writes the total count text, which ActualizarPagina does not touch.
            InicializarPaginacion(ordenesActuales.Count);
            ActualizarPagina();
        }
    }

    /// <summary>
    /// Draws only the rows between the Paginacion start and end indices and refreshes the button
    /// and page texts.
    /// </summary>
    public void ActualizarPagina()
    {
        // Limpiar solo las ordenes existentes en la tabla, no la fila de los encabezados
        LimpiarLista();

        // Reached only if the list is empty when this is called directly, because ListarOrdenes
        // handles the empty case itself.
        if (ordenesActuales.Count == 0)
        {
            OutText_OTs.text = "0 Oodebes encontradas.";
        }
        else
        {
            OutText_OTs.text = ".";

            // Actualizar los botones de navegación
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

            // Obtener los índices de los elementos que corresponden a la página actual
            int indiceInicio = paginacion.ObtenerIndiceInicio();
            // The end index is exclusive, as the loop below uses i < indiceFin.
            int indiceFin = paginacion.ObtenerIndiceFinal();

            // Mostrar solo los elementos de la página actual
            for (int i = indiceInicio; i < indiceFin; i++)
            {
                OrdenDeTrabajo ot = ordenesActuales[i];
                // Instanciar una nueva fila
                FilaOrdenTrabajo fila = Instantiate(filaOrden, ColumnTransform);
                // Valor de la posición (número secuencial en la fila)
                int posicion = i + 1;
                // Position uses the absolute index, so if the start index is 10 the first row on
                // that page shows 11.
                PopularDatosoOrden(posicion, fila, ot);

                // With index 0 even, the first order in the list gets evenColor and the second
                // gets oddColor.
                if (i % 2 == 0)
                {
                    fila.Background.color = evenColor;
                }
                else
                {
                    fila.Background.color = oddColor;
                }

            }

            // Actualizar el texto de la paginación
            ActualizarTextoPaginacion();
        }
    }

    /// <summary>
    /// Fills every text of a row and colours all of them with the colour of the order's state, so a
    /// whole row shares one colour.
    /// </summary>
    private void PopularDatosoOrden( int pos, FilaOrdenTrabajo f, OrdenDeTrabajo o)
    {
        // Obtener el color según el estado
        Color estadoColor = GetColorPorEstado(o.IdEstadoOT);

        // Populando el prefabricado con la informacion
        f.Numero.text = pos.ToString();
        f.Numero.color = estadoColor;
        f.Fecha.text = o.FechaModificacion.ToString("dd-MM-yyyy");
        f.Fecha.color = estadoColor;
        f.NumeroOT.text = o.NumeroOrden.ToString();
        f.NumeroOT.color = estadoColor;
        f.Patente.text = o.Patente ;
        f.Patente.color = estadoColor;
        f.Modelo.text = o.Modelo;
        f.Modelo.color = estadoColor;
        f.Cliente.text = o.RutCliente;
        f.Cliente.color = estadoColor;
        f.Solicitante.text = o.Solicitante;
        f.Solicitante.color = estadoColor;
        // The supervisor name comes from DataManager's collaborator lookup by id, not from the
        // order itself.
        f.Supervisor.text = DataManager.Instance.ObtenerNombreColaboradorPorId(o.IdSupervisor);
        f.Supervisor.color = estadoColor;
        f.Estado.text = ConvertirEstadoOT(o.IdEstadoOT);
        f.Estado.color = estadoColor;
        f.Aviso.text = ConvertirEstadoNotificacion(o.IdEstadoNotificacionOT);
        f.Aviso.color = estadoColor;

        // Gives the row the order's database id, separate from the displayed position and order
        // number.
        f.SetId(o.Id);
    }


    /// <summary>
    /// Needs a non-null paginacion, which ActualizarPagina has when it calls this.
    /// </summary>
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Removes all data rows while keeping child 0, the header.
    /// </summary>
    public void LimpiarLista()
    {
        // Limpiar la tabla pero no la fila de los encabezados
        if (ColumnTransform.childCount > 1)
        {
            // Unity's Destroy takes effect at the end of the frame, so childCount stays the same
            // while the loop runs.
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Transform child = ColumnTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }
    #endregion

    #region PageHandler

    // Métodos para cambiar de página
    public void SiguientePagina()
    {
        // Guards the empty-list state, where ListarOrdenes has set paginacion to null.
        if (paginacion == null) return;
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        if (paginacion == null) return;
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    /// <summary>
    /// Replaces any earlier Paginacion, starting from the page number given as the third argument.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        // Inicializar la paginación
        paginacion = new Paginacion(total, elementosPorPagina, 1);

        // Mostrar el conteo total
        totalElementosText.text = total.ToString();
    }

    #endregion

    #region Auxiliares
    /// <summary>
    /// Método para convertir el estado a texto descriptivo.
    /// </summary>
    public string ConvertirEstadoOT(int idEstado)
    {
        // Ids 1 to 4 map to the same states that GetColorPorEstado colours; any other id gives the
        // unspecified text.
        switch (idEstado)
        {
            case 1:
                return "Sin Iniciar";
            case 2:
                return "En Proceso";
            case 3:
                return "Cerrado";
            case 4:
                return "Cancelado";
            default:
                return "No Espesificado";
        }
    }
 

    /// <summary>
    /// Método para convertir el estado de notificación a texto descriptivo.
    /// </summary>
    public string ConvertirEstadoNotificacion(int? idEstadoNotificacion)
    {
        // A null id matches none of the constants and falls to the discard arm, giving "No
        // especificado".
        return idEstadoNotificacion switch
        {
            1 => "Cliente no avisado",
            2 => "Cliente avisado vehículo listo",
            3 => "Cliente no responde",
            4 => "Cliente avisado y vehículo recibido",
            _ => "No especificado"
        };
    }

    // Método auxiliar para devolver el color según el idEstado
    private Color GetColorPorEstado(int idEstado)
    {
        // Must keep the same id-to-state mapping as ConvertirEstadoOT, or a row's label and its
        // colour would disagree.
        switch (idEstado)
        {
            case 1:
                return colorSinIniciar;
            case 2:
                return colorEnProceso;
            case 3:
                return colorCerrado;
            case 4:
                return colorCancelado;
            default:
                return colorDefault;
        }
    }
    #endregion

    #region Filtrado y Busqueda
    /// <summary>
    /// Every non-empty field adds one more Where, so an order must match all filled fields at once.
    /// </summary>
    public void AplicarFiltros()
    {
        string filtroNumOT = NumeroOT_Input.text.Trim();
        string rutFiltro = Rut_Input.text.Trim();
        string solicitanteFiltro = Solicitante_Input.text.Trim();
        string descripcionFiltro = Descripcion_Input.text.Trim();
        string codigoInternoFiltro = CodigoInterno_Input.text.Trim();
        string patenteFiltro = Patente_Input.text.Trim();
        string marcaFiltro = Marca_Input.text.Trim();
        string yearFiltro = Year_Input.text.Trim();
        string versionFiltro = Version_Input.text.Trim();
        string modeloFiltro = Modelo_Input.text.Trim();
        string motorFiltro = Motor_Input.text.Trim();
        string faireFiltro = FAire_Input.text.Trim();
        string faceiteFiltro = FAceite_Input.text.Trim();
        string fcabinaFiltro = FCabina_Input.text.Trim();
        string fcombFiltro = FComb_Input.text.Trim();

        // Starting from ordenesRegistradas means each search replaces the last one instead of
        // narrowing it further.
        IEnumerable<OrdenDeTrabajo> filtradas = ordenesRegistradas;

        if (!string.IsNullOrEmpty(filtroNumOT))
        {
            int numOT;
            // Text that is not an integer, such as "12a", adds no condition at all, while "125"
            // keeps only order number 125.
            if (int.TryParse(filtroNumOT, out numOT))
            {
                filtradas = filtradas.Where(o => o.NumeroOrden == numOT);
            }
        }

        if (!string.IsNullOrEmpty(rutFiltro))
        {
            // Text fields match case-insensitively as substrings, and an order whose field is null
            // or empty is left out whenever that field has a filter.
            filtradas = filtradas.Where(o => !string.IsNullOrEmpty(o.RutCliente) && o.RutCliente.ToLower().Contains(rutFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(solicitanteFiltro))
        {
            filtradas = filtradas.Where(o => !string.IsNullOrEmpty(o.Solicitante) && o.Solicitante.ToLower().Contains(solicitanteFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(descripcionFiltro))
        {
            // An order passes if any item in its Carro matches; orders without a Carro are left
            // out.
            filtradas = filtradas.Where(o => o.Carro != null && o.Carro.Items.Any(i => i.Descripcion.ToLower().Contains(descripcionFiltro.ToLower())));
        }

        if (!string.IsNullOrEmpty(codigoInternoFiltro))
        {
            filtradas = filtradas.Where(o => o.Carro != null && o.Carro.Items.Any(i => i.CodigoInterno.ToLower().Contains(codigoInternoFiltro.ToLower())));
        }

        if (!string.IsNullOrEmpty(patenteFiltro))
        {
            filtradas = filtradas.Where(o => !string.IsNullOrEmpty(o.Patente) && o.Patente.ToLower().Contains(patenteFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(marcaFiltro))
        {
            filtradas = filtradas.Where(o => !string.IsNullOrEmpty(o.Marca) && o.Marca.ToLower().Contains(marcaFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(yearFiltro))
        {
            // The year is matched as digits within the number, so "20" keeps both 2015 and 2020;
            // orders without a year are left out.
            filtradas = filtradas.Where(o => o.Year.HasValue && o.Year.ToString().Contains(yearFiltro));
        }

        if (!string.IsNullOrEmpty(versionFiltro))
        {
            filtradas = filtradas.Where(o => !string.IsNullOrEmpty(o.Version) && o.Version.ToLower().Contains(versionFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(modeloFiltro))
        {
            filtradas = filtradas.Where(o => !string.IsNullOrEmpty(o.Modelo) && o.Modelo.ToLower().Contains(modeloFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(motorFiltro))
        {
            filtradas = filtradas.Where(o => !string.IsNullOrEmpty(o.Motor) && o.Motor.ToLower().Contains(motorFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(faireFiltro))
        {
            filtradas = filtradas.Where(o => !string.IsNullOrEmpty(o.Faire) && o.Faire.ToLower().Contains(faireFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(faceiteFiltro))
        {
            filtradas = filtradas.Where(o => !string.IsNullOrEmpty(o.Faceite) && o.Faceite.ToLower().Contains(faceiteFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(fcabinaFiltro))
        {
            filtradas = filtradas.Where(o => !string.IsNullOrEmpty(o.FCabina) && o.FCabina.ToLower().Contains(fcabinaFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(fcombFiltro))
        {
            filtradas = filtradas.Where(o => !string.IsNullOrEmpty(o.FComb) && o.FComb.ToLower().Contains(fcombFiltro.ToLower()));
        }

        // ToList runs the deferred Where chain once, reading the filter strings captured above.
        ordenesActuales = filtradas.ToList();
        ListarOrdenes();
    }

    /// <summary>
    /// Empties every field and shows all loaded orders again without asking the API.
    /// </summary>
    public void LimpiarFiltros()
    {
        NumeroOT_Input.text = "";
        Rut_Input.text = "";
        Solicitante_Input.text = "";
        Descripcion_Input.text = "";
        CodigoInterno_Input.text = "";
        Patente_Input.text = "";
        Marca_Input.text = "";
        Year_Input.text = "";
        Version_Input.text = "";
        Modelo_Input.text = "";
        Motor_Input.text = "";
        FAire_Input.text = "";
        FAceite_Input.text = "";
        FCabina_Input.text = "";
        FComb_Input.text = "";

        // A new list copied from the full set, so ordenesActuales no longer shares
        // ordenesRegistradas' list object.
        ordenesActuales = new List<OrdenDeTrabajo>(ordenesRegistradas);
        ListarOrdenes();
    }

    #endregion
}
