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
