/*
 * Plain serializable data: an optional id and a unit text.
 */
using System;

[Serializable]
public class AltaOModificacionMedidaViewModel
{
    public int? Id { get; set; }
    public string UnidadMedida { get; set; }
}
