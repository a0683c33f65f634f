/*
 * Lists stock locations in pages, with a default of ten per page. ActualizarStock takes
 * DataManager's ubicaciones and calls ListarUbicaciones, which resets paging for the new count.
 * ActualizarPagina then draws one page of rows with alternating colors. The next and previous
 * buttons, wired only while the object is enabled, step the Paginacion and redraw.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class UbicacionesHandler : MonoBehaviour
{
    
    [SerializeField]private int elementosPorPagina = 10;
    
    [Header("Paginacion")] 
    [Space]
     [SerializeField] private TMP_Text paginaActualText;
     [SerializeField] private TMP_Text TotalPaginasText;
     [SerializeField] private TMP_Text totalElementosText;
     [SerializeField] private Button botonPaginaSiguiente;
     [SerializeField] private Button botonPaginaAnterior;
    
     Paginacion paginacion;
     
    public List<UbicacionStock> ubicaciones = new List<UbicacionStock>();

    
    public FilaUbicacion filaStock;
    
    public Transform ColumnTransform;
    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;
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

    public void LimpiarLista()
    {
        // Index 0 is skipped so the first child stays, and deferred Destroy keeps childCount fixed
        // during the loop.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                var child = ColumnTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void ActualizarStock()
    {
        // This assigns the same list object, not a copy. ActualizarPagina relies on that, counting
        // with ubicaciones while reading rows from DataManager.Instance.ubicaciones.
        ubicaciones = DataManager.Instance.ubicaciones;
        ListarUbicaciones();
    }

    public void ListarUbicaciones()
    {
        LimpiarLista();

        // An empty list resets the counters and disables the page buttons.
        if (ubicaciones.Count == 0)
        {
            totalElementosText.text = "0";
            paginaActualText.text = "0";
            TotalPaginasText.text = "0";
            botonPaginaAnterior.interactable = false;
            botonPaginaSiguiente.interactable = false;
            return;
        }

        // Each listing builds a new Paginacion starting from page 1.
        InicializarPaginacion( ubicaciones.Count);
        ActualizarPagina();
    }
    
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void ActualizarPagina()
    {
        // Clearing first means each page shows only its own rows; LimpiarLista keeps the first
        // child of ColumnTransform.
        LimpiarLista();
        
        if (ubicaciones.Count == 0)
        {
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int final = paginacion.ObtenerIndiceFinal();
        
        // Rows are indexed across the whole list, so both the number shown and the color parity
        // follow the global position. If page 2 starts at index 10, its first row shows 11 and
        // gets evenColor.
        for (var i = inicio; i < final; i++)
        {
            var s = DataManager.Instance.ubicaciones[i];
            FilaUbicacion f = Instantiate(filaStock, ColumnTransform);
            
            var posInLista = (i + 1);
            PopulateDatosStock(posInLista, f, s);
            
            if (i % 2 == 0)
            {
                f.Background.color = evenColor;
            }
            else
            {
                f.Background.color = oddColor;
            }
        }

        ActualizarTextoPaginacion();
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
    
    private void PopulateDatosStock(int pos, FilaUbicacion f, UbicacionStock s)
    {
        f.SetId(s.Id);
        // Codigo shows the raw id, while Numero is the position in the full list.
        f.Codigo.text = s.Id.ToString();
        f.Numero.text = pos.ToString();
        // Both the plaza name and the branch name are looked up from the location's branch id.
        f.Plaza.text = DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(s.IdSucursal);
        f.Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(s.IdSucursal);
        f.NombreUbicacion.text = s.NombreUbicacion;
    }
    
}
