/*
 * Serializable pair of an integer Id and a UnidadMedida string.
 */
using System;

[Serializable]
public class Medida
{
    public int Id { get; set; }
    public string UnidadMedida { get; set; }
}
