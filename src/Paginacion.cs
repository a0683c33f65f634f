/*
 * Tracks one page position over a known product count, moving forward and back only within
 * 1..TotalPaginas and giving the slice of indices the current page covers.
 */
using UnityEngine;
using UnityEngine.UI;

public class Paginacion
{
    public int ProductosPorPagina { get; set; }
    public int PaginaActual { get; private set; }
    public int TotalProductos { get; private set; }

    /// <summary>
    /// Rounds up so a partial last page counts: 25 products at 10 per page gives 2.5, ceiled to 3.
    /// </summary>
    public int TotalPaginas => Mathf.CeilToInt((float)TotalProductos / ProductosPorPagina);

    public Paginacion(int totalProductos,int productosPorPagina, int paginactual = 1)
    {
        TotalProductos = totalProductos;
        ProductosPorPagina = productosPorPagina;
        PaginaActual = paginactual;
      
    }

    public void SiguientePagina()
    {
        if (PaginaActual < TotalPaginas)
        {
            PaginaActual++;
        }
    }

    public void PaginaAnterior()
    {
        if (PaginaActual > 1)
        {
            PaginaActual--;
        }
    }

    public int ObtenerIndiceInicio()
    {
        return (PaginaActual - 1) * ProductosPorPagina;
    }

    /// <summary>
    /// Exclusive end of the page's slice; on page 3 of 25 products at 10 per page the range is 20
    /// up to min(30, 25) = 25.
    /// </summary>
    public int ObtenerIndiceFinal()
    {

        return Mathf.Min(PaginaActual * ProductosPorPagina, TotalProductos);
    }

    public bool EsPrimeraPagina()
    {
        return PaginaActual == 1;
    }

    public bool EsUltimaPagina()
    {
        return PaginaActual >= TotalPaginas;
    }

    public bool IrAPagina(int pagina)
    {
        if (pagina >= 1 && pagina <= TotalPaginas)
        {
            PaginaActual = pagina;
            return true;
        }
        return false;
    }
}
