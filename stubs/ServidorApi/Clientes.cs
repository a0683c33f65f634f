// Replacement backend: clients, each a stored person (1003) or company (1004) under its RUT.
using System.Text.Json.Nodes;

public class Cliente
{
    public const int TipoEmpresa = 1004;
    public int Id, IdTipoCliente;
    public string Rut;
    public bool Estado = true, PoseeCredito;
    public DateTime FechaAlta = DateTime.Now;

    public object Json()
    {
        var p = IdTipoCliente == TipoEmpresa ? null : Datos.D.PersonaPorRut(Rut);
        var e = IdTipoCliente == TipoEmpresa ? Datos.D.EmpresaPorRut(Rut) : null;
        return new
        {
            id = Id, id_rut = Rut, nombre = e?.RazonSocial ?? p?.NombreCompleto, fecha_alta = FechaAlta.ToString("yyyy-MM-dd"), fecha_baja = (string)null,
            estado = Estado, posee_credito = PoseeCredito, id_credito = 0, id_tipoCliente = IdTipoCliente,
            email = e?.Email ?? p?.Email, telefono_principal = e?.TelefonoPrincipal ?? p?.TelefonoPrincipal, id_direccion = e?.Id ?? p?.Id, id_contacto = e?.Id ?? p?.Id
        };
    }
}

public partial class Datos
{
    public List<Cliente> Clientes = new();

    /// <summary>The client with this RUT, made with the given type when there is none.</summary>
    public Cliente GuardarCliente(string rut, int tipo, out bool nuevo)
    {
        var c = Clientes.FirstOrDefault(x => x.Rut == Api.Rut(rut));
        nuevo = c == null;
        if (nuevo) Clientes.Add(c = new Cliente { Id = Api.Siguiente(Clientes, x => x.Id), Rut = Api.Rut(rut), IdTipoCliente = tipo });
        return c;
    }
}

public static partial class Api
{
    public static void MapClientes(WebApplication app)
    {
        var d = Datos.D;
        app.MapGet("/api/Cliente/TraerClientes", () => Ok(d.Clientes.Select(c => c.Json())));
        app.MapPost("/api/Cliente/ConsultaCliente", (JsonObject b) =>
            d.Clientes.FirstOrDefault(c => c.Rut == Rut(b.Str("rut"))) is Cliente c ? Ok(c.Json(), "Cliente encontrado.") : Falla("Cliente no encontrado."));
        app.MapPost("/api/Cliente/ObtenerDatosPersona", (JsonObject b) => d.PersonaPorRut(b.Str("rut")) is Persona p
            ? Ok(new
            {
                id_rut = p.Rut, nombre = p.NombreCompleto, fecha_nacimiento = p.FechaNacimiento, direccion = p.Direccion, comuna = p.Comuna, ciudad = p.Ciudad,
                telefono_principal = p.TelefonoPrincipal, telefono_secundario = p.TelefonoSecundario, email = p.Email
            }, "Persona encontrada.")
            : Falla("Persona no encontrada."));
        app.MapPost("/api/Cliente/ObtenerDatosEmpresa", (JsonObject b) => d.EmpresaPorRut(b.Str("rut")) is Empresa e
            ? Ok(new
            {
                id_rut = e.Rut, razon_social = e.RazonSocial, giro = e.Giro, direccion = e.Direccion, comuna = e.Comuna, ciudad = e.Ciudad,
                telefono_principal = e.TelefonoPrincipal, telefono_secundario = e.TelefonoSecundario, email = e.Email
            }, "Empresa encontrada.")
            : Falla("Empresa no encontrada."));
        app.MapPost("/api/Cliente/ActualizaClientePersona", (JsonObject b) =>
        {
            d.GuardarPersona(b.Str("rut"), b.Str("nombre_completo"), b.Str("fecha_nacimiento"), b.Str("direccion"), b.Str("comuna"), b.Str("ciudad"),
                b.Str("telefono_principal"), b.Str("telefono_secundario"), b.Str("email"));
            var c = d.GuardarCliente(b.Str("rut"), b.Int("id_tipoCliente"), out var nuevo);
            return Ok(c.Json(), nuevo ? "Cliente creado con éxito." : "Cliente actualizado con éxito.");
        });
        app.MapPost("/api/Cliente/ActualizaClienteEmpresa", (JsonObject b) =>
        {
            d.GuardarEmpresa(b);
            var c = d.GuardarCliente(b.Str("rut"), b.Int("id_tipoCliente"), out var nuevo);
            return Ok(c.Json(), nuevo ? "Cliente creado con éxito." : "Cliente actualizado con éxito.");
        });
    }
}
