/*
 * Serializable request whose Mes, Anio and IdCaja are nullable and read null when unset.
 */
using System;

[Serializable]
public class TotalesRecaudadosPorDiaYCajaRequest
{
    public int IdSucursal { get; set; }
    public int? Mes { get; set; }
    public int? Anio { get; set; }
    public int? IdCaja { get; set; }
}
