/*
 * Serializable request in which one set of origin and destination ids sits beside the whole
 * Productos list, which starts empty, not null.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MoverStockMultipleViewModel
{
    public int IdSucursalOrigen { get; set; }
    public int IdSucursalDestino { get; set; }
    public int IdUbicacionStockOrigen { get; set; }
    public int IdUbicacionStockDestino { get; set; }
    public List<MovimientoProductoViewModel> Productos { get; set; } = new List<MovimientoProductoViewModel>();
}
