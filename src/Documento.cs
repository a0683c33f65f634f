/*
 * Serializable record in which Emisor and Receptor each get the same eight string fields, and
 * amounts are decimal. Nullable ids, dates and TotalDescuentos read null when unset, while plain
 * int and decimal fields read 0. ListaItem starts as an empty ListaItem, so ListaItem.Items can be
 * used at once.
 */
using System;

[Serializable]
public class Documento
{
    public int? Id { get; set; }
    public int NumeroDocumento { get; set; }
    public string RutEmisor { get; set; }
    public string NombreEmisor { get; set; }
    public string RutReceptor { get; set; }
    public string NombreReceptor { get; set; }
    public string GiroEmisor { get; set; }
    public string GiroReceptor { get; set; }
    public string ComunaEmisor { get; set; }
    public string ComunaReceptor { get; set; }
    public string CiudadEmisor { get; set; }
    public string CiudadReceptor { get; set; }
    public string DireccionEmisor { get; set; }
    public string DireccionReceptor { get; set; }
    public string EmailEmisor { get; set; }
    public string EmailReceptor { get; set; }
    public string TelefonoEmisor { get; set; }
    public string TelefonoReceptor { get; set; }
    /// <summary>
    /// Nullable, unlike Neto, Iva and Total, so an unset value (null) stays distinct from a zero
    /// one.
    /// </summary>
    public decimal? TotalDescuentos { get; set; }
    public decimal Neto { get; set; }
    public decimal Iva { get; set; }
    public decimal Total { get; set; }
    public DateTime? FechaEmision { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public int IdVendedor { get; set; }
    public string NombreVendedor { get; set; }
    public string Comentarios { get; set; }
    /// <summary>
    /// A separate int; nothing here ties it to ListaItem.IdListaItem.
    /// </summary>
    public int IdListaItem { get; set; }
    public int IdTipoDocumento { get; set; }
    public int IdSucursal { get; set; }
    public int IdTipoCliente { get; set; }
    public int? IdTipoAfecto { get; set; }
    public int? IdTipoPago { get; set; }
    public int DiasCredito { get; set; }
    public ListaItem ListaItem { get; set; } = new ListaItem();
}
