/*
 * Lists documents of type ids 1 and 2, which TipoDocumentoParser names Factura and Boleta, for the
 * current branch in a paged table. SolicitarDocumentos raises the loading event and requests the
 * documents. ActualizarListaDocumentos takes DataManager.Instance.documentos as the working list,
 * ListarDocumentos starts a new Paginacion over it, and ActualizarPagina draws one FilaDocumento
 * per document on the current page. The filters swap the working list for a filtered copy, with an
 * extra match on item internal codes, and the paging buttons step the existing Paginacion and
 * redraw.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DocumentosHandler : MonoBehaviour
{
    [SerializeField]
    private TMP_Text TituloText;

    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;
    //-----------------------------

    [Header("Paginacion Voucher")]
    [Space]

    [SerializeField]
    private TMP_Text paginaActualText;
    [SerializeField]
    private TMP_Text TotalPaginasText;
    [SerializeField]
    private TMP_Text totalElementosText;
    [SerializeField]
    private Button botonPaginaSiguiente;
    [SerializeField]
    private Button botonPaginaAnterior;

    /// <summary>
    /// Replaced on every non-empty listing and null before the first, so paging and
    /// ActualizarPagina on a non-empty list need ListarDocumentos to have run first.
    /// </summary>
    private Paginacion paginacion;

    public FilaDocumento filaDocumento;
    public Transform ColumnTransform;

    [SerializeField]
    private int elementosPorPagina = 50;

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;
    public TMP_InputField searchCodInterno;

    // VARIABLES
    private List<Documento> documentosActuales = new List<Documento>();
    private Documento documentoConsultado = new Documento();

    //--------------------------------------------------------------------------

    private void OnEnable()
    {

        // Paired with the removal in OnDisable so each button holds one listener however often the
        // component is re-enabled.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);

    }

    private void OnDisable()
    {

        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarDocumentos()
    {

        OnCargaScreen.Raise();
        // Nothing is drawn here; ActualizarListaDocumentos later reads
        // DataManager.Instance.documentos to draw.
        ApiController.Instance.ObtenerDocumentosPorTipos(DataManager.Instance.sucursalActual.id, new List<int> { 1, 2 });
    }

    public void ActualizarListaDocumentos()
    {
        // Shares DataManager's List object rather than copying it; filtering builds a separate
        // list.
        documentosActuales = DataManager.Instance.documentos;
        ListarDocumentos();
    }

    public void ListarDocumentos()
    {

        LimpiarLista();

        // An empty result resets the page labels and disables the paging buttons.
        if (documentosActuales.Count == 0)
        {

            TituloText.text = $"0 Documentos encontrados.";
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
            return;

        }

        // A fresh Paginacion per listing drops any page position left from the previous list.
        InicializarPaginacion(documentosActuales.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {

        LimpiarLista();

        // Returns before using paginacion, which may be null or stale while the working list is
        // empty.
        if (documentosActuales.Count == 0)
        {
            TituloText.text = $"0 Documentos encontradas.";
            return;
        }

        TituloText.text = $".";

        // Recomputed on every redraw, so the buttons track page moves.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        Debug.Log("Listar Documentos");

        // indiceFinal is exclusive: indexes indiceInicio through indiceFinal - 1 of the working
        // list are drawn.
        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            var inicio = documentosActuales[i];
            var celda = Instantiate(filaDocumento, ColumnTransform);
            var pos = i + 1;
            PopularDatosVoucher(pos, celda, inicio);

            // Colour is chosen by the index in the whole working list: index 0 gets evenColor,
            // index 1 oddColor.
            if (i % 2 == 0)
            {
                celda.Background.color = evenColor;
            }
            else
            {
                celda.Background.color = oddColor;
            }

        }

        ActualizarTextoPaginacion();

    }

    private void PopularDatosVoucher(int pos, FilaDocumento f, Documento o)
    {
        // FechaEmision and Id use .Value, so a document without either throws
        // InvalidOperationException and the rest of the page is not drawn.
        var fecha = o.FechaEmision.Value;
        f.Numero.text = o.NumeroDocumento.ToString();
        // An id not mapped by TipoDocumentoParser shows Desconocido.
        f.Tipo.text = TipoDocumentoParser.ObtenerNombreTipoDocumento(o.IdTipoDocumento);
        f.Fecha.text = fecha.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        // No decimals, dot thousands separators: 1234567 shows as 1.234.567.
        f.Total.text = o.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.SetId(o.Id.Value);
    }
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void LimpiarLista()
    {

        // The child at index 0 is always kept. Because Destroy takes effect at the end of the
        // frame, childCount stays fixed while the loop runs.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Transform child = ColumnTransform.GetChild(i);
                Destroy(child.gameObject);
            }

        }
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
        // The total label shows the full item count passed in, not the page size.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void AplicarFiltrosVoucher()
    {
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();
        // Like the name and RUT filters, the code filter is trimmed and lowercased to match
        // lowercased item codes.
        string filtroCodInterno = searchCodInterno.text.Trim().ToLower();

        // Empty filters pass everything. The name, number and RUT clauses work as on the quotation
        // screen. The added code clause keeps a document when any item in ListaItem.Items has a
        // CodigoInterno containing the filter text, e.g. ab12 matches XAB123. A null Items list
        // fails this clause only when the code filter is not empty.
        var filteredList = DataManager.Instance.documentos.Where(doc =>
            (string.IsNullOrEmpty(filtroNombre) ||
             ((!string.IsNullOrEmpty(doc.NombreEmisor) && doc.NombreEmisor.ToLower().Contains(filtroNombre)) ||
              (!string.IsNullOrEmpty(doc.NombreReceptor) && doc.NombreReceptor.ToLower().Contains(filtroNombre)))) &

            (string.IsNullOrEmpty(filtroNDocumento) || doc.NumeroDocumento.ToString().Contains(filtroNDocumento)) &

            (string.IsNullOrEmpty(filtroNRut) ||
             ((!string.IsNullOrEmpty(doc.RutEmisor) && doc.RutEmisor.ToLower().Contains(filtroNRut)) ||
              (!string.IsNullOrEmpty(doc.RutReceptor) && doc.RutReceptor.ToLower().Contains(filtroNRut)))) &

              (string.IsNullOrEmpty(filtroCodInterno) ||
              (doc.ListaItem.Items != null && doc.ListaItem.Items.Any(i => !string.IsNullOrEmpty(i.CodigoInterno) && i.CodigoInterno.ToLower().Contains(filtroCodInterno))))

        ).ToList();

        // Relists the filtered copy with a new Paginacion; DataManager's list is unchanged.
        documentosActuales = filteredList;
        ListarDocumentos();
    }

    public void LimpiarFiltrosVoucher()
    {
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";
        searchCodInterno.text = "";

        // Restores the full DataManager list without a new request.
        documentosActuales = DataManager.Instance.documentos;
        ListarDocumentos();
    }

    /// <summary>
    /// Maps a document type id to its display name. Ids outside the listed cases, such as 0 or 9,
    /// give Desconocido.
    /// </summary>
    public static class TipoDocumentoParser
    {
        public static string ObtenerNombreTipoDocumento(int idTipoDocumento)
        {
            return idTipoDocumento switch
            {
                1 => "Factura",
                2 => "Boleta",
                3 => "Guía de despacho",
                4 => "Cotización",
                5 => "Voucher - Venta de Sala",
                6 => "Comprobante de pago",
                7 => "Factura de Compra Guardada",
                8 => "Factura de Compra Ingresada",
                13 => "Voucher - Orden de trabajo",
                14 => "Nota de Credito",
                15 => "Reserva de Stock",
                16 => "Voucher Anulado",
                _ => "Desconocido",
            };
        }
    }
}
