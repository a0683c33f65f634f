/*
 * Like UbicacionStock without Estado, and with a nullable Id.
 */
using System;

[Serializable]
public class UbicacionStockViewModel
{
    public int? Id { get; set; }
    public string NombreUbicacion { get; set; }
    public int IdSucursal { get; set; }
}
