/*
 * Plain serializable data: an optional id and a name text.
 */
using System;

[Serializable]
public class AltaOModificacionPlazaViewModel
{
    public int? Id { get; set; }
    public string NombrePlaza { get; set; }
}
