// Replacement backend: purchase invoices, documents of type 7 while saved and 8 once their stock is loaded.
using System.Text.Json.Nodes;

public static partial class Api
{
    const int FacturaGuardada = 7, FacturaIngresada = 8;

    static bool EsCompra(Documento x) => x.IdTipoDocumento is FacturaGuardada or FacturaIngresada;

    public static void MapFacturas(WebApplication app)
    {
        var d = Datos.D;
        IResult Lista(IEnumerable<Documento> docs) => Ok(docs.Select(x => x.Json()));

        // The invoice keeps the supplier's number and date; once its stock is loaded it no longer changes.
        app.MapPost("/api/Factura/CrearOModificarFacturaCompra", (JsonObject b) =>
        {
            var factura = b.Leer<Documento>();
            var anterior = d.Documentos.FirstOrDefault(x => x.Id == factura.Id);
            if (d.Sucursales.All(s => s.Id != factura.IdSucursal)) return Falla("La sucursal no existe.");
            if (b.IntN("Id") != null && (anterior == null || !EsCompra(anterior))) return Falla("La factura no existe.");
            if (anterior?.IdTipoDocumento == FacturaIngresada) return Falla("La factura ya tiene su stock cargado: no se puede modificar.");
            if (factura.ListaItem.Items.FirstOrDefault(i => d.Productos.All(p => p.Id != i.Codigo)) is Item item) return Falla($"El producto {item.CodigoInterno} no existe.");
            if (d.Documentos.Any(x => EsCompra(x) && x.Id != factura.Id && x.IdSucursal == factura.IdSucursal && Rut(x.RutEmisor) == Rut(factura.RutEmisor)
                && x.NumeroDocumento == factura.NumeroDocumento)) return Falla($"Ya existe la factura N° {factura.NumeroDocumento} de {factura.NombreEmisor}.");
            var (numero, fecha) = (factura.NumeroDocumento, b.Fecha("FechaActual") ?? DateTime.Now);
            factura.IdTipoDocumento = FacturaGuardada;
            d.GuardarDocumento(factura);
            (factura.NumeroDocumento, factura.FechaEmision) = (numero, fecha);
            return Ok(factura.Json(), anterior == null ? "Factura de compra guardada con éxito." : "Factura de compra modificada con éxito.");
        });

        // Each item's quantity enters at its location as a purchase, all or none; the invoice is then loaded.
        app.MapPost("/api/Factura/AumentarStockPorDocumento", (JsonObject b) =>
        {
            var factura = d.Documentos.FirstOrDefault(x => x.Id == b.Int("IdDocumento") && EsCompra(x));
            if (factura == null) return Falla("La factura no existe.");
            if (factura.IdTipoDocumento == FacturaIngresada) return Falla($"El stock de la factura N° {factura.NumeroDocumento} ya fue cargado.");
            if (factura.ListaItem.Items.Any(i => i.IdUbicacionStock == null)) return Falla("Cada ítem de la factura debe tener una ubicación.");
            factura.IdTipoDocumento = FacturaIngresada;
            var error = d.CambiarStock(factura.ListaItem.Items.Select(i => new CambioStock(i.Codigo ?? 0, factura.IdSucursal, i.IdUbicacionStock.Value, i.Cantidad,
                TipoOperacionStock.Compra)).ToList(), null, $"Factura de compra N° {factura.NumeroDocumento}", factura.Id);
            if (error == null) return Ok(null, $"Stock de la factura N° {factura.NumeroDocumento} cargado con éxito.");
            factura.IdTipoDocumento = FacturaGuardada;
            return Falla(error);
        });

        app.MapPost("/api/Factura/TraerDocumentosConListaItemsTipo7", (JsonObject b) =>
            Lista(d.Documentos.Where(x => x.IdSucursal == b.Int("IdSucursal") && x.IdTipoDocumento == FacturaGuardada)));
        app.MapPost("/api/Factura/TraerDocumentosConListaItemsTipo8", (JsonObject b) =>
            Lista(d.Documentos.Where(x => x.IdSucursal == b.Int("IdSucursal") && x.IdTipoDocumento == FacturaIngresada)));
        // A product's purchases at a branch: the invoices, saved or loaded, that hold it.
        app.MapPost("/api/Factura/ObtenerFacturasPorProductoYSucursal", (JsonObject b) => Lista(d.Documentos.Where(x => EsCompra(x)
            && x.IdSucursal == b.Int("IdSucursal") && x.ListaItem.Items.Any(i => i.Codigo == b.Int("IdProducto")))));
    }
}
