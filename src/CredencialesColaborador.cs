/*
 * Serializable record in public fields: a Token string, ids and plain name strings.
 */
using System;

[Serializable]
public class CredencialesColaborador
{
    public string Token;
    public int id;
    public string nombre;
    public string cargo;
    public string sucursal;
    public int id_sucursal;
}
