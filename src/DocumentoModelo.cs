/*
 * Defines two document shapes with emitter and receiver details, totals, dates, type and branch
 * ids, and a ListaItem of lines. FacturaCompraViewModel adds NumeroDocumento, FechaActual,
 * DiasCredito, IdTipoAfecto and IdTipoPago, while AltaOModificacionDocumentoViewModel adds
 * IdVendedor. Both create an empty ListaItem on construction, so the item list is not null until a
 * caller replaces it.
 */
using System;
using UnityEngine;
#region FacturaCompraViewModel #1
[System.Serializable]
public class FacturaCompraViewModel
{
    public int? Id { get; set; }

    public int NumeroDocumento { get; set; }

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
    public string Comentarios { get; set; }

    /// <summary>
    /// Amounts use decimal, so sums of money keep exact base-10 values instead of binary fractions.
    /// </summary>
    public decimal TotalDescuentos { get; set; }
    public decimal Neto { get; set; }
    public decimal IVA { get; set; }
    public decimal Total { get; set; }

    /// <summary>
    /// FechaVencimiento and DiasCredito may be null, while FechaActual always holds a value and is
    /// DateTime.MinValue if never set.
    /// </summary>
    public DateTime? FechaVencimiento { get; set; }

    public DateTime FechaActual { get; set; }

    public int? DiasCredito { get; set; }

    public int IdTipoDocumento { get; set; }
    public int IdSucursal { get; set; }
    public int IdTipoCliente { get; set; }
    public string NombreVendedor { get; set; }

    public int? IdTipoAfecto { get; set; }
    public int? IdTipoPago { get; set; }

    // Emisor
    public string RutEmisor { get; set; } = string.Empty;
    public string NombreEmisor { get; set; } = string.Empty;

    // Lista de ítems
    public ListaItem ListaItem { get; set; } = new ListaItem();
}
#endregion FacturaCompraViewModel

#region AltaOModificacionDocumentoViewModel #2

[System.Serializable]
public class AltaOModificacionDocumentoViewModel
{
    public int? Id { get; set; }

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
    public int? IdVendedor { get; set; }
    public string NombreVendedor { get; set; }
    public string Comentarios { get; set; }

    /// <summary>
    /// Explicit backing field for TotalDescuentos; the getter and setter pass the value straight
    /// through, so it behaves like an auto-property that starts at 0.
    /// </summary>
    private decimal totalDescuentos = 0;

    public decimal TotalDescuentos
    {
        get => totalDescuentos;
        set => totalDescuentos = value;
    }

    public decimal Neto { get; set; }
    public decimal Iva { get; set; }
    public decimal Total { get; set; }
    public DateTime? FechaVencimiento { get; set; }

    public int IdTipoDocumento { get; set; }
    public int IdSucursal { get; set; }
    public int IdTipoCliente { get; set; }

    public ListaItem ListaItem { get; set; }
    /// <summary>
    /// The constructor creates the empty ListaItem, because the property declaration in this class
    /// has no initializer.
    /// </summary>
    public AltaOModificacionDocumentoViewModel(){
        ListaItem = new ListaItem();
    }
}
#endregion AltaOModificacionDocumentoViewModel
