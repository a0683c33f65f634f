/*
 * Shows the detail of one product chosen by id. PopularDatos clears the earlier texts and stock
 * rows, copies the product's fields into labels with placeholders for missing values, and asks
 * ApiController for the latest stock while a loading panel shows. ListarStock then builds one row
 * per stock entry from DataManager.stockConsultado, with alternating colours, and fills the branch
 * and global totals. productoActual is the state Agregar and PopulateStock read, so PopularDatos
 * has to run first.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaDettalleProducto : MonoBehaviour
{
    [Header("Textos Detalle")][Space]
    [SerializeField] private TMP_Text CodigoInternoText;
    [SerializeField] private TMP_Text CodigoProveedorText;
    [SerializeField] private TMP_Text CodigoFabricanteText;
    [SerializeField] private TMP_Text NombreText;
    [SerializeField] private TMP_Text MedidaText;
    [SerializeField] private TMP_Text MarcaText;
    [SerializeField] private TMP_Text DescripccionText;
    [SerializeField] private TMP_Text CategoriaText;
    [SerializeField] private TMP_Text SubcategoriaText;
    [SerializeField] private TMP_Text OEM_1Text;
    [SerializeField] private TMP_Text OEM_2Text;
    [SerializeField] private TMP_Text OEM_3Text;
    [SerializeField] private TMP_Text OEM_4Text;
    [SerializeField] private TMP_Text OEM_5Text;
    [SerializeField] private TMP_Text NParte_1Text;
    [SerializeField] private TMP_Text NParte_2Text;
    [SerializeField] private TMP_Text NParte_3Text;
    [SerializeField] private TMP_Text NParte_4Text;
    [SerializeField] private TMP_Text NParte_5Text;
    [SerializeField] private TMP_Text PrecioText;
    [SerializeField] private TMP_Text StockSucursalText;
    [SerializeField] private TMP_Text StockGlobalText;
    /// <summary>
    /// Every label LimpiarDatos blanks before a new product is shown.
    /// </summary>
    public TMP_Text[] textos;
    [Header("Stock")][Space]
    public GameObject PanelCargaStock;
    public Transform StockContent;
    public FilaStock filaStockProducto;
    private ProductoResultado productoActual = new ProductoResultado();
    [SerializeField] private TMP_Text StockOutText;
    public Color oddColor; // Color para filas impares
    public Color evenColor; // Color para filas pares

    /// <summary>
    /// Raised with the product id and its stock location id.
    /// </summary>
    [SerializeField] private GameEventIntIntSO AgregarProductoACarro;
    public GameEventStringSO Modal;


    private void LimpiarDatos(){
        foreach(TMP_Text texto in textos){
            texto.text = "";
        }
    }

    /// <summary>
    /// Clearing comes first so the previous product's values and rows do not show while the new
    /// stock loads.
    /// </summary>
    public void PopularDatos(int id){
        LimpiarDatos();
        LimpiarLista(StockContent);

        productoActual = DataManager.Instance.ObtenerProductoResultadoPorId(id);
        this.PopulateProductoData();
        SolicitarStock(id);
    }

    private void PopulateProductoData()
    {
        // Null or empty strings show NO INGRESADO.
        CodigoInternoText.text = string.IsNullOrEmpty(productoActual.CodigoInterno) ? "NO INGRESADO" : productoActual.CodigoInterno;
        CodigoProveedorText.text = string.IsNullOrEmpty(productoActual.CodigoProveedor) ? "NO INGRESADO" : productoActual.CodigoProveedor;
        CodigoFabricanteText.text = string.IsNullOrEmpty(productoActual.CodigoReferencia) ? "NO INGRESADO" : productoActual.CodigoReferencia;
        NombreText.text = string.IsNullOrEmpty(productoActual.NombreCorto) ? "NO INGRESADO" : productoActual.NombreCorto;
        MedidaText.text = string.IsNullOrEmpty(productoActual.Medida) ? "NO INGRESADO" : productoActual.Medida;
        DescripccionText.text = string.IsNullOrEmpty(productoActual.DescripcionProducto) ? "NO INGRESADO" : productoActual.DescripcionProducto;
        // The category comes from IdCategoria and the subcategory from IdSubcategoria; without
        // one, it shows NO INGRESADO.
        CategoriaText.text = productoActual.IdCategoria.HasValue ? DataManager.Instance.GetCategoria(productoActual.IdCategoria.Value) : "NO INGRESADO";
        SubcategoriaText.text = productoActual.IdSubcategoria.HasValue ? DataManager.Instance.GetNombreSubcategoriaById(productoActual.IdSubcategoria.Value) : "NO INGRESADO";
        // The brand name is looked up by IdMarca, as category and subcategory are.
        MarcaText.text = productoActual.IdMarca.HasValue ? DataManager.Instance.GetMarca(productoActual.IdMarca.Value) : "NO INGRESADO";

        // N0 with es-ES groups thousands with dots, so 1234567 shows as "1.234.567"; a price of
        // exactly 0 shows NO INGRESADO.
        PrecioText.text = productoActual.Precio != 0 ? productoActual.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES")) : "NO INGRESADO";
        
        Debug.Log("Clear Stock");
        // The totals stay "-" until ListarStock calls PopulateStock.
        StockSucursalText.text = "-";
        StockGlobalText.text = "-";

        CargarOEMsYPartes();
    }

    /// <summary>
    /// There are exactly five slots per list: entries past the fifth are not shown, and empty slots
    /// show "---".
    /// </summary>
    private void CargarOEMsYPartes()
    {
        // Definir los textos de OEM y Partes en un array para evitar la repetición
        TMP_Text[] oemTexts = { OEM_1Text, OEM_2Text, OEM_3Text, OEM_4Text, OEM_5Text };
        TMP_Text[] parteTexts = { NParte_1Text, NParte_2Text, NParte_3Text, NParte_4Text, NParte_5Text };

        // Cargar OEMs
        for (int i = 0; i < oemTexts.Length; i++)
        {
            // Verificar que el valor de Oems no sea nulo antes de acceder a él
            if (productoActual.Oems != null && i < productoActual.Oems.Count && !string.IsNullOrEmpty(productoActual.Oems[i]))
            {
                oemTexts[i].text = productoActual.Oems[i];
            }
            else
            {
                oemTexts[i].text = "---"; // Mostrar "---" si es nulo o no está en la lista
            }
        }

        // Cargar Números de Parte
        for (int i = 0; i < parteTexts.Length; i++)
        {
            // Verificar que el valor de NumerosParte no sea nulo antes de acceder a él
            if (productoActual.NumerosParte != null && i < productoActual.NumerosParte.Count && !string.IsNullOrEmpty(productoActual.NumerosParte[i]))
            {
                parteTexts[i].text = productoActual.NumerosParte[i];
            }
            else
            {
                parteTexts[i].text = "---"; // Mostrar "---" si es nulo o no está en la lista
            }
        }
    }

    public void Agregar(){
        // The product must have been loaded by PopularDatos.
        if(productoActual != null){
            // A product with no stock at the branch has no IdUbicacionStock, and is refused as
            // its row refuses it.
            if (productoActual.TotalStock > 0)
            {
                AgregarProductoACarro.Raise(productoActual.Id, productoActual.IdUbicacionStock.Value);
            }
            else
            {
                Modal.Raise("Stock Insuficiente");
            }
        }
    }

    public void PopulateStock(){
        // Branch stock is read for the current branch; the global figure is the total over all
        // stock entries for the product.
        StockSucursalText.text = DataManager.Instance.ObtenerStockSucursalPorIdDeProducto(productoActual.Id, DataManager.Instance.sucursalActual.id).Cantidad.ToString();
        StockGlobalText.text = DataManager.Instance.ObtenerCantidadTotalPorIdProducto(productoActual.Id).ToString();
    }

    public void SolicitarStock(int id){
        PanelCargaStock.SetActive(true);
        ApiController.Instance.ObtenerUltimoStockPorProducto(id);
    }

    public void ListarStock(){
        LimpiarLista(StockContent);
        
        // This filtered list sets both the empty message and the row numbering.
        List<Stock> lista = DataManager.Instance.stockConsultado.Where(s => s.IdSucursal != 19 ).ToList();
        

        // With no rows the totals are not filled and keep "-".
        if(lista.Count == 0){
            StockOutText.text = "0 Stocks encontrados.";
            return;
        }else{
            StockOutText.text = "";
        }
        Debug.Log("Listar Stock");
        for (int i = 0; i < lista.Count; i++)
        {
            
            Stock stock = lista[i];

            FilaStock f = Instantiate(filaStockProducto, StockContent);

            // Rows are numbered from 1 while i starts at 0.
            int numero =  i + 1;
            PopulateDatosStock(numero, f, stock);

            // Cambiar color de fondo a filas alternas
            if (i % 2 == 0)
            {
                f.Background.color = evenColor; // Color para filas pares
            }
            else
            {
                f.Background.color = oddColor;  // Color para filas impares
            }
        }

        PopulateStock();
    }

    /// <summary>
    /// Keeps the first child and destroys the rest. Destroy only acts at the end of the frame, so
    /// childCount and the indices stay fixed during the loop.
    /// </summary>
    public void LimpiarLista(Transform content){
        
        if(content.childCount > 1){
            for (int i = 1; i < content.childCount; i++)
            {
                Transform hijo = content.GetChild(i);
                Destroy(hijo.gameObject);
            }
        }
    }

    private void PopulateDatosStock(int pos, FilaStock f, Stock s){
        f.SetId(s.Id);
        f.Numero.text = pos.ToString();
        f.Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(s.IdSucursal);
        // The location lookup result is turned into text with ToString.
        f.NombreUbicacion.text = DataManager.Instance.ObtenerNombreUbicacionPorId(s.IdUbicacionStock).ToString();
        f.Cantidad.text = s.Cantidad.ToString();
        f.CantidadCritica.text = s.StockCritico.ToString();
        
        // Rows in this view are only for reading.
        f.DesabiltiarEdicion();
    }
}
