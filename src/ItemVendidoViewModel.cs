/*
 * Serializable record: Codigo, DescuentoTotal and Categoria are nullable, while Fecha, a plain
 * DateTime, reads DateTime.MinValue when unset.
 */
using System;

[Serializable]
public class ItemVendidoViewModel
{
    public int? Codigo { get; set; }
    public string CodigoInterno { get; set; }
    public string CodigoProveedor { get; set; }
    public int Cantidad { get; set; }
    public decimal? DescuentoTotal { get; set; }
    public decimal ValorTotal { get; set; }
    public int TipoItem { get; set; }
    public int? Categoria { get; set; }
    public DateTime Fecha { get; set; }
    public int IdDocumento { get; set; }
}
