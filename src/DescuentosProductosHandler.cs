/*
 * Lists the current branch's product discounts as a paged table of FilaDescuento rows. Each
 * OnEnable raises the loading event and asks ApiController for the data. ActualizarListaProductos
 * then reads the answer from DataManager, and ListarDescuentosProductos either reports an empty
 * result through the modal event or builds a Paginacion and draws the first page. The paging
 * buttons move that Paginacion and redraw through ActualizarPagina, which clears every row except
 * the container's first child before instantiating one row per item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DescuentosProductosHandler : MonoBehaviour
{
    [SerializeField] private int elementosPorPagina = 10;
    /// <summary>
    /// ActualizarListaProductos points both this field and DescuentosActuales at the same
    /// DataManager list, and rows are drawn from DescuentosActuales.
    /// </summary>
    private List<DescuentoProductoViewModel> DescuentosRegistrados = new List<DescuentoProductoViewModel>();
    private List<DescuentoProductoViewModel> DescuentosActuales = new List<DescuentoProductoViewModel>();

    [Header("Paginacion Descuentos Productos")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    private Paginacion paginacion;

    public GameEventSO OnCargaScreen;

    [SerializeField]
    public Descuento documentoSeleccionado;

    public Color oddColor;
    public Color evenColor;
    public FilaDescuento descuentoPrefab;
    public Transform ColumnTransform;
    public GameEventStringSO Modal;


    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        // The list is requested again on every enable, so reopening the panel refreshes it from
        // the backend.
        SolicitarListaDescuentosProductos();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    #region Respuestas Consultas Backend
    /// <summary>
    /// Every message meant for the user passes through here: it is logged and then raised on the
    /// Modal string event.
    /// </summary>
    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);
        Modal.Raise(_string);
    }
    #endregion
    #region Metodos
    public void SolicitarListaDescuentosProductos()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDescuentosProductosPorSucursal(DataManager.Instance.sucursalActual.id);
    }

    public void ActualizarListaProductos()
    {
        DescuentosRegistrados = DataManager.Instance.descuentosProductos;
        DescuentosActuales = DescuentosRegistrados;
        ListarDescuentosProductos();
    }

    public void ListarDescuentosProductos()
    {
        LimpiarLista();

        // An empty result raises the modal message instead of drawing rows, resets the page
        // labels and disables the paging buttons.
        if (DescuentosActuales.Count == 0)
        {
            RespuestaConsulta("0 Descuentos en Productos encontrados.");
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
        }
        else
        {
            InicializarPaginacion(DescuentosActuales.Count);
            ActualizarPagina();
        }
    }
    #endregion
    #region Paginacion
    public void ActualizarPagina()
    {
        // Clearing first means an empty list ends with no rows left on screen.
        LimpiarLista();

        if (DescuentosActuales.Count == 0)
        {
            RespuestaConsulta("0 Descuentos en Productos encontrados.");
        }
        else
        {
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();
            int start = paginacion.ObtenerIndiceInicio();
            int end = paginacion.ObtenerIndiceFinal();
            Debug.Log("Listar Colaboradores");

            // The loop trusts ObtenerIndiceFinal to be no greater than DescuentosActuales.Count,
            // since indexing past the list would throw.
            for (int i = start; i < end; i++)
            {
                var data = DescuentosActuales[i];
                FilaDescuento prefab = Instantiate(descuentoPrefab, ColumnTransform);
                // The row number is 1-based and absolute, and striping follows the parity of i, so
                // both continue across pages; for example, item 0 gets evenColor and item 1 gets
                // oddColor.
                int pos = i + 1;
                PopularDatosProducto(pos, prefab, data);

                if (i % 2 == 0)
                {
                    prefab.Background.color = evenColor;
                }
                else
                {
                    prefab.Background.color = oddColor;
                }
            }
            ActualizarTextoPaginacion();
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

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    #endregion
    #region Helpers
    private void PopularDatosProducto(int pos, FilaDescuento f, DescuentoProductoViewModel d)
    {
        f.Numero.text = pos.ToString();
        // The NombreDescuento label receives the product name, and the percentage is written as a
        // bare number with no percent sign.
        f.NombreDescuento.text = d.NombreProducto;
        f.Procentaje.text = d.PorcentajeDescuento.ToString();
        f.DescripccionProducto.text = d.DescripcionProducto;
        // Both the discount id and the product id are kept on the row.
        f.SetIdDescuento(d.IdDescuento);
        f.SetIdProducto(d.IdProducto);
    }

    /// <summary>
    /// Child 0 of ColumnTransform is preserved. Because Destroy is deferred to the end of the
    /// frame, childCount stays fixed during the loop and each later child is destroyed.
    /// </summary>
    public void LimpiarLista()
    {
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Transform child = ColumnTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Builds a fresh Paginacion, with 1 as its third argument, on every call, which discards the
    /// previous page position, and shows the total count.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    #endregion
}
