/*
 * Exercises each kind of printout by driving the scene's commands, or a separate start of the
 * program, and reading back what the virtual PDF printer wrote. Impreso triggers a print, then
 * polls the spool folder for a new PDF whose pdftotext output matches a pattern. It renders that
 * PDF to PNG to decode any barcode, lists its images and deletes both files. Producto and Guardar
 * build the product, stock, price and stored document that the sales printouts need, through the
 * same forms a user fills. Tests that add the Termica queue with lpadmin remove it again in a
 * finally block, because every start of the program sees the same queue list.
 */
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
public class ImpresionTests : PruebaDeVentas
{
    /// <summary>
    /// Folder the PDF printer writes its jobs to. Every test polls it, and each matched PDF is
    /// deleted so that a later poll cannot match it again.
    /// </summary>
    const string Salida = "/var/spool/cups-pdf/salida";
    const string PaginaDePrueba = "pulsar PrinterSelector.BotonImprimirPruebaLogo";
    /// <summary>
    /// \A anchors at the start of the whole text even under Multiline, so only a page whose very
    /// first line is this RUT counts as the test page.
    /// </summary>
    const string PruebaImpresa = @"\ARUT: 11.111.111-1"; // the test page begins with the company
    /// <summary>
    /// lpadmin arguments that add an enabled queue named Termica on the cups-pdf backend with its
    /// PPD, so that a second printer appears in the dropdown; Cola("-x Termica") removes it.
    /// </summary>
    const string Termica = "-p Termica -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd";

    /// <summary>Runs what prints and waits for the PDF that lands with a text matching the pattern (other tests print on
    /// the same printer); returns its text, the barcode read from its page, if it has one, and the list of its images.</summary>
    static (string Texto, string Codigo, string Imagenes) Impreso(Action imprimir, string patron)
    {
        // Taken before printing and compared with UTC write times, so that PDFs already lying in
        // the folder from earlier jobs are skipped.
        var inicio = DateTime.UtcNow;
        imprimir();
        // Polls every 200 ms for up to 30 s. In one pass several new PDFs may be present, and the
        // first one matching the pattern is taken.
        for (var limite = DateTime.Now.AddSeconds(30); DateTime.Now < limite; Thread.Sleep(200))
            foreach (var pdf in Directory.GetFiles(Salida, "*.pdf").Where(f => File.GetLastWriteTimeUtc(f) >= inicio))
            {
                var texto = Correr("pdftotext", "\"" + pdf + "\" -");
                // Multiline lets ^ and $ match at each line of the page, as in "^Documento
                // Desconocido$". A non-matching PDF is left in place for the test that printed it.
                if (!Regex.IsMatch(texto, patron, RegexOptions.Multiline)) continue;
                // -singlefile renders only the first page, at 300 dpi, and names the image after
                // the PDF path plus ".png", which the next line opens.
                Correr("pdftoppm", "-r 300 -png -singlefile \"" + pdf + "\" \"" + pdf + "\"");
                string codigo;
                // Decode yields null when it finds no barcode, so Codigo is null for pages without
                // one.
                using (var pagina = new Bitmap(pdf + ".png")) codigo = new BarcodeReader().Decode(pagina)?.Text;
                var imagenes = Correr("pdfimages", "-list \"" + pdf + "\"");
                // Both files are removed before returning, so the next poll, here or in another
                // test, cannot pick them up.
                File.Delete(pdf);
                File.Delete(pdf + ".png");
                return (texto, codigo, imagenes);
            }
        // Reached only when no matching PDF appeared within the 30 seconds.
        throw new TimeoutException("No llegó a " + Salida + " ningún PDF con " + patron);
    }

    static string Correr(string programa, string argumentos)
    {
        // Only standard output is read and returned, and the call blocks until the tool exits.
        var proceso = Process.Start(new ProcessStartInfo(programa, argumentos) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        var salida = proceso.StandardOutput.ReadToEnd();
        proceso.WaitForExit();
        return salida;
    }

    /// <summary>
    /// Runs lpadmin to add or remove a print queue; its output is ignored.
    /// </summary>
    static void Cola(string argumentos) => Correr("lpadmin", argumentos);

    /// <summary>A product with its price and 5 in stock at a location of its own, made through the forms as the sales tests do.</summary>
    void Producto(string codigo, string descripcion, int precio)
    {
        // Creates a location named "Bodega" plus the code, in the Centro area and the main branch,
        // then the product. It reopens the product from the filtered list so that the stock form
        // adds 5 units, with critical level 1, at that location.
        Ejecutar("abrir VistaUbicacionStock", "pulsar VistaUbicacionStock.FormularioAgregarUbicacion", "escribir VistaUbicacionStock.NombreUbicacion_field Bodega " + codigo,
            "escribir VistaUbicacionStock.PlazasDropdown Centro", "pulsar VistaUbicacionStock.PlazasDropdown.content[0]", "escribir VistaUbicacionStock.SucursalDropdown Casa Matriz",
            "pulsar VistaUbicacionStock.SucursalDropdown.content[0]", "pulsar VistaUbicacionStock.AltaUbicacionStock", "cerrar VistaUbicacionStock",
            "abrir ProductosHandler", "abrir VistaProducto", "pulsar VistaProducto.FormularioAltaProducto", "escribir VistaProducto.CodigoInterno_field " + codigo,
            "escribir VistaProducto.DescripccionProducto_field " + descripcion, "pulsar VistaProducto.AltaProduto", "escribir ProductosHandler.searchCodigo \"" + codigo + "\"",
            "pulsar ProductosHandler.AplicarFiltros", "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto", "cerrar VistaProducto", "abrir VistaStock",
            "pulsar VistaStock.FormularioAgregarStock", "escribir VistaStock.SucursalDropdown Casa Matriz", "pulsar VistaStock.SucursalDropdown.content[0]",
            "escribir VistaStock.UbicacionesDropdown Bodega " + codigo, "pulsar VistaStock.UbicacionesDropdown.content[0]", "escribir VistaStock.AgregarStock_field 5",
            "escribir VistaStock.AgregarStockCritico_field 1", "escribir VistaStock.ComentarioAgregar_field Ingreso", "pulsar VistaStock.AgregarStock", "cerrar VistaStock", "cerrar ProductosHandler");
        // The price is set straight through ApiController for branch 1, using the id the server
        // gave the product, found by its internal code. For example, 11900 becomes the $11.900
        // line price the printouts show.
        Ejecutar($"pulsar ApiController.AltaNegocio {{\"IdProducto\":{DataManager.Instance.productos.Single(p => p.CodigoInterno == codigo).Id},\"IdSucursal\":1,\"PrecioFinal\":{precio}}}");
    }

    /// <summary>Stores the cart, with the product added as many times, as a voucher or a quote ("Voucher", "Cotizacion"); the product
    /// list reloads unfiltered when stock changes, so the search is applied.</summary>
    Documento Guardar(string tipo, string codigo, int cantidad, params string[] antes)
    {
        // Order matters. The search is applied before adding, so row 1 is this product. The
        // commands in antes run after the cart is filled and before the document form, which gets
        // a fixed client RUT, name and phone.
        Ejecutar(new[] { "abrir PosHandler", "abrir POSProductosHandler", "escribir POSProductosHandler.searchCodigo \"" + codigo + "\"", "pulsar POSProductosHandler.AplicarFiltros" }
            .Concat(Enumerable.Repeat("pulsar POSProductosHandler.ProductosTransform[1].AgregarProducto", cantidad)).Concat(antes)
            .Concat(new[] { "pulsar PosHandler.Generar" + tipo, "escribir VistaDocumento.Rut_field 11111111-1", "escribir VistaDocumento.NombreRazonSocial_field Cliente Impreso",
            "escribir VistaDocumento.telefono_principal_field +56912345678", "pulsar VistaDocumento.Generar" + tipo }).ToArray());
        // The document the program keeps for the printer selector after storing it; tests read its
        // NumeroDocumento.
        return DataManager.Instance.documentoParaImpresion;
    }

    /// <summary>
    /// Header text the printer selector shows for the job it was opened for.
    /// </summary>
    string Encabezado => Ver<TMPro.TMP_Text>("PrinterSelector.Output_Text").text;

    /// <summary>
    /// Names of the selector's print buttons that are active, in their configured order.
    /// </summary>
    string[] Visibles => Ver<GameObject[]>("PrinterSelector.Botones").Where(b => b.activeSelf).Select(b => b.name).ToArray();

    [Fact]
    public void LaPaginaDePruebaSaleConLosDatosDeLaEmpresa()
    {
        // Opened with no pending job, the selector shows the voucher button and hides the
        // test-page buttons until test mode is switched on.
        Ejecutar("abrir PrinterSelector");
        Assert.True(Ver<GameObject>("PrinterSelector.BotonImprimirVoucher").activeSelf);
        Assert.False(Ver<GameObject>("PrinterSelector.BotonImprimirPruebaLogo").activeSelf);
        Ejecutar("pulsar PrinterSelector.ModoDePrueba");
        Assert.True(Ver<GameObject>("PrinterSelector.BotonImprimirPruebaTexto").activeSelf);
        string salida = null;
        // The console text is captured inside the action, so it covers only the commands that
        // printed.
        var (texto, _, imagenes) = Impreso(() => salida = Ejecutar(PaginaDePrueba), PruebaImpresa);
        Assert.Matches(@"image\s+8\s+8\s", imagenes); // the logo, Assets/Resources/Logo.png
        Assert.Contains("Se ha enviado una página de prueba a la impresora: ", salida);
        foreach (var linea in new[] { "RUT: 11.111.111-1", "EMPRESA DEMO SPA", "SERVITECA, VENTA DE REPUESTOS Y", "AVENIDA EJEMPLO 123",
            "COMUNA EJEMPLO, CIUDAD EJEMPLO", "Teléfono: +56900000000", "Email: contacto@empresa-demo.example" })
            Assert.Contains(linea, texto);
        // The plain-text test page is a separate job; the anchored pattern waits for its own PDF,
        // whose line is exactly this title.
        Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirPruebaTexto"), "^TEST DE IMPRESIÓN BÁSICA$");
    }

    [Fact]
    public void LaImpresoraElegidaSeRecuerdaAlVolverAEmpezar()
    {
        Cola(Termica);
        try
        {
            // First start of the program: lists the printers, then picks index 0 and then index 1,
            // so the second pick is the one that gets stored.
            var primera = Arrancar("abrir PrinterSelector", "ver PrinterSelector.printerDropdown",
                "elegir PrinterSelector.printerDropdown 0", "elegir PrinterSelector.printerDropdown 1");
            // The two queues may be listed in either order.
            Assert.Matches(@"printerDropdown: \w+ \(\d de (PDF \| Termica|Termica \| PDF)\)", primera);
            // The last "Impresora seleccionada" line names the printer stored by the final pick.
            var elegida = Regex.Matches(primera, "Impresora seleccionada: (.*)").Cast<Match>().Last().Groups[1].Value.Trim();
            string segunda = null;
            var texto = Impreso(() => segunda = Arrancar("abrir PrinterSelector", "ver PrinterSelector.printerDropdown",
                "pulsar PrinterSelector.ModoDePrueba", PaginaDePrueba), PruebaImpresa).Texto;
            // A fresh start shows the stored printer as selected, and the test page goes to it.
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
        // Stores Termica as the chosen printer, then removes the queue before the next start, so
        // the stored printer no longer exists.
        try { Arrancar("abrir PrinterSelector", "elegir PrinterSelector.printerDropdown PDF", "elegir PrinterSelector.printerDropdown Termica"); }
        finally { Cola("-x Termica"); }
        string salida = null;
        // With the stored printer gone, the program says so, shows no Termica entry and still
        // prints the test page to a printer that exists.
        Impreso(() => salida = Arrancar("abrir PrinterSelector", "ver PrinterSelector.printerDropdown", "pulsar PrinterSelector.ModoDePrueba", PaginaDePrueba), PruebaImpresa);
        Assert.Contains("La impresora guardada no está disponible.", salida);
        Assert.DoesNotContain("Termica", salida);
        Assert.Contains("Se ha enviado una página de prueba a la impresora: ", salida);

        // CUPS clients read CUPS_SERVER from the environment, and the started program inherits it,
        // so a socket path that does not exist leaves it with no printers. It is cleared in
        // finally so that later starts reach the real server.
        Environment.SetEnvironmentVariable("CUPS_SERVER", "/run/cups/ninguno.sock");
        try { salida = Arrancar("abrir PrinterSelector", "ver PrinterSelector.printerDropdown", "pulsar PrinterSelector.ModoDePrueba", PaginaDePrueba); }
        finally { Environment.SetEnvironmentVariable("CUPS_SERVER", null); }
        // The dropdown shows only its placeholder entry, and printing is refused because no
        // printer is selected.
        Assert.Contains("printerDropdown: No se encontraron impresoras (0 de No se encontraron impresoras)", salida);
        Assert.Contains("Error: No se ha seleccionado ninguna impresora.", salida);
    }

    [Fact]
    public void UnVoucherYUnaCotizacionGuardadosSeImprimenConSuEmisorItemsYTotales()
    {
        IniciarSesion();
        // Before any document, the voucher button prints an empty one.
        Impreso(() => Ejecutar("abrir PrinterSelector", "pulsar PrinterSelector.BotonImprimirVoucher"), "^Documento Desconocido$");
        Producto("IV-1", "Disco impreso", 11900);
        // Two units at 11.900 make the line $23.800. Neto is 23.800 / 1,19 = 20.000 and VAT is
        // 3.800, as the assertions below check.
        var voucher = Guardar("Voucher", "IV-1", 2);
        Assert.Equal("Voucher - Venta de Sala N° Documento : " + voucher.NumeroDocumento, Encabezado);
        // A voucher enables three print buttons: the voucher itself, its barcode label and the
        // warehouse withdrawal.
        Assert.Equal(new[] { "BotonImprimirVoucher", "BotonImprimirVoucherEnCodigo", "BotonImprimirRetiroDeBodega" }, Visibles);
        var texto = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirVoucher"), "DISCO IMPRESO x 2").Texto;
        foreach (var linea in new[] { "Voucher - Venta de Sala", "N° " + voucher.NumeroDocumento, "RUT: 11.111.111-1", "EMPRESA DEMO SPA", "SUCURSAL: Casa Matriz",
            "Vendedor: Administrador General", "DISCO IMPRESO x 2 $11.900", "$23.800", "Neto: $20.000", "IVA 19%: $3.800", "TOTAL: $23.800" })
            Assert.Contains(linea, texto);

        // With a charge of 3.100 the neto and VAT carry cents, and print rounded to whole pesos.
        var cotizacion = Guardar("Cotizacion", "IV-1", 1, "abrir VistaCargoExtra", "pulsar VistaCargoExtra.FormularioCargoExtra", "escribir VistaCargoExtra.descripccionInput Despacho",
            "escribir VistaCargoExtra.valorInput 3100", "pulsar VistaCargoExtra.AgregarCargoExtra");
        // 11.900 plus the 3.100 charge gives 15.000. 15.000 / 1,19 = 12.605,04 prints as $12.605,
        // and the VAT of 2.394,96 prints as $2.395. A quote enables only its own print button.
        Assert.Equal(("Cotización N° Documento : " + cotizacion.NumeroDocumento, "BotonImprimirCotizacion"), (Encabezado, Visibles.Single()));
        texto = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirCotizacion"), "DISCO IMPRESO x 1").Texto;
        foreach (var linea in new[] { "Cotización", "N° " + cotizacion.NumeroDocumento, "EMPRESA DEMO SPA", "Neto: $12.605", "IVA 19%: $2.395", "TOTAL: $15.000",
            "Esta cotizacion no genera una reserva" })
            Assert.Contains(linea, texto);
    }

    [Fact]
    public void LaEtiquetaDeUnDocumentoYElFlejeDeUnProductoLlevanSuCodigoDeBarras()
    {
        IniciarSesion();
        Producto("ET-1", "Pastilla etiqueta", 4990);
        var voucher = Guardar("Voucher", "ET-1", 1);
        // The pattern needs the document number after the title, followed by the date, so only
        // this voucher's label matches.
        var etiqueta = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirVoucherEnCodigo"), "^Voucher - Venta de Sala\\s+" + voucher.NumeroDocumento + "\\s+Fecha : ");
        // The barcode on the rendered label decodes to the document number.
        Assert.Equal(voucher.NumeroDocumento.ToString(), etiqueta.Codigo);

        // The shelf label is requested from the product form, which is reached by filtering the
        // product list by code.
        Ejecutar("cerrar PrinterSelector", "abrir ProductosHandler", "escribir ProductosHandler.searchCodigo \"ET-1\"", "pulsar ProductosHandler.AplicarFiltros",
            "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto", "pulsar VistaProducto.ImprimirFlejeConId");
        Assert.Equal(("Cod: ET-1 , Desc: PASTILLA ETIQUETA", "BotonImprimirFlejeProducto"), (Encabezado, Visibles.Single()));
        var fleje = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirFlejeProducto"), "^PASTILLA ETIQUETA");
        // The shelf label's barcode carries the product's internal code.
        Assert.Equal("ET-1", fleje.Codigo);
        Assert.Contains("Fecha : " + DateTime.Now.ToString("dd/MM/yyyy"), fleje.Texto);
    }

    [Fact]
    public void ElRetiroDeBodegaListaSoloLosProductosConSuUbicacion()
    {
        IniciarSesion();
        Producto("RB-1", "Filtro retiro", 7990);
        // Two units plus an extra charge, so the withdrawal slip can be checked to list the
        // product with its location and to leave the charge out.
        Guardar("Voucher", "RB-1", 2, "abrir VistaCargoExtra", "pulsar VistaCargoExtra.FormularioCargoExtra", "escribir VistaCargoExtra.descripccionInput Despacho retiro",
            "escribir VistaCargoExtra.valorInput 3000", "pulsar VistaCargoExtra.AgregarCargoExtra");
        var texto = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirRetiroDeBodega"), "^RB-1 FILTRO RETIRO").Texto;
        // "x 2 | BODEGA RB-1" pairs the quantity with the location that Producto made.
        foreach (var linea in new[] { "Retiro de Bodega", "SUCURSAL: Casa Matriz", "x 2 | BODEGA RB-1", "Fecha de Emisión: " + DateTime.Now.ToString("dd/MM/yyyy") })
            Assert.Contains(linea, texto);
        // Upper-cased so that the charge description must be absent in any casing.
        Assert.DoesNotContain("DESPACHO", texto.ToUpper());
    }

    [Fact]
    public void ElComprobanteDePagoSaleAlPagarYDesdeElVisorDeDocumentos()
    {
        IniciarSesion();
        Caja("Caja 1");
        // A 15.000 extra item paid in full by debit. Paying opens the selector with the payment
        // receipt and withdrawal buttons.
        var boleta = Vender("Paula Comprobante", Extra("Alineado comprobante", 15000));
        Pagar(("Tarjeta de Débito", "991", "15000"));
        // The same header and buttons are expected again when the receipt is requested from the
        // document viewer below.
        var formulario = ("Boleta N° Documento : " + boleta.NumeroDocumento, "BotonImprimirComprobantePago BotonImprimirRetiroDeBodega");
        Assert.Equal(formulario, (Encabezado, string.Join(" ", Visibles)));
        var texto = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirComprobantePago"), "ALINEADO COMPROBANTE").Texto;
        foreach (var linea in new[] { "Boleta", "N° " + boleta.NumeroDocumento, "Tipo de pago: Tarjeta de Débito", "EMPRESA DEMO SPA", "TOTAL: $15.000" })
            Assert.Contains(linea, texto);

        // Finds the paid document by the client's name and asks the viewer for its receipt, which
        // must open the selector in the same state.
        Ejecutar("cerrar PrinterSelector", "abrir DocumentosHandler", "pulsar DocumentosHandler.SolicitarDocumentos", "escribir DocumentosHandler.searchNombre paula comprobante",
            "pulsar DocumentosHandler.AplicarFiltrosVoucher", "pulsar DocumentosHandler.ColumnTransform[1].Seleccionar", "pulsar DocumentoViewer.ImprimirComprbantePago");
        Assert.Equal(formulario, (Encabezado, string.Join(" ", Visibles)));
    }

    [Fact]
    public void ElCierreDeCajaListaYSumaLosPagosDelDiaDeLaCaja()
    {
        IniciarSesion();
        // Creates a till named Cierre in branch 1 and reloads the branch's tills, so that it can
        // be chosen next.
        Ejecutar("pulsar ApiController.ActualizarCaja {\"NombreCaja\":\"Cierre\",\"IdSucursal\":1}", "pulsar ApiController.TraerCajasPorSucursal 1");
        Caja("Cierre");
        Vender("Tomas Cierre", Extra("Balanceo", 9000));
        // 4.000 in cash plus 5.000 by cheque pay the 9.000 sale, so debit stays 0 and the day's
        // total is 9.000.
        Pagar(("Efectivo", "0", "4000"), ("Cheque", "CH-77", "5000"));
        // Loading this till's payments for today opens the selector for the closing report.
        Ejecutar($"pulsar ApiController.ObtenerPagosPorCajaYDia {Datos.CajaActual.Id} {Hoy:yyyy-MM-dd}");
        Assert.Equal(("Imprimir Cierre de Caja Cierre", "BotonImprimirCierreDeCaja"), (Encabezado, Visibles.Single()));
        var texto = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirCierreDeCaja"), "^: Cierre").Texto;
        foreach (var linea in new[] { "CIERRE DE CAJA", "Sucursal: Casa Matriz", "Cajero: Administrador General", "Fecha: " + Hoy.ToString("dd/MM/yyyy"), "0, CH-77", "9.000",
            $"Efectivo: {4000:N0}", $"Cheque: {5000:N0}", "Débito: 0", $"Total del día: {9000:N0}" })
            Assert.Contains(linea, texto);
    }

    [Fact]
    public void UnRetiroDeEfectivoImprimeSuComprobante()
    {
        IniciarSesion();
        Caja("Caja 1");
        // The withdrawal needs an administrator's RUT and password in the modal before the
        // selector opens with its receipt.
        Ejecutar("abrir VistaRetiro", "pulsar VistaRetiro.PreapararFormularioRetiro", "escribir VistaRetiro.MotivoRetiro_field Pago flete", "escribir VistaRetiro.ReceptorRetiro_field Luis Flete",
            "escribir VistaRetiro.MontoRetiro_field 45000", "pulsar VistaRetiro.SolicitarRetiro", "escribir ModalAdmin.Rut_field 12345678-5", "escribir ModalAdmin.Password_field ADMIN123", "pulsar ModalAdmin.Login");
        Assert.Equal((" Retiro de Efectivo ", "BotonImprimirRetiro"), (Encabezado, Visibles.Single()));
        // The receipt prints the receiver in upper case, which is what the pattern looks for.
        var texto = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirRetiro"), "LUIS FLETE").Texto;
        foreach (var linea in new[] { "COMPROBANTE RETIRO DE EFECTIVO", "Fecha: " + Hoy.ToString("dd/MM/yyyy"), "Sucursal : Casa Matriz", $"Monto: ${45000:N0}",
            "Cajero: Administrador General", "Comentario: PAGO FLETE", "Firma:" })
            Assert.Contains(linea, texto);
    }

    [Fact]
    public void UnaOrdenDeTrabajoGuardadaSeImprimeEnA4ConSuClienteVehiculoServiciosYMecanico()
    {
        IniciarSesion();
        Ejecutar("pulsar ApiController.DarAltaOModificarColaborador {\"RutPersona\":\"18765432-7\",\"NombreCompleto\":\"Pedro\\u0020Soto\",\"IdCargo\":1009,\"IdSucursal\":1,"
            + "\"Password\":\"clave123\",\"TelefonoPrincipal\":\"+56911112222\",\"Email\":\"pedro@correo.cl\",\"Direccion\":\"Los\\u0020Aromos\",\"Comuna\":\"Nunoa\",\"Ciudad\":\"Santiago\"}",
            "pulsar ApiController.ListarColaboradores", "pulsar ApiController.AltaTipoServicio {\"TipoServicioNombre\":\"Frenos\"}",
            "pulsar ApiController.AltaServicio {\"Nombre\":\"Rectificado\",\"Descripcion\":\"Rectificado\",\"Precio\":20000,\"Minutos\":30,\"IdSucursal\":1,\"IdTipoServicio\":1}",
            "abrir OTHandler", "pulsar OTHandler.NuevaOTE", "escribir OTHandler.Solicitante_field Juan Perez", "escribir OTHandler.Comentario_field Ruido al frenar",
            "escribir ClienteOTHandler.Rut_field 187654327", "pulsar ConsultarClienteOT.BotonConsulta", "escribir VehiculoHandler.Patente_field imp101", "pulsar VehiculoHandler.BotonConsulta",
            "escribir VehiculoHandler.Kilometraje_field 45000", "escribir VehiculoHandler.Marca_field Toyota", "abrir POSServiciosHandler", "pulsar POSServiciosHandler.ActualizarListaServicios",
            "pulsar POSServiciosHandler.ServiciosTransform[1].AgregarServicio", "cerrar POSServiciosHandler", "pulsar ServicioOperadorHandler.ItemsTransform[1].Asignar",
            "escribir VistaOperadorServicio.OperadoresDropdown pedro", "pulsar VistaOperadorServicio.OperadoresDropdown.content[0]", "pulsar VistaOperadorServicio.AsignarColaborador",
            "pulsar OTHandler.GenerarOT", "pulsar OTHandler.BotonImprimirOT");
        // An order offers its own A4 print and the warehouse withdrawal.
        Assert.Equal((" N° OT : " + Datos.ordenConsultada.NumeroOrden, "BotonImprimirOT BotonImprimirRetiroDeBodega"), (Encabezado, string.Join(" ", Visibles)));
        var texto = Impreso(() => Ejecutar("pulsar PrinterSelector.BotonImprimirOT"), "^Orden de Trabajo - N° ").Texto;
        // The order holds only a service, so the products section prints its empty notice, and the
        // total is the 20.000 service price.
        foreach (var linea in new[] { "Orden de Trabajo - N° " + Datos.ordenConsultada.NumeroOrden, "JUAN PEREZ", "Pedro Soto (18765432-7)", "Patente: IMP101", "Marca: TOYOTA",
            "Kilometraje Entrada: 45000", "RUIDO", "No hay productos en esta OT.", "Mecanico\nPedro Soto", $"TOTAL GENERAL: ${20000:N0}" })
            Assert.Contains(linea, texto);
    }
}
