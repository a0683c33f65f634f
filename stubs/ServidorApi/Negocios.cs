// Replacement backend: the pricing of each product per branch (the last one is its price), its bulk load, and the products for sale.
using System.Text.Json;
using System.Text.Json.Nodes;

public class Negocio
{
    public int Id, IdProducto, IdSucursal;
    public decimal Flete, LeyRep, OtrosCostos, CostoFacturaNeto, CostoTotal, Neto, Iva, PrecioFinal;
    public float? FletePorcentaje, LeyRepPorcentaje, CreditoPorcentaje, VariacionPorcentaje, Margen;
    public DateTime FechaRegistro = DateTime.Now;
    public bool PermiteDescuentos = true;

    public JsonNode Json() => Api.Camel(this);
}

public partial class Datos
{
    public List<Negocio> Negocios = new();

    /// <summary>The current pricing of a product in a branch: the last one stored.</summary>
    public Negocio UltimoNegocio(int idProducto, int idSucursal) =>
        Negocios.LastOrDefault(n => n.IdProducto == idProducto && n.IdSucursal == idSucursal);

    public string ValidarNegocio(Negocio n) => Productos.All(p => p.Id != n.IdProducto) ? "El producto no existe."
        : Sucursales.All(s => s.Id != n.IdSucursal) ? "La sucursal no existe." : null;

    /// <summary>Stores a pricing, refused for an unknown product or branch. One sent without a margin
    /// keeps the margin its final price gives over its cost.</summary>
    public string GuardarNegocio(Negocio n)
    {
        if (ValidarNegocio(n) is string error) return error;
        n.Id = Api.Siguiente(Negocios, x => x.Id);
        n.VariacionPorcentaje ??= 0;
        n.Margen ??= n.CostoTotal > 0 ? (float)Math.Round((n.Neto - n.CostoTotal) / n.CostoTotal * 100, 1) : 0;
        n.FechaRegistro = DateTime.Now;
        Negocios.Add(n);
        return null;
    }
}

public static partial class Api
{
    static readonly string[] ColumnasNegocios =
    {
        "Código Interno", "Flete (%)", "Flete", "Ley REP (%)", "Ley REP", "Crédito (%)", "Otros Costos", "Costo Factura Neto", "Precio Final",
        "Cantidad", "Stock Crítico", "Ubicación", "Observaciones"
    };

    public static void MapNegocios(WebApplication app)
    {
        var d = Datos.D;
        app.MapPost("/api/Negocio/AltaNegocio", (JsonObject b) =>
            d.GuardarNegocio(b.Leer<Negocio>()) is string error ? Falla(error) : Ok(null, "Negocio registrado con éxito."));
        app.MapPost("/api/Negocio/ObtenerUltimoNegocio", (JsonObject b) => Ok(d.UltimoNegocio(b.Int("IdProducto"), b.Int("IdSucursal"))?.Json()));
        app.MapPost("/api/Negocio/ObtenerHistorialNegocio", (JsonObject b) =>
            Ok(d.Negocios.Where(n => n.IdProducto == b.Int("IdProducto") && n.IdSucursal == b.Int("IdSucursal")).Reverse().Select(n => n.Json())));
        app.MapPost("/api/Negocio/ObtenerUltimosNegocios", (JsonObject b) => Ok((b["IdProductos"]?.AsArray() ?? new JsonArray())
            .Select(p => d.UltimoNegocio((int)p, b.Int("IdSucursal"))).Where(n => n != null).Distinct().Select(n => n.Json())));
        // The prices of an invoice's lines: all of them, or none if one is refused.
        app.MapPost("/api/Negocio/CargarNegocioFactura", (JsonArray filas) =>
        {
            var negocios = filas.Select(f => f.Leer<Negocio>()).ToList();
            if (negocios.Select(d.ValidarNegocio).FirstOrDefault(e => e != null) is string error) return Falla(error);
            negocios.ForEach(n => d.GuardarNegocio(n));
            return Ok(null, $"Precios de {negocios.Count} productos registrados con éxito.");
        });

        app.MapPost("/api/Negocio/GenerarPlantillaCargaMasivaNegocios", () => Planilla("PlantillaCargaMasivaNegocios", ColumnasNegocios, new List<object[]>()));
        // Each row of the sheet is a product's pricing in the branch and the stock it brings to a location, all rows or none.
        app.MapPost("/api/Negocio/CargaMasivaNegocios", (JsonArray filas) =>
        {
            var productos = filas.Select(f => d.Productos.FirstOrDefault(p => string.Equals(p.CodigoInterno, f.Str("CodigoInterno"), StringComparison.OrdinalIgnoreCase))).ToList();
            if (productos.IndexOf(null) is var i && i >= 0) return Falla($"No existe el producto con código interno {filas[i].Str("CodigoInterno")}.");
            var negocios = filas.Select(f => f.Leer<Negocio>()).ToList();
            for (var n = 0; n < negocios.Count; n++) negocios[n].IdProducto = productos[n].Id;
            if (negocios.Select(d.ValidarNegocio).FirstOrDefault(e => e != null) is string error) return Falla(error);
            if (d.CambiarStock(filas.Select((f, n) => new CambioStock(productos[n].Id, f.Int("IdSucursal"), f.Int("IdUbicacionStock"), f.Int("Cantidad"),
                TipoOperacionStock.Ingreso, f.Int("StockCritico"))).ToList(), null, "Carga masiva de negocios") is string rechazo) return Falla(rechazo);
            negocios.ForEach(n => d.GuardarNegocio(n));
            return Ok(null, $"Carga masiva de negocios: {negocios.Count} productos con su precio y su stock.");
        });

        // A product for sale is one row for each location of the branch that holds it, or one row with no stock.
        app.MapPost("/api/Producto/TraerProductosNegocio", (JsonObject b) =>
        {
            var idSucursal = b.Int("IdSucursal");
            var sucursal = d.Sucursales.FirstOrDefault(s => s.Id == idSucursal);
            return Ok(d.Productos.SelectMany(p =>
            {
                var json = (JsonObject)JsonSerializer.SerializeToNode(p.Json());
                json["precio"] = d.UltimoNegocio(p.Id, idSucursal)?.PrecioFinal ?? 0;
                json["nombreSucursal"] = sucursal?.Nombre;
                json["permite_descuentos"] = d.UltimoNegocio(p.Id, idSucursal)?.PermiteDescuentos;
                var stocks = d.Stocks.Where(s => s.IdProducto == p.Id && s.IdSucursal == idSucursal).ToList();
                if (stocks.Count == 0) return new[] { Con(json, 0, null, null) };
                return stocks.Select(s => Con(json.DeepClone().AsObject(), s.Cantidad, s.IdUbicacionStock,
                    d.Ubicaciones.FirstOrDefault(u => u.Id == s.IdUbicacionStock)?.NombreUbicacion)).ToArray();
            }));
        });
    }

    static JsonObject Con(JsonObject fila, int totalStock, int? idUbicacion, string ubicacion)
    {
        fila["totalStock"] = totalStock;
        fila["idUbicacionStock"] = idUbicacion;
        fila["nombreUbicacion"] = ubicacion;
        return fila;
    }
}
