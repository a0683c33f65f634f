// Replacement backend: plazas, branches and cash registers.
using System.Text.Json.Nodes;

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
    /// <summary>A refusal that ActualizarSucursal reads under "mensaje".</summary>
    static IResult FallaSucursal(string error) => Results.Json(new { success = false, error, mensaje = error });

    public static void MapSucursales(WebApplication app)
    {
        var d = Datos.D;
        app.MapGet("/api/Sucursal/TraerSucursales", () => Ok(d.Sucursales.Select(s => s.Json())));
        app.MapGet("/api/Plaza/ListarPlazas", () => Ok(d.Plazas.Select(p => new { id = p.Id, nombrePlaza = p.NombrePlaza })));
        app.MapPost("/api/Sucursal/ActualizarSucursal", (JsonObject b) =>
        {
            var s = b.IntN("Id") is int id ? d.Sucursales.FirstOrDefault(x => x.Id == id) : new Sucursal { Id = Siguiente(d.Sucursales, x => x.Id) };
            if (s == null) return FallaSucursal("La sucursal no existe.");
            if (d.Plazas.All(p => p.Id != b.Int("IdPlaza"))) return FallaSucursal("La plaza no existe.");
            var nueva = !d.Sucursales.Contains(s);
            (s.Nombre, s.IdPlaza, s.Email, s.TelefonoPrincipal, s.TelefonoSecundario) = (b.Str("Nombre"), b.Int("IdPlaza"), b.Str("Email"), b.Str("TelefonoPrincipal"), b.Str("TelefonoSecundario"));
            (s.Direccion, s.Comuna, s.Ciudad) = (b.Str("Direccion"), b.Str("Comuna"), b.Str("Ciudad"));
            if (nueva) d.Sucursales.Add(s);
            return Ok(s.Json(), nueva ? "Sucursal creada con éxito." : "Sucursal actualizada con éxito.");
        });
        app.MapPost("/api/Plaza/AltaOModificacionPlaza", (JsonObject b) =>
        {
            var p = b.IntN("Id") is int id ? d.Plazas.FirstOrDefault(x => x.Id == id) : new Plaza { Id = Siguiente(d.Plazas, x => x.Id) };
            if (p == null) return Falla("La plaza no existe.");
            var nueva = !d.Plazas.Contains(p);
            p.NombrePlaza = b.Str("NombrePlaza");
            if (nueva) d.Plazas.Add(p);
            return Ok(new { id = p.Id, nombrePlaza = p.NombrePlaza }, nueva ? "Plaza creada con éxito." : "Plaza actualizada con éxito.");
        });
        app.MapPost("/api/Sucursal/TraerCajasPorSucursal", (JsonObject b) =>
            Ok(d.Cajas.Where(c => c.IdSucursal == b.Int("IdSucursal")).Select(c => new { id = c.Id, nombreCaja = c.NombreCaja, idSucursal = c.IdSucursal })));
        app.MapPost("/api/Sucursal/ActualizarCaja", (JsonObject b) =>
        {
            var c = b.IntN("Id") is int id ? d.Cajas.FirstOrDefault(x => x.Id == id) : new Caja { Id = Siguiente(d.Cajas, x => x.Id) };
            if (c == null) return Falla("La caja no existe.");
            if (d.Sucursales.All(s => s.Id != b.Int("IdSucursal"))) return Falla("La sucursal no existe.");
            (c.NombreCaja, c.IdSucursal) = (b.Str("NombreCaja"), b.Int("IdSucursal"));
            if (!d.Cajas.Contains(c)) d.Cajas.Add(c);
            return Ok(new { id = c.Id, nombreCaja = c.NombreCaja, idSucursal = c.IdSucursal });
        });
    }
}
