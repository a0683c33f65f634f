/*
 * Shows stock rows for the current branch in a paged list. SolicitarStock shows a loading panel
 * and asks ApiController for the latest stock of one product. ListarStock filters DataManager's
 * stockConsultado by the current branch, sums the quantities and builds the first page. Paging
 * state lives in a Paginacion created for each listing, which the next and previous buttons step
 * before redrawing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class StockNegocioHandler : MonoBehaviour
{
    [SerializeField] private int elementosPorPagina = 50;
    /// <summary>
    /// Holds rows of the current branch only; the pagination indices refer to this list.
    /// </summary>
    List<Stock> StockConsutlado = new List<Stock>();

    int StockTotal = 0;
    
    [Header("Stock")] [Space]
    public GameObject PanelCargaStock;
    public GameObject BotonMoverStock;
    public GameObject BotonAgregarStock;
    public GameObject BotonRotacionStock;
    public Transform StockContent;
    public FilaStock filaStockProducto;
    [SerializeField]
    TMP_Text StockOutText;
    public TMP_InputField StockTotalText;

    [Header("Paginacion Servicios")] [Space] [SerializeField]
    private TMP_Text paginaActualText;

    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    Paginacion paginacion;

    public Color oddColor;
    public Color evenColor;
    
    //Para actualizar el valor tatal de Stocka
    public FacturasNegocioHandler facturasHandler;

    private void OnEnable()
    {

        StockTotal = 0;
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public int GetStockTotal()
    {
        return StockTotal;
    }

    public void SolicitarStock(int id)
    {
        PanelCargaStock.SetActive(true);
        ApiController.Instance.ObtenerUltimoStockPorProducto(id);
    }

    public void ListarStock()
    {
        // The empty case returns before InicializarPaginacion, after clearing the counters and
        // page buttons of the previous listing.
        LimpiarLista(StockContent);
        
        // This test is on the unfiltered list. If stock exists only for other branches, the
        // filtered list is empty, InicializarPaginacion(0) runs and ActualizarPagina clears
        // everything through LimpiarFormulatio.
        if (DataManager.Instance.stockConsultado.Count == 0)
        {
            StockOutText.text = "0 Stocks encontrados.";
            BotonMoverStock.SetActive(false);
            BotonRotacionStock.SetActive(false);
            StockTotal = 0;
            LimpiarFormulatio();
            facturasHandler.UpdateValorTotalStock();
            return;
        }


        var sucursalActualId = DataManager.Instance.sucursalActual.id;
        StockConsutlado = DataManager.Instance.stockConsultado.Where(stock => stock.IdSucursal == sucursalActualId).ToList();

        // StockTotal is set before facturasHandler.UpdateValorTotalStock is called, so that call
        // runs after the new sum is in place.
        StockTotal = CalcularStockTotal();
        facturasHandler.UpdateValorTotalStock();
        
        UpdateStockTotal();
        
        BotonMoverStock.SetActive(true);
        BotonRotacionStock.SetActive(true);
        BotonAgregarStock.SetActive(true);
        StockOutText.text = "";

        InicializarPaginacion(StockConsutlado.Count);
        ActualizarPagina();

        Debug.Log("Listar Stock");
    }

    public int CalcularStockTotal()
    {
        int suma = 0;
        // This is a plain sum of Cantidad over the filtered rows; for example, quantities 5, 12
        // and 0 give 17.
        foreach (var stock in StockConsutlado)
        {
            suma += stock.Cantidad;
        }

        return suma;
    }

    private void PopulateDatosStock(int pos, FilaStock f, Stock s)
    {
        f.SetId(s.Id);
        f.Numero.text = pos.ToString();
        f.Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(s.IdSucursal);
        f.NombreUbicacion.text = DataManager.Instance.ObtenerNombreUbicacionPorId(s.IdUbicacionStock).ToString();
        f.Cantidad.text = s.Cantidad.ToString();
        f.CantidadCritica.text = s.StockCritico.ToString();
    }


    public void ActualizarPagina()
    {
        if (StockConsutlado.Count == 0)
        {
            LimpiarFormulatio();
            return;
        }

        LimpiarLista(StockContent);

        // The buttons are disabled at the ends so paging can't be requested past the first or last
        // page.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // The end index is capped at the row count so a partial last page stops at the final row;
        // with 120 rows and a reported end of 150, the loop ends after index 119. Numbering uses
        // the list-wide index, so the first row of page 2 at 50 per page shows 51.
        for (var i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), StockConsutlado.Count); i++)
        {
            var s = StockConsutlado[i];
            FilaStock f = Instantiate(filaStockProducto, StockContent);
            var posInLista = (i + 1);
            PopulateDatosStock(posInLista, f, s);
        }

        ActualizarTextoPaginacion();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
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

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
   

    public void LimpiarFormulatio()
    {
        LimpiarLista(StockContent);
        // An empty list makes ActualizarPagina take its early return until the next listing.
        StockConsutlado = new List<Stock>();
        StockTotal = 0;
        UpdateStockTotal();
        LimpiarDatosPaginacion();
    }

    public void LimpiarDatosPaginacion()
    {
        // A zero-item Paginacion replaces the previous listing's paging state.
        paginacion = new Paginacion(0, elementosPorPagina, 1);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";

        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }
    
    public void LimpiarLista(Transform content)
    {
        // Index 0 is skipped so the first child stays. Destroy takes effect at the end of the
        // frame, so childCount stays fixed and every later child is visited.
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                var child = content.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void UpdateStockTotal()
    {
        // The field is made writable, set, and then left read-only again.
        StockTotalText.readOnly = false;
        StockTotalText.text = StockTotal.ToString();
        StockTotalText.readOnly = true;
    }
}
