/*
 * Lists the current branch's discounts as FilaDescuentoSucursal rows showing name, percentage and
 * an ACTIVO/INACTIVO state. Enabling the object raises the loading event and requests the data
 * through ApiController. ActualizarListaDescuentos reads the answer from DataManager, rebuilds the
 * Paginacion and draws a page. The paging buttons advance that shared Paginacion and redraw, and
 * RespuestaConsulta reports empty results through the Modal string event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class DescuentosSucursalHandler : MonoBehaviour
{
    [SerializeField] private int elementosPorPagina = 10;
    private List<Descuento> DescuentosRegistrados = new List<Descuento>();
    private List<Descuento> DescuentosActuales = new List<Descuento>();

    [Header("Paginacion Descuentos Productos")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    private Paginacion paginacion;

    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;
    public FilaDescuentoSucursal descuentoPrefab;
    public Transform ColumnTransform;
    public GameEventStringSO Modal;

    /// <summary>
    /// Listeners added here are paired with the removals in OnDisable, so repeated enabling keeps
    /// one handler per button, and the list is requested again on every enable.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        SolicitarListaDescuentosSucursal();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    #region Funciones
    public void SolicitarListaDescuentosSucursal()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDescuentosActivosPorSucursal(DataManager.Instance.sucursalActual.id);
    }

    public void ActualizarListaDescuentos()
    {
        DescuentosRegistrados = DataManager.Instance.descuentosSucursal;
        DescuentosActuales = DescuentosRegistrados;
        // Pagination is rebuilt even for an empty list, before ActualizarPagina decides whether to
        // draw rows or raise the empty message.
        InicializarPaginacion(DescuentosActuales.Count);
        ActualizarPagina();
    }
    #endregion
    #region paginacion

    public void ActualizarPagina()
    {
        LimpiarLista();

        // On an empty list only the message is raised, and the page labels and button states are
        // left as they were.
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

            // Rows are numbered from i + 1 and striped by the parity of the absolute index i, so
            // both continue across pages. The loop relies on ObtenerIndiceFinal not exceeding the
            // list count.
            for (int i = start; i < end; i++)
            {
                var data = DescuentosActuales[i];
                FilaDescuentoSucursal prefab = Instantiate(descuentoPrefab, ColumnTransform);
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
    private void PopularDatosProducto(int pos, FilaDescuentoSucursal f, Descuento d)
    {
        f.Numero.text = pos.ToString();
        f.NombreDescuento.text = d.NombreDescuento;
        f.Porcentaje.text = d.PorcentajeDescuento.ToString();
        // Any value other than true is shown as INACTIVO.
        f.Estado.text = (d.Estado == true) ? "ACTIVO" : "INACTIVO";
        // The row keeps only the discount's id, read through Id.Value.
        f.SetIdDescuento(d.Id.Value);
    }

    /// <summary>
    /// Child 0 of ColumnTransform is preserved. Because Destroy is deferred to the end of the
    /// frame, childCount stays fixed while the loop runs.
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
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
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
    #endregion
    /// <summary>
    /// Logs the message and raises it on the Modal string event, which is how the empty-list text
    /// reaches the user.
    /// </summary>
    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);
        Modal.Raise(_string);
    }

}
