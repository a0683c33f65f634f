/*
 * Serializable record in public fields that carries both the id_ keys and the Persona, Cargo and
 * Sucursal objects; nothing here keeps the two in step.
 */
using System;

[Serializable]
public class Colaborador
{
    public int id;
    public string rut_persona;
    public DateTime fecha_alta;
    public DateTime? fecha_baja;
    public string password;
    public int id_cargo;
    public int id_permisos;
    public bool estado;
    public int id_sucursal;
    public Persona Persona;
    public Cargo Cargo;
    public Sucursal Sucursal;
}
