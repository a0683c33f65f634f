using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Drawing;
using ZXing;
using UnityEngine;
using Xunit;

/// <summary>Printing on the virtual PDF printer of stubs/impresora-pdf.sh: each job lands as a PDF whose text is read back.</summary>
public class ImpresionTests : Prueba
{
    const string Salida = "/var/spool/cups-pdf/salida";
    const string PaginaDePrueba = "pulsar PrinterSelector.BotonImprimirPruebaLogo";
    const string PruebaImpresa = @"\ARUT: 11.111.111-1"; // the test page begins with the company
    const string Termica = "-p Termica -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd";

    /// <summary>Runs what prints and waits for the PDF that lands with a text matching the pattern (other tests print on
    /// the same printer); returns its text and the barcode read from its page, if it has one.</summary>
    static (string Texto, string Codigo) Impreso(Action imprimir, string patron)
    {
        var inicio = DateTime.UtcNow;
        imprimir();
        for (var limite = DateTime.Now.AddSeconds(30); DateTime.Now < limite; Thread.Sleep(200))
            foreach (var pdf in Directory.GetFiles(Salida, "*.pdf").Where(f => File.GetLastWriteTimeUtc(f) >= inicio))
            {
                var texto = Correr("pdftotext", "\"" + pdf + "\" -");
                if (!Regex.IsMatch(texto, patron, RegexOptions.Multiline)) continue;
                Correr("pdftoppm", "-r 300 -png -singlefile \"" + pdf + "\" \"" + pdf + "\"");
                string codigo;
                using (var pagina = new Bitmap(pdf + ".png")) codigo = new BarcodeReader().Decode(pagina)?.Text;
                File.Delete(pdf);
                File.Delete(pdf + ".png");
                return (texto, codigo);
            }
        throw new TimeoutException("No llegó a " + Salida + " ningún PDF con " + patron);
    }

    static string Correr(string programa, string argumentos)
    {
        var proceso = Process.Start(new ProcessStartInfo(programa, argumentos) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        var salida = proceso.StandardOutput.ReadToEnd();
        proceso.WaitForExit();
        return salida;
    }

    static void Cola(string argumentos) => Correr("lpadmin", argumentos);

    /// <summary>A product with its price and 5 in stock at a location of its own, made through the forms as the sales tests do.</summary>
    void Producto(string codigo, string descripcion, int precio)
    {
        Ejecutar("abrir VistaUbicacionStock", "pulsar VistaUbicacionStock.FormularioAgregarUbicacion", "escribir VistaUbicacionStock.NombreUbicacion_field Bodega " + codigo,
            "escribir VistaUbicacionStock.PlazasDropdown Centro", "pulsar VistaUbicacionStock.PlazasDropdown.content[0]", "escribir VistaUbicacionStock.SucursalDropdown Casa Matriz",
            "pulsar VistaUbicacionStock.SucursalDropdown.content[0]", "pulsar VistaUbicacionStock.AltaUbicacionStock", "cerrar VistaUbicacionStock",
            "abrir ProductosHandler", "abrir VistaProducto", "pulsar VistaProducto.FormularioAltaProducto", "escribir VistaProducto.CodigoInterno_field " + codigo,
            "escribir VistaProducto.DescripccionProducto_field " + descripcion, "pulsar VistaProducto.AltaProduto", "escribir ProductosHandler.searchCodigo \"" + codigo + "\"",
            "pulsar ProductosHandler.AplicarFiltros", "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto", "cerrar VistaProducto", "abrir VistaStock",
            "pulsar VistaStock.FormularioAgregarStock", "escribir VistaStock.SucursalDropdown Casa Matriz", "pulsar VistaStock.SucursalDropdown.content[0]",
            "escribir VistaStock.UbicacionesDropdown Bodega " + codigo, "pulsar VistaStock.UbicacionesDropdown.content[0]", "escribir VistaStock.AgregarStock_field 5",
            "escribir VistaStock.AgregarStockCritico_field 1", "escribir VistaStock.ComentarioAgregar_field Ingreso", "pulsar VistaStock.AgregarStock", "cerrar VistaStock", "cerrar ProductosHandler");
        Ejecutar($"pulsar ApiController.AltaNegocio {{\"IdProducto\":{DataManager.Instance.productos.Single(p => p.CodigoInterno == codigo).Id},\"IdSucursal\":1,\"PrecioFinal\":{precio}}}");
    }

    /// <summary>Stores the cart, with the product added as many times, as a voucher or a quote ("Voucher", "Cotizacion").</summary>
    Documento Guardar(string tipo, string codigo, int cantidad, params string[] antes)
    {
        Ejecutar(new[] { "abrir PosHandler", "abrir POSProductosHandler", "escribir POSProductosHandler.searchCodigo \"" + codigo + "\"" }
            .Concat(Enumerable.Repeat("pulsar POSProductosHandler.ProductosTransform[1].AgregarProducto", cantidad)).Concat(antes)
            .Concat(new[] { "pulsar PosHandler.Generar" + tipo, "escribir VistaDocumento.Rut_field 11111111-1", "escribir VistaDocumento.NombreRazonSocial_field Cliente Impreso",
            "escribir VistaDocumento.telefono_principal_field +56912345678", "pulsar VistaDocumento.Generar" + tipo }).ToArray());
        return DataManager.Instance.documentoParaImpresion;
    }

    string Encabezado => Ver<TMPro.TMP_Text>("PrinterSelector.Output_Text").text;

    string[] Visibles => Ver<GameObject[]>("PrinterSelector.Botones").Where(b => b.activeSelf).Select(b => b.name).ToArray();

    [Fact]
    public void LaPaginaDePruebaSaleConLosDatosDeLaEmpresa()
    {
        Ejecutar("abrir PrinterSelector");
        Assert.True(Ver<GameObject>("PrinterSelector.BotonImprimirVoucher").activeSelf);
        Assert.False(Ver<GameObject>("PrinterSelector.BotonImprimirPruebaLogo").activeSelf);
        Ejecutar("pulsar PrinterSelector.ModoDePrueba");
        Assert.True(Ver<GameObject>("PrinterSelector.BotonImprimirPruebaTexto").activeSelf);
        string salida = null;
        var texto = Impreso(() => salida = Ejecutar(PaginaDePrueba), PruebaImpresa).Texto;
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
                "pulsar PrinterSelector.ModoDePrueba", PaginaDePrueba), PruebaImpresa).Texto;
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
        Impreso(() => salida = Arrancar("abrir PrinterSelector", "ver PrinterSelector.printerDropdown", "pulsar PrinterSelector.ModoDePrueba", PaginaDePrueba), PruebaImpresa);
        Assert.Contains("La impresora guardada no está disponible.", salida);
        Assert.DoesNotContain("Termica", salida);
        Assert.Contains("Se ha enviado una página de prueba a la impresora: ", salida);

        Environment.SetEnvironmentVariable("CUPS_SERVER", "/run/cups/ninguno.sock");
        try { salida = Arrancar("abrir PrinterSelector", "ver PrinterSelector.printerDropdown", "pulsar PrinterSelector.ModoDePrueba", PaginaDePrueba); }
        finally { Environment.SetEnvironmentVariable("CUPS_SERVER", null); }
        Assert.Contains("printerDropdown: No se encontraron impresoras (0 de No se encontraron impresoras)", salida);
        Assert.Contains("Error: No se ha seleccionado ninguna impresora.", salida);
    }

    [Fact]
    public void UnVoucherYUnaCotizacionGuardadosSeImprimenConSuEmisorItemsYTotales()
    {
        IniciarSesion();
        Producto("IV-1", "Disco impreso", 11900);
        var voucher = Guardar("Voucher", "IV-1", 2);
        Assert.Equal("Voucher - Venta de Sala N° Documento : " + voucher.NumeroDocumento, Encabezado);
        Assert.Equal(new[] { "BotonImprimirVoucher", "BotonImprimirVoucherEnCodigo", "BotonImprimirRetiroDeBodega" }, Visibles);
        var texto = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirVoucher"), "DISCO IMPRESO x 2").Texto;
        foreach (var linea in new[] { "Voucher - Venta de Sala", "N° " + voucher.NumeroDocumento, "RUT: 11.111.111-1", "EMPRESA DEMO SPA", "SUCURSAL: Casa Matriz",
            "Vendedor: Administrador General", "DISCO IMPRESO x 2 $11.900", "$23.800", "Neto: $20.000", "IVA 19%: $3.800", "TOTAL: $23.800" })
            Assert.Contains(linea, texto);

        var cotizacion = Guardar("Cotizacion", "IV-1", 1);
        Assert.Equal(("Cotización N° Documento : " + cotizacion.NumeroDocumento, "BotonImprimirCotizacion"), (Encabezado, Visibles.Single()));
        texto = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirCotizacion"), "DISCO IMPRESO x 1").Texto;
        foreach (var linea in new[] { "Cotización", "N° " + cotizacion.NumeroDocumento, "EMPRESA DEMO SPA", "Neto: $10.000", "IVA 19%: $1.900", "TOTAL: $11.900",
            "Esta cotizacion no genera una reserva" })
            Assert.Contains(linea, texto);
    }

    [Fact]
    public void LaEtiquetaDeUnDocumentoYElFlejeDeUnProductoLlevanSuCodigoDeBarras()
    {
        IniciarSesion();
        Producto("ET-1", "Pastilla etiqueta", 4990);
        var voucher = Guardar("Voucher", "ET-1", 1);
        var etiqueta = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirVoucherEnCodigo"), "^Voucher - Venta de Sala\\s+" + voucher.NumeroDocumento + "\\s+Fecha : ");
        Assert.Equal(voucher.NumeroDocumento.ToString(), etiqueta.Codigo);

        Ejecutar("cerrar PrinterSelector", "abrir ProductosHandler", "escribir ProductosHandler.searchCodigo \"ET-1\"", "pulsar ProductosHandler.AplicarFiltros",
            "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto", "pulsar VistaProducto.ImprimirFlejeConId");
        Assert.Equal(("Cod: ET-1 , Desc: PASTILLA ETIQUETA", "BotonImprimirFlejeProducto"), (Encabezado, Visibles.Single()));
        var fleje = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirFlejeProducto"), "^PASTILLA ETIQUETA");
        Assert.Equal("ET-1", fleje.Codigo);
        Assert.Contains("Fecha : " + DateTime.Now.ToString("dd/MM/yyyy"), fleje.Texto);
    }

    [Fact]
    public void ElRetiroDeBodegaListaSoloLosProductosConSuUbicacion()
    {
        IniciarSesion();
        Producto("RB-1", "Filtro retiro", 7990);
        Guardar("Voucher", "RB-1", 2, "abrir VistaCargoExtra", "pulsar VistaCargoExtra.FormularioCargoExtra", "escribir VistaCargoExtra.descripccionInput Despacho retiro",
            "escribir VistaCargoExtra.valorInput 3000", "pulsar VistaCargoExtra.AgregarCargoExtra");
        var texto = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirRetiroDeBodega"), "^RB-1 FILTRO RETIRO").Texto;
        foreach (var linea in new[] { "Retiro de Bodega", "SUCURSAL: Casa Matriz", "x 2 | BODEGA RB-1", "Fecha de Emisión: " + DateTime.Now.ToString("dd/MM/yyyy") })
            Assert.Contains(linea, texto);
        Assert.DoesNotContain("DESPACHO", texto.ToUpper());
    }
}
