/*
 * Shows a stored document for printing. PopulateDocument reads the document DataManager holds as
 * consulted and writes its issuer and receptor fields into the matching texts. PopularDatosItem
 * formats one Item into one FilaItem row.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaImpresionDocumento : MonoBehaviour
{
    /// <summary>
    /// Replaced by DataManager.Instance.documentoConsultado on each PopulateDocument call.
    /// </summary>
    private Documento documento = new Documento();

    [Header("Textos Emisor")]
    [Space]
    [SerializeField]
    private TMP_Text TipoDocumento;
    [SerializeField]
    private TMP_Text FechaEmision;
    [SerializeField]
    private TMP_Text NDocumento;
    #region VARIABLES EMISOR
    [Header("Textos Emisor")]
    [Space]

    [SerializeField]
    private TMP_Text RutEmisorText;
    [SerializeField]
    private TMP_Text RazonSocialEmisorText;
    [SerializeField]
    private TMP_Text GiroEmisorText;
    [SerializeField]
    private TMP_Text DireccionEmisorText;
    [SerializeField]
    private TMP_Text ComunaEmisorText;
    [SerializeField]
    private TMP_Text CiudadEmisorText;
    [SerializeField]
    private TMP_Text TelefonoEmisorText;
    [SerializeField]
    private TMP_Text EmailEmisorText;
    #endregion
    [Header("Textos Emisor")]
    [Space]
    #region VARIABLES RECEPTOR
    [SerializeField]
    private TMP_Text RutReceptorText;
    [SerializeField]
    private TMP_Text NombreReceptorText;
    [SerializeField]
    private TMP_Text DireccionReceptorText;
    [SerializeField]
    private TMP_Text ComunaReceptorText;
    [SerializeField]
    private TMP_Text CiudadReceptorText;
    [SerializeField]
    private TMP_Text TelefonoReceptorText;
    [SerializeField]
    private TMP_Text EmailReceptorText;
    #endregion

    [Header("Textos Totales")]
    [Space]
    [SerializeField]
    private TMP_Text TotalItems;
    [SerializeField]
    private TMP_Text NetoText;
    [SerializeField]
    private TMP_Text TotalText;
    [SerializeField]
    private TMP_Text TotalDescuentosText;
    [SerializeField]
    private TMP_Text IVAText;
    #region VARIABLES DE ENTRADA
    private ListaItem CarroActual = new ListaItem();
    #endregion
    public GameEventSO OnCargaScreen;
    public FilaItem filaItem;
    public Transform ItemsTransform;
    private string warning;

    [Header("Paginacion Servicios")]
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

    private Paginacion paginacion;
    /// <summary>
    /// Only the issuer and receptor texts are set here; the type, date, number and totals texts are
    /// not written by this method.
    /// </summary>
    public void PopulateDocument()
    {
        documento = DataManager.Instance.documentoConsultado;

        //Datos Emisor
        RutEmisorText.text = documento.RutEmisor;
        RazonSocialEmisorText.text = documento.NombreEmisor;
        GiroEmisorText.text = documento.GiroEmisor;
        DireccionEmisorText.text = documento.DireccionEmisor;
        ComunaEmisorText.text = documento.ComunaEmisor;
        CiudadEmisorText.text = documento.CiudadEmisor;
        TelefonoEmisorText.text = documento.TelefonoEmisor;
        EmailEmisorText.text = documento.EmailEmisor;

        //Datos Receptor
        RutReceptorText.text = documento.RutReceptor;
        NombreReceptorText.text = documento.NombreReceptor;
        DireccionReceptorText.text = documento.DireccionReceptor;
        ComunaReceptorText.text = documento.ComunaReceptor;
        CiudadReceptorText.text = documento.CiudadReceptor;
        TelefonoReceptorText.text = documento.TelefonoReceptor;
        EmailReceptorText.text = documento.EmailReceptor;
    }


    /// <summary>
    /// Both prices use N0 with the es-ES culture, which gives no decimals and '.' as the thousands
    /// separator, so 1234567 prints as "1.234.567". Quantity uses a plain ToString.
    /// </summary>
    private void PopularDatosItem(FilaItem f, Item i)
    {
        f.CodInterno.text = i.CodigoInterno;
        f.Descripcion.text = i.Descripcion;
        f.PrecioUnitario.text = i.PrecioUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.cantidad.text = i.Cantidad.ToString();
        f.Valor.text = i.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }
}
