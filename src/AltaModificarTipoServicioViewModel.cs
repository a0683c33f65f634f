/*
 * Plain serializable data: an optional id and one text value.
 */
using System;

[Serializable]
public class AltaModificarTipoServicioViewModel
{
    public int? Id { get; set; }
    public string TipoServicioNombre { get; set; }
}
