/*
 * Same kind of fields as Negocio, but every Porcentaje field is a plain float, so an unset one
 * reads 0 rather than null; combining them with the decimal amounts needs an explicit cast.
 */
using System;

[Serializable]
public class NegocioFacturaCargaViewModel
{
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
    public decimal Flete { get; set; }
    public float FletePorcentaje { get; set; }
    public decimal LeyRep { get; set; }
    public float LeyRepPorcentaje { get; set; }
    public float CreditoPorcentaje { get; set; }
    public float VariacionPorcentaje { get; set; }
    public decimal CostoFacturaNeto { get; set; }
    public decimal CostoTotal { get; set; }
    public decimal Neto { get; set; }
    public decimal Iva { get; set; }
    public decimal PrecioFinal { get; set; }
}
