/*
 * Serializable record of Id, NombreUbicacion, IdSucursal and a bool Estado.
 */
using System;

[Serializable]
public class UbicacionStock
{
    public int Id { get; set; }
    public string NombreUbicacion { get; set; }
    public int IdSucursal { get; set; }
    public bool Estado { get; set; }
}
