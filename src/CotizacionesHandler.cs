/*
 * Lists quotation documents for the current branch in a paged table and shows the details of one
 * chosen document. SolicitarCotizaciones raises the loading event and asks the API for documents.
 * ActualizarListaCotizaciones then takes DataManager.Instance.documentos as the working list.
 * ListarVotizaciones starts a fresh Paginacion over that list, and ActualizarPagina draws one
 * FilaVoucher row per document on the current page. The filter methods replace the working list
 * with a filtered copy or the full list and redraw, and the paging buttons step the existing
 * Paginacion. CargarCotizacion publishes the chosen document to DataManager and hands its items to
 * the POS.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CotizacionesHandler : MonoBehaviour
{
    [SerializeField]
    private TMP_Text TituloText;

    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;

    //----------------------------

    [Header("Textos Documento")]
    [Space]

    [SerializeField]
    private TMP_Text NumeroDocumentoText;

    [Header("Campos Receptor")]
    [Space]

    [SerializeField]
    private TMP_Text Rut_Text;

    [SerializeField]
    private TMP_Text NombreCliente_Text;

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
    /// Replaced by InicializarPaginacion on every non-empty listing and null before the first one,
    /// so paging clicks and ActualizarPagina on a non-empty list need ListarVotizaciones to have
    /// run first.
    /// </summary>
    private Paginacion paginacion;

    public FilaVoucher filaVoucher;
    public Transform ColumnTransform;

    [SerializeField]
    private int elementosPorPagina = 50;

    public PosHandler POS;

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;

    // VARIABLES
    private List<Documento> documentosActuales = new List<Documento>();
    private Documento documentoConsultado = new Documento();

    public GameObject BotonVoucher;
    public GameObject BotonModificarVoucher;
    public GameObject BotonCotizacion;

    public GameObject BotonAnularVoucher;

    //--------------------------------------------------------------------------

    private void OnEnable()
    {

        // Adding here and removing in OnDisable keeps exactly one listener per button across
        // repeated enable and disable cycles.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);

    }

    private void OnDisable()
    {
        // Resets the detail header to "-", so the screen shows no consulted document until
        // CargarCotizacion runs again.
        LimpiarTextos();

        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarCotizaciones()
    {

        // Nothing is drawn here; ActualizarListaCotizaciones later reads
        // DataManager.Instance.documentos to draw. Type id 4 is the one TipoDocumentoParser names
        // Cotización.
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosPorTipoYSucursal(DataManager.Instance.sucursalActual.id, 4);
    }

    public void ActualizarListaCotizaciones()
    {
        // Assigns the reference, so the working list is DataManager's own List object; filtering
        // later builds a new list and leaves this one unchanged.
        documentosActuales = DataManager.Instance.documentos;
        ListarVotizaciones();
    }

    public void ListarVotizaciones()
    {

        LimpiarLista();

        // On an empty list the page labels are reset and the paging buttons disabled.
        if (documentosActuales.Count == 0)
        {

            TituloText.text = $"0 Cotizaciones encontrados.";
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
            return;

        }

        // Builds a new Paginacion from the full count, so any paging state left from an earlier
        // listing is dropped before drawing.
        InicializarPaginacion(documentosActuales.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {

        LimpiarLista();

        // Returns before touching paginacion, which may be null or belong to an older list when
        // the working list is empty.
        if (documentosActuales.Count == 0)
        {
            TituloText.text = $"0 Cotizaciones encontradas.";
            return;
        }

        TituloText.text = $".";

        // Button states are recomputed on every redraw, so they also follow SiguientePagina and
        // PaginaAnterior.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        Debug.Log("Listar Cotizaciones");

        // ObtenerIndiceFinal is used as an exclusive bound: rows are drawn for indexes
        // indiceInicio through indiceFinal - 1 of the working list.
        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            var inicio = documentosActuales[i];
            var celda = Instantiate(filaVoucher, ColumnTransform);
            var pos = i + 1;
            PopularDatosVoucher(pos, celda, inicio);

            // Colour follows the document's index in the whole working list, not its row on the
            // page: i = 0 gets evenColor, i = 1 oddColor, and so on.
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

    private void PopularDatosVoucher(int pos, FilaVoucher f, Documento o)
    {
        // FechaEmision and Id are read with .Value, so a document lacking either throws
        // InvalidOperationException and the rest of the page is not drawn.
        var fecha = o.FechaEmision.Value;
        f.Numero.text = o.NumeroDocumento.ToString();
        f.Fecha.text = fecha.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        // N0 with es-ES prints no decimals and uses dots for thousands, e.g. 1234567 becomes
        // 1.234.567.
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

        // Child 0 of ColumnTransform is always kept and only children from index 1 on are removed.
        // Destroy is deferred to the end of the frame, so childCount does not shrink inside the
        // loop and every index stays valid.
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

        // Steps the existing Paginacion and redraws; ActualizarPagina then sets the buttons for
        // the new page.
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
        // Discards any previous Paginacion. The total label shows the whole item count, not the
        // page size.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    public void LimpiarTextos()
    {
        NumeroDocumentoText.text = "-";
        Rut_Text.text = "-";
        NombreCliente_Text.text = "-";
    }

    public void CargarCotizacion(int idVoucher)
    {
        // The document is looked up by id and also stored in DataManager as both the consulted
        // document and the one to print, so readers of those fields see this selection.
        documentoConsultado = DataManager.Instance.ObtenerDocumentoPorId(idVoucher);
        DataManager.Instance.documentoConsultado = documentoConsultado;
        DataManager.Instance.documentoParaImpresion = documentoConsultado;

        NumeroDocumentoText.text = documentoConsultado.NumeroDocumento.ToString();
        NumeroDocumentoText.text = "N. Documento : " + documentoConsultado.NumeroDocumento.ToString();
        Rut_Text.text = "Rut : " + documentoConsultado.RutReceptor;
        NombreCliente_Text.text = "Cliente : " + documentoConsultado.NombreReceptor;

        // Only the item list goes to the POS; the header fields are shown on this screen's own
        // labels.
        POS.CargarListaCotizacion(documentoConsultado.ListaItem);

        // Button set for a loaded quotation: voucher and modify buttons shown, quotation and
        // cancel buttons hidden.
        BotonVoucher.SetActive(true);
        BotonCotizacion.SetActive(false);
        BotonModificarVoucher.SetActive(true);
        BotonAnularVoucher.SetActive(false);
    }

    public void AplicarFiltrosVoucher()
    {
        // Name and RUT filters are trimmed and lowercased to match the lowercased fields below.
        // The number filter is only trimmed, since it is matched against
        // NumeroDocumento.ToString().
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();

        // Each clause passes when its filter is empty, so with all inputs blank every document is
        // kept. Name and RUT match when either the emitter or the receiver field contains the
        // text, and null or empty fields never match. Example: filter ana keeps a receiver named
        // Mariana, and number filter 12 keeps documents 1203 and 512. The clauses are joined with
        // &, which evaluates all of them but gives the same result as &&.
        var filteredList = DataManager.Instance.documentos.Where(doc =>
            (string.IsNullOrEmpty(filtroNombre) ||
             ((!string.IsNullOrEmpty(doc.NombreEmisor) && doc.NombreEmisor.ToLower().Contains(filtroNombre)) ||
              (!string.IsNullOrEmpty(doc.NombreReceptor) && doc.NombreReceptor.ToLower().Contains(filtroNombre)))) &

            (string.IsNullOrEmpty(filtroNDocumento) || doc.NumeroDocumento.ToString().Contains(filtroNDocumento)) &

            (string.IsNullOrEmpty(filtroNRut) ||
             ((!string.IsNullOrEmpty(doc.RutEmisor) && doc.RutEmisor.ToLower().Contains(filtroNRut)) ||
              (!string.IsNullOrEmpty(doc.RutReceptor) && doc.RutReceptor.ToLower().Contains(filtroNRut))))
        ).ToList();

        // The filtered copy becomes the working list and is relisted with a new Paginacion;
        // DataManager.Instance.documentos is left as it was.
        documentosActuales = filteredList;
        ListarVotizaciones();
    }

    public void LimpiarFiltrosVoucher()
    {
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";

        // Restores the full DataManager list without a new API request.
        documentosActuales = DataManager.Instance.documentos;
        ListarVotizaciones();
    }
}
