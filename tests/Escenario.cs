// Test helpers: the replacement server for each test class, and a fresh scene of the start for each test.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the built replacement server, with its seed data, while a test class runs.</summary>
public class Servidor : IDisposable
{
    public static readonly string Raiz = BuscarRaiz();
    readonly Process proceso;

    public Servidor()
    {
        var datos = Path.Combine(Path.GetTempPath(), "pos-pruebas");
        Directory.CreateDirectory(datos);
        Environment.SetEnvironmentVariable("HOME", datos);
        var configuracion = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
        var dll = Path.Combine(Raiz, "stubs", "ServidorApi", "bin", configuracion, "net10.0", "ServidorApi.dll");
        proceso = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
        for (var limite = DateTime.Now.AddSeconds(30); ; Thread.Sleep(100))
        {
            try { using (new TcpClient("localhost", 32771)) return; }
            catch (SocketException) when (DateTime.Now < limite && !proceso.HasExited) { }
        }
    }

    static string BuscarRaiz()
    {
        var carpeta = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(carpeta.FullName, "POS.sln"))) carpeta = carpeta.Parent;
        return carpeta.FullName;
    }

    public void Dispose()
    {
        proceso.Kill();
        proceso.WaitForExit();
    }
}

/// <summary>A test of the program: the start's scene, built fresh, driven by its typed commands.</summary>
public abstract class Prueba : IClassFixture<Servidor>, IDisposable
{
    protected readonly Escena Escena;
    readonly Consola consola;
    readonly StringWriter salida = new StringWriter();
    readonly TextWriter consolaOriginal = Console.Out;

    protected Prueba()
    {
        Console.SetOut(salida);
        Escena = Escena.Cargar(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "escena"));
        Programa.Oir(Escena, "Modal", texto => salida.WriteLine("Modal: " + texto));
        consola = new Consola(Escena, salida);
        consola.Asentar();
    }

    /// <summary>Runs commands and returns what the program printed while they ran.</summary>
    protected string Ejecutar(params string[] comandos)
    {
        var inicio = salida.GetStringBuilder().Length;
        foreach (var comando in comandos) consola.Ejecutar(comando);
        return salida.ToString().Substring(inicio);
    }

    protected T Ver<T>(string ruta) => (T)Escena.Convertir(Escena.Resolver(ruta), typeof(T));

    /// <summary>Counts the raises of an event asset of the scene, as one more listener of it.</summary>
    protected Func<int> Contar(string evento)
    {
        var veces = 0;
        var objeto = new UnityEngine.GameObject("Contador " + evento);
        objeto.SetActive(false);
        objeto.transform.SetParent(Escena.Raiz.transform, false);
        var oyente = objeto.AddComponent<GameEventListener>();
        oyente.Event = (GameEventSO)Escena.Activos[evento];
        oyente.Response.AddListener(() => veces++);
        objeto.SetActive(true);
        return () => veces;
    }

    /// <summary>Runs the start as the user does, with these lines on its standard input.</summary>
    protected static string Arrancar(params string[] lineas)
    {
        var inicio = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Arranque.exe") + "\"")
        { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        using (var proceso = Process.Start(inicio))
        {
            foreach (var linea in lineas) proceso.StandardInput.WriteLine(linea);
            proceso.StandardInput.Close();
            var texto = proceso.StandardOutput.ReadToEnd();
            proceso.WaitForExit();
            return texto;
        }
    }

    protected string IniciarSesion(string rut = "12345678-5", string clave = "ADMIN123") => Ejecutar(
        "escribir LoginHandler.Rut_field " + rut, "escribir LoginHandler.Password_field " + clave, "pulsar LoginHandler.Login");

    public void Dispose()
    {
        Escena.Descargar();
        Console.SetOut(consolaOriginal);
    }
}
