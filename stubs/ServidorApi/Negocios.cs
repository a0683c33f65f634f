// Replacement backend: the pricing of each product per branch (the last one is its price), and the products for sale.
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

    /// <summary>Stores a pricing, refused for an unknown product or branch.</summary>
    public string GuardarNegocio(Negocio n)
    {
        if (Productos.All(p => p.Id != n.IdProducto)) return "El producto no existe.";
        if (Sucursales.All(s => s.Id != n.IdSucursal)) return "La sucursal no existe.";
        n.Id = Api.Siguiente(Negocios, x => x.Id);
        n.FechaRegistro = DateTime.Now;
        Negocios.Add(n);
        return null;
    }
}

public static partial class Api
{
    public static void MapNegocios(WebApplication app)
    {
        var d = Datos.D;
        app.MapPost("/api/Negocio/AltaNegocio", (JsonObject b) =>
            d.GuardarNegocio(b.Leer<Negocio>()) is string error ? Falla(error) : Ok(null, "Negocio registrado con éxito."));
        app.MapPost("/api/Negocio/ObtenerUltimoNegocio", (JsonObject b) => Ok(d.UltimoNegocio(b.Int("IdProducto"), b.Int("IdSucursal"))?.Json()));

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
