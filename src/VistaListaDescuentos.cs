/*
 * Lists the active discounts of one product or one service at the current branch, together with
 * the price each discount leaves. A Solicitar method records the kind in TipoProducto, shows the
 * item's code and name, stores the item in DataManager and requests its discounts through
 * ApiController. The matching Listar method then builds one row per discount from the list
 * DataManager holds. SolicitarQuitarDescuento uses TipoProducto to choose between the product and
 * service removal events.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaListaDescuentos : MonoBehaviour
{
    [Header("Datos Produco o Servicio")]
    [Space]
    [SerializeField]
    private TMP_Text CodInterno_text;

    [SerializeField]
    private TMP_Text Descripcion_text;

    [Header("Descuento")]
    [Space]

    public Transform descuentoContent;
    public Fila_DescuentoProductoPOS descuentosPOS;
    private ProductoResultado productoConsultado = new ProductoResultado();
    private Servicio servicioConsultado = new Servicio();
    [SerializeField]
    private TMP_Text descuentoOutText;

    public Color oddColor;
    public Color evenColor;
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    private string warning;
    [SerializeField] private GameEventSO QuitarDescuentoProducto;
    [SerializeField] private GameEventSO QuitarDescuentoServicio;

    /// <summary>
    /// 0 before any request, 1 for a product, 2 for a service; each row of that kind is also tagged
    /// with the same number.
    /// </summary>
    public int TipoProducto = 0;
    /// <summary>
    /// Clears rows left from an earlier opening.
    /// </summary>
    void OnEnable()
    {
        LimpiarLista(descuentoContent);
    }
    #region DESCUENTO SERVICIO

    #region SOLICITAR DESCUENTOS

    /// <summary>
    /// The service is looked up by id through DataManager, and the discount request uses the
    /// current branch id.
    /// </summary>
    public void SolicitarDescuentosServicio(int idServicio)
    {
        TipoProducto = 2;
        Debug.Log("Solicitar Descuentos de Servicio");
        servicioConsultado = DataManager.Instance.ObtenerServicioPorId(idServicio);
        PopulateServicioData();
        DataManager.Instance.servicioParaDescuento = servicioConsultado;
        ApiController.Instance.ObtenerDescuentosActivosPorServicioYSucursal(idServicio, DataManager.Instance.sucursalActual.id);

    }
    #endregion
    #region LISTAR DESCUENTOS  
    public void PopulateServicioData()
    {
        CodInterno_text.text = servicioConsultado.Id.ToString();
        Descripcion_text.text = servicioConsultado.Nombre;

    }

    /// <summary>
    /// Lists whatever DataManager.descuentosServiciosParticular holds when called. Rows are
    /// numbered from 1 and colored by zero-based index, so the first row takes evenColor.
    /// </summary>
    public void ListarDescuentosServicio()
    {
        Debug.Log("Listar Descuentos de Servicio");
        LimpiarLista(descuentoContent);

        if (DataManager.Instance.descuentosServiciosParticular.Count == 0)
        {
            descuentoOutText.text = "0 Descuentos encontrados.";
        }
        else
        {
            descuentoOutText.text = "";
            Debug.Log("Listar Descuentos de Servicio");
            for (int i = 0; i < DataManager.Instance.descuentosServiciosParticular.Count; i++)
            {
                var auxdescuento = DataManager.Instance.descuentosServiciosParticular[i];

                Fila_DescuentoProductoPOS auxfila = Instantiate(descuentosPOS, descuentoContent);
                int pos = i + 1;
                PopulateDatosDescuentoServicio(pos, auxfila, auxdescuento);

                if (i % 2 == 0)
                {
                    auxfila.Background.color = evenColor;
                }
                else
                {
                    auxfila.Background.color = oddColor;
                }

            }
        }


    }


    /// <summary>
    /// The full percentage is used, as the sale applies it. Price 1000 at 15%: discount 150, price
    /// shown 850, rounded to no decimals.
    /// </summary>
    private void PopulateDatosDescuentoServicio(int pos, Fila_DescuentoProductoPOS f, DescuentoActivoServicioViewModel s)
    {
        decimal valor = servicioConsultado.Precio;
        decimal aux = valor * ((decimal)s.ProcentajeDescuento / 100m);
        decimal aux2 = valor - aux;

        f.SetId(s.IdDescuento);

        f.Numero.text = pos.ToString();
        f.Descuento.text = s.NombreDescuento;
        f.Procentaje.text = s.ProcentajeDescuento.ToString() + "%";
        f.Fecha.text = s.FechaModificacion.ToString("yyyy-MM-dd");
        f.ValorConDescuento.text = aux2.ToString("F0");
        f.TipoProducto = 2;
    }
    #endregion
    #endregion

    #region Descuentos Productos
    #region SOLICITAR DESCUENTOS
    /// <summary>
    /// Same flow as SolicitarDescuentosServicio for a product, with TipoProducto set to 1.
    /// </summary>
    public void SolicitarDescuentosProducto(int idProducto)
    {
        TipoProducto = 1;
        productoConsultado = DataManager.Instance.ObtenerProductoResultadoPorId(idProducto);
        PopulateProductoData();
        DataManager.Instance.productoParaDescuento = productoConsultado;
        ApiController.Instance.ObtenerDescuentosActivosPorProductoYSucursal(idProducto, DataManager.Instance.sucursalActual.id);

    }
    #endregion
    #region LISTAR DESCUENTOS  
    public void PopulateProductoData()
    {
        CodInterno_text.text = productoConsultado.CodigoInterno;
        Descripcion_text.text = productoConsultado.DescripcionProducto;

    }

    /// <summary>
    /// Mirrors ListarDescuentosServicio over descuentosProductosParticular, with the same numbering
    /// and coloring.
    /// </summary>
    public void ListarDescuentosProducto()
    {
        LimpiarLista(descuentoContent);
        if (DataManager.Instance.descuentosProductosParticular.Count == 0)
        {
            descuentoOutText.text = "0 Descuentos encontrados.";

        }
        else
        {
            descuentoOutText.text = "";
            for (int i = 0; i < DataManager.Instance.descuentosProductosParticular.Count; i++)
            {
                var auxdescuento = DataManager.Instance.descuentosProductosParticular[i];

                Fila_DescuentoProductoPOS auxfila = Instantiate(descuentosPOS, descuentoContent);
                int pos = i + 1;
                PopulateDatosDescuento(pos, auxfila, auxdescuento);

                if (i % 2 == 0)
                {
                    auxfila.Background.color = evenColor;
                }
                else
                {
                    auxfila.Background.color = oddColor;
                }

            }
        }

        return;
    }


    /// <summary>
    /// Same calculation as for service rows. For example, price 2499 at 15% takes off 374.85 and
    /// leaves 2124.15, shown as "2124" because F0 prints no decimals and no thousands separator.
    /// </summary>
    private void PopulateDatosDescuento(int pos, Fila_DescuentoProductoPOS f, DescuentoActivoProductoViewModel s)
    {
        decimal valor = productoConsultado.Precio;
        decimal aux = valor * ((decimal)s.PorcentajeDescuento / 100m);
        decimal aux2 = valor - aux;

        f.SetId(s.IdDescuento);

        f.Numero.text = pos.ToString();
        f.Descuento.text = s.NombreDescuento;
        f.Procentaje.text = s.PorcentajeDescuento.ToString() + "%";
        f.Fecha.text = s.FechaModificacion.ToString("yyyy-MM-dd");
        f.ValorConDescuento.text = aux2.ToString("F0");
        f.TipoProducto = 1;
    }
    #endregion
    #endregion
    /// <summary>
    /// Child 0 is kept and every later child is destroyed. Destroy takes effect only at the end of
    /// the frame, so childCount stays fixed during the loop and every index is reached.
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
    /// With TipoProducto still 0, nothing is raised.
    /// </summary>
    public void SolicitarQuitarDescuento()
    {
        if (TipoProducto == 1 )
        {
            QuitarDescuentoProducto.Raise();
        }
        else if(TipoProducto == 2)
        {
            QuitarDescuentoServicio.Raise();
        }

    }
}
