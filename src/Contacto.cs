/*
 * Serializable group of three public string fields, with no validation.
 */
using System;

[Serializable]
public class Contacto
{
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}
