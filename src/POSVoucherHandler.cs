/*
 * Shows sales documents (vouchers) from DataManager as paged rows under ColumnTransform, filters
 * them by name, document number and RUT, and loads one chosen document into the header texts and
 * the POS item list. SolicitarVouchersDia raises the loading event and requests the current
 * branch's documents from ApiController. ActualizarListaVoucher takes
 * DataManager.Instance.documentos as the working list and hands it to ListarVoucher, which builds
 * a fresh Paginacion and draws the first page. The paging buttons only move that pager and redraw.
 * The pager is created only in InicializarPaginacion, so paging and ActualizarPagina need an
 * earlier ListarVoucher on a non-empty list.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Linq;
using System.Globalization;

public class POSVoucherHandler : MonoBehaviour 
{
    [SerializeField] private TMP_Text TituloText;
    public GameEventSO OnCargaScreen;

    [Header("Textos Documento")]
    [Space]
    [SerializeField] private TMP_Text NumeroDocumentoText;

    [Header("Campos Receptor")]
    [Space]
    [SerializeField] private TMP_Text Rut_Text;
    [SerializeField] private TMP_Text NombreCliente_Text;

    [Header("Paginacion Voucher")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Page size handed to every new Paginacion, so one page holds up to 50 rows.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;
    private Paginacion paginacion;
    public FilaVoucher filaVoucher;
    public Transform ColumnTransform;
    public PosHandler POS;
    public Color oddColor;
    public Color evenColor;

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;
    /// <summary>
    /// List being paged and drawn; assigning the DataManager list here shares the same list object
    /// rather than copying it.
    /// </summary>
    private List<Documento> documentosActuales = new List<Documento>();
    /// <summary>
    /// Voucher most recently loaded by CargarVoucher, also published to DataManager.
    /// </summary>
    private Documento documentoConsultado = new Documento ();

    /// <summary>
    /// CargarVoucher toggles these four buttons to match a loaded existing voucher.
    /// </summary>
    public GameObject BotonVoucher;
    public GameObject BotonModificarVoucher;
    public GameObject BotonCotizacion;
    public GameObject BotonAnularVoucher;

    /// <summary>
    /// Listeners are paired with removal in OnDisable so repeated enable cycles don't register the
    /// same handler twice and fire it twice per click.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        // Disabling the screen resets the receipt header texts to "-".
        LimpiarTextos();
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarVouchersDia()
    {
        // The loading event is raised before the request is sent.
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosConListaItems(DataManager.Instance.sucursalActual.id);
    }

    public void ActualizarListaVoucher()
    {
        // The DataManager list object is shared as it stands, not copied.
        documentosActuales = DataManager.Instance.documentos;
        
        ListarVoucher();
    }

    public void ListarVoucher()
    {
        // Asegúrate de limpiar los ítems previos, excepto la cabecera.
        LimpiarLista();

        // With no documents the pager is not rebuilt: counters read 0 and both paging buttons are
        // disabled, so a stale pager cannot be stepped.
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Vouchers encontrados.";
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
        }
        else
        {
            InicializarPaginacion(documentosActuales.Count);
            ActualizarPagina();
        }
    }
    /// <summary>
    /// Actualiza la página que se muestra, limpiando la anterior y cargando la nueva.
    /// </summary>
    public void ActualizarPagina()
    {
        // Limpia los ítems previos.
        LimpiarLista();

        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Vouchers encontradas.";
        }
        else
        {
            // The title shows only "." whenever there are rows to show.
            TituloText.text = ".";
            // Actualiza los botones de paginación según la página actual.
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            // Buttons are disabled at the edges, so the pager is never stepped past its first or
            // last page from the UI.
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

            //Indice posicion de la primera tarea en la pagina
            int inicio = paginacion.ObtenerIndiceInicio();

            //Indice posicion de la ultima tarea pagina
            int fin = paginacion.ObtenerIndiceFinal();

            //Muestra los ítems correspondientes a la página actual.
            Debug.Log("Listar Vouchers");
            // Indices are zero-based into documentosActuales; posActual adds 1 for display. Row
            // color follows the absolute index, so the first row (i = 0) gets evenColor and colors
            // stay consistent across pages.
            for (int i = inicio; i < fin; i++)
            {
                Documento documento = documentosActuales[i];
                FilaVoucher d = Instantiate(filaVoucher, ColumnTransform);
                int posActual = (i + 1);
                PopularDatosVoucher(posActual, d, documento);

                //Alternando colores en las filas
                if ((i % 2) ==0)
                    d.Background.color = evenColor;
                else
                    d.Background.color = oddColor;
            }

            // Actualiza el texto con la información de paginación.
            ActualizarTextoPaginacion();
        }
        
    }

    /// <summary>
    /// Esta rutina se encarga de las columnas de los documentos.
    /// </summary>
    private void PopularDatosVoucher(int pos, FilaVoucher f, Documento o )
    {
        // FechaEmision and Id are read with .Value, so each listed document needs both set.
        System.DateTime fecha = o.FechaEmision.Value;
        f.Numero.text = o.NumeroDocumento.ToString();
        // Date uses day-month-year with a 24-hour clock.
        f.Fecha.text = fecha.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        // es-ES "N0" drops decimals and groups thousands with dots, e.g. 125000 becomes "125.000".
        f.Total.text = o.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.SetId(o.Id.Value);
    }

    /// <summary>
    /// Actualiza los textos que muestran información de paginación.
    /// </summary>
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Limpia todos los ítems de la lista (excepto la cabecera).
    /// </summary>
    public void LimpiarLista()
    {
        // Child 0 is the header row and is kept. Destroy only takes effect at the end of the
        // frame, so childCount does not shrink inside the loop and every row from index 1 on gets
        // destroyed.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Transform child = ColumnTransform.GetChild(i);
                Destroy(child.gameObject); // Destruye el objeto hijo
            }
        }
    }

    /// <summary>
    /// Avanza a la siguiente página.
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
    
    public void InicializarPaginacion( int total)
    {
        // Each rebuild starts back at page 1 with the new total.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void LimpiarTextos()
    {
        NumeroDocumentoText.text = "-";
        Rut_Text.text = "-";
        NombreCliente_Text.text = "-";
    }

    public void CargarVoucher(int idVoucher)
    {
        // The chosen document becomes both the consulted and the print document in DataManager, so
        // other screens read this same object.
        documentoConsultado = DataManager.Instance.ObtenerDocumentoPorId(idVoucher);
        DataManager.Instance.documentoConsultado = documentoConsultado;
        DataManager.Instance.documentoParaImpresion = documentoConsultado;
        NumeroDocumentoText.text = documentoConsultado.NumeroDocumento.ToString();
        // This assignment replaces the plain number written just above with the labeled form.
        NumeroDocumentoText.text = "N. Documento : " + documentoConsultado.NumeroDocumento.ToString();
        Rut_Text.text = "Rut : " + documentoConsultado.RutReceptor;
        NombreCliente_Text.text = "Cliente : " + documentoConsultado.NombreReceptor;
        // The voucher's items are loaded into the POS item list.
        POS.CargarLista(documentoConsultado.ListaItem);

        // Mostrar el boton correspondiente
        BotonVoucher.SetActive(false);
        // A loaded voucher hides the new-voucher and quotation buttons and shows modify and annul
        // instead.
        BotonCotizacion.SetActive(false);
        BotonModificarVoucher.SetActive(true);
        BotonAnularVoucher.SetActive(true);
    }

    public void AplicarFiltrosVoucher()
    {
        // Name and RUT are lowercased for a case-insensitive Contains. The document number is
        // matched as a plain substring, so "12" matches 12, 112 and 1203.
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();

        // Filtering always starts from the full DataManager list, so filters don't stack on an
        // earlier result. An empty field matches everything. Name and RUT match against either the
        // issuer or the receiver, and null or empty fields on a document never match.
        List<Documento> resultados =  
            DataManager.Instance.documentos.Where(doc =>
                    (string.IsNullOrEmpty(filtroNombre) ||
                         ((!string.IsNullOrEmpty(doc.NombreEmisor) && doc.NombreEmisor.ToLower().Contains(filtroNombre))
                          ||
                          (!string.IsNullOrEmpty(doc.NombreReceptor) && doc.NombreReceptor.ToLower().Contains(filtroNombre))
                         )
                     )
                     &&
                     (string.IsNullOrEmpty(filtroNDocumento) ||
                      doc.NumeroDocumento.ToString().Contains(filtroNDocumento))
                     &&
                     (string.IsNullOrEmpty(filtroNRut)
                      || ((!string.IsNullOrEmpty(doc.RutEmisor) && doc.RutEmisor.ToLower().Contains(filtroNRut))
                          ||
                          (!string.IsNullOrEmpty(doc.RutReceptor) && doc.RutReceptor.ToLower().Contains(filtroNRut))
                         )
                     )
                ).ToList();

        documentosActuales = resultados;
        // Going through ListarVoucher rebuilds the pager from the filtered count, so paging
        // restarts at page 1.
        ListarVoucher();
    }

    public void LimpiarFiltrosVoucher()
    {
        // Limpiar los campos de búsqueda
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";
        
        // Clearing the inputs restores the full shared list and redraws from page 1.
        documentosActuales = DataManager.Instance.documentos;
        ListarVoucher();
    }
    
}
