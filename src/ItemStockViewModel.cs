/*
 * Serializable record of integers; only IdDocumento is nullable, reading null when unset.
 */
using System;

[Serializable]
public class ItemStockViewModel
{
    public int Codigo { get; set; }
    public int Cantidad { get; set; }
    public int IdUbicacionStock { get; set; }
    public int IdSucursal { get; set; }
    public int IdTipoOperacion { get; set; }
    public int? IdDocumento { get; set; }
}
