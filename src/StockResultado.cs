/*
 * Serializable row with every field of Stock plus UbicacionStockNombre, CantidadModificada,
 * CantidadAnterior, the operation fields and document fields. IdDocumento, NumeroDocumento and
 * IdColaborador are nullable, so when they are unset they read null, not 0.
 */
using System;

[Serializable]
public class StockResultado
{
    public int Id { get; set; }
    public int IdUbicacionStock { get; set; }
    public string UbicacionStockNombre { get; set; }
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
    public int Cantidad { get; set; }
    public int StockCritico { get; set; }
    public DateTime FechaModificacion { get; set; }
    public int CantidadModificada { get; set; }
    public int CantidadAnterior { get; set; }
    public int IdTipoOperacion { get; set; }
    public string NombreOperacion { get; set; }
    public int? IdDocumento { get; set; }
    public int? NumeroDocumento { get; set; }
    public string NombreDocumento { get; set; }
    public int? IdColaborador { get; set; }
    public string Comentario { get; set; }
}
