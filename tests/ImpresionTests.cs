using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Printing on the virtual PDF printer of stubs/impresora-pdf.sh: each job lands as a PDF whose text is read back.</summary>
public class ImpresionTests : Prueba
{
    const string Salida = "/var/spool/cups-pdf/salida";
    const string PaginaDePrueba = "pulsar PrinterSelector.BotonImprimirPruebaLogo";
    const string Termica = "-p Termica -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd";

    /// <summary>Runs what prints, waits for the PDF that lands and returns its text.</summary>
    static string Impreso(Action imprimir)
    {
        var inicio = DateTime.UtcNow;
        imprimir();
        for (var limite = DateTime.Now.AddSeconds(30); DateTime.Now < limite; Thread.Sleep(200))
        {
            var nuevo = Directory.GetFiles(Salida, "*.pdf").FirstOrDefault(f => File.GetLastWriteTimeUtc(f) >= inicio);
            if (nuevo == null) continue;
            var lector = Process.Start(new ProcessStartInfo("pdftotext", "\"" + nuevo + "\" -") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            var texto = lector.StandardOutput.ReadToEnd();
            lector.WaitForExit();
            if (lector.ExitCode != 0 || texto.Trim().Length == 0) continue;
            File.Delete(nuevo);
            return texto;
        }
        throw new TimeoutException("No llegó ningún PDF a " + Salida);
    }

    static void Cola(string argumentos) =>
        Process.Start(new ProcessStartInfo("lpadmin", argumentos) { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();

    [Fact]
    public void LaPaginaDePruebaSaleConLosDatosDeLaEmpresa()
    {
        Ejecutar("abrir PrinterSelector");
        Assert.True(Ver<GameObject>("PrinterSelector.BotonImprimirVoucher").activeSelf);
        Assert.False(Ver<GameObject>("PrinterSelector.BotonImprimirPruebaLogo").activeSelf);
        Ejecutar("pulsar PrinterSelector.ModoDePrueba");
        Assert.True(Ver<GameObject>("PrinterSelector.BotonImprimirPruebaTexto").activeSelf);
        string salida = null;
        var texto = Impreso(() => salida = Ejecutar(PaginaDePrueba));
        Assert.Contains("Se ha enviado una página de prueba a la impresora: ", salida);
        foreach (var linea in new[] { "RUT: 11.111.111-1", "EMPRESA DEMO SPA", "SERVITECA, VENTA DE REPUESTOS Y", "AVENIDA EJEMPLO 123",
            "COMUNA EJEMPLO, CIUDAD EJEMPLO", "Teléfono: +56900000000", "Email: contacto@empresa-demo.example" })
            Assert.Contains(linea, texto);
    }

    [Fact]
    public void LaImpresoraElegidaSeRecuerdaAlVolverAEmpezar()
    {
        Cola(Termica);
        try
        {
            var primera = Arrancar("abrir PrinterSelector", "ver PrinterSelector.printerDropdown",
                "elegir PrinterSelector.printerDropdown 0", "elegir PrinterSelector.printerDropdown 1");
            Assert.Matches(@"printerDropdown: \w+ \(\d de (PDF \| Termica|Termica \| PDF)\)", primera);
            var elegida = Regex.Matches(primera, "Impresora seleccionada: (.*)").Cast<Match>().Last().Groups[1].Value.Trim();
            string segunda = null;
            var texto = Impreso(() => segunda = Arrancar("abrir PrinterSelector", "ver PrinterSelector.printerDropdown",
                "pulsar PrinterSelector.ModoDePrueba", PaginaDePrueba));
            Assert.Contains("printerDropdown: " + elegida + " (1 de", segunda);
            Assert.Contains("página de prueba a la impresora: " + elegida, segunda);
            Assert.Contains("EMPRESA DEMO SPA", texto);
        }
        finally { Cola("-x Termica"); }
    }

    [Fact]
    public void SinLaImpresoraGuardadaOSinImpresorasLoDice()
    {
        Cola(Termica);
        try { Arrancar("abrir PrinterSelector", "elegir PrinterSelector.printerDropdown PDF", "elegir PrinterSelector.printerDropdown Termica"); }
        finally { Cola("-x Termica"); }
        string salida = null;
        Impreso(() => salida = Arrancar("abrir PrinterSelector", "ver PrinterSelector.printerDropdown", "pulsar PrinterSelector.ModoDePrueba", PaginaDePrueba));
        Assert.Contains("La impresora guardada no está disponible.", salida);
        Assert.DoesNotContain("Termica", salida);
        Assert.Contains("Se ha enviado una página de prueba a la impresora: ", salida);

        Environment.SetEnvironmentVariable("CUPS_SERVER", "/run/cups/ninguno.sock");
        try { salida = Arrancar("abrir PrinterSelector", "ver PrinterSelector.printerDropdown", "pulsar PrinterSelector.ModoDePrueba", PaginaDePrueba); }
        finally { Environment.SetEnvironmentVariable("CUPS_SERVER", null); }
        Assert.Contains("printerDropdown: No se encontraron impresoras (0 de No se encontraron impresoras)", salida);
        Assert.Contains("Error: No se ha seleccionado ninguna impresora.", salida);
    }
}
