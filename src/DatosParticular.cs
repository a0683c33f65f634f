/*
 * Serializable record of public string fields only; fecha_nacimiento is text too, so its format is
 * never checked here.
 */
using System;

[Serializable]
public class DatosParticular
{
    public string id_rut;
    public string nombre;
    public string fecha_nacimiento;
    public string direccion;
    public string comuna;
    public string ciudad;
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}
