/*
 * Serializable record kept in public fields, not properties; fecha_alta and fecha_baja are plain
 * strings, so nothing here checks a date format.
 */
using System;

[Serializable]
public class Cliente
{
    public int id;
    public string id_rut;
    public string nombre;
    public string fecha_alta;
    public string fecha_baja;
    public bool estado;
    public bool posee_credito;
    public int id_credito;
    public int id_tipoCliente;
    public string email;
    public string telefono_principal;
    public int id_direccion;
    public int id_contacto;
}
