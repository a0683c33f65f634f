/*
 * Serializable record of an integer Id, a NombreCaja string and an integer IdSucursal.
 */
using System;

[Serializable]
public class Caja
{
    public int Id { get; set; }
    public string NombreCaja { get; set; }
    public int IdSucursal { get; set; }
}
