/*
 * Shows one document in detail: header, emitter and receiver data, totals, and a paged table of
 * its items. SolicitarDocumento only starts an ApiController request. PopulateDocumentoRecibido
 * then reads DataManager.Instance.documentoConsultado into DocumentoActual, shows or hides the
 * payment-receipt print object, fills every text and ends in ListarItems. ListarItems builds a
 * fresh Paginacion over the item list, and ActualizarPagina spawns FilaItemDocumento rows for the
 * current page under ColumnTransform; the paging buttons move that shared Paginacion and redraw.
 * Private maps at the end turn numeric document, tax and payment codes into Spanish labels, with
 * "-" for unknown codes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class DocumentoViewer : MonoBehaviour
{

    [Header("Textos Documento")]
    [Space]
    [SerializeField] private TMP_Text TipoDocumento_Text;
    [SerializeField] private TMP_Text NumeroDocumento_Text;
    [SerializeField] private TMP_Text Fecha_Text;
    [SerializeField] private TMP_Text TipoAfecto_Text;
    [SerializeField] private TMP_Text TipoPago_Text;
    [SerializeField] private TMP_Text Comentario_Text;


    [Header("Textos Emisor")]
    [Space]
    [SerializeField] private TMP_Text RutEmisorText;
    [SerializeField] private TMP_Text RazonSocialEmisorText;
    [SerializeField] private TMP_Text GiroEmisorText;
    [SerializeField] private TMP_Text VendedorText;
    [SerializeField] private TMP_Text DireccionEmisorText;
    [SerializeField] private TMP_Text ComunaEmisorText;
    [SerializeField] private TMP_Text CiudadEmisorText;
    [SerializeField] private TMP_Text TelefonoEmisorText;
    [SerializeField] private TMP_Text EmailEmisorText;

    [Header("Textos Receptor")]
    [Space]
    [SerializeField] private TMP_Text RutReceptorText;
    [SerializeField] private TMP_Text RazonSocialReceptorText;
    [SerializeField] private TMP_Text GiroReceptorText;
    [SerializeField] private TMP_Text DireccionReceptorText;
    [SerializeField] private TMP_Text ComunaReceptorText;
    [SerializeField] private TMP_Text CiudadReceptorText;
    [SerializeField] private TMP_Text TelefonoReceptorText;
    [SerializeField] private TMP_Text EmailReceptorText;

    [Header("Textos Receptor")]
    [Space]
    [SerializeField] private TMP_Text Total_Text;
    [SerializeField] private TMP_Text TotalDescuentos_Text;
    [SerializeField] private TMP_Text TotalIVA_Text;
    [SerializeField] private TMP_Text Neto_Text;

    [Header("Paginación")]
    [SerializeField] private int elementosPorPagina = 50;
    [SerializeField] private TMP_Text paginaActualText;       // Texto que muestra la página actual
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;     // Texto que muestra el total de elementos
    [SerializeField] private Button botonPaginaSiguiente;      // Botón para ir a la página siguiente
    [SerializeField] private Button botonPaginaAnterior;

    private AltaOModificacionDocumentoViewModel documento = new AltaOModificacionDocumentoViewModel();
    /// <summary>
    /// Starts as an empty Documento so the field is never null before data arrives.
    /// PopulateDocumentoRecibido replaces it with the DataManager reference.
    /// </summary>
    private Documento DocumentoActual = new Documento();
    private Empresa EmpresaConsultada = new Empresa();
    private Persona ParticularConsultado = new Persona();

    

    public FilaItemDocumento filaItem;
    public Transform ColumnTransform;

    

    public Color oddColor;
    public Color evenColor;


    /// <summary>
    /// Null until a document with at least one item is listed, and replaced for each listed
    /// document.
    /// </summary>
    private Paginacion paginacion;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    private string warning;

    public GameObject ImprimirComprbantePago;


    private void OnEnable()
    {
        
        // Paired with the removals in OnDisable, so enabling the viewer again does not add
        // duplicate handlers.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void SiguientePagina()
    {
        // Needs paginacion to have been built by ListarItems for a non-empty item list.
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
        // A new object per document, so the page position of a previously shown document is not
        // carried over.
        paginacion = new Paginacion(total, elementosPorPagina, 1);

        totalElementosText.text = total.ToString();
    }

    public void LimpiarLista()
    {
        LimpiarLista(ColumnTransform);
    }

    public void LimpiarLista(Transform content)
    {

        // Keeps child 0 of the container. Destroy is deferred to the end of the frame, so indexing
        // by childCount still reaches every later child.
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Transform child = content.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void SolicitarDocumento(int id)
    {
        // Only starts the request; the panel is filled when PopulateDocumentoRecibido runs.
        ApiController.Instance.ObtenerDocumentoConListaItems(id);
    }

    public void PopulateDocumentoRecibido()
    {
        DocumentoActual = DataManager.Instance.documentoConsultado;

        // Codes 1 and 2 (Factura and Boleta in ParsearIdTipoDocumento) show the print object, and
        // every other code hides it, so the previous document's setting does not linger.
        if(DocumentoActual.IdTipoDocumento == 1 || DocumentoActual.IdTipoDocumento == 2)
        {
            ImprimirComprbantePago.SetActive(true);
        }
        else
        {
            ImprimirComprbantePago.SetActive(false);   
        }

        PopulateDocumento();
    }


    private void PopulateDocumento()
    {
        NumeroDocumento_Text.text = DocumentoActual.NumeroDocumento.ToString();
        TipoDocumento_Text.text = ParsearIdTipoDocumento(DocumentoActual.IdTipoDocumento);
        // A missing emission date shows "Sin fecha"; a present one uses year-month-day.
        Fecha_Text.text = DocumentoActual.FechaEmision.HasValue ? DocumentoActual.FechaEmision.Value.ToString("yyyy-MM-dd") : "Sin fecha";
        // "N0" with es-ES gives no decimals and '.' as the thousands separator, e.g. 1234567
        // becomes "1.234.567".
        Total_Text.text = DocumentoActual.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
        TotalIVA_Text.text = DocumentoActual.Iva.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
        Neto_Text.text = DocumentoActual.Neto.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
        // An unset code shows "No Ingresado", while a set but unknown code shows "-" from the
        // parser.
        TipoAfecto_Text.text = DocumentoActual.IdTipoAfecto.HasValue ? ParsearIdTipoAfecto(DocumentoActual.IdTipoAfecto.Value) : "No Ingresado";
        TipoPago_Text.text = DocumentoActual.IdTipoPago.HasValue ? ParsearIdTipoPago(DocumentoActual.IdTipoPago.Value) : "No Ingresado";


        // Datos del Documento
        RutEmisorText.text = DocumentoActual.RutEmisor ?? "No Ingresado";
        // Only null strings fall back to "No Ingresado"; an empty string is shown as-is.
        RazonSocialEmisorText.text = DocumentoActual.NombreEmisor ?? "No Ingresado";
        RutReceptorText.text = DocumentoActual.RutReceptor ?? "No Ingresado";
        RazonSocialReceptorText.text = DocumentoActual.NombreReceptor ?? "No Ingresado";
        GiroEmisorText.text = DocumentoActual.GiroEmisor ?? "No Ingresado";
        GiroReceptorText.text = DocumentoActual.GiroReceptor ?? "No Ingresado";
        ComunaEmisorText.text = DocumentoActual.ComunaEmisor ?? "No Ingresado";
        ComunaReceptorText.text = DocumentoActual.ComunaReceptor ?? "No Ingresado";
        CiudadEmisorText.text = DocumentoActual.CiudadEmisor ?? "No Ingresado";
        CiudadReceptorText.text = DocumentoActual.CiudadReceptor ?? "No Ingresado";
        DireccionEmisorText.text = DocumentoActual.DireccionEmisor ?? "No Ingresado";
        DireccionReceptorText.text = DocumentoActual.DireccionReceptor ?? "No Ingresado";
        EmailEmisorText.text = DocumentoActual.EmailEmisor ?? "No Ingresado";
        EmailReceptorText.text = DocumentoActual.EmailReceptor ?? "No Ingresado";
        TelefonoEmisorText.text = DocumentoActual.TelefonoEmisor ?? "No Ingresado";
        TelefonoReceptorText.text = DocumentoActual.TelefonoReceptor ?? "No Ingresado";
        VendedorText.text = DocumentoActual.NombreVendedor ?? "No Ingresado";
        // ListaItem must be non-null here; only Comentario has a fallback.
        Comentario_Text.text = DocumentoActual.ListaItem.Comentario ?? "No Ingresado";
        // A null TotalDescuentos is shown as 0.
        decimal totalDescuentosValido = DocumentoActual.TotalDescuentos.HasValue ? DocumentoActual.TotalDescuentos.Value : 0;
        TotalDescuentos_Text.text = (totalDescuentosValido).ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        ListarItems();
    }

    /// <summary>
    /// Needs ListaItem.Items to be non-null. An empty list resets the paging texts to "0" and
    /// disables both paging buttons without building a Paginacion.
    /// </summary>
    public void ListarItems(){

        LimpiarLista();

        // An empty item list resets the paging texts and disables the paging buttons.
        if (DocumentoActual.ListaItem.Items.Count == 0)
        {
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
        }
        else
        {
            InicializarPaginacion(DocumentoActual.ListaItem.Items.Count);

            ActualizarPagina();
        }
    }

    public void ActualizarPagina(){

        LimpiarLista();

        // Nothing is drawn for an empty list; ListarItems has already set the texts and buttons
        // for that case.
        if (DocumentoActual.ListaItem.Items.Count == 0)
        {
        }
        else{

            // The first page disables previous and the last page disables next, so a single page
            // disables both.
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

            int indiceInicio = paginacion.ObtenerIndiceInicio();
            int indiceFinal = paginacion.ObtenerIndiceFinal();

            // The loop treats ObtenerIndiceFinal as exclusive.
            for (int i = indiceInicio; i < indiceFinal; i++)
            {
                Item item = DocumentoActual.ListaItem.Items[i];

                FilaItemDocumento _item = Instantiate(filaItem, ColumnTransform);

                int pos = i + 1;

                PopulateItem(pos, _item, item);

                // Alternation follows the absolute item index: with 50 per page, page 2 starts at
                // i = 50 and its first row gets evenColor.
                if (i % 2 == 0)
                {
                    _item.Background.color = evenColor;
                }
                else
                {
                    _item.Background.color = oddColor;
                }
            }

            ActualizarTextoPaginacion();
        }
        
    }

    /// <summary>
    /// Shows the stored ValorTotal and DescuentoTotal without recomputing them; CalcularValorItem
    /// is what derives those values.
    /// </summary>
    private void PopulateItem(int pos, FilaItemDocumento f, Item i) {

        f.CodInterno.text = i.CodigoInterno;
        f.Descripcion.text = i.Descripcion;
        f.PrecioUnitario.text = (i.PrecioUnitario).ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.cantidad.text = i.Cantidad.ToString();
        f.Valor.text = (i.ValorTotal).ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        // A null unit discount or total discount is shown as 0.
        decimal descuento = i.DescuentoUnitario.GetValueOrDefault();
        decimal descuentoTotal = i.DescuentoTotal.GetValueOrDefault();

        f.Descuento.text = (descuento).ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.DescuentoTotal.text = (descuentoTotal).ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        // Item type codes 1, 2 and 3 become one-letter labels, and any other code shows "-".
        if(i.IdTipoItem == 1){
            f.Tipo.text = "P";
        }else if (i.IdTipoItem == 2){
            f.Tipo.text = "S";
        }else if (i.IdTipoItem == 3){
            f.Tipo.text = "E";
        }else{
            f.Tipo.text = "-";
        }
       

    }

    /// <summary>
    /// Overwrites the emitter texts with DataManager.Instance.CasaMatriz. It has no fallback text,
    /// so direccion and contacto must be non-null, and VendedorText is left as it was.
    /// </summary>
    public void PopulateEmisor(){

        Empresa e = DataManager.Instance.CasaMatriz;

        RutEmisorText.text = e.rut_empresa;
        RazonSocialEmisorText.text = e.razon_social;
        GiroEmisorText.text = e.giro;
        DireccionEmisorText.text = e.direccion.direccion;
        ComunaEmisorText.text = e.direccion.comuna;
        CiudadEmisorText.text = e.direccion.ciudad;
        TelefonoEmisorText.text = e.contacto.telefono_principal;
        EmailEmisorText.text = e.contacto.email;
    }

    /// <summary>
    /// Changes the given item in place. With a unit price of 1000, a unit discount of 100 and a
    /// quantity of 3, DescuentoTotal becomes 300 and ValorTotal becomes (1000 - 100) * 3 = 2700; a
    /// null unit discount counts as 0.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        decimal valorTotal = (item.PrecioUnitario - item.DescuentoUnitario.GetValueOrDefault());
        item.DescuentoTotal = item.DescuentoUnitario.GetValueOrDefault() * item.Cantidad;
        item.ValorTotal = (valorTotal) * item.Cantidad;
    }

    private string ParsearIdTipoDocumento(int idTipoDocumento)
    {
        // Codes 1 to 8 map to document type names, and any other code maps to "-".
        return idTipoDocumento switch
        {
            1 => "Factura",
            2 => "Boleta",
            3 => "Guía de despacho",
            4 => "Cotización",
            5 => "Voucher",
            6 => "Comprobante de pago",
            7 => "Factura de Compra",
            8 => "Factura de Compra Ingresada",
            _ => "-",
        };
    }

    private string ParsearIdTipoAfecto(int idTipoAfecto)
    {
        // Tax treatment labels; codes other than 1 to 4 map to "-".
        return idTipoAfecto switch
        {
            1 => "Afecto",
            2 => "Exento",
            3 => "Mixto",
            4 => "No Gravado",
            _ => "-"
        };
    }

    private string ParsearIdTipoPago(int idTipoPago)
    {
        // Payment method labels; codes other than 1 to 6 map to "-".
        return idTipoPago switch
        {
            1 => "Efectivo",
            2 => "Tarjeta de Crédito",
            3 => "Tarjeta de Débito",
            4 => "Transferencia Bancaria",
            5 => "Cheque",
            6 => "Cuenta Corriente",
            _ => "-"
        };
    }
}
