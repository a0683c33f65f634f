/*
 * Shows the stock movements of one product at DataManager's sucursalActual.
 * SolicitarRotacionStockProducto asks ApiController for the movements and fills the product
 * header, and RotacionStockRecibida then takes the list from DataManager, sets both date pickers
 * from it and applies the filter. FiltrarPorFecha narrows stockConsultado into stockFiltrado, and
 * ListarStock recomputes the purchased, sold and remaining totals from stockFiltrado before paging
 * it into rows. The paging buttons only redraw rows from stockFiltrado, so the totals change only
 * when the filter runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RotacionStockHandler : MonoBehaviour
{
    [SerializeField]
    private int elementosPorPagina = 50;
    [Header("Producto")]
    [Space]
    private Producto ProductoSeleccionado;
    [SerializeField] private TMP_Text NombreProducto_Text;
    [SerializeField] private TMP_Text DescripcionProducto_Text;
    [SerializeField] private TMP_Text CodInterno_Text;
    [SerializeField] private TMP_Text StockRemanente_Text;
    [SerializeField] private TMP_Text StockVendido_Text;
    [SerializeField] private TMP_Text StockComprado_Text;
    public FilaRotacionStock filaRotacionStock;
    public Transform StockContent;
    [SerializeField] private TMP_Text OutText;
    [Header("Paginación")]
    [SerializeField] private TMP_Text paginaActualText;      // Texto para mostrar página actual
    [SerializeField] private TMP_Text TotalPaginasText;      // Texto para total de páginas
    [SerializeField] private TMP_Text totalElementosText;    // Texto para total de elementos
    [SerializeField] private Button botonPaginaSiguiente;   // Botón para página siguiente
    [SerializeField] private Button botonPaginaAnterior;    // Botón para página anterior

    public Color oddColor;
    public Color evenColor;

    private Paginacion paginacion;  // Instancia de la clase Paginacion
    /// <summary>
    /// stockConsultado holds every movement received, while stockFiltrado is the subset inside the
    /// chosen date range and is the only list that the totals, paging and rows read.
    /// </summary>
    private List<StockResultado> stockConsultado = new List<StockResultado>();
    private List<StockResultado> stockFiltrado = new List<StockResultado>();

    [Header("Filtros de Fecha")]
    public DatePicker datePickerInicio;  // Para la fecha de inicio
    public DatePicker datePickerFin;     // Para la fecha de fin
    [SerializeField] private Button botonFiltrarFechas;  // Botón para aplicar filtrado por fecha

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so enabling the object again does not
    /// register each handler a second time.
    /// </summary>
    private void OnEnable()
    {
        // Configura el listener directamente en el botón
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        botonFiltrarFechas.onClick.AddListener(FiltrarPorFecha);
    }
    private void OnDisable()
    {
        // Quita los listeners de los botones
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        botonFiltrarFechas.onClick.RemoveListener(FiltrarPorFecha);
    }
    /// <summary>
    /// The three total texts are emptied first so the totals of the previous product are not left
    /// on screen until ListarStock computes new ones.
    /// </summary>
    public void PopulateProductoData()
    {
        StockRemanente_Text.text = "";
        StockVendido_Text.text = "";
        StockComprado_Text.text = "";
        NombreProducto_Text.text = ProductoSeleccionado.NombreCorto;
        DescripcionProducto_Text.text = ProductoSeleccionado.DescripcionProducto;
        CodInterno_Text.text = ProductoSeleccionado.CodigoInterno;
    }
    public void SolicitarRotacionStockProducto(int id)
    {
        // The movements are not read here; RotacionStockRecibida reads them from
        // DataManager.Instance.stockProductoConsultado.
        ApiController.Instance.ObtenerStockPorProductoYSucursal(id, DataManager.Instance.sucursalActual.id);
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(id);
        PopulateProductoData();
    }

    public void RotacionStockRecibida()
    {
        stockConsultado = DataManager.Instance.stockProductoConsultado;

        // Establecer la fecha de inicio y fin en los DatePickers automáticamente
        if (stockConsultado.Count > 0)
        {
            // The start comes from the last entry and the end from the first, so the range covers
            // the whole list only when it is ordered from newest to oldest.
            DateTime fechaInicio = stockConsultado.Last().FechaModificacion;  // Última fecha de la lista
            DateTime fechaFin = stockConsultado.First().FechaModificacion;     // Primera fecha de la lista

            datePickerInicio.SetDate(fechaInicio);  // Establecer fecha de inicio
            datePickerFin.SetDate(fechaFin);        // Establecer fecha de fin
        }

        // Aplicar filtrado automáticamente
        FiltrarPorFecha();
    }

    public void FiltrarPorFecha()
    {
        DateTime fechaInicio = datePickerInicio.GetSelectedDate();
        DateTime fechaFin = datePickerFin.GetSelectedDate();

        // Moves the end to the last second of the picked day: when the picker returns a day at
        // 00:00:00, it becomes 23:59:59 of that same day, so movements made during that day pass
        // the <= test.
        fechaFin = fechaFin.AddDays(1).AddSeconds(-1);

        // Filtrar la lista según el rango de fechas seleccionado
        stockFiltrado = stockConsultado
            .Where(s => s.FechaModificacion >= fechaInicio && s.FechaModificacion <= fechaFin)
            .ToList();

        ListarStock();
    }

    public void ListarStock()
    {
        LimpiarLista(StockContent);
        // Totals run before the empty check, so an empty filter result shows 0 in each of them
        // instead of the values of the previous range.
        ActualizarTotalesStock();
        // When nothing matches, the rows are cleared, the totals and pagination texts go to zero
        // and the paging buttons are disabled.
        if (stockFiltrado.Count == 0)
        {
            OutText.text = "0 Movimientos encontrados en el período seleccionado.";
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
        }
        else
        {
            OutText.text = "";
            // A new Paginacion is built for each filter result, replacing the page position kept
            // by the previous one.
            InicializarPaginacion(stockFiltrado.Count);
            ActualizarPagina();
        }
    }

    public void ActualizarPagina()
    {

        if (stockFiltrado.Count == 0)
        {
            LimpiarFormulatio();
        }
        else
        {
            int inicio = paginacion.ObtenerIndiceInicio();
            int final = paginacion.ObtenerIndiceFinal();
            // Actualizar los botones según la página
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

            // Mathf.Min keeps the loop inside stockFiltrado even when the end index from
            // Paginacion reaches past the end of the list.
            for (int i = inicio; i < Mathf.Min(final, stockFiltrado.Count); i++)
            {
                StockResultado wsr = stockFiltrado[i];
                FilaRotacionStock w = Instantiate(filaRotacionStock, StockContent);
                // Numbers are absolute positions in stockFiltrado, so numbering continues from one
                // page to the next instead of restarting at 1.
                int num = i + 1;
                PopulateDatosStock(num, w, wsr);
                // Parity also uses the absolute index, so the stripe colours follow the position
                // in the whole list rather than in the page.
                if (i % 2 == 0)
                {
                    w.Background.color = evenColor;
                }
                else
                {
                    w.Background.color = oddColor;
                }

            }
            ActualizarTextoPaginacion();
        }
    }
    private void PopulateDatosStock(int pos, FilaRotacionStock f, StockResultado s)
    {
        // A movement without a document gets id 0, and the search button of its row is disabled
        // since there is no document to look up.
        int id = s.IdDocumento ?? 0;
        f.SetId(id);
        if (id == 0)
        {
            f.DesabiltiarBotonDeBusqueda();
        }
        f.Numero.text = pos.ToString();
        // The location name falls back from the movement's own name to a lookup by
        // IdUbicacionStock, then to "No ingresado" when both are empty.
        string nombreUbicacion = !string.IsNullOrEmpty(s.UbicacionStockNombre)? s.UbicacionStockNombre: DataManager.Instance.ObtenerNombreUbicacionPorId(s.IdUbicacionStock);
        f.Ubicacion.text = string.IsNullOrEmpty(nombreUbicacion) ? "No ingresado" : nombreUbicacion;
        f.Motivo.text = string.IsNullOrEmpty(s.Comentario) ? "No ingresado" :s.Comentario;
        f.CantidadAntetior.text = s.CantidadAnterior.ToString();
        f.CantidadModificada.text = s.CantidadModificada.ToString();
        f.CantidadTotal.text = s.Cantidad.ToString();
        f.Operacion.text = string.IsNullOrEmpty(s.NombreOperacion) ? "No ingresado" : s.NombreOperacion;
        f.TipoDocumento.text = string.IsNullOrEmpty(s.NombreDocumento) ? "No ingresado" : s.NombreDocumento;
        f.NumeroDocumento.text = s.NumeroDocumento.HasValue ? s.NumeroDocumento.Value.ToString() : "No ingresado";
        f.Fecha.text = s.FechaModificacion.ToString("dd-MM-yyyy HH:mm"); 
    }         
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }
    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        // Rows are cleared first because ActualizarPagina only instantiates rows and would
        // otherwise add the new page below the current one.
        LimpiarLista(StockContent);
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        LimpiarLista(StockContent);
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);

        totalElementosText.text = total.ToString();
    }
    public void LimpiarFormulatio()
    {

        LimpiarLista(StockContent);
    }
    public void LimpiarLista(Transform content)
    {
        // Keeps the child at index 0 and destroys the rest; Destroy takes effect at the end of the
        // frame, so childCount stays the same while the loop runs and every later child is
        // reached.
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Transform child = content.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }
    public void ActualizarTotalesStock()
    {
        CalcularStockComprado();
        CalcularStockVendido();
        CalcularStockRemanente();
    }
    public void CalcularStockComprado()
    {
        // Adds CantidadModificada over movements whose IdTipoOperacion is 2; two such movements of
        // 10 and 5 give "Stock Comprado : 15".
        int cantidadComprada = stockFiltrado
    .Where(s => s.IdTipoOperacion == 2)  // Filtrar por operación de tipo 2
    .Sum(s => s.CantidadModificada);

        StockComprado_Text.text = "Stock Comprado : " + cantidadComprada.ToString();
    }
    public void CalcularStockVendido()
    {
        // Same sum as the purchased total, but over movements whose IdTipoOperacion is 5.
        int cantidadVendida = stockFiltrado
    .Where(s => s.IdTipoOperacion == 5)  // Filtrar por operación de tipo 5
    .Sum(s => s.CantidadModificada);

        StockVendido_Text.text = "Stock Vendido : " + cantidadVendida.ToString();
    }
    public void CalcularStockRemanente()
    {
        // For each IdUbicacionStock only the Cantidad of its latest movement in the range counts,
        // and those are added: location A with 8 then 12 and location B with 4 give 16. On equal
        // dates OrderByDescending keeps list order, so the earlier entry in stockFiltrado is
        // taken.
        int remanenteTotal = stockFiltrado
    .GroupBy(s => s.IdUbicacionStock)  // Agrupar por local
    .Select(g => g.OrderByDescending(s => s.FechaModificacion).First().Cantidad)  // Tomar la cantidad más reciente por fecha
    .Sum();

        StockRemanente_Text.text = "Stock Remanente : " + remanenteTotal.ToString();
    }
   
}
