/*
 * Serializable request with the fields of Stock except FechaModificacion, a nullable Id, and added
 * Comentario and IdColaborador.
 */
using System;

[Serializable]
public class StockViewModel
{
    public int? Id { get; set; }
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
    public int IdUbicacionStock { get; set; }
    public int Cantidad { get; set; }
    public int StockCritico { get; set; }
    public string Comentario { get; set; }
    public int IdColaborador { get; set; }
}
