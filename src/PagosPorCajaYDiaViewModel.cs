/*
 * Serializable row in which TotalPagado sits beside six decimal amounts, from Efectivo to
 * CuentaCorriente, and NumerosComprobante is one string; nothing here ties the six to TotalPagado.
 */
using System;

[Serializable]
public class PagosPorCajaYDiaViewModel
{
    public DateTime FechaHoraPago { get; set; }
    public decimal TotalPagado { get; set; }
    public int IdDocumento { get; set; }
    public int IdSucursal { get; set; }
    public int IdColaborador { get; set; }
    public decimal Efectivo { get; set; }
    public decimal TarjetaCredito { get; set; }
    public decimal TarjetaDebito { get; set; }
    public decimal TransferenciaBancaria { get; set; }
    public decimal Cheque { get; set; }
    public decimal CuentaCorriente { get; set; }
    public string NumerosComprobante { get; set; }
}
