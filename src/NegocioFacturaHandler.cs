/*
 * Lets the user set prices for each item of the purchase document in
 * DataManager.Instance.documentoConsultado. PopulateItemList reads the items and asks
 * ApiController for the latest deals of their products in the current branch; NegociosRecibidos
 * then builds one FilaNegocioFactura row per item on the current page. FilasUI holds only the rows
 * of the page on screen, so the Apply*ToAll methods and the final validation act on that page
 * alone. CargarPreciosDeFacturaDeCompra turns those rows into NegocioFacturaCargaViewModel entries
 * and sends them once every row has a nonzero final price that is not below its total cost.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NegocioFacturaHandler : MonoBehaviour
{
    private Documento facturaConsultada = new Documento();

    [Header("Porcentajes")]
    [Space]
    public TMP_InputField flete_porcentaje_Input;
    public TMP_InputField credito_porcentaje_Input;
    public TMP_InputField leyRep_porcentaje_Input;
    public TMP_InputField margen_porcentaje_Input;
    public TMP_InputField variacion_porcentaje_Input;

    [Header("Valores")]
    [Space]
    [SerializeField] private Campo Flete_field;
    [SerializeField] private Campo LeyRep_field;

    [SerializeField] private TMP_Text Output_Text;
    [SerializeField] private TMP_Text NumeroDocumento_Text;
    [SerializeField] private TMP_Text EmisorDocumento_Text;
    public FilaNegocioFactura filaNegocio;


    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    /// <summary>
    /// Rows per page, 50 unless set in the inspector.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;
    /// <summary>
    /// Rows instantiated for the current page; cleared and refilled by ActualizarPagina.
    /// </summary>
    private List<FilaNegocioFactura> FilasUI = new List<FilaNegocioFactura>();
    private Paginacion paginacion;
    public Transform ItemsTransform;
    private List<Item> itemsEnFactura = new List<Item>();
    /// <summary>
    /// Rebuilt from the rows by every validation.
    /// </summary>
    private List<NegocioFacturaCargaViewModel> CargaDePrecios = new List<NegocioFacturaCargaViewModel>();
    /// <summary>
    /// Kept across calls; SolicitarNegocios sets its branch and appends product ids to it.
    /// </summary>
    private NegociosPorSucursalYProductosViewModel NegociosAConsultar = new NegociosPorSucursalYProductosViewModel();

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    private string warning;
    public GameEventSO OffCargaScreen;
    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;
    public TabNavigation navigation;

    /// <summary>
    /// Paging listeners are paired with OnDisable so that re-enabling does not add them twice.
    /// </summary>
    void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }
    void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    /// <summary>
    /// Shows the document number and issuer, then requests deals. The page itself is built later by
    /// NegociosRecibidos. A document with no items only logs an error, so no request is sent and no
    /// rows appear.
    /// </summary>
    public void PopulateItemList()
    {
        itemsEnFactura = DataManager.Instance.documentoConsultado.ListaItem.Items;
        NumeroDocumento_Text.text = DataManager.Instance.documentoConsultado.NumeroDocumento.ToString();
        EmisorDocumento_Text.text = (DataManager.Instance.documentoConsultado.NombreEmisor).ToString();

        CargaDePrecios = new List<NegocioFacturaCargaViewModel>();

        if (itemsEnFactura.Count > 0)
        {
            SolicitarNegocios();
        }
        else
        {
            Debug.LogError("factura con items vacia");
        }
    }
    /// <summary>
    /// Uses the current branch and each item's code, cast to int, as the product ids to query.
    /// </summary>
    public void SolicitarNegocios()
    {
        NegociosAConsultar.IdSucursal = DataManager.Instance.sucursalActual.id;
        foreach (Item item in itemsEnFactura)
        {
            NegociosAConsultar.IdProductos.Add((int)item.Codigo);
        }
        ApiController.Instance.ObtenerUltimosNegocios(NegociosAConsultar);
    }

    /// <summary>
    /// Must run after the deals response so that the prices read by PopularDatosItem from
    /// DataManager are current; it restarts paging at page 1 for the item count.
    /// </summary>
    public void NegociosRecibidos()
    {
        InicializarPaginacion(itemsEnFactura.Count);
        ActualizarPagina();

    }
    /// <summary>
    /// Destroys the previous rows, enables each paging button unless the page is at that end, and
    /// instantiates one row per item in the page range.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarLista(ItemsTransform);
        // Deshabilitar los botones si es necesario
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina(); // Deshabilitar "Anterior" si es la primera página
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina(); // Deshabilitar "Siguiente" si es la última página

        FilasUI.Clear();

        // Mathf.Min keeps the loop inside the item list even if the end index from paginacion goes
        // past it.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), itemsEnFactura.Count); i++)
        {
            Item datosItem = itemsEnFactura[i];
            FilaNegocioFactura fila = Instantiate(filaNegocio, ItemsTransform);
            // The displayed number is the item's index in the whole list plus one, not its
            // position on the page.
            int index = i + 1; // Para que el primero en la lista numerica es 1 y no 0
            PopularDatosItem(fila, datosItem, index);
            // Handler gives the row a reference back to this object; navigation is then added to
            // the row.
            fila.Handler = this;
            fila.AgregarNavegacion();
            FilasUI.Add(fila);
        }
        ActualizarTextoPaginacion();
    }
    /// <summary>
    /// Keeps child 0 and destroys the rest. Unity defers Destroy to the end of the frame, so
    /// childCount does not shrink during the loop and every later child is visited.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Transform secondChild = content.GetChild(i);
                Destroy(secondChild.gameObject);
            }
        }
    }
    /// <summary>
    /// Codigo.Value throws if the item has no code. The id serves as the row id, the product id and
    /// the key for DataManager's current final price and previous net cost.
    /// </summary>
    private void PopularDatosItem(FilaNegocioFactura f, Item i, int index)
    {
        int id = i.Codigo.Value;
        f.SetId(id);
        f.idProducto = id;
        f.Number_Text.text = index.ToString();
        f.SetCodigoInterno(i.CodigoInterno);
        f.SetDescripcion(i.Descripcion);
        f.SetPrecioUnitario(i.PrecioUnitario);
        f.MostrarPrecioFinalActual(DataManager.Instance.ObtenerPrecioFinal(id));
        f.MostrarPrecioUnitarioAnterior(DataManager.Instance.ObtenerCostoFacturaNeto(id));

    }
    /// <summary>
    /// Also shows the total item count.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1); // Inicializa la paginación
        totalElementosText.text = total.ToString(); // Actualiza el texto con el total de elementos
    }
    /// <summary>
    /// Moves the page and redraws it; the redraw refreshes the button states and page labels.
    /// </summary>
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
    //funcion appllyToAll

    public void ApplyFleteToAll()
    {
        //parte porcentaje
        float flete = 0; // Valor por defecto
        // Percentage and amount are applied independently, each only if its text parses as a
        // number in the current culture with NumberStyles.Any. A field that fails to parse leaves
        // the rows unchanged. The float is then converted to decimal for each row.
        if (float.TryParse(flete_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out flete))
        {

            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetFletePorcentaje((decimal)flete);
            }
        }
        //FIN PARTE PORCENTAJE
        //parte monto
        float fleteMonto = 0; // Valor por defecto
        string fleteValue = Flete_field.GetValue();
        if (float.TryParse(fleteValue, NumberStyles.Any, CultureInfo.CurrentCulture, out fleteMonto))
        {

            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetFleteValor((decimal)fleteMonto);
            }
        }
        //FIN PARTE MONTO
    }
    /// <summary>
    /// Same flow as ApplyFleteToAll, for the ley rep percentage and amount.
    /// </summary>
    public void ApplyLeyRepToAll()
    {
        //parte porcentaje
        float leyRep = 0; // Valor por defecto
        if (float.TryParse(leyRep_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out leyRep))
        {

            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetLeyRepPorcentaje((decimal)leyRep);
            }
        }
        //FIN PARTE PORCENTAJE
        //parte monto
        float leyRepMonto = 0; // Valor por defecto
        string leyRepValue = LeyRep_field.GetValue();
        if (float.TryParse(leyRepValue, NumberStyles.Any, CultureInfo.CurrentCulture, out leyRepMonto))
        {

            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetLeyRepValor((decimal)leyRepMonto);
            }
        }
        //FIN PARTE MONTO
    }
    /// <summary>
    /// Applies only a percentage, since credit has no amount field here.
    /// </summary>
    public void ApplyCreditoToAll()
    {
        //parte porcentaje
        float credito = 0; // Valor por defecto
        if (float.TryParse(credito_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out credito))
        {
            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetCreditoPorcentaje((decimal)credito);
            }
        }
        //FIN PARTE PORCENTAJE

    }
    /// <summary>
    /// Writes the margin into each row's input as text in "N2" format with the es-CL culture (12.5
    /// becomes "12,50"), then asks the row to recalculate its values from it.
    /// </summary>
    public void ApplyMargenToAll()
    {
        //parte porcentaje
        float margen = 0; // Valor por defecto
        if (float.TryParse(margen_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out margen))
        {
            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.margen_Input.text = margen
            .ToString("N2", new CultureInfo("es-CL"));
                f.AutoCalcularValor();

            }
        }
        //FIN PARTE PORCENTAJE
    }
    /// <summary>
    /// Each visible row copies its suggested price into its final price.
    /// </summary>
    public void CargarSugeridoComoPrecioFinalEnTodos()
    {
        foreach (FilaNegocioFactura f in FilasUI)
        {
            f.CargarSugeridoComoPrecioFinal();
        }
    }
    /// <summary>
    /// Same parse-and-apply flow as the other percentages, for variation.
    /// </summary>
    public void ApplyVariacionToAll()
    {
        //parte porcentaje
        float variacion = 0; // Valor por defecto
        if (float.TryParse(variacion_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out variacion))
        {
            foreach (FilaNegocioFactura f in FilasUI)
            {
                f.SetVariacionPorcentaje((decimal)variacion);
            }
        }
        //FIN PARTE PORCENTAJE
    }

    /// <summary>
    /// Same removal as LimpiarLista applied to ItemsTransform, keeping child 0.
    /// </summary>
    public void LimpiarListaItems()
    {
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Transform secondChild = ItemsTransform.GetChild(i);
                Destroy(secondChild.gameObject); // Destruye el segundo hijo y todos sus hijos
            }
        }
    }

    /// <summary>
    /// On failure the warning is shown in the modal and the loading screen is turned off; on
    /// success the list built by validation is sent.
    /// </summary>
    public void CargarPreciosDeFacturaDeCompra()
    {
        if (ValidadCargaNegocio())
        {
            ApiController.Instance.CargarNegocioFactura(CargaDePrecios);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1); //quita coma
            warning += ".";
            Modal.Raise(warning);
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Clears CargaDePrecios first so that a retry does not add duplicate entries, then builds one
    /// entry per visible row. It stops at the first row whose final price is zero or below its
    /// total cost; entries already added stay in the list but are not sent, since false is
    /// returned. Example: cost 1000 and price 900 is rejected.
    /// </summary>
    public bool ValidadCargaNegocio()
    {
        bool valido = true;
        warning = "Revisar los siguientes valores : ";

        CargaDePrecios.Clear();

        foreach (FilaNegocioFactura f in FilasUI)
        {
            NegocioFacturaCargaViewModel carga = new NegocioFacturaCargaViewModel();
            carga.IdProducto = f.idProducto;
            carga.IdSucursal = DataManager.Instance.sucursalActual.id;
            carga.Flete = (decimal) f.GetFleteValor();
            carga.FletePorcentaje = (float) f.GetFletePorcentaje();
            carga.LeyRep = (decimal) f.GetLeyRepValor();
            carga.LeyRepPorcentaje = (float) f.GetLeyRepPorcentaje();
            carga.CreditoPorcentaje = (float) f.GetCreditoPorcentaje();

            carga.CostoFacturaNeto = f.GetPrecioUnitario();
            carga.CostoTotal = (decimal) f.GetCostoTotal();

            carga.VariacionPorcentaje = (float) f.GetVariacionPorcentaje();

            // The zero check comes first so that a zero price gets its own message rather than the
            // cost message.
            if(f.GetPrecioFinal()== decimal.Zero){
                warning += " el precio de " + f.codigoInterno +" no puede ser 0. ";
                valido = false;
                return valido;
            }
            
            if(f.GetPrecioFinal() < f.GetCostoTotal()){
                warning += " el precio final de" + f.codigoInterno +" no puede ser menor a su costo total. ";
                valido = false;
                return valido;
            }

            carga.PrecioFinal = (decimal) f.GetPrecioFinal();
            carga.Iva = (decimal)f.GetIVA();
            carga.Neto = (decimal)f.GetNeto();
            CargaDePrecios.Add(carga);
        }

        return valido;
    }
}
