/*
 * Lists purchase invoices in a paged table and filters them by three search fields. On enable it
 * raises OnCargaScreen and asks ApiController for the current branch's type-7 documents.
 * ActualizarFacturas then points documentosActuales at DataManager.Instance.factrurasIngresadas,
 * and FiltrarDocumentos replaces it with a filtered list; every listing and page draw reads
 * documentosActuales. ListarFacturas builds a fresh Paginacion for that list, and ActualizarPagina
 * spawns one FilaDocumentoFactura row per document of the current page under FacturasTransform.
 * The next and previous buttons move that shared Paginacion and redraw, so it must have been built
 * by listing a non-empty list first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;
using UnityEngine.Networking;
using System.Linq;

public class DocumentoFacturaHandler : MonoBehaviour
{


    [Header("Campos de Busqueda")]
    [Space]
    public TMP_InputField RutProveedor_Input;
    public TMP_InputField Numero_Documento_Input;
    public TMP_InputField Termino_Input;


    [SerializeField] private TMP_Text Output_Text;
    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;

    [Header("Paginacion")]
    [Space]
    [SerializeField] private int elementosPorPagina = 10;
    [SerializeField] private TMP_Text paginaActualText;       // Texto que muestra la página actual
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;     // Texto que muestra el total de elementos
    [SerializeField] private Button botonPaginaSiguiente;      // Botón para ir a la página siguiente
    [SerializeField] private Button botonPaginaAnterior;       // Botón para ir a la página anterior

    /// <summary>
    /// Stays null until a non-empty list is shown, and is replaced by a new object on each listing,
    /// so the previous page position is dropped.
    /// </summary>
    private Paginacion paginacion;

    public Transform FacturasTransform;

    public FilaDocumentoFactura filaDocumentoFactura;

    /// <summary>
    /// Either the DataManager list itself (same reference, since List is a reference type) or a new
    /// list produced by FiltrarDocumentos.
    /// </summary>
    private List<Documento> documentosActuales = new List<Documento>();


    private void OnEnable()
    {
        // Runs on every enable, so reopening the screen asks for the documents again.
        SoliciartFacturasGuardadas();
        
        // Added here and removed in OnDisable, so repeated enable and disable cycles do not stack
        // duplicate handlers on the buttons.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SoliciartFacturasGuardadas(){

        // The loading screen is raised before the request starts; this method only starts the
        // request and draws nothing itself.
        OnCargaScreen.Raise();

        // Needs DataManager.Instance.sucursalActual to be set, since its id selects the branch
        // whose documents are requested.
        ApiController.Instance.ObtenerDocumentosConListaItemsTipo7(DataManager.Instance.sucursalActual.id);

    }

    public void SoliciartFacturasStockCargado()
    {

        // Same flow as SoliciartFacturasGuardadas, but requests type-8 documents.
        OnCargaScreen.Raise();

        ApiController.Instance.ObtenerDocumentosConListaItemsTipo8(DataManager.Instance.sucursalActual.id);
    }

    public void ActualizarFacturas()
    {
        // Shares the DataManager list, so later changes to that list appear on the next redraw
        // without reassigning this field.
        documentosActuales = DataManager.Instance.factrurasIngresadas;
        ListarFacturas();
    }

    public void ListarFacturas()
    {
        LimpiarLista();

        // With no documents, paginacion is not created, so the paging buttons are disabled and the
        // texts are reset.
        if (documentosActuales.Count == 0)
        {
            Output_Text.text = "0 Facturas de Compra encontradas.";
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
        }
        else
        {
            // A new Paginacion per listing means a refresh or a new filter never keeps the page
            // the user was on.
            InicializarPaginacion(documentosActuales.Count);

            ActualizarPagina();
        }
    }

    public void ActualizarPagina(){


        LimpiarLista();

        // The paging buttons only call this after a non-empty list was shown, and ListarFacturas
        // handles the empty case itself.
        if (documentosActuales.Count == 0)
        {
            Output_Text.text = "0 Facturas de Compra encontradas.";
        }
        else{

            Output_Text.text = ".";
            // A single-page list disables both buttons, because it is both the first and the last
            // page.
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

            int indiceInicio = paginacion.ObtenerIndiceInicio();
            int indiceFinal = paginacion.ObtenerIndiceFinal();

            // The loop treats ObtenerIndiceFinal as exclusive, so the last page may hold fewer
            // than elementosPorPagina rows.
            for (int i = indiceInicio; i < indiceFinal; i++)
            {
                Documento documento = documentosActuales[i];

                FilaDocumentoFactura fila = Instantiate(filaDocumentoFactura, FacturasTransform);

                // 1-based position in the whole list, not in the page: i = 10 gives pos 11.
                int pos = i + 1;

                PopularDatosFactura(pos, fila, documento);

                // The colour follows the absolute index, so with 10 rows per page, page 2 starts
                // at i = 10 and its first row also gets evenColor.
                if (i % 2 == 0)
                {
                    fila.Background.color = evenColor;
                }
                else
                {
                    fila.Background.color = oddColor;
                }
            }

            ActualizarTextoPaginacion();
        }
        
    }


    private void PopularDatosFactura(int pos, FilaDocumentoFactura f, Documento o){

        // Expects FechaEmision to have a value; Nullable.Value throws InvalidOperationException
        // otherwise, and the same holds for Id below.
        DateTime fecha = o.FechaEmision.Value;

        f.Numero.text = o.NumeroDocumento.ToString();
        // Formatted as two-digit day, two-digit month and four-digit year, separated by hyphens.
        f.Fecha.text = fecha.ToString("dd-MM-yyyy");
        f.RutEmisor.text = o.RutEmisor;
        f.NombreEmisor.text = o.NombreEmisor;

        f.SetId(o.Id.Value);
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void LimpiarLista(){

        // Child 0 is kept and only children from index 1 on are destroyed. Destroy is deferred to
        // the end of the frame, so childCount does not shrink while the loop runs and every later
        // child is reached.
        if (FacturasTransform.childCount > 1)
        {
            for (int i = 1; i < FacturasTransform.childCount; i++)
            {
                Transform child = FacturasTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void SiguientePagina()
    {
        // Needs paginacion to have been built by InicializarPaginacion.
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

    /// <summary>
    /// Always starts from the full DataManager list, so filters do not narrow an earlier result. An
    /// empty field is skipped, and a document must pass every non-empty field.
    /// </summary>
    public void FiltrarDocumentos()
    {
        string rutProveedor = RutProveedor_Input.text.Trim();
        string numDocumento = Numero_Documento_Input.text.Trim();
        string termino = Termino_Input.text.Trim();

    
        var todosDocumentos = DataManager.Instance.factrurasIngresadas;
        List<Documento> documentosFiltrados = todosDocumentos
            .Where(doc =>
            {
                bool cumpleFiltro = true;
            
                if (!string.IsNullOrEmpty(rutProveedor))
                {
                    // A '*' anywhere switches to an exact, case-insensitive match after every '*'
                    // is removed: "abc*" matches only "abc", while "abc" alone also matches
                    // "xabcx".
                    if (rutProveedor.Contains("*"))
                    {
                        string rutSinAsterisco = rutProveedor.Replace("*", "").Trim();
                        // string.Equals returns false for a null RutEmisor, so documents without a
                        // RUT never match here.
                        cumpleFiltro &= string.Equals(doc.RutEmisor, rutSinAsterisco, StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        // A null or empty RutEmisor is excluded whenever a substring RUT filter is
                        // given.
                        cumpleFiltro &= !string.IsNullOrEmpty(doc.RutEmisor) &&
                                        doc.RutEmisor.IndexOf(rutProveedor, StringComparison.OrdinalIgnoreCase) >= 0;
                    }
                }
            
                if (!string.IsNullOrEmpty(numDocumento))
                {
                    // Convertir el número a texto y recortarlo.
                    string docNumStr = doc.NumeroDocumento.ToString().Trim();
                    // The number is compared as text: 1520 is found by "52" as a substring, but
                    // only "1520*" matches it exactly.
                    string searchString = numDocumento.Trim();

                    if (numDocumento.Contains("*"))
                    {
                        string numSinAsterisco = searchString.Replace("*", "").Trim();
                        cumpleFiltro &= string.Equals(docNumStr, numSinAsterisco, StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        cumpleFiltro &= docNumStr.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0;
                    }
                }
            
                if (!string.IsNullOrEmpty(termino))
                {
                    // One '*' in the term makes all three targets (emitter name, item description,
                    // item code) use exact matching.
                    bool exactMatch = termino.Contains("*");
                    string terminoClean = termino.Replace("*", "").Trim();
                
                    // The term matches when the emitter name, or any item's Descripcion or
                    // CodigoInterno, matches. The first hit breaks out of the item loop.
                    bool matchTermino = false;

                    // Verificar en el nombre del emisor.
                    if (!string.IsNullOrEmpty(doc.NombreEmisor))
                    {
                        if (exactMatch)
                            matchTermino |= string.Equals(doc.NombreEmisor, terminoClean, StringComparison.OrdinalIgnoreCase);
                        else
                            matchTermino |= doc.NombreEmisor.IndexOf(terminoClean, StringComparison.OrdinalIgnoreCase) >= 0;
                    }
                
                    // Si aún no se ha coincidido, verificar en los ítems.
                    if (!matchTermino && doc.ListaItem != null && doc.ListaItem.Items != null)
                    {
                        foreach (var item in doc.ListaItem.Items)
                        {
                            if (!string.IsNullOrEmpty(item.Descripcion))
                            {
                                if (exactMatch)
                                {
                                    if (string.Equals(item.Descripcion, terminoClean, StringComparison.OrdinalIgnoreCase))
                                    {
                                        matchTermino = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (item.Descripcion.IndexOf(terminoClean, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        matchTermino = true;
                                        break;
                                    }
                                }
                            }
                        
                            if (!matchTermino && !string.IsNullOrEmpty(item.CodigoInterno))
                            {
                                if (exactMatch)
                                {
                                    if (string.Equals(item.CodigoInterno, terminoClean, StringComparison.OrdinalIgnoreCase))
                                    {
                                        matchTermino = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (item.CodigoInterno.IndexOf(terminoClean, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        matchTermino = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // A document whose name and items give no match is dropped; this includes
                    // documents with a null ListaItem.
                    cumpleFiltro &= matchTermino;
                }
            
                return cumpleFiltro;
            })
            .ToList();

        // The filtered result is a new list, so DataManager.Instance.factrurasIngresadas is left
        // unchanged.
        documentosActuales = documentosFiltrados;
        // Relisting builds a new Paginacion, so the filtered result is shown from page 1.
        ListarFacturas();
    }

    public void LimpiarFiltros()
    {
        RutProveedor_Input.text = "";
        Numero_Documento_Input.text = "";
        Termino_Input.text = "";

        // Restores the shared DataManager list after clearing the three fields, undoing any
        // earlier filter.
        documentosActuales = DataManager.Instance.factrurasIngresadas; // Mostrar todos
        ListarFacturas();
    }

}
