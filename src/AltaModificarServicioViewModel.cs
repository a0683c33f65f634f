/*
 * Plain serializable data: an optional id, text fields, decimal money amounts, a minute count, two
 * integer ids, and optional percentage and value beside a required total.
 */
using System;

[Serializable]
public class AltaModificarServicioViewModel
{
    public int? Id { get; set; }
    public string Nombre { get; set; }
    public string Descripcion { get; set; }
    public decimal Precio { get; set; }
    public int Minutos { get; set; }
    public int IdSucursal { get; set; }
    public int IdTipoServicio { get; set; }
    public float? BonificacionPorcentaje { get; set; }
    public decimal? BonificacionValor { get; set; }
    public decimal BonificacionTotal { get; set; }
}
