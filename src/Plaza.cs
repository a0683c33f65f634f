/*
 * Serializable pair of an integer Id and a NombrePlaza string.
 */
using System;

[Serializable]
public class Plaza
{
    public int Id { get; set; }
    public string NombrePlaza { get; set; }
}
