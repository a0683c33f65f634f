/*
 * Serializable request of one IdSucursal and an IdProductos list that starts empty.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class NegociosPorSucursalYProductosViewModel
{
    public int IdSucursal { get; set; }
    public List<int> IdProductos { get; set; } = new List<int>();
}
