// Replacement backend: stock locations, each product's stock per branch and location, and the history of every change.
using System.Text.Json.Nodes;

public class UbicacionStock
{
    public int Id, IdSucursal;
    public string NombreUbicacion;
    public bool Estado = true;

    public object Json() => new { id = Id, nombreUbicacion = NombreUbicacion, idSucursal = IdSucursal, estado = Estado };
}

/// <summary>The current quantity of a product at a location of a branch.</summary>
public class Stock
{
    public int Id, IdProducto, IdSucursal, IdUbicacionStock, Cantidad, StockCritico;
    public DateTime FechaModificacion = DateTime.Now;

    public object Json() => new
    {
        id = Id, idUbicacionStock = IdUbicacionStock, idProducto = IdProducto, idSucursal = IdSucursal,
        cantidad = Cantidad, stockCritico = StockCritico, fechaModificacion = FechaModificacion
    };
}

/// <summary>A kind of stock change: a positive quantity of it adds stock when Signo is 1, takes it out when -1.
/// The rotation screen counts 2 as bought and 5 as sold; the sales and work-order screens send 5.</summary>
public record TipoOperacionStock(int Id, string Nombre, int Signo)
{
    public static readonly TipoOperacionStock Ingreso = new(1, "Ingreso de stock", 1), Compra = new(2, "Compra", 1),
        Ajuste = new(3, "Ajuste de stock", 1), TrasladoSalida = new(4, "Traslado de salida", -1), Venta = new(5, "Venta", -1),
        TrasladoEntrada = new(6, "Traslado de entrada", 1);
    public static readonly TipoOperacionStock[] Todos = { Ingreso, Compra, Ajuste, TrasladoSalida, Venta, TrasladoEntrada };
}

/// <summary>A change asked of a stock: the quantity of an operation at a product's location, and its critical level if it sets one.</summary>
public record CambioStock(int IdProducto, int IdSucursal, int IdUbicacionStock, int Cantidad, TipoOperacionStock Tipo, int? StockCritico = null);

/// <summary>One change of a stock, as its history keeps it.</summary>
public class MovimientoStock
{
    public int Id, IdProducto, IdSucursal, IdUbicacionStock, Cantidad, StockCritico, CantidadAnterior, CantidadModificada, IdTipoOperacion;
    public int? IdDocumento, NumeroDocumento, IdColaborador;
    public string NombreOperacion, NombreDocumento, Comentario;
    public DateTime Fecha = DateTime.Now;

    public object Json() => new
    {
        id = Id, idUbicacionStock = IdUbicacionStock, ubicacionStockNombre = Datos.D.Ubicaciones.FirstOrDefault(u => u.Id == IdUbicacionStock)?.NombreUbicacion,
        idProducto = IdProducto, idSucursal = IdSucursal, cantidad = Cantidad, stockCritico = StockCritico, fechaModificacion = Fecha,
        cantidadModificada = CantidadModificada, cantidadAnterior = CantidadAnterior, idTipoOperacion = IdTipoOperacion, nombreOperacion = NombreOperacion,
        idDocumento = IdDocumento, numeroDocumento = NumeroDocumento, nombreDocumento = NombreDocumento, idColaborador = IdColaborador, comentario = Comentario
    };
}

public partial class Datos
{
    public List<UbicacionStock> Ubicaciones = new();
    public List<Stock> Stocks = new();
    public List<MovimientoStock> MovimientosStock = new();

    /// <summary>Every stock change goes through here: it makes all the changes, each kept in the history, or none of them.
    /// Returns why they are refused (a product or location that does not exist, a stock that would fall below 0), else null.</summary>
    public string CambiarStock(List<CambioStock> cambios, int? idColaborador, string comentario, int? idDocumento = null)
    {
        foreach (var c in cambios)
        {
            if (Productos.All(p => p.Id != c.IdProducto)) return $"El producto {c.IdProducto} no existe.";
            if (!Ubicaciones.Any(u => u.Id == c.IdUbicacionStock && u.IdSucursal == c.IdSucursal))
                return $"La ubicación {c.IdUbicacionStock} no existe en la sucursal {c.IdSucursal}.";
        }
        foreach (var g in cambios.GroupBy(c => (c.IdProducto, c.IdSucursal, c.IdUbicacionStock)))
        {
            var actual = Stocks.FirstOrDefault(s => (s.IdProducto, s.IdSucursal, s.IdUbicacionStock) == g.Key)?.Cantidad ?? 0;
            var nueva = actual + g.Sum(c => c.Tipo.Signo * c.Cantidad);
            if (nueva < 0)
                return $"El stock de {Productos.First(p => p.Id == g.Key.IdProducto).CodigoInterno} en {Ubicaciones.First(u => u.Id == g.Key.IdUbicacionStock).NombreUbicacion} no puede quedar en {nueva}: hay {actual}.";
        }
        var documento = Documentos.FirstOrDefault(x => x.Id == idDocumento);
        foreach (var c in cambios)
        {
            var s = Stocks.FirstOrDefault(x => (x.IdProducto, x.IdSucursal, x.IdUbicacionStock) == (c.IdProducto, c.IdSucursal, c.IdUbicacionStock));
            if (s == null) Stocks.Add(s = new Stock { Id = Api.Siguiente(Stocks, x => x.Id), IdProducto = c.IdProducto, IdSucursal = c.IdSucursal, IdUbicacionStock = c.IdUbicacionStock });
            var anterior = s.Cantidad;
            s.Cantidad += c.Tipo.Signo * c.Cantidad;
            s.StockCritico = c.StockCritico ?? s.StockCritico;
            s.FechaModificacion = DateTime.Now;
            MovimientosStock.Add(new MovimientoStock
            {
                Id = Api.Siguiente(MovimientosStock, m => m.Id), IdProducto = s.IdProducto, IdSucursal = s.IdSucursal, IdUbicacionStock = s.IdUbicacionStock,
                Cantidad = s.Cantidad, StockCritico = s.StockCritico, CantidadAnterior = anterior, CantidadModificada = c.Cantidad,
                IdTipoOperacion = c.Tipo.Id, NombreOperacion = c.Tipo.Nombre, IdDocumento = idDocumento, NumeroDocumento = documento?.NumeroDocumento,
                NombreDocumento = documento?.NombreTipo, IdColaborador = idColaborador, Comentario = comentario
            });
        }
        return null;
    }
}

public static partial class Api
{
    static IResult Cambiar(List<CambioStock> cambios, JsonNode b, string mensaje) =>
        Datos.D.CambiarStock(cambios, b.IntN("IdColaborador"), b.Str("Comentario")) is string error ? Falla(error) : Ok(null, mensaje);

    public static void MapStock(WebApplication app)
    {
        var d = Datos.D;
        app.MapGet("/api/Stock/TraerTodasLasUbicacionesStock", () => Ok(d.Ubicaciones.Select(u => u.Json())));
        app.MapPost("/api/Stock/TraerUbicacionesPorSucursal", (JsonObject b) => Ok(d.Ubicaciones.Where(u => u.IdSucursal == b.Int("IdSucursal")).Select(u => u.Json())));
        app.MapPost("/api/Stock/AltaOModificarUbicacionStock", (JsonObject b) =>
        {
            var u = b.IntN("Id") is int id ? d.Ubicaciones.FirstOrDefault(x => x.Id == id) : new UbicacionStock { Id = Siguiente(d.Ubicaciones, x => x.Id), IdSucursal = b.Int("IdSucursal") };
            if (u == null) return Falla("La ubicación no existe.");
            if (d.Sucursales.All(s => s.Id != u.IdSucursal)) return Falla("La sucursal no existe.");
            var nombre = b.Str("NombreUbicacion")?.Trim();
            if (string.IsNullOrEmpty(nombre)) return Falla("La ubicación debe tener un nombre.");
            if (d.Ubicaciones.Any(x => x != u && x.IdSucursal == u.IdSucursal && string.Equals(x.NombreUbicacion, nombre, StringComparison.OrdinalIgnoreCase)))
                return Falla($"Ya existe la ubicación {nombre} en la sucursal.");
            var nueva = !d.Ubicaciones.Contains(u);
            u.NombreUbicacion = nombre;
            if (nueva) d.Ubicaciones.Add(u);
            return Ok(u.Json(), nueva ? "Ubicación creada con éxito." : "Ubicación modificada con éxito.");
        });

        app.MapGet("/api/Stock/TraerTodosLosUltimosStock", () => Ok(d.Stocks.Select(s => s.Json())));
        app.MapPost("/api/Stock/ObtenerUltimoStockPorProductoYUbicacion", (JsonObject b) => Ok(d.Stocks.Where(s => s.IdProducto == b.Int("IdProducto")).Select(s => s.Json())));
        app.MapPost("/api/Stock/AgregarStock", (JsonObject b) => b.Int("Cantidad") <= 0 ? Falla("La cantidad a agregar debe ser mayor que 0.") : Cambiar(new()
            { new(b.Int("IdProducto"), b.Int("IdSucursal"), b.Int("IdUbicacionStock"), b.Int("Cantidad"), TipoOperacionStock.Ingreso, b.Int("StockCritico")) }, b, "Stock agregado con éxito."));
        // The quantity sent is the new one: the change is recorded as an adjustment.
        app.MapPost("/api/Stock/ModificarStock", (JsonObject b) => d.Stocks.FirstOrDefault(x => x.Id == b.Int("Id")) is not Stock s ? Falla("El stock no existe.") : Cambiar(new()
            { new(s.IdProducto, s.IdSucursal, s.IdUbicacionStock, b.Int("Cantidad") - s.Cantidad, TipoOperacionStock.Ajuste, b.Int("StockCritico")) }, b, "Stock modificado con éxito."));
        app.MapPost("/api/Stock/MoverStock", (JsonObject b) =>
        {
            var (producto, cantidad) = (b.Int("IdProducto"), b.Int("Cantidad"));
            if (cantidad <= 0) return Falla("La cantidad a mover debe ser mayor que 0.");
            if (b.Int("IdUbicacionStockOrigen") == b.Int("IdUbicacionStockDestino")) return Falla("El origen debe ser distinto del destino.");
            return Cambiar(new()
            {
                new(producto, b.Int("IdSucursalOrigen"), b.Int("IdUbicacionStockOrigen"), cantidad, TipoOperacionStock.TrasladoSalida),
                new(producto, b.Int("IdSucursalDestino"), b.Int("IdUbicacionStockDestino"), cantidad, TipoOperacionStock.TrasladoEntrada)
            }, b, "Stock movido con éxito.");
        });
        // A document's products, each with its quantity, from one location to another.
        app.MapPost("/api/Stock/MoverStockMultiple", (JsonObject b) =>
        {
            var productos = b["Productos"]?.AsArray() ?? new JsonArray();
            if (productos.Count == 0) return Falla("No hay productos que mover.");
            if (b.Int("IdUbicacionStockOrigen") == b.Int("IdUbicacionStockDestino")) return Falla("El origen debe ser distinto del destino.");
            if (productos.Any(p => p.Int("Cantidad") <= 0)) return Falla("La cantidad a mover debe ser mayor que 0.");
            return Cambiar(productos.SelectMany(p => new CambioStock[]
            {
                new(p.Int("IdProducto"), b.Int("IdSucursalOrigen"), b.Int("IdUbicacionStockOrigen"), p.Int("Cantidad"), TipoOperacionStock.TrasladoSalida),
                new(p.Int("IdProducto"), b.Int("IdSucursalDestino"), b.Int("IdUbicacionStockDestino"), p.Int("Cantidad"), TipoOperacionStock.TrasladoEntrada)
            }).ToList(), b, "Stock del documento trasladado con éxito.");
        });
        // The sales and work-order screens: each line a quantity of an operation (5, a sale: negative gives it back).
        app.MapPost("/api/Stock/ActualizarStockMultiple", (JsonObject b) =>
        {
            var lineas = b["ListaStock"]?.AsArray() ?? new JsonArray();
            if (lineas.Count == 0) return Falla("No hay stock que actualizar.");
            var tipos = lineas.Select(l => TipoOperacionStock.Todos.FirstOrDefault(t => t.Id == l.Int("IdTipoOperacion"))).ToList();
            if (tipos.Contains(null)) return Falla("El tipo de operación no existe.");
            var cambios = lineas.Select((l, i) => new CambioStock(l.Int("Codigo"), l.Int("IdSucursal"), l.Int("IdUbicacionStock"), l.Int("Cantidad"), tipos[i])).ToList();
            return d.CambiarStock(cambios, null, null, lineas[0].IntN("IdDocumento")) is string error ? Falla(error) : Ok(null, "Stock actualizado con éxito.");
        });

        app.MapPost("/api/Stock/ObtenerHistorialStockPorProductoYSucursal", (JsonObject b) => Ok(Historial(b, false)));
        app.MapPost("/api/Stock/ObtenerHistorialStockPorProductoYSucursalYUbicacion", (JsonObject b) => Ok(Historial(b, true)));
    }

    /// <summary>A product's stock changes at a branch (at one location, if asked), newest first.</summary>
    static IEnumerable<object> Historial(JsonNode b, bool porUbicacion) => Datos.D.MovimientosStock
        .Where(m => m.IdProducto == b.Int("IdProducto") && m.IdSucursal == b.Int("IdSucursal") && (!porUbicacion || m.IdUbicacionStock == b.Int("IdUbicacionStock")))
        .OrderByDescending(m => m.Id).Select(m => m.Json());
}
