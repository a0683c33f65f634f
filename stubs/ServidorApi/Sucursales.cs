// Replacement backend: plazas, branches and cash registers.
public class Plaza { public int Id; public string NombrePlaza; }

public class Sucursal
{
    public int Id, IdPlaza;
    public string Nombre, Direccion, Comuna, Ciudad, TelefonoPrincipal, TelefonoSecundario, Email;

    public object Json() => new
    {
        id = Id, nombre = Nombre,
        direccion = new { direccion = Direccion, comuna = Comuna, ciudad = Ciudad },
        contacto = new { telefono_principal = TelefonoPrincipal, telefono_secundario = TelefonoSecundario, email = Email },
        plaza = new { id = IdPlaza, nombrePlaza = Datos.D.Plazas.FirstOrDefault(p => p.Id == IdPlaza)?.NombrePlaza }
    };
}

public class Caja { public int Id, IdSucursal; public string NombreCaja; }

public partial class Datos
{
    public List<Plaza> Plazas = new();
    public List<Sucursal> Sucursales = new();
    public List<Caja> Cajas = new();
}

public static partial class Api
{
    public static void MapSucursales(WebApplication app)
    {
        var d = Datos.D;
        app.MapGet("/api/Sucursal/TraerSucursales", () => Ok(d.Sucursales.Select(s => s.Json())));
        app.MapGet("/api/Plaza/ListarPlazas", () => Ok(d.Plazas.Select(p => new { id = p.Id, nombrePlaza = p.NombrePlaza })));
    }
}
