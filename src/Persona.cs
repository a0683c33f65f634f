/*
 * Serializable record holding both the id_direccion and id_contacto keys and the Direccion and
 * Contacto objects.
 */
using System;

[Serializable]
public class Persona
{
    public string rut_persona;
    public string nombre_completo;
    public string fecha_nacimiento;
    public int id_direccion;
    public int id_contacto;
    public Direccion Direccion;
    public Contacto Contacto;
}
