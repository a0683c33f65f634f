/*
 * Serializable request for one IdProducto: the same origin and destination ids as
 * MoverStockMultipleViewModel, plus Cantidad, Comentario and IdColaborador.
 */
using System;

[Serializable]
public class MoverStockViewModel
{
    public int IdProducto { get; set; }
    public int IdSucursalOrigen { get; set; }
    public int IdSucursalDestino { get; set; }
    public int IdUbicacionStockOrigen { get; set; }
    public int IdUbicacionStockDestino { get; set; }
    public int Cantidad { get; set; }
    public string Comentario { get; set; }
    public int IdColaborador { get; set; }
}
