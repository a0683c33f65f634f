// Replacement backend: categories, brands, origins, measures, service types and suppliers.
public class Categoria { public int Id; public string Nombre; }
public class Subcategoria { public int Id, IdCategoria; public string Nombre; }
public class Marca { public int Id; public string Nombre; }
public class Origen { public int Id; public string Nombre; }
public class TipoServicio { public int Id; public string Nombre; }
public class Proveedor { public int Id; public string RutEmpresa; public List<int> Productos = new(); public bool Estado = true; }

public partial class Datos
{
    public List<Categoria> Categorias = new();
    public List<Subcategoria> Subcategorias = new();
    public List<Marca> Marcas = new();
    public List<Origen> Origenes = new();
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
        app.MapGet("/api/Servicio/TraerTodosLosTiposDeServicio", () => Ok(d.TiposServicio.Select(t => new { id = t.Id, tipoServicioNombre = t.Nombre })));
        app.MapGet("/api/Proveedor/TraerProveedores", () => Ok(d.Proveedores.Select(p => new
        {
            id = p.Id, empresa = d.EmpresaPorRut(p.RutEmpresa)?.Json(), idProductosProveedor = p.Productos, estado = p.Estado
        })));
    }
}
