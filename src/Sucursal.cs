/*
 * Serializable record whose lowercase id property sits beside nested Direccion, Contacto and Plaza
 * objects.
 */
using System;

[Serializable]
public class Sucursal
{
    public int id { get; set; }
    public string Nombre { get; set; }
    public Direccion Direccion { get; set; }
    public Contacto Contacto { get; set; }
    public Plaza Plaza { get; set; }
}
