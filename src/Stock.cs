/*
 * Serializable record of integer ids and quantities, plus a FechaModificacion that reads
 * DateTime.MinValue when unset.
 */
using System;

[Serializable]
public class Stock
{
    public int Id { get; set; }
    public int IdUbicacionStock { get; set; }
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
    public int Cantidad { get; set; }
    public int StockCritico { get; set; }
    public DateTime FechaModificacion { get; set; }
}
