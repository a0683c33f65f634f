/*
 * Serializable record in public fields, nesting one Direccion and one Contacto object.
 */
using System;

[Serializable]
public class Empresa
{
    public string rut_empresa;
    public string razon_social;
    public string giro;
    public Direccion direccion;
    public Contacto contacto;
}
