/*
 * Plain serializable data: an optional id, several code and text fields, optional ids for related
 * records, and two lists of strings.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AltaOModificacionProductoViewModel
{
    public int? Id { get; set; }
    public string CodigoInterno { get; set; }
    public string CodigoProveedor { get; set; }
    public string CodigoReferencia { get; set; }
    public string NombreCorto { get; set; }
    public string DescripcionProducto { get; set; }
    public int? IdMarca { get; set; }
    public int? IdOrigen { get; set; }
    public int? IdCategoria { get; set; }
    public int? IdSubcategoria { get; set; }
    public string Medida { get; set; }
    /// <summary>
    /// Both lists have no initializer, so they start as null rather than empty.
    /// </summary>
    public List<string> Oems { get; set; }
    public List<string> NumerosParte { get; set; }
}
