/*
 * Serializable request of one IdCaja and one Fecha DateTime.
 */
using System;

[Serializable]
public class PagosPorCajaYDiaRequest
{
    public int IdCaja { get; set; }
    public DateTime Fecha { get; set; }
}
