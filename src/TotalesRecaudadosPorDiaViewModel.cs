/*
 * Serializable row of a Fecha and TotalRecaudado beside the same six decimal amounts as
 * PagosPorCajaYDiaViewModel.
 */
using System;

[Serializable]
public class TotalesRecaudadosPorDiaViewModel
{
    public DateTime Fecha { get; set; }
    public decimal TotalRecaudado { get; set; }
    public decimal Efectivo { get; set; }
    public decimal TarjetaCredito { get; set; }
    public decimal TarjetaDebito { get; set; }
    public decimal TransferenciaBancaria { get; set; }
    public decimal Cheque { get; set; }
    public decimal CuentaCorriente { get; set; }
}
