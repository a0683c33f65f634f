// Replacement backend: products, made one by one from the form or in bulk from a sheet.
using System.Text.Json.Nodes;

public class Producto
{
    public int Id;
    public int? IdMarca, IdOrigen, IdCategoria, IdSubcategoria;
    public string CodigoInterno, CodigoProveedor, CodigoReferencia, NombreCorto, DescripcionProducto, Medida;
    public List<string> Oems = new(), NumerosParte = new();
    public DateTime FechaAlta = DateTime.Now, FechaModificacion = DateTime.Now;
    public bool Estado = true;

    /// <summary>Takes a product's values as the form and the bulk load send them.</summary>
    public void Tomar(JsonNode b)
    {
        (CodigoInterno, CodigoProveedor, CodigoReferencia) = (b.Str("CodigoInterno"), b.Str("CodigoProveedor"), b.Str("CodigoReferencia"));
        (NombreCorto, DescripcionProducto, Medida) = (b.Str("NombreCorto"), b.Str("DescripcionProducto"), b.Str("Medida"));
        (IdMarca, IdOrigen, IdCategoria, IdSubcategoria) = (b.IntN("IdMarca"), b.IntN("IdOrigen"), b.IntN("IdCategoria"), b.IntN("IdSubcategoria"));
        Oems = b["Oems"]?.AsArray().Select(x => x.ToString()).ToList() ?? new();
        NumerosParte = b["NumerosParte"]?.AsArray().Select(x => x.ToString()).ToList() ?? new();
        FechaModificacion = DateTime.Now;
    }

    public object Json() => new
    {
        id = Id, codigoInterno = CodigoInterno, codigoProveedor = CodigoProveedor, codigoReferencia = CodigoReferencia,
        nombreCorto = NombreCorto, descripcionProducto = DescripcionProducto, idMarca = IdMarca, idOrigen = IdOrigen,
        idCategoria = IdCategoria, idSubcategoria = IdSubcategoria, fechaAlta = FechaAlta, fechaModificacion = FechaModificacion,
        estado = Estado, medida = Medida, oems = Oems, numerosParte = NumerosParte
    };
}

public partial class Datos
{
    public List<Producto> Productos = new();
}

public static partial class Api
{
    public static void MapProductos(WebApplication app)
    {
        var d = Datos.D;
        app.MapGet("/api/Producto/ListarTodosLosProductos", () => Ok(d.Productos.Select(p => p.Json())));
        app.MapPost("/api/Producto/AltaOModificacionProducto", (JsonObject b) =>
        {
            var id = b.IntN("Id");
            var producto = id == null ? new Producto() : d.Productos.FirstOrDefault(p => p.Id == id);
            if (producto == null) return Falla("El producto no existe.");
            if (string.IsNullOrWhiteSpace(b.Str("DescripcionProducto"))) return Falla("La descripción del producto es obligatoria.");
            var codigo = b.Str("CodigoInterno");
            if (codigo != null && d.Productos.Any(p => p != producto && p.CodigoInterno == codigo))
                return Ok(null, "Advertencia: ya existe un producto con el código interno " + codigo + "; no se guardó.");
            producto.Tomar(b);
            if (id == null)
            {
                producto.Id = Siguiente(d.Productos, p => p.Id);
                d.Productos.Add(producto);
            }
            return Ok(producto.Json(), id == null ? "Producto creado exitosamente." : "Producto modificado exitosamente.");
        });
        // A row whose internal code is already stored updates that product; the others are new.
        app.MapPost("/api/Producto/CargaMasivaProductos", (JsonArray filas) =>
        {
            if (filas.Count == 0) return Falla("La planilla no trae productos.");
            var nuevos = 0;
            foreach (var fila in filas)
            {
                var producto = d.Productos.FirstOrDefault(p => p.CodigoInterno == fila.Str("CodigoInterno"));
                if (producto == null)
                {
                    producto = new Producto { Id = Siguiente(d.Productos, p => p.Id) };
                    d.Productos.Add(producto);
                    nuevos++;
                }
                producto.Tomar(fila);
            }
            return Ok(null, $"Carga masiva de productos: {nuevos} creados, {filas.Count - nuevos} actualizados.");
        });
    }
}
