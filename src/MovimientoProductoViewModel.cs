/*
 * Declaring its two-argument constructor removes the implicit parameterless one, so every instance
 * is built with both values given.
 */
using System;

[Serializable]
public class MovimientoProductoViewModel
{
    public int IdProducto { get; set; }
    public int Cantidad { get; set; }

    public MovimientoProductoViewModel(int idProducto, int cantidad)
    {
        IdProducto = idProducto;
        Cantidad = cantidad;
    }
}
