// Replacement backend: the sales' document listings (day, week, types, with items), a document's stock taken out, the branch's saved lists.
using System.Text.Json.Nodes;

public static partial class Api
{
    public static void MapVentas(WebApplication app)
    {
        var d = Datos.D;
        IResult Documentos(JsonNode b, Func<Documento, bool> filtro) =>
            Ok(d.Documentos.Where(x => x.IdSucursal == b.Int("IdSucursal") && filtro(x)).Select(x => x.Json()));
        // The week of the server's calendar starts on Monday.
        DateTime Lunes() => DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));

        app.MapPost("/api/Documento/TraerDocumentosConListaItems", (JsonObject b) => Documentos(b, x => true));
        app.MapPost("/api/Documento/TraerDocumentosDiaActual", (JsonObject b) => Documentos(b, x => x.FechaEmision.Date == DateTime.Today));
        app.MapPost("/api/Documento/TraerDocumentosSemanaActual", (JsonObject b) => Documentos(b, x => x.FechaEmision >= Lunes() && x.FechaEmision < Lunes().AddDays(7)));
        app.MapPost("/api/Documento/ObtenerDocumentosPorTipos", (JsonObject b) =>
        {
            var tipos = b["IdsTipoDocumento"]?.AsArray().Select(t => (int)t).ToList() ?? new();
            return Documentos(b, x => tipos.Contains(x.IdTipoDocumento));
        });
        app.MapPost("/api/Documento/ObtenerDocumentosPorTipoYSucursal", (JsonObject b) => Documentos(b, x => x.IdTipoDocumento == b.Int("IdTipoDocumento")));

        // The products of a stored document leave the stock of their locations, as a sale of that document.
        app.MapPost("/api/Documento/ActualizarStockPorDocumento", (JsonObject b) =>
        {
            if (d.Documentos.FirstOrDefault(x => x.Id == b.Int("IdDocumento")) is not Documento doc) return Falla("El documento no existe.");
            if (d.MovimientosStock.Any(m => m.IdDocumento == doc.Id)) return Falla("El stock del documento ya fue actualizado.");
            var cambios = doc.ListaItem.Items.Where(i => i.IdTipoItem == 1 && i.Codigo != null && i.IdUbicacionStock != null)
                .Select(i => new CambioStock(i.Codigo.Value, doc.IdSucursal, i.IdUbicacionStock.Value, i.Cantidad, TipoOperacionStock.Venta)).ToList();
            if (cambios.Count == 0) return Falla("El documento no tiene productos con ubicación.");
            return d.CambiarStock(cambios, doc.IdVendedor, null, doc.Id) is string error ? Falla(error) : Ok(null, "Stock del documento actualizado con éxito.");
        });

        app.MapPost("/api/Lista/TraerListaItemsConItemsPorSucursal", (JsonObject b) => Ok(d.Listas.Where(l => l.IdSucursal == b.Int("IdSucursal")).Select(l => Camel(l))));
    }
}
