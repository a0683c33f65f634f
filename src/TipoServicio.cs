/*
 * Serializable pair of an integer Id and a TipoServicioNombre string.
 */
using System;

[Serializable]
public class TipoServicio
{
    public int Id { get; set; }
    public string TipoServicioNombre { get; set; }
}
