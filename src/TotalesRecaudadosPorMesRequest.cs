/*
 * Serializable request of an IdSucursal and plain integer Mes and Anio.
 */
using System;

[Serializable]
public class TotalesRecaudadosPorMesRequest
{
    public int IdSucursal { get; set; }
    public int Mes { get; set; }
    public int Anio { get; set; }
}
