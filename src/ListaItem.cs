/*
 * Serializable holder whose Items list starts empty, not null; IdListaItem is nullable and reads
 * null when unset.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ListaItem
{
    public int? IdListaItem { get; set; }
    public string Comentario { get; set; }
    public DateTime FechaModificacion { get; set; }
    public int IdSucursal { get; set; }
    public bool Estado { get; set; }
    public List<Item> Items { get; set; } = new List<Item>();
}
