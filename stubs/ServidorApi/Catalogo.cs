// Replacement backend: categories, brands, origins, measures, service types and suppliers.
using System.Text.Json.Nodes;

/// <summary>A record known by its name: a category, a brand, an origin, a measure or a service type.</summary>
public class Clasificacion { public int Id; public string Nombre; }
public class Categoria : Clasificacion { }
public class Subcategoria : Clasificacion { public int IdCategoria; }
public class Marca : Clasificacion { }
public class Origen : Clasificacion { }
public class Medida : Clasificacion { }
public class TipoServicio : Clasificacion { }
public class Proveedor { public int Id; public string RutEmpresa; public List<int> Productos = new(); public bool Estado = true; }

public partial class Datos
{
    public List<Categoria> Categorias = new();
    public List<Subcategoria> Subcategorias = new();
    public List<Marca> Marcas = new();
    public List<Origen> Origenes = new();
    public List<Medida> Medidas = new();
    public List<TipoServicio> TiposServicio = new();
    public List<Proveedor> Proveedores = new();
}

public static partial class Api
{
    public static void MapCatalogo(WebApplication app)
    {
        var d = Datos.D;
        app.MapGet("/api/Categoria/TraerCategoriasConSubcategorias", () => Ok(d.Categorias.Select(c => new
        {
            id = c.Id, nombre = c.Nombre,
            subcategorias = d.Subcategorias.Where(s => s.IdCategoria == c.Id).Select(s => new { id = s.Id, nombre = s.Nombre, idCategoria = s.IdCategoria })
        })));
        app.MapGet("/api/Marca/TraerMarcas", () => Ok(d.Marcas.Select(m => new { id = m.Id, nombre = m.Nombre })));
        app.MapGet("/api/Origen/TraerOrigenes", () => Ok(d.Origenes.Select(o => new { id = o.Id, nombre = o.Nombre })));
        app.MapGet("/api/Medida/TraerMedidas", () => Ok(d.Medidas.Select(m => new { id = m.Id, unidadMedida = m.Nombre })));
        app.MapGet("/api/Servicio/TraerTodosLosTiposDeServicio", () => Ok(d.TiposServicio.Select(t => new { id = t.Id, tipoServicioNombre = t.Nombre })));
        app.MapPost("/api/Categoria/AltaOModificacionCategoria", (JsonObject b) => Guardar(d.Categorias, b, "Nombre", "la categoría"));
        app.MapPost("/api/Categoria/AltaOModificacionSubcategoria", (JsonObject b) =>
            d.Categorias.Any(c => c.Id == b.Int("IdCategoria"))
                ? Guardar(d.Subcategorias, b, "Nombre", "la subcategoría", s => s.IdCategoria == b.Int("IdCategoria"), s => s.IdCategoria = b.Int("IdCategoria"))
                : Falla("La categoría no existe."));
        app.MapPost("/api/Marca/AltaOModificacion", (JsonObject b) => Guardar(d.Marcas, b, "Nombre", "la marca"));
        app.MapPost("/api/Origen/AltaOModificacion", (JsonObject b) => Guardar(d.Origenes, b, "Nombre", "el origen"));
        app.MapPost("/api/Medida/AltaOModificacion", (JsonObject b) => Guardar(d.Medidas, b, "UnidadMedida", "la medida"));
        app.MapPost("/api/Servicio/AltaOModificarTipoServicio", (JsonObject b) => Guardar(d.TiposServicio, b, "TipoServicioNombre", "el tipo de servicio"));

        app.MapGet("/api/Proveedor/TraerProveedores", () => Ok(d.Proveedores.Select(p => new
        {
            id = p.Id, empresa = d.EmpresaPorRut(p.RutEmpresa)?.Json(), idProductosProveedor = p.Productos, estado = p.Estado
        })));
        app.MapPost("/api/Proveedor/TraerProveedoresPorProducto", (JsonObject b) =>
            Ok(d.Proveedores.Where(p => p.Productos.Contains(b.Int("IdProducto"))).Select(p => p.Id)));
        app.MapPost("/api/Proveedor/AgregarOModificarProveedor", (JsonObject b) =>
        {
            var productos = b["Productos"]?.AsArray().Select(x => (int)x).Distinct().ToList() ?? new();
            if (productos.Count == 0) return Falla("El proveedor debe tener al menos un producto.");
            if (productos.Any(id => !d.Productos.Any(p => p.Id == id))) return Falla("Uno de los productos no existe.");
            var proveedor = d.Proveedores.FirstOrDefault(p => p.Id == b.IntN("IdProveedor"));
            if (b.IntN("IdProveedor") != null && proveedor == null) return Falla("El proveedor no existe.");
            if (proveedor == null)
            {
                var rut = Rut(b.Str("RutProveedor"));
                if (d.EmpresaPorRut(rut) == null) return Falla("La empresa " + rut + " no está registrada.");
                if (d.Proveedores.Any(p => p.RutEmpresa == rut)) return Falla("La empresa " + rut + " ya es proveedor.");
                proveedor = new Proveedor { Id = Siguiente(d.Proveedores, p => p.Id), RutEmpresa = rut };
                d.Proveedores.Add(proveedor);
            }
            proveedor.Productos = productos;
            return Ok(null, "Proveedor guardado exitosamente.");
        });
    }

    /// <summary>Creates (no Id) or renames (an Id) a record of a list: its name is required and unique
    /// among those of its group, the id must exist.</summary>
    static IResult Guardar<T>(List<T> lista, JsonNode b, string clave, string que, Func<T, bool> grupo = null, Action<T> completar = null)
        where T : Clasificacion, new()
    {
        var id = b.IntN("Id");
        var nombre = b.Str(clave)?.Trim();
        if (string.IsNullOrEmpty(nombre)) return Falla("Debe ingresar el nombre de " + que + ".");
        var registro = id == null ? new T { Id = Siguiente(lista, x => x.Id) } : lista.FirstOrDefault(x => x.Id == id);
        if (registro == null) return Falla("No existe " + que + " " + id + ".");
        if (lista.Where(grupo ?? (_ => true)).Any(x => x.Id != registro.Id && string.Equals(x.Nombre, nombre, StringComparison.OrdinalIgnoreCase)))
            return Falla("Ya existe " + que + " " + nombre + ".");
        if (id == null) lista.Add(registro);
        registro.Nombre = nombre;
        completar?.Invoke(registro);
        return Ok(null, (id == null ? "Se creó " : "Se modificó ") + que + " " + nombre + ".");
    }
}
