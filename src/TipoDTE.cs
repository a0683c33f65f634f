/// <summary>
/// Document type ids, as TipoDocumentoParser names them.
/// </summary>
public enum TipoDTE
{
    COTIZACION = 4,
    RESERVA = 15,
    VOUCHER_ANULACION = 16
}
