/*
 * Adds a nullable Id and a FechaModificacion to the fields of ViewModelDescuentoSucursal.
 */
using System;

[Serializable]
public class Descuento : ViewModelDescuentoSucursal
{
    public int? Id { get; set; }
    public DateTime FechaModificacion { get; set; }
}
