/*
 * Serializable line record whose CodigoInterno and Descripcion start empty, not null.
 */
using System;

[Serializable]
public class Item
{
    public int? Id { get; set; }
    public int IdTipoItem { get; set; }
    public int? Codigo { get; set; }
    public string CodigoInterno { get; set; } = "";
    public string Descripcion { get; set; } = "";
    public int Cantidad { get; set; }
    public decimal PrecioUnitario { get; set; }
    public decimal? DescuentoUnitario { get; set; }
    public decimal? DescuentoTotal { get; set; }
    public decimal ValorTotal { get; set; }
    public bool Estado { get; set; }
    public int? IdUbicacionStock { get; set; }
    public float DescuentoPorcentaje { get; set; }

    /// <summary>
    /// MemberwiseClone is shallow, but every field is a value type or a string, so the copy shares
    /// nothing mutable with the original.
    /// </summary>
    public Item Clone() => (Item)MemberwiseClone();
}
