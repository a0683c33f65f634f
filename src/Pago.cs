/*
 * Serializable record of integer ids, a FechaModificacion and a decimal TotalPagado; no field is
 * nullable, so unset ids read 0.
 */
using System;

[Serializable]
public class Pago
{
    public int Id { get; set; }
    public int IdDocumento { get; set; }
    public int IdColaborador { get; set; }
    public int IdSucursal { get; set; }
    public int IdCaja { get; set; }
    public int IdListaItem { get; set; }
    public int IdEstadoPago { get; set; }
    public DateTime FechaModificacion { get; set; }
    public decimal TotalPagado { get; set; }
}
