// Replacement backend: people and companies, shared by staff, clients and suppliers.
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
}
