/*
 * Flat form of Sucursal: the Direccion and Contacto fields become plain strings, Plaza becomes
 * IdPlaza, and Id is nullable.
 */
using System;

[Serializable]
public class SucursalView
{
    public int? Id { get; set; }
    public string Nombre { get; set; }
    public string Direccion { get; set; }
    public string Comuna { get; set; }
    public string Ciudad { get; set; }
    public string TelefonoPrincipal { get; set; }
    public string TelefonoSecundario { get; set; }
    public string Email { get; set; }
    public int IdPlaza { get; set; }
}
