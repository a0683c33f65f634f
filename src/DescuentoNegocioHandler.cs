/*
 * Shows one product's active discounts for the current branch as a paged, striped list.
 * SolicitarDescuentos shows the loading panel and asks ApiController for the data.
 * ListarDescuentos later reads the result from DataManager, builds a Paginacion over it and draws
 * the first page. The paging buttons move that shared Paginacion and redraw through
 * ActualizarPagina, which clears the rows and instantiates one FilaDescuentoProducto per item on
 * the page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class DescuentoNegocioHandler : MonoBehaviour
{
    [SerializeField] private int elementosPorPagina = 50;
    /// <summary>
    /// Replaced by DataManager's list in ListarDescuentos and by a fresh empty list in
    /// LimpiarFormulatio.
    /// </summary>
    private List<DescuentoActivoProductoViewModel> descuentosConsultados = new List<DescuentoActivoProductoViewModel>();
    [Header("Descuento")]
    [Space]
    public GameObject PanelCargaDescuentos;
    public GameObject BotonCrearDescuento;
    public Transform descuentoContent;
    public FilaDescuentoProducto filaDescuentoProducto;
    [SerializeField] 
    private TMP_Text descuentoOutText;

    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    private Paginacion paginacion;

    public Color oddColor;
    public Color evenColor;

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so enabling the object again does not
    /// register a second handler that would move two pages per click.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    #region Descuentos
    public void SolicitarDescuentos(int  id)
    {
        PanelCargaDescuentos.SetActive(true);
        ApiController.Instance.ObtenerDescuentosActivosPorProductoYSucursal(id, DataManager.Instance.sucursalActual.id);
    }

    public void ListarDescuentos()
    {
        descuentosConsultados = DataManager.Instance.descuentosProductosParticular;
        // Rows are cleared before the empty check, so a previous result does not stay on screen
        // when this one finds nothing.
        LimpiarLista(descuentoContent);
        if(descuentosConsultados.Count == 0)
        {
            descuentoOutText.text = "0 Descuentos encontrados.";
        }
        else
        {
            descuentoOutText.text = "";
            InicializarPaginacion(descuentosConsultados.Count);
            ActualizarPagina();
            UnityEngine.Debug.Log("Listar Descuentos");
        }
    }

    private void PopulateDatosDescuento(int pos, FilaDescuentoProducto f, DescuentoActivoProductoViewModel s)
    {
        // Every row uses the same base price, taken from DataManager's consulted item rather than
        // from the discount. For example, PrecioFinal 20000 at 15% gives 3000 off and shows 17000,
        // and F0 drops the decimals.
        Decimal valorActual = DataManager.Instance.NegocioConsultado.PrecioFinal;
        Decimal valorDescuento = valorActual * ((decimal)s.PorcentajeDescuento / 100m);
        Decimal valorConDescuento = valorActual - valorDescuento;

        f.SetId(s.IdDescuento);
        f.Numero.text = pos.ToString();
        f.Descuento.text = s.NombreDescuento;
        f.Procentaje.text = s.PorcentajeDescuento.ToString() + "%";
        f.Fecha.text = s.FechaModificacion.ToString("yyyy-MM-dd");
        f.ValorConDescuento.text = valorConDescuento.ToString("F0");
    }

    public void ActualizarPagina()
    {
        // An empty list resets the list and the pager instead of drawing rows, which also disables
        // both paging buttons.
        if(descuentosConsultados.Count == 0)
        {
            LimpiarFormulatio();
        }
        else
        {
            LimpiarLista(descuentoContent);
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

            // Mathf.Min keeps i below the list count whatever final index the pager returns.
            for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), descuentosConsultados.Count); i++)
            {
                var data = descuentosConsultados[i];
                FilaDescuentoProducto prefab = Instantiate(filaDescuentoProducto, descuentoContent);
                // The number is 1-based and absolute, so numbering continues across pages, and
                // striping below uses the parity of the absolute index i.
                int pos = i + 1;
                PopulateDatosDescuento(pos, prefab, data);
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

    public void DarBajaDescuento(int id)
    {
        // The id is resolved through DataManager's cached list, and the request sends the found
        // item's IdDescuento.
        DescuentoActivoProductoViewModel desc = DataManager.Instance.ObtenerDescuentoProductoParticularPorId(id);
        ApiController.Instance.DarBajaDescuento(desc.IdDescuento);
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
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
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void LimpiarFormulatio()
    {
        // A new list is assigned rather than clearing the old one, so the list held by DataManager
        // is left untouched.
        descuentosConsultados = new List<DescuentoActivoProductoViewModel>();
        LimpiarDatosPaginacion();
        LimpiarLista(descuentoContent);
    }

    public void LimpiarDatosPaginacion()
    {
        paginacion = new Paginacion(0, elementosPorPagina, 1);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";
        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }

    /// <summary>
    /// The first child of the container is kept. Destroy is deferred to the end of the frame, so
    /// childCount does not shrink during the loop and every later child is visited.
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
    #endregion
}
