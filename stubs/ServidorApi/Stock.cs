// Replacement backend: stock locations and quantities.
public class UbicacionStock { public int Id, IdSucursal; public string NombreUbicacion; public bool Estado = true; }

public partial class Datos
{
    public List<UbicacionStock> Ubicaciones = new();
}

public static partial class Api
{
    public static void MapStock(WebApplication app)
    {
        var d = Datos.D;
        app.MapGet("/api/Stock/TraerTodasLasUbicacionesStock", () => Ok(d.Ubicaciones.Select(u => new
        {
            id = u.Id, nombreUbicacion = u.NombreUbicacion, idSucursal = u.IdSucursal, estado = u.Estado
        })));
    }
}
