/*
 * Serializable pair of an integer Id and a Nombre string.
 */
using System;

[Serializable]
public class Marca
{
    public int Id { get; set; }
    public string Nombre { get; set; }
}
