/*
 * Shows the branch's active discounts as paged rows, each with the POS total after that discount,
 * and applies a chosen one to the POS. Enabling the component wires the page buttons and asks
 * ApiController for the list. ActualizarListaDescuentos then keeps only active entries, rebuilds
 * pagination and draws the current page. A pick of 10 percent or more goes through an admin modal
 * before DescuentoValido applies it. A manual amount is parsed, held, and applied by
 * IngresarDescuentoValor once its own admin modal passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AplicarDescuentoSucursal : MonoBehaviour
{
    #region PaginacionProductos
    [SerializeField]
    private int elementosPorPagina = 10;
    [SerializeField]
    TMPro.TMP_Text TotalActual;
    [Header("Paginacion Descuentos Productos")]
    [Space]

    [SerializeField]
    TMPro.TMP_Text paginaActualText;
    [SerializeField]
    TMPro.TMP_Text TotalPaginasText;
    [SerializeField]
    TMPro.TMP_Text totalElementosText;
    [SerializeField]
    Button botonPaginaSiguiente;
    [SerializeField]
    Button botonPaginaAnterior;
    private Paginacion paginacion;

    #endregion

    #region Base
    public GameEventSO OnCargaScreen;
    /// <summary>
    /// Both lists start empty; ActualizarListaDescuentos points the first at the DataManager list
    /// and builds the second as a new filtered list.
    /// </summary>
    private List<Descuento> DescuentosRegistrados = new List<Descuento>();
    private List<Descuento> DescuentosActuales = new List<Descuento>();

    public Color oddColor;
    public Color evenColor;

    public FilaDescuentoSucursalPOS descuentoPrefab;
    public Transform ColumnTransform;
    public GameEventStringSO Modal;
    /// <summary>
    /// Holds the picked discount across the admin modal, between AplicarDescuento and
    /// DescuentoValido.
    /// </summary>
    Descuento descuentoSucursalSeleccionado = new Descuento();
    #endregion


    //Descuento Valor

    public Campo DescuentoValor;
    /// <summary>
    /// Holds the parsed manual amount across the admin modal, between ValidadDescuentoValorManual
    /// and IngresarDescuentoValor.
    /// </summary>
    decimal _descuentoValor;


    public PosHandler POS;

    public UnityEvent ModalAdmin;
    public UnityEvent ModalAdminDescuentoValor;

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


    public void SolicitarListaDescuentosSucursal()
    {
        OnCargaScreen.Raise();
        // The request is asynchronous; nothing on screen changes here.
        ApiController.Instance.ObtenerDescuentosActivosPorSucursal(DataManager.Instance.sucursalActual.id);
    }

    public void ActualizarListaDescuentos()
    {
        DescuentosRegistrados = DataManager.Instance.descuentosSucursal;
        DescuentosActuales = DescuentosRegistrados.Where(d => d.Estado).ToList();
        // Pagination is rebuilt when a new list arrives, so the page buttons can move past page 1.
        InicializarPaginacion(DescuentosActuales.Count);
        ActualizarPagina();
        PopulatePrecioTotal();
    }

    private void PopulatePrecioTotal()
    {
        // N0 with es-ES rounds away decimals and groups with dots, e.g. 12345.6 shows as "12.346".
        TotalActual.text = "Total Actual : " + POS.TOTAL.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    public void ActualizarPagina()
    {
        LimpiarLista();

        // With no active discounts the rows are already cleared and the method returns before
        // pagination is touched, so the page buttons keep their previous state.
        if (DescuentosActuales.Count == 0)
        {
            RespuestaConsulta("0 Descuentos en Productos encontrados.");
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();

        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();

        Debug.Log("Listar Colaboradores");

        // inicio is inclusive and fin exclusive, both taken from the current page.
        for (int i = inicio; i < fin; i++)
        {
            Descuento descuento = DescuentosActuales[i];
            FilaDescuentoSucursalPOS descuentoObj = Instantiate(descuentoPrefab, ColumnTransform);
            // Numbering is 1-based over the whole list, so later pages continue the count instead
            // of restarting at 1.
            int posicion = i + 1;
            PopularDatosProducto(posicion, descuentoObj, descuento);

            // The shade follows the overall index, so the first row (i = 0) gets evenColor.
            if (i % 2 == 0)
            {
                descuentoObj.Background.color = evenColor;
            }
            else
            {
                descuentoObj.Background.color = oddColor;
            }
        }

        ActualizarTextoPaginacion();
    }

    private void PopularDatosProducto(int pos, FilaDescuentoSucursalPOS f, Descuento d)
    {

        decimal total = POS.TOTAL;
        // The full percentage is used, e.g. 12.7 on a total of 10000 takes off 1270 and shows
        // 8730. The raw value is also shown in the percentage column.
        decimal descuento = total * ((decimal)d.PorcentajeDescuento / 100);
        decimal totalConDescuento = total - descuento;


        f.Numero.text = pos.ToString();
        f.NombreDescuento.text = d.NombreDescuento;
        f.Porcentaje.text = d.PorcentajeDescuento.ToString();
        f.PrecioConDescuento.text = totalConDescuento.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        f.SetIdDescuento((int)d.Id);
    }

    public void AplicarDescuento(int id)
    {
        descuentoSucursalSeleccionado = DataManager.Instance.ObtenerDescuentoSucursalPorId(id);
        // 10 percent or more needs approval through ModalAdmin; e.g. 9.9 is added directly while
        // 10 waits for DescuentoValido.
        if (descuentoSucursalSeleccionado.PorcentajeDescuento >= 10) 
        {
            ModalAdmin.Invoke();
        }
        else 
        {
            POS.AgregarDescuentoAdicional(descuentoSucursalSeleccionado.PorcentajeDescuento);
        }
    }

    public void ValidadDescuentoValorManual()
    {

        string inputValue = DescuentoValor.GetValue();

        // TryParse uses the current culture; on failure nothing is stored and no modal for
        // approval opens.
        if (decimal.TryParse(inputValue, out decimal descuentoValor))
        {
            _descuentoValor = descuentoValor;
            ModalAdminDescuentoValor.Invoke();
        }
        else
        {
            Modal.Raise("El valor ingresado no es un número válido.");
        }

    }

    public void IngresarDescuentoValor()
    {
        POS.AgregarDescuentoExtraEnValor(_descuentoValor);
    }

    public void DescuentoValido()
    {
        POS.AgregarDescuentoAdicional(descuentoSucursalSeleccionado.PorcentajeDescuento);
    }

    public void QuitarDescuento()
    {
        Modal.Raise("Descuentos Removidos.");
        POS.QuitarDescuentoAdicional();
    }
    #region limpias

    public void LimpiarLista()
    {
        // Child 0 is kept and the rest destroyed; Destroy takes effect at the end of the frame, so
        // childCount stays fixed while the loop runs.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Transform child = ColumnTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    #endregion

    #region Paginacion
    public void InicializarPaginacion(int total)
    {
        // A new Paginacion resets the current page whenever the list is reloaded.
        paginacion = new Paginacion(total, elementosPorPagina);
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

    #region GAMEEVENTS 
    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);
        Modal.Raise(_string);
    }

    #endregion
}
