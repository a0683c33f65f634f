/*
 * Loads the purchase invoices for one product at the current branch and shows them in a paged
 * list, along with costs derived from them. SolicitarFacturas records the product id and sends the
 * request to the API. ListarFacturas then reads the fetched invoices from DataManager, sorts them
 * newest first into facturasConsultadas, and computes the weighted average cost, last unit price
 * and last per-unit discount from that list. ActualizarPagina builds one row per invoice on the
 * current page, and the page buttons move the Paginacion and rebuild the rows. LimpiarFormulario
 * resets the cached values, the product id and the paging state.
 */
using ExcelDataReader;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FacturasNegocioHandler : MonoBehaviour
{
    /// <summary>
    /// Page size given to each new Paginacion; it is serialized, so the Inspector can change it.
    /// </summary>
    [SerializeField] int elementosPorPagina = 50;

    /// <summary>
    /// Invoices sorted newest first by FechaEmision. Both the cost calculations and the paging read
    /// this list, so it must be filled before either runs.
    /// </summary>
    List<Documento> facturasConsultadas = new List<Documento>();

    /// <summary>
    /// Product whose lines are matched inside each invoice; SolicitarFacturas sets it and
    /// LimpiarFormulario resets it to 0.
    /// </summary>
    int idProducto = 0;
    /// <summary>
    /// Cached results of ListarFacturas. The getters below return them as they stand, so they read
    /// 0 until a non-empty list has been processed.
    /// </summary>
    decimal DescuentoUnitaroUltimaFactura = 0;
    decimal CostoUltimaFactura = 0;
    decimal CostoPromedioPonderado = 0;
    decimal ValorTotalEnStock = 0;
    [Header("Factura")]
    [Space]
    public TMP_InputField CostoUltimaFacturaText;
    public TMP_InputField CostoPromedioPonderadoText;
    public TMP_InputField ValorEnStockText;
    public GameObject PanelCargaFactura;

    public Transform facturasContent;
    public FilaFacturaProducto filaFacturaProducto;

    [SerializeField] private TMP_Text facturasOutText;

    [Header("Paginacion Servicios")]
    [Space]

    [SerializeField] private TMP_Text paginaActualText, TotalPaginasText, totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente, botonPaginaAnterior;
    Paginacion paginacion;

    public Color oddColor;
    public Color evenColor;
    public StockNegocioHandler stockHandler;
    public decimal GetCostoPromedioPonderado()
    {
        return CostoPromedioPonderado;
    }
    public decimal GetDescuentosUltimaFactura()
    {
        return DescuentoUnitaroUltimaFactura;
    }
    public decimal GetCostoCostoUltimaFactura()
    {
        return CostoUltimaFactura;
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so re-enabling the panel never registers
    /// the handlers twice. The form is also cleared each time the panel becomes active.
    /// </summary>
    void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        LimpiarFormulario();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    /// <summary>
    /// Only starts the request: it keeps the product id for later matching and shows
    /// PanelCargaFactura. ListarFacturas reads the results from
    /// DataManager.Instance.factrurasIngresadas.
    /// </summary>
    public void SolicitarFacturas(int id)
    {
        idProducto = id;
        PanelCargaFactura.SetActive(true);
        ApiController.Instance.ObtenerFacturasPorProductoYSucursal(DataManager.Instance.sucursalActual.id,id);
    }

    public void ListarFacturas()
    {
        LimpiarLista(facturasContent);
        // With no invoices, the cached costs drop to 0 and no rows are built.
        if (DataManager.Instance.factrurasIngresadas.Count == 0)
        {
            facturasOutText.text = "0 Facturas de Compra encontradas.";

            CostoUltimaFactura = 0;
            CostoPromedioPonderado = 0;
            ValorTotalEnStock = 0;
            DescuentoUnitaroUltimaFactura = 0;
        }
        else
        {
            // Sorting newest first lets the last-invoice lookups stop at the first invoice that
            // contains the product.
            facturasConsultadas = DataManager.Instance.factrurasIngresadas.OrderByDescending(f => f.FechaEmision).ToList();
            CostoPromedioPonderado = CalcularCostoPromedioPonderado(idProducto);
            CostoUltimaFactura = CalcularPrecioUltimaFactura(idProducto);
            DescuentoUnitaroUltimaFactura = CalcularDescuentoUltimaFactura(idProducto);

            UpdateCostoUltimaFactura();
            UpdateCostoPromedioPonderado();


            facturasOutText.text = "";
            // A fresh Paginacion is created for the new count before the first page is drawn.
            InicializarPaginacion(facturasConsultadas.Count);
            ActualizarPagina();
        }
        
    }

    /// <summary>
    /// Weighted by quantity: every line of the product in every invoice adds Cantidad ×
    /// PrecioUnitario to the cost sum and Cantidad to the unit sum. For example, 10 units at 1000
    /// and 5 at 1300 give (10000 + 6500) / 15 = 1100. With no matching lines the unit sum is 0 and
    /// the result is 0, not a division by zero.
    /// </summary>
    decimal CalcularCostoPromedioPonderado(int idProducto)
    {
        decimal totalCostos = 0;
        int totalCantidad = 0;

        foreach (var factura in facturasConsultadas)
        {
            var itemsProducto = factura.ListaItem.Items.Where(item => item.Codigo == idProducto);
            foreach (var item in itemsProducto)
            {
                totalCostos += item.Cantidad * item.PrecioUnitario;
                totalCantidad += item.Cantidad;
            }
        }

        decimal costoPromedioPonderado = totalCantidad > 0 ? totalCostos / totalCantidad : 0;

        return costoPromedioPonderado;
    }

    /// <summary>
    /// Returns the unit price of the first line for the product in the most recent invoice that has
    /// one, or 0 if no invoice contains it. Only the first matching line of that invoice counts.
    /// </summary>
    decimal CalcularPrecioUltimaFactura(int idProducto)
    {
        var ultimasFacturas = facturasConsultadas.OrderByDescending(f => f.FechaEmision);
        
        foreach (var factura in ultimasFacturas)
        {
            var item = factura.ListaItem.Items.FirstOrDefault(i => i.Codigo == idProducto);
            if (item != null)
            {
                return item.PrecioUnitario;
            }
        }

        return 0;
    }

    /// <summary>
    /// Uses the same newest-first search as CalcularPrecioUltimaFactura, but spreads the line's
    /// total discount over its units: a DescuentoTotal of 3000 on a 4-unit line gives 750 per unit.
    /// A line with Cantidad 0 would make the decimal division throw.
    /// </summary>
    decimal CalcularDescuentoUltimaFactura(int idProducto)
    {
        var ultimasFacturas = facturasConsultadas.OrderByDescending(f => f.FechaEmision);
        foreach (var factura in ultimasFacturas)
        {
            var item = factura.ListaItem.Items.FirstOrDefault(i => i.Codigo == idProducto);
            if (item != null)
            {
                decimal DsctoTotal = (decimal)item.DescuentoTotal;
                Debug.Log("Descuento Total" + DsctoTotal);
                decimal DsctoUnitario = DsctoTotal / item.Cantidad;
                Debug.Log("Descuento Unitario" + DsctoUnitario);
                return DsctoUnitario;
            }
        }
        Debug.Log("Producto no encontrado para calcular Descuento");
        return 0;
    }

    /// <summary>
    /// Multiplies the total units from stockHandler by the cached weighted average, so the result
    /// is 0 until ListarFacturas has computed that average. The result is also stored in
    /// ValorTotalEnStock.
    /// </summary>
    public decimal CalcularValorTotalStock()
    {
        int totalUnits = stockHandler.CalcularStockTotal();
        ValorTotalEnStock = totalUnits * CostoPromedioPonderado;
        return ValorTotalEnStock;
    }

    /// <summary>
    /// An empty list resets the whole form, including idProducto, instead of drawing rows.
    /// </summary>
    public void ActualizarPagina()
    {
        if (facturasConsultadas.Count == 0)
        {
            LimpiarFormulario();
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        LimpiarLista(facturasContent);

        // Row indices come from Paginacion, and the end is clamped to the list length so a partial
        // last page stops at the final invoice.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), facturasConsultadas.Count); i++)
        {
            Documento dte = facturasConsultadas[i];
            FilaFacturaProducto dl = Instantiate(filaFacturaProducto, facturasContent);
            // Row numbers are positions in the whole sorted list, not within the page, so with 50
            // per page the second page starts at 51.
            int num = i + 1;
            PopulateDatosStock(num, dl, dte);
        }

        ActualizarTextoPaginacion();
    }

    /// <summary>
    /// The row button is enabled only when the invoice has an Id to pass to SetId.
    /// </summary>
    void PopulateDatosStock(int pos, FilaFacturaProducto f, Documento d)
    {
        if (d.Id != null)
        {
            f.SetId(d.Id.Value);
            f.boton.interactable = true;
        }
        else { f.boton.interactable = false; }

        f.Numero.text = pos.ToString();
        f.NumeroFactura.text = d.NumeroDocumento.ToString();
        f.Proveedor.text = d.NombreEmisor;
        f.Fecha.text = d.FechaEmision.Value.ToString("dd-MM-yyyy"); ;

        // If the invoice has no line for the product, the price and quantity texts keep whatever
        // the row prefab holds.
        Item items = ObtenerItemPorCodigo(d, idProducto);
        if(items != null)
        {
            // es-CL with N0 groups thousands with dots and shows no decimals, so 1234567 appears
            // as 1.234.567.
            f.PrecioUnitario.text = items.PrecioUnitario.ToString("N0", new CultureInfo("es-CL"));
            f.Cantidad.text = items.Cantidad.ToString();
        }
    }

    Item ObtenerItemPorCodigo(Documento documento, int idProducto)
    {
        return documento.ListaItem.Items.FirstOrDefault(item => item.Codigo == idProducto);
    }

    void ActualizarTextoPaginacion()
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
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// Clearing the texts and then calling the Update methods leaves both fields showing a
    /// formatted 0. ValorEnStockText is not touched here.
    /// </summary>
    public void LimpiarFormulario()
    {
        facturasConsultadas = new List<Documento>();

        LimpiarLista(facturasContent);

        CostoUltimaFactura = 0;
        CostoPromedioPonderado = 0;
        ValorTotalEnStock = 0;
        DescuentoUnitaroUltimaFactura = 0;

        CostoUltimaFacturaText.text = "";
        CostoPromedioPonderadoText.text = "";
        idProducto = 0; 
        UpdateCostoUltimaFactura();
        UpdateCostoPromedioPonderado();

        LimpiarDatosPaginacion();

    }

    /// <summary>
    /// Replaces the pagination with an empty one and disables both buttons, so no page change can
    /// be requested until a new listing.
    /// </summary>
    public void LimpiarDatosPaginacion()
    {
        paginacion = new Paginacion(0, elementosPorPagina);

        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";

        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }

    /// <summary>
    /// Starts at child 1, so the container's first child is kept. Destroy only takes effect at the
    /// end of the frame, so childCount does not shrink during the loop and every later child is
    /// reached.
    /// </summary>
    public void LimpiarLista(Transform content)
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

    /// <summary>
    /// The field is writable only for this assignment and then set back to read-only, so users
    /// cannot edit the shown value.
    /// </summary>
    public void UpdateCostoUltimaFactura() 
    {
        CostoUltimaFacturaText.readOnly = false;
        CostoUltimaFacturaText.text = FormatToThousands(CostoUltimaFactura);
        CostoUltimaFacturaText.readOnly = true;
    }
    public void UpdateCostoPromedioPonderado()
    {
        CostoPromedioPonderadoText.readOnly = false;
        CostoPromedioPonderadoText.text = FormatToThousands(CostoPromedioPonderado);
        CostoPromedioPonderadoText.readOnly = true;
    }
    public void UpdateValorTotalStock() 
    {
        ValorEnStockText.readOnly = false;
        ValorEnStockText.text = FormatToThousands(CalcularValorTotalStock());
        ValorEnStockText.readOnly = true;
    }

    /// <summary>
    /// No decimals and Chilean digit grouping, the same format used for row prices.
    /// </summary>
    string FormatToThousands(decimal value)
    {
        return value.ToString("N0", new CultureInfo("es-CL")); 
    }
}
