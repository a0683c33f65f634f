/// <summary>
/// Builds an AltaOModificacionDocumentoViewModel from a Documento by assigning each listed field
/// directly, with no validation or conversion. The one exception is TotalDescuentos:
/// GetValueOrDefault turns a null source value into the default of its underlying type, so the view
/// model never receives null there. Identity, emitter, receiver, seller, amounts, due date, type,
/// branch, client type and item list all come across unchanged under the same property names.
/// </summary>
public static class DocumentoMapper
{
    public static AltaOModificacionDocumentoViewModel ConvertirADocumentoViewModel(Documento documento)
    {
        return new AltaOModificacionDocumentoViewModel
        {
            Id = documento.Id,
            RutEmisor = documento.RutEmisor,
            NombreEmisor = documento.NombreEmisor,
            RutReceptor = documento.RutReceptor,
            NombreReceptor = documento.NombreReceptor,
            GiroEmisor = documento.GiroEmisor,
            GiroReceptor = documento.GiroReceptor,
            ComunaEmisor = documento.ComunaEmisor,
            ComunaReceptor = documento.ComunaReceptor,
            CiudadEmisor = documento.CiudadEmisor,
            CiudadReceptor = documento.CiudadReceptor,
            DireccionEmisor = documento.DireccionEmisor,
            DireccionReceptor = documento.DireccionReceptor,
            EmailEmisor = documento.EmailEmisor,
            EmailReceptor = documento.EmailReceptor,
            TelefonoEmisor = documento.TelefonoEmisor,
            TelefonoReceptor = documento.TelefonoReceptor,
            IdVendedor = documento.IdVendedor,
            NombreVendedor = documento.NombreVendedor,
            Comentarios = documento.Comentarios,
            TotalDescuentos = documento.TotalDescuentos.GetValueOrDefault(), // Valor predeterminado si es null
            Neto = documento.Neto,
            Iva = documento.Iva,
            Total = documento.Total,
            FechaVencimiento = documento.FechaVencimiento,
            IdTipoDocumento = documento.IdTipoDocumento,
            IdSucursal = documento.IdSucursal,
            IdTipoCliente = documento.IdTipoCliente,

            ListaItem = documento.ListaItem
        };
    }

}
