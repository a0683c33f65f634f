/*
 * Serializable record whose Subcategorias list starts empty, not null, so callers can add to it at
 * once.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Categoria
{
    public int Id { get; set; }
    public string Nombre { get; set; }
    public List<Subcategoria> Subcategorias { get; set; } = new List<Subcategoria>();
}
