/*
 * Serializable record of an integer Id, a Nombre and an integer IdCategoria.
 */
using System;

[Serializable]
public class Subcategoria
{
    public int Id { get; set; }
    public string Nombre { get; set; }
    public int IdCategoria { get; set; }
}
