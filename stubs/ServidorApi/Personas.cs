// Replacement backend: people and companies, shared by staff, clients and suppliers.
using System.Text.Json.Nodes;

public class Persona
{
    public int Id;
    public string Rut, NombreCompleto, FechaNacimiento, Direccion, Comuna, Ciudad, TelefonoPrincipal, TelefonoSecundario, Email;

    public object Json() => new
    {
        rut_persona = Rut, nombre_completo = NombreCompleto, fecha_nacimiento = FechaNacimiento,
        id_direccion = Id, id_contacto = Id,
        direccion = new { direccion = Direccion, comuna = Comuna, ciudad = Ciudad },
        contacto = new { telefono_principal = TelefonoPrincipal, telefono_secundario = TelefonoSecundario, email = Email }
    };
}

public class Empresa
{
    public int Id;
    public string Rut, RazonSocial, Giro, Direccion, Comuna, Ciudad, TelefonoPrincipal, TelefonoSecundario, Email;

    public object Json() => new
    {
        rut_empresa = Rut, razon_social = RazonSocial, giro = Giro,
        direccion = new { direccion = Direccion, comuna = Comuna, ciudad = Ciudad },
        contacto = new { telefono_principal = TelefonoPrincipal, telefono_secundario = TelefonoSecundario, email = Email }
    };
}

public partial class Datos
{
    public List<Persona> Personas = new();
    public List<Empresa> Empresas = new();

    public Persona PersonaPorRut(string rut) => Personas.FirstOrDefault(p => p.Rut == Api.Rut(rut));
    public Empresa EmpresaPorRut(string rut) => Empresas.FirstOrDefault(e => e.Rut == Api.Rut(rut));

    /// <summary>Stores a person under its RUT, new or known; a null value keeps what was stored.</summary>
    public Persona GuardarPersona(string rut, string nombre, string nacimiento, string direccion, string comuna, string ciudad, string telefono, string telefono2, string email)
    {
        var p = PersonaPorRut(rut);
        if (p == null) Personas.Add(p = new Persona { Id = Api.Siguiente(Personas, x => x.Id), Rut = Api.Rut(rut) });
        p.NombreCompleto = nombre ?? p.NombreCompleto;
        p.FechaNacimiento = nacimiento ?? p.FechaNacimiento;
        (p.Direccion, p.Comuna, p.Ciudad) = (direccion ?? p.Direccion, comuna ?? p.Comuna, ciudad ?? p.Ciudad);
        (p.TelefonoPrincipal, p.TelefonoSecundario, p.Email) = (telefono ?? p.TelefonoPrincipal, telefono2 ?? p.TelefonoSecundario, email ?? p.Email);
        return p;
    }

    /// <summary>Stores a company under its RUT, new or known; a null value keeps what was stored.</summary>
    public Empresa GuardarEmpresa(JsonNode b)
    {
        var e = EmpresaPorRut(b.Str("rut"));
        if (e == null) Empresas.Add(e = new Empresa { Id = Api.Siguiente(Empresas, x => x.Id), Rut = Api.Rut(b.Str("rut")) });
        (e.RazonSocial, e.Giro) = (b.Str("razon_social") ?? e.RazonSocial, b.Str("giro") ?? e.Giro);
        (e.Direccion, e.Comuna, e.Ciudad) = (b.Str("direccion") ?? e.Direccion, b.Str("comuna") ?? e.Comuna, b.Str("ciudad") ?? e.Ciudad);
        (e.TelefonoPrincipal, e.TelefonoSecundario, e.Email) = (b.Str("telefono_principal") ?? e.TelefonoPrincipal, b.Str("telefono_secundario") ?? e.TelefonoSecundario, b.Str("email") ?? e.Email);
        return e;
    }
}

public static partial class Api
{
    public static void MapPersonas(WebApplication app)
    {
        app.MapPost("/api/Persona/ConsultaPersona", (JsonObject b) =>
            Datos.D.PersonaPorRut(b.Str("rut")) is Persona p ? Ok(p.Json(), "Persona encontrada.") : Falla("Persona no encontrada."));
    }
}
