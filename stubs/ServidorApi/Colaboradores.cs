// Replacement backend: cargos, staff and sign-in.
using System.Text.Json;
using System.Text.Json.Nodes;

public class Cargo { public int Id; public string Nombre; public bool Administrador; }

public class Colaborador
{
    public int Id, IdCargo, IdSucursal;
    public string Rut, Password;
    public DateTime FechaAlta = DateTime.Now;
    public DateTime? FechaBaja;
    public bool Estado = true;

    public Persona Persona => Datos.D.PersonaPorRut(Rut);
    public Cargo Cargo => Datos.D.Cargos.FirstOrDefault(c => c.Id == IdCargo);
    public Sucursal Sucursal => Datos.D.Sucursales.FirstOrDefault(s => s.Id == IdSucursal);

    /// <summary>The credentials that sign-in and the administrator check answer.</summary>
    public object Credenciales() => new
    {
        id = Id, nombre = Persona?.NombreCompleto, cargo = Cargo?.Nombre, sucursal = Sucursal?.Nombre, id_sucursal = IdSucursal
    };
}

public partial class Datos
{
    public List<Cargo> Cargos = new();
    public List<Colaborador> Colaboradores = new();

    /// <summary>The active staff member with this RUT and password, or null.</summary>
    public Colaborador Autenticar(JsonNode b) => Colaboradores.FirstOrDefault(c =>
        c.Estado && c.Rut == Api.Rut(b.Str("rut")) && c.Password == b.Str("password"));
}

public static partial class Api
{
    public static void MapColaboradores(WebApplication app)
    {
        var d = Datos.D;
        app.MapGet("/api/Cargo/TraerCargos", () => Ok(d.Cargos.Select(c => new { id = c.Id, cargo = c.Nombre })));
        app.MapGet("/api/Colaborador/TraerColaboradores", () => Ok(d.Colaboradores.Select(c => new
        {
            id = c.Id, rut_persona = c.Rut, fecha_alta = c.FechaAlta, fecha_baja = c.FechaBaja, password = (string)null,
            id_cargo = c.IdCargo, id_permisos = c.IdCargo, estado = c.Estado, id_sucursal = c.IdSucursal,
            persona = c.Persona?.Json(), cargo = new { id = c.IdCargo, cargo = c.Cargo?.Nombre }, sucursal = c.Sucursal?.Json()
        })));
        app.MapPost("/api/Colaborador/AltaOModificarColaborador", (JsonObject b) =>
        {
            var c = b.IntN("IdColaborador") is int id ? d.Colaboradores.FirstOrDefault(x => x.Id == id) : new Colaborador { Id = Siguiente(d.Colaboradores, x => x.Id), Rut = Rut(b.Str("RutPersona")) };
            if (c == null) return Falla("El colaborador no existe.");
            var nuevo = !d.Colaboradores.Contains(c);
            if (nuevo && d.Colaboradores.Any(x => x.Rut == c.Rut)) return Falla("Ya existe un colaborador con el RUT " + c.Rut + ".");
            if (nuevo && string.IsNullOrEmpty(b.Str("Password"))) return Falla("Debe ingresar una contraseña.");
            if (d.Cargos.All(x => x.Id != b.Int("IdCargo"))) return Falla("El cargo no existe.");
            if (d.Sucursales.All(x => x.Id != b.Int("IdSucursal"))) return Falla("La sucursal no existe.");
            d.GuardarPersona(c.Rut, b.Str("NombreCompleto"), b.Str("FechaNacimiento"), b.Str("Direccion"), b.Str("Comuna"), b.Str("Ciudad"),
                b.Str("TelefonoPrincipal"), b.Str("TelefonoSecundario"), b.Str("Email"));
            (c.IdCargo, c.IdSucursal, c.Password) = (b.Int("IdCargo"), b.Int("IdSucursal"), b.Str("Password") ?? c.Password);
            if (b["Estado"] != null && b.Bool("Estado") != c.Estado) (c.Estado, c.FechaBaja) = (b.Bool("Estado"), b.Bool("Estado") ? null : DateTime.Now);
            if (nuevo) d.Colaboradores.Add(c);
            return Ok(c.Credenciales(), nuevo ? "Colaborador creado con éxito." : "Colaborador actualizado con éxito.");
        });
        app.MapPost("/api/Login/ColaboradorLogin", (JsonObject b) =>
        {
            var c = d.Autenticar(b);
            if (c == null) return Falla("RUT o contraseña incorrectos.");
            var credenciales = JsonSerializer.SerializeToNode(c.Credenciales()).AsObject();
            credenciales["Token"] = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            return Ok(credenciales);
        });
        app.MapPost("/api/Login/ValidarAdministrador", (JsonObject b) =>
        {
            var c = d.Autenticar(b);
            if (c == null) return Falla("RUT o contraseña incorrectos.");
            if (c.Cargo?.Administrador != true) return Falla("El usuario no tiene permisos de administrador.");
            return Ok(c.Credenciales());
        });
    }
}
