/*
 * Exercises startup, the login screen, the administrator authorization modal, the persistent error
 * log and settings kept across restarts by driving the UI with text commands such as "pulsar",
 * "escribir", "elegir", "marcar" and "tecla" passed to Ejecutar. Each test then checks either the
 * printed output or live objects fetched with Ver. Tests that need a session call IniciarSesion
 * first. The last test starts the app twice with Arrancar to see what the second run remembers.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InicioTests : Prueba
{
    [Fact]
    public void ElArranqueCargaLasDiezListasYOcultaSuPanel()
    {
        // By the time the test body runs, the startup panel already holds its loading text but is
        // hidden, and each list asserted below holds the seeded branch, plaza, cargo and
        // administrator.
        var datos = DataManager.Instance;
        Assert.Equal("Precargando datos...", Ver<TMP_Text>("PantallaArranque").text);
        Assert.False(Ver<GameObject>("PantallaArranque").activeSelf);
        Assert.Single(datos.sucursales);
        Assert.Single(datos.Plazas);
        Assert.Contains(datos.Cargos, c => c.cargo == "Administrador");
        Assert.Equal("Administrador General", Assert.Single(datos.colaboradores).Persona.nombre_completo);
    }

    [Fact]
    public void IniciarSesionMuestraLasCredencialesEnElInicio()
    {
        // The RUT is typed with dots here; the home screen then prints the id, cargo, branch,
        // plaza and name of that administrator.
        var salida = IniciarSesion("12.345.678-5", "admin123");
        Assert.Contains("Modal: Login exitoso.", salida);
        var inicio = Ejecutar("ver HomeHandler");
        Assert.Contains("HomeHandler.IdCliente: Id : 1", inicio);
        Assert.Contains("HomeHandler.Cargo: Cargo : Administrador", inicio);
        Assert.Contains("HomeHandler.Sucursal: Sucursal : Casa Matriz", inicio);
        Assert.Contains("HomeHandler.PlazaActual: Plaza : Plaza Centro", inicio);
        Assert.Contains("HomeHandler.Nombre: Nombre : Administrador General", inicio);
        Assert.Contains("MenuAdministracion: (visible)", Ejecutar("ver MenuAdministracion"));
        Assert.False(Ver<GameObject>("LoginHandler").activeSelf);
    }

    [Fact]
    public void ElIngresoRechazadoLoDiceElModal()
    {
        // A well-formed RUT with the wrong password gets the generic rejection, while 12345678-9
        // is stopped by field validation first, so its message names only the Rut field and never
        // says "incorrectos".
        Assert.Contains("Modal: RUT o contraseña incorrectos.", IniciarSesion("12345678-5", "otra"));
        var aviso = IniciarSesion("12345678-9", "ADMIN123");
        Assert.Contains("Modal: Revisar los siguientes valores :  Rut.", aviso);
        Assert.DoesNotContain("incorrectos", aviso);
        // With both fields blank, one message lists both problems and the login panel stays open.
        Assert.Contains("Modal: Revisar los siguientes valores :  Rut, Ingrese su clave de acceso.",
            Ejecutar("escribir LoginHandler.Rut_field  ", "escribir LoginHandler.Password_field  ", "pulsar LoginHandler.Login"));
        Assert.True(Ver<GameObject>("LoginHandler").activeSelf);
    }

    [Fact]
    public void ElInterruptorMuestraYOcultaLaClave()
    {
        // The toggle switches the password field between masked and plain content and back,
        // starting masked.
        var clave = Ver<TMP_InputField>("LoginHandler.Password_field.Contenido");
        Assert.Equal(TMP_InputField.ContentType.Password, clave.contentType);
        Ejecutar("marcar LoginHandler.showPasswordToggle si");
        Assert.Equal(TMP_InputField.ContentType.Standard, clave.contentType);
        Ejecutar("marcar LoginHandler.showPasswordToggle no");
        Assert.Equal(TMP_InputField.ContentType.Password, clave.contentType);
    }

    [Fact]
    public void ElRelojLaVersionYEnterCierraElModal()
    {
        // The login success modal is still open after IniciarSesion, which is what lets Return be
        // shown to close it.
        IniciarSesion();
        var hora = Ver<TMP_Text>("HomeHandler.FechaYHora");
        Assert.StartsWith("Hora : ", hora.text);
        Assert.Equal("Version: " + Application.version, Ver<TMP_Text>("HomeHandler.versionText").text);
        Assert.True(Ver<GameObject>("ModalHandler").activeSelf);
        Ejecutar("tecla Return");
        Assert.False(Ver<GameObject>("ModalHandler").activeSelf);
    }

    [Fact]
    public void ElAdministradorAutorizaSegunElTipoPedido()
    {
        // Counters are taken after login so only the requests below count: one per kind, with
        // withdrawal, discount by value and other each raising its own event.
        IniciarSesion();
        var retiro = Contar("AdministradorAutorizaRetiro");
        var valor = Contar("AdministradorAutorizaDescuentoValor");
        var otros = Contar("AdministradorAutorizado");
        var salida = Ejecutar("abrir ModalAdmin", "pulsar ModalAdmin.ValidarRetiro", "escribir ModalAdmin.Rut_field 12345678-5",
            "escribir ModalAdmin.Password_field ADMIN123", "pulsar ModalAdmin.Login");
        Assert.Contains("Modal: Autorización exitosa: El usuario tiene permisos.", salida);
        // The RUT and password typed earlier stay in the fields, so each later request only picks
        // its kind and presses Login.
        Ejecutar("pulsar ModalAdmin.ValidarDescuentoEnValor", "pulsar ModalAdmin.Login", "pulsar ModalAdmin.ValidarOtros", "pulsar ModalAdmin.Login");
        Assert.Equal((1, 1, 1), (retiro(), valor(), otros()));
        // The rejected attempt leaves the count of other authorizations at 1.
        Assert.Contains("RUT o contraseña incorrectos.", Ejecutar("escribir ModalAdmin.Password_field MALA", "pulsar ModalAdmin.Login"));
        Assert.Equal(1, otros());
    }

    [Fact]
    public void LosErroresQuedanEnElRegistroPersistente()
    {
        // The log already holds a session header written at startup, and an error sent through
        // Debug.LogError ends up in it with an "Error:" prefix; the GUID keeps the check from
        // matching a line left by an earlier run.
        var registro = Path.Combine(Application.persistentDataPath, "crash_log.txt");
        Assert.Contains("== INICIO DE SESIÓN", File.ReadAllText(registro));
        Debug.LogError("falla de prueba " + Guid.NewGuid());
        Assert.Contains("Error: falla de prueba", File.ReadAllText(registro));
    }

    [Fact]
    public void TestURIRegistraLaRespuesta()
    {
        Assert.Contains("/api/Sucursal/TraerSucursales", Ejecutar("pulsar ApiController.TestURI /api"));
    }

    [Fact]
    public void ElArranqueRecuerdaRutYResolucionYTerminaAlCerrar()
    {
        // Choosing a resolution resizes the screen at once, before any restart.
        Ejecutar("elegir Configuracion.resolucionDropdown 1280 x 720");
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        // First run: log in, pick another resolution and close the app; the trailing "ver" never
        // echoes because closing ends the run before it.
        var primera = Arrancar("escribir LoginHandler.Rut_field 12345678-5", "escribir LoginHandler.Password_field ADMIN123",
            "pulsar LoginHandler.Login", "elegir Configuracion.resolucionDropdown 1366 x 768", "pulsar UIManager.CerrarAplicacion", "ver");
        Assert.Contains("Modal: Login exitoso.", primera);
        Assert.DoesNotContain("> ver", primera);
        // The second run starts with the RUT field refilled from the last login and the dropdown
        // showing the resolution chosen before closing.
        var segunda = Arrancar("ver LoginHandler.Rut_field", "ver Configuracion.resolucionDropdown");
        Assert.Contains("LoginHandler.Rut_field.Contenido = \"12345678-5\"", segunda);
        Assert.Contains("Configuracion.resolucionDropdown: 1366 x 768", segunda);
    }
}
