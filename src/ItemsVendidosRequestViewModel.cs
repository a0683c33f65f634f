/*
 * Serializable request of two DateTime bounds and an IdSucursal.
 */
using System;

[Serializable]
public class ItemsVendidosRequestViewModel
{
    public DateTime FechaInicio { get; set; }
    public DateTime FechaFin { get; set; }
    public int IdSucursal { get; set; }
}
