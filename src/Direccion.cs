/*
 * Serializable group of three public strings, nested by Empresa, Persona and Sucursal.
 */
using System;

[Serializable]
public class Direccion
{
    public string direccion;
    public string comuna;
    public string ciudad;
}
