/*
 * Serializable triple: an IdTipoPago, a decimal Monto and a NumeroComprobante string.
 */
using System;

[Serializable]
public class ImporteViewModel
{
    public int IdTipoPago { get; set; }
    public decimal Monto { get; set; }
    public string NumeroComprobante { get; set; }
}
