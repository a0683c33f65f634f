/*
 * End-to-end tests of purchase invoices and product pricing against the replacement server. Each
 * test logs in and registers its own supplier, products and locations by typing commands into the
 * forms. It then drives the invoice, pricing and spreadsheet screens and checks displayed fields,
 * modal messages and the data DataManager holds after each call. The helpers turn short specs into
 * command lists, find list rows by invoice number, and refresh stock or the last price from the
 * server before reading them. Money appears in the Chilean format, with dots for thousands and a
 * comma for decimals.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using TMPro;
using UnityEngine;
using Xunit;

// The tests of a class share one server: each works with suppliers, product codes, locations and invoice numbers of its own.
public class FacturasTests : Prueba
{
    /// <summary>
    /// The singleton where the results of each server call are stored; the tests read it right
    /// after the command that fills it.
    /// </summary>
    static DataManager Datos => DataManager.Instance;
    /// <summary>
    /// Created once when the class loads, under the same temp folder the server runs in.
    /// </summary>
    static readonly string Carpeta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pos-pruebas", "planillas")).FullName;

    string Texto(string ruta) => Ver<TMP_Text>(ruta).text;
    string Campo(string ruta) => Ver<TMP_InputField>(ruta).text;
    /// <summary>
    /// Invoice header fields are wrappers, and their text sits in a Contenido child.
    /// </summary>
    string F(string campo) => Campo("FacturaHandler." + campo + ".Contenido");
    string N(int fila, string campo) => Campo($"NegocioFacturaHandler.ItemsTransform[{fila}].{campo}");
    string Fila(int n) => $"FacturaHandler.ItemsTransform[{n}]";
    /// <summary>
    /// The first child of the list is skipped. Index i of this array is therefore child i + 1,
    /// which is the index the [n] command paths use.
    /// </summary>
    string[] Numeros() => Ver<Transform>("DocumentoFacturaHandler.FacturasTransform").Cast<Transform>().Skip(1).Select(f => f.GetComponent<FilaDocumentoFactura>().Numero.text).ToArray();

    /// <summary>A supplier: a company registered through the client form.</summary>
    void Empresa(string rut, string nombre) => Ejecutar("abrir VistaClienteEmpresa", "pulsar VistaClienteEmpresa.FormularioAltaEmpresaCliente", "escribir VistaClienteEmpresa.Rut_field " + rut,
        "escribir VistaClienteEmpresa.NombreRazonSocial_field " + nombre, "escribir VistaClienteEmpresa.Giro_field Venta de repuestos",
        "escribir VistaClienteEmpresa.Email_field ventas@proveedor.cl", "escribir VistaClienteEmpresa.telefono_principal_field +56224443333", "pulsar VistaClienteEmpresa.AltaCliente",
        "cerrar VistaClienteEmpresa");

    int Producto(string codigo, string descripcion)
    {
        Ejecutar("abrir ProductosHandler", "abrir VistaProducto", "pulsar VistaProducto.FormularioAltaProducto", "escribir VistaProducto.CodigoInterno_field " + codigo,
            "escribir VistaProducto.DescripccionProducto_field " + descripcion, "pulsar VistaProducto.AltaProduto", "cerrar VistaProducto");
        // Returns the server id of the product just created, matched by its exact code.
        return Datos.productos.Single(p => p.CodigoInterno == codigo).Id;
    }

    int Ubicacion(string nombre)
    {
        Ejecutar("abrir VistaUbicacionStock", "pulsar VistaUbicacionStock.FormularioAgregarUbicacion", "escribir VistaUbicacionStock.NombreUbicacion_field " + nombre,
            "escribir VistaUbicacionStock.PlazasDropdown Centro", "pulsar VistaUbicacionStock.PlazasDropdown.content[0]", "escribir VistaUbicacionStock.SucursalDropdown Casa Matriz",
            "pulsar VistaUbicacionStock.SucursalDropdown.content[0]", "pulsar VistaUbicacionStock.AltaUbicacionStock", "cerrar VistaUbicacionStock");
        // Stored names come back upper-cased, and the location is created in branch 1.
        return Datos.ubicaciones.Single(u => u.NombreUbicacion == nombre.ToUpper() && u.IdSucursal == 1).Id;
    }

    /// <summary>The commands that type an invoice's lines, each "code cost quantity [discount %]", at one location.</summary>
    string[] Lineas(string ubicacion, params string[] lineas) => lineas.SelectMany((linea, i) =>
    {
        // Each spec is split on spaces: code, unit cost, quantity, then an optional discount %
        // that defaults to "0". For example, "if-2 25000 2 10" fills row 2.
        var (l, f) = (linea.Split(' '), Fila(i + 1));
        // The form starts with one row, so only the second and later lines press the add-row
        // button first.
        return (i > 0 ? new[] { "pulsar FacturaAgregarFila" } : new string[0]).Concat(new[] { $"escribir {f}.CodInterno_Input {l[0]}", $"pulsar {f}.Buscar",
            $"escribir {f}.PrecioUnitario_Input {l[1]}", $"escribir {f}.Cantidad_Input {l[2]}", $"escribir {f}.Descuento_Porcentaje_Input {(l.Length > 3 ? l[3] : "0")}",
            $"elegir {f}.Ubicacion {ubicacion.ToUpper()}" });
    }).ToArray();

    /// <summary>Types an invoice into the open form, its issuer found by RUT, and saves it.</summary>
    string Factura(string rut, int numero, string ubicacion, params string[] lineas) => Ejecutar(new[] { "escribir FacturaHandler.Rut_field " + rut,
        "pulsar BuscadorEmisor.BotonConsulta", "escribir FacturaHandler.NumeroFactura_field " + numero }.Concat(Lineas(ubicacion, lineas)).Append("pulsar FacturaGuardar").ToArray());

    /// <summary>Opens an invoice with its stock loaded from its row of the list.</summary>
    void Abrir(int numero)
    {
        // Switches to the list of stock-loaded invoices, because a loaded invoice leaves the saved
        // list.
        Ejecutar("pulsar DocumentoFacturaHandler.SoliciartFacturasStockCargado");
        Ejecutar($"pulsar DocumentoFacturaHandler.FacturasTransform[{Array.IndexOf(Numeros(), numero.ToString()) + 1}].Seleccionar");
    }

    int Cantidad(int producto, int ubicacion)
    {
        // Refreshes all stock before reading; a product and location with no stock row count as 0.
        Ejecutar("pulsar ApiController.TraerTodosLosUltimosStock");
        return Datos.stockProductos.SingleOrDefault(s => s.IdProducto == producto && s.IdUbicacionStock == ubicacion)?.Cantidad ?? 0;
    }

    Negocio Ultimo(int producto)
    {
        // Asks for the product's last price in branch 1.
        Ejecutar($"pulsar ApiController.ObtenerUltimoNegocio {producto} 1");
        return Datos.NegocioConsultado;
    }

    string ConRuta(string ruta, string comando)
    {
        // The command reads a file path from standard input, so the path is queued there before
        // the command runs.
        Console.SetIn(new StringReader(ruta + "\n"));
        return Ejecutar(comando);
    }

    [Fact]
    public void IngresarUnaFacturaDeCompraConSusTotales()
    {
        IniciarSesion();
        Empresa("76111222-8", "Repuestos del Sur SpA");
        Producto("IF-1", "Pastilla de freno");
        Producto("IF-2", "Disco de freno");
        Ubicacion("Bodega Ingreso");
        // The RUT is typed without its dash, and the lookup fills the issuer's formatted RUT, name
        // and line of business.
        Ejecutar("abrir FacturaHandler", "abrir DocumentoFacturaHandler", "escribir FacturaHandler.Rut_field 761112228", "pulsar BuscadorEmisor.BotonConsulta");
        Assert.Equal(("76111222-8", "REPUESTOS DEL SUR SPA", "VENTA DE REPUESTOS"), (F("Rut_field"), F("NombreRazonSocial_field"), F("Giro_field")));
        Ejecutar(Lineas("Bodega Ingreso", "if-1 10000 4", "if-2 25000 2 10"));
        Assert.Equal(("PASTILLA DE FRENO", "40.000", "45.000"), (Campo(Fila(1) + ".Descripcion_Input"), Campo(Fila(1) + ".Valor_Input"), Campo(Fila(2) + ".Valor_Input")));
        // Row 1 is 10.000 × 4 = 40.000. Row 2 is 25.000 × 2 = 50.000, less 10%, giving 45.000.
        // Discounts are 5.000 and the net is 85.000. VAT is 19%, or 16.150, for a total of
        // 101.150.
        Assert.Equal(("5.000", "85.000", "16.150", "101.150"), (F("Descuentos_field"), F("Neto_field"), F("IVA_field"), F("Total_field")));
        // Saving without a number is refused, and the stock-load button stays hidden until the
        // invoice is saved.
        Assert.Contains("Debe ingresar el Numero de la Factura", Ejecutar("pulsar FacturaGuardar"));
        Assert.False(Ver<GameObject>("FacturaCargarStock").activeSelf);

        Assert.Contains("Modal: Factura de compra guardada con éxito.", Ejecutar("escribir FacturaHandler.NumeroFactura_field 4521", "pulsar FacturaGuardar"));
        var factura = Datos.documentoConsultado;
        // A saved invoice has document type 7 and keeps both of its lines.
        Assert.Equal((7, 4521, "REPUESTOS DEL SUR SPA", 85000m, 2), (factura.IdTipoDocumento, factura.NumeroDocumento, factura.NombreEmisor, factura.Neto, factura.ListaItem.Items.Count));
        Assert.Equal(("4521", "45.000", true), (F("NumeroFactura_field"), Campo(Fila(2) + ".Valor_Input"), Ver<GameObject>("FacturaCargarStock").activeSelf));
        Assert.Contains("4521", Numeros());
        // An invoice typed without the lookup, opened and saved after 4521 got a comment, keeps neither 4521's giro nor its comment
        Ejecutar(new[] { "pulsar FacturaHandler.LimpiarFactura", "escribir FacturaHandler.Rut_field 761112228", "escribir FacturaHandler.NombreRazonSocial_field Repuestos del Sur SpA",
            "escribir FacturaHandler.NumeroFactura_field 4522" }.Concat(Lineas("Bodega Ingreso", "if-1 10000 1")).Append("pulsar FacturaGuardar").ToArray());
        // Rows are found by number each time, since saving can change the order of the list.
        Ejecutar($"pulsar DocumentoFacturaHandler.FacturasTransform[{Array.IndexOf(Numeros(), "4521") + 1}].Seleccionar", "escribir FacturaHandler.ComentarioFactura_field Urgente", "pulsar FacturaGuardar");
        Ejecutar($"pulsar DocumentoFacturaHandler.FacturasTransform[{Array.IndexOf(Numeros(), "4522") + 1}].Seleccionar", "pulsar FacturaGuardar");
        Assert.Equal((4522, null, null), (Datos.documentoConsultado.NumeroDocumento, Datos.documentoConsultado.GiroEmisor, Datos.documentoConsultado.Comentarios));
    }

    [Fact]
    public void CargarElStockDeUnaFacturaGuardadaUnaSolaVez()
    {
        IniciarSesion();
        Empresa("77222333-1", "Frenos Andinos Ltda");
        // The product and the location each get their own fresh ids.
        var (producto, bodega) = (Producto("CS-1", "Balata"), Ubicacion("Bodega Carga"));
        Ejecutar("abrir FacturaHandler", "abrir DocumentoFacturaHandler");
        Factura("772223331", 880, "Bodega Carga", "CS-1 3000 6");
        var id = Datos.documentoConsultado.Id.Value;
        // The load puts all 6 units into the line's location.
        Assert.Contains("Modal: Stock de la factura N° 880 cargado con éxito.", Ejecutar("pulsar FacturaCargarStock"));
        Assert.Equal(6, Cantidad(producto, bodega));
        // The form is cleared for the next invoice; the invoice left the saved list for the loaded one
        Assert.Equal(("", false), (F("NumeroFactura_field"), Ver<GameObject>("FacturaCargarStock").activeSelf));
        Assert.DoesNotContain("880", Numeros());
        Abrir(880);
        // Once loaded, the invoice has document type 8.
        Assert.Equal(8, Datos.documentoConsultado.IdTipoDocumento);
        // A second load of the same invoice id is refused and adds nothing, so the stock stays at
        // 6.
        Assert.Contains("Modal: El stock de la factura N° 880 ya fue cargado.", Ejecutar("pulsar ApiController.AumentarStockPorDocumento " + id));
        Assert.Equal(6, Cantidad(producto, bodega));
        Ejecutar($"pulsar ApiController.ObtenerStockPorProductoYSucursal {producto} 1");
        // The load leaves exactly one movement record, which carries the invoice's number and
        // quantity.
        var compra = Assert.Single(Datos.stockProductoConsultado);
        Assert.Equal(("Compra", 6, 880, "Factura de Compra Ingresada"), (compra.NombreOperacion, compra.CantidadModificada, compra.NumeroDocumento, compra.NombreDocumento));
    }

    [Fact]
    public void BuscarFiltrarYRecorrerLasFacturas()
    {
        IniciarSesion();
        Empresa("15333444-7", "Lubricantes Norte SpA");
        Producto("BF-1", "Aceite 10W40");
        Producto("BF-2", "Filtro de aceite");
        Ubicacion("Transito");
        Ejecutar("abrir FacturaHandler", "abrir DocumentoFacturaHandler");
        Factura("153334447", 301, "Transito", "BF-1 5000 10");
        Ejecutar("pulsar FacturaCargarStock");
        Factura("153334447", 302, "Transito", "BF-2 3000 5");
        Ejecutar("pulsar FacturaCargarStock");
        // 303 is saved but not loaded, so it only shows in the saved list.
        Factura("153334447", 303, "Transito", "BF-2 3100 5");
        Assert.Contains("303", Numeros());
        // The trailing * is typed as part of the RUT filter, and the loaded list shows only 301
        // and 302.
        Ejecutar("pulsar DocumentoFacturaHandler.SoliciartFacturasStockCargado", "escribir DocumentoFacturaHandler.RutProveedor_Input 15333444-7*",
            "pulsar DocumentoFacturaHandler.FiltrarDocumentos");
        Assert.Equal(new[] { "301", "302" }, Numeros());
        // "10w" matches "Aceite 10W40" regardless of case, and the filters add up, so only 301 is
        // left.
        Ejecutar("escribir DocumentoFacturaHandler.Termino_Input 10w", "pulsar DocumentoFacturaHandler.FiltrarDocumentos");
        Assert.Equal(new[] { "301" }, Numeros());
        // With the number filter added, nothing matches, and the count text reports zero.
        Ejecutar("escribir DocumentoFacturaHandler.Numero_Documento_Input 30*", "pulsar DocumentoFacturaHandler.FiltrarDocumentos");
        Assert.Equal("0 Facturas de Compra encontradas.", Texto("DocumentoFacturaHandler.Output_Text"));

        // A loaded invoice opens read-only, with its pricing and, from the transit location, the move of its stock
        Ejecutar("pulsar DocumentoFacturaHandler.LimpiarFiltros");
        Abrir(301);
        // Both the line's price and the issuer RUT are locked, and saving is refused.
        Assert.Equal(("301", false, false), (F("NumeroFactura_field"), Ver<TMP_InputField>(Fila(1) + ".PrecioUnitario_Input").interactable,
            Ver<TMP_InputField>("FacturaHandler.Rut_field.Contenido").interactable));
        Assert.Contains("Error: El botón no está disponible.", Ejecutar("pulsar FacturaGuardar"));
        Assert.True(Ver<GameObject>("FacturaCargarNegocio").activeSelf);
        Ejecutar("pulsar FacturaMoverStock");
        Assert.Equal(("301", "TRANSITO"), (Texto("MoverStock.NDocumento_Text"), Texto("MoverStock.UbiacionOrigenFactura_Text")));
        // Next moves on to 302 and shows the previous button; PageUp goes back to 301.
        Ejecutar("cerrar MoverStock", "pulsar FacturaSiguiente");
        Assert.Equal(("302", true), (F("NumeroFactura_field"), Ver<GameObject>("FacturaAnterior").activeSelf));
        Ejecutar("tecla PageUp");
        Assert.Equal("301", F("NumeroFactura_field"));
    }

    [Fact]
    public void PonerPrecioATodasLasLineasDeUnaFactura()
    {
        IniciarSesion();
        Empresa("78444555-0", "Distribuidora Centro SpA");
        var (a, b) = (Producto("PF-1", "Amortiguador"), Producto("PF-2", "Espiral"));
        Ubicacion("Bodega Precios");
        Ejecutar("abrir FacturaHandler", "abrir DocumentoFacturaHandler");
        Factura("784445550", 401, "Bodega Precios", "PF-1 10000 4", "PF-2 25000 2");
        Ejecutar("pulsar FacturaCargarStock");
        Abrir(401);
        Ejecutar("pulsar FacturaCargarNegocio");
        // Row 1 of the pricing list has no earlier price, so its current price reads "No
        // Existente".
        Assert.Equal(("401", "PF-2", "No Existente"), (Texto("NegocioFacturaHandler.NumeroDocumento_Text"), N(2, "CodInterno_Input"), N(1, "PrecioFinalActual_Input")));
        // Cost = unit × (1 + freight % + credit %) + freight; suggested = cost × (1 + margin %) × 1.19, up to the next thousand
        Ejecutar("escribir NegocioFacturaHandler.flete_porcentaje_Input 5", "escribir NegocioFacturaHandler.Flete_field 500", "pulsar NegocioFacturaHandler.ApplyFleteToAll",
            "escribir NegocioFacturaHandler.credito_porcentaje_Input 2", "pulsar NegocioFacturaHandler.ApplyCreditoToAll",
            "escribir NegocioFacturaHandler.margen_porcentaje_Input 30", "pulsar NegocioFacturaHandler.ApplyMargenToAll");
        // Row 1: 10.000 × 1,07 + 500 = 11.200, then × 1,3 × 1,19 = 17.326,4, rounded up to 18.000.
        // Row 2: 25.000 × 1,07 + 500 = 27.250, then × 1,3 × 1,19 = 42.155,75, rounded up to
        // 43.000.
        Assert.Equal(("11.200", "18.000", "27.250", "43.000"), (N(1, "CostoTotal_Input"), N(1, "sugerido_Input"), N(2, "CostoTotal_Input"), N(2, "sugerido_Input")));
        // The final prices are still empty, so saving stops at the first line.
        Assert.Contains("el precio de PF-1 no puede ser 0", Ejecutar("pulsar NegocioFacturaHandler.CargarPreciosDeFacturaDeCompra"));
        // The suggested prices are copied into the final prices first, and then both products are
        // saved.
        Assert.Contains("Modal: Precios de 2 productos registrados con éxito.", Ejecutar("pulsar NegocioFacturaHandler.CargarSugeridoComoPrecioFinalEnTodos",
            "pulsar NegocioFacturaHandler.CargarPreciosDeFacturaDeCompra"));
        var negocio = Ultimo(a);
        // The saved price keeps the freight and credit percentages and the freight amount typed on
        // the form.
        Assert.Equal((18000m, 11200m, 5f, 2f, 500m), (negocio.PrecioFinal, negocio.CostoTotal, negocio.FletePorcentaje.Value, negocio.CreditoPorcentaje.Value, negocio.Flete));
        Assert.Equal(43000m, Ultimo(b).PrecioFinal);
        // Pricing it again shows the current price and cost; a line opens its product's pricing
        Ejecutar("pulsar FacturaCargarNegocio");
        // The current price is now 18.000, and the previous unit cost shows the invoice's 10.000.
        Assert.Equal(("18.000", "10.000"), (N(1, "PrecioFinalActual_Input"), N(1, "PrecioUnitarioAnterior_Input")));
        Ejecutar("pulsar NegocioFacturaHandler.ItemsTransform[2].ModificarNegocio");
        Assert.Equal(("PF-2", "43000"), (Texto("VistaNegocio.CodInterno_Text"), Campo("VistaNegocio.PrecioVentaPublico_field.Contenido")));
    }

    [Fact]
    public void PonerPrecioAUnProductoDesdeSuStockSusFacturasYSusDescuentos()
    {
        IniciarSesion();
        Empresa("79555666-4", "Importadora Pacifico SpA");
        // A second branch is created now so that the test can switch to it later.
        Ejecutar("abrir SucursalesHandler", "abrir VistaSucursal", "pulsar VistaSucursal.FormularioAltaSucursal", "escribir VistaSucursal.NombreSucursal_field Sucursal Precios",
            "escribir VistaSucursal.Email_field precios@empresa-demo.example", "escribir VistaSucursal.telefono_principal_field +56922226666",
            "escribir VistaSucursal.PlazasDropdownWithSearch Centro", "pulsar VistaSucursal.PlazasDropdownWithSearch.content[0]", "pulsar VistaSucursal.AltaSucursal",
            "cerrar VistaSucursal", "cerrar SucursalesHandler");
        var producto = Producto("PP-1", "Bomba de agua");
        var bodega = Ubicacion("Bodega Producto");
        var ayer = DateTime.Today.AddDays(-1);
        // 501 is dated yesterday and 502 today, which makes 502 the last invoice.
        Ejecutar("abrir FacturaHandler", "abrir DocumentoFacturaHandler", "escribir FacturaHandler.date.dayInput " + ayer.Day,
            "escribir FacturaHandler.date.monthInput " + ayer.Month, "escribir FacturaHandler.date.yearInput " + ayer.Year);
        Factura("795556664", 501, "Bodega Producto", "PP-1 8000 5");
        Ejecutar("pulsar FacturaCargarStock", "escribir FacturaHandler.date.dayInput " + DateTime.Today.Day, "escribir FacturaHandler.date.monthInput " + DateTime.Today.Month,
            "escribir FacturaHandler.date.yearInput " + DateTime.Today.Year);
        Factura("795556664", 502, "Bodega Producto", "PP-1 9000 5 10");
        Ejecutar("pulsar FacturaCargarStock", "abrir ProductosHandler", "escribir ProductosHandler.searchCodigo PP-1", "pulsar ProductosHandler.AplicarFiltros",
            "pulsar ProductosHandler.ColumnTransform[1].ModificarNegocio");
        Assert.Equal("No se encontraron registros para el producto y la sucursal especificada.", Texto("VistaNegocio.NegocioOutText"));
        // Stock is 5 units from each invoice, all in the one location.
        Assert.Equal(("10", "BODEGA PRODUCTO"), (Campo("StockNegocioHandler.StockTotalText"), Texto("StockNegocioHandler.StockContent[1].NombreUbicacion")));
        // The last invoice's cost, the weighted cost of both, and the stock at that cost
        Assert.Equal(("9.000", "8.500", "85.000", "502"), (Campo("FacturasNegocioHandler.CostoUltimaFacturaText"), Campo("FacturasNegocioHandler.CostoPromedioPonderadoText"),
            Campo("FacturasNegocioHandler.ValorEnStockText"), Texto("FacturasNegocioHandler.facturasContent[1].NumeroFactura")));
        // A price with no invoice cost is refused.
        Assert.Contains("Costo neto factura no se puede enviar vacio", Ejecutar("pulsar VistaNegocio.AltaNegocio"));

        // Cost from the last invoice less its unit discount (900); margin 40% of 8.100; price 15.000 is 12.605 + 2.395 of VAT
        Ejecutar("pulsar VistaNegocio.AsignarCostoDesUltimaFactura", "escribir VistaNegocio.Margen_Porcentaje_field 40", "pulsar VistaNegocio.CalcularMargen");
        // The margin is 8.100 × 40% = 3.240. The suggested price is (8.100 + 3.240) × 1,19 =
        // 13.494,6, shown as 13.495.
        Assert.Equal(("900", "8.100", "3.240", "13.495"), (Texto("VistaNegocio.Descuentos_Text"), Texto("VistaNegocio.CostoTotalText"), Texto("VistaNegocio.MARGEN_Text"),
            Texto("VistaNegocio.PRECIOSUGERIDO_Text")));
        Ejecutar("escribir VistaNegocio.PrecioVentaPublico_field 15000", "pulsar VistaNegocio.CalcularNetoIva");
        // 15.000 ÷ 1,19 = 12.605,04, leaving 2.395 of VAT.
        Assert.Equal(("12.605", "2.395"), (Texto("VistaNegocio.NETO_Text"), Texto("VistaNegocio.IVA_Text")));
        Assert.Contains("Modal: Negocio registrado con éxito.", Ejecutar("pulsar VistaNegocio.AltaNegocio"));
        // After saving, the cost field shows the invoice cost of 9.000 without its discount, the
        // margin is kept and the message text is cleared.
        Assert.Equal(("9.000", "40", ""), (Campo("VistaNegocio.CostoFactura_field.Contenido"), Campo("VistaNegocio.Margen_Porcentaje_field.Contenido"), Texto("VistaNegocio.NegocioOutText")));
        Ejecutar("escribir VistaNegocio.PrecioVentaPublico_field 16000", "pulsar VistaNegocio.AltaNegocio", $"pulsar ApiController.ObtenerHistorialNegocio {producto} 1");
        // The history lists the newest price first.
        Assert.Equal(new[] { 16000m, 15000m }, Datos.historialNegocios.Select(n => n.PrecioFinal));
        // A freight with decimals is saved and shown again as typed
        Ejecutar("escribir VistaNegocio.Flete_field 50,5", "escribir VistaNegocio.PrecioVentaPublico_field 16000", "pulsar VistaNegocio.AltaNegocio");
        Assert.Equal((50.5m, "50,5"), (Ultimo(producto).Flete, Campo("VistaNegocio.Flete_field.Contenido")));

        // A discount made from the pricing screen is listed at the current price
        Ejecutar("pulsar NegocioCrearDescuento", "escribir VistaDescuento.DescripccionDescuento_field Temporada", "escribir VistaDescuento.Procentaje_field 10",
            "pulsar VistaDescuento.CalcularDescuentoProducto", "pulsar VistaDescuento.AltaDescuentoProducto");
        // 10% off the current 16.000 gives 14.400.
        Assert.Equal(("TEMPORADA", "14400"), (Texto("DescuentoNegocioHandler.descuentoContent[1].Descuento"), Texto("DescuentoNegocioHandler.descuentoContent[1].ValorConDescuento")));

        // Another branch becomes the current one, where the product has no price, stock or invoices
        Ejecutar("escribir VistaNegocio.SucursalDropdown Precios", "pulsar VistaNegocio.SucursalDropdown.content[0]");
        Assert.Equal("SUCURSAL PRECIOS", Datos.sucursalActual.Nombre);
        // In the new branch, every panel is empty or zero.
        Assert.Equal(("No se encontraron registros para el producto y la sucursal especificada.", "", "0", "0 Facturas de Compra encontradas."), (Texto("VistaNegocio.NegocioOutText"),
            Campo("VistaNegocio.PrecioVentaPublico_field.Contenido"), Campo("StockNegocioHandler.StockTotalText"), Texto("FacturasNegocioHandler.facturasOutText")));
        Ejecutar("escribir VistaNegocio.SucursalDropdown Casa", "pulsar VistaNegocio.SucursalDropdown.content[0]");
        // Switching back to the first branch brings back its price of 16000 and its stock of 10.
        Assert.Equal(("16000", "10"), (Campo("VistaNegocio.PrecioVentaPublico_field.Contenido"), Campo("StockNegocioHandler.StockTotalText")));

        // The stock panel's buttons open the product's rotation, its add form and its move form
        Ejecutar("pulsar StockNegocioHandler.BotonRotacionStock", "cerrar RotacionStockHandler", "pulsar StockNegocioHandler.BotonAgregarStock", "cerrar VistaStock",
            "pulsar StockNegocioHandler.BotonMoverStock", "escribir MoverStock.Origen_SucursalDropdown Casa", "pulsar MoverStock.Origen_SucursalDropdown.content[0]",
            "escribir MoverStock.Origen_UbicacionesDropdown Bodega Producto", "pulsar MoverStock.Origen_UbicacionesDropdown.content[0]");
        // Each form opens on the product the pricing screen was showing.
        Assert.Equal(("PP-1", "PP-1", "10"), (Texto("RotacionStockHandler.CodInterno_Text"), Texto("VistaStock.Agregar_CodInt"), Texto("MoverStock.StockOrigen")));
    }

    [Fact]
    public void DescargarLaPlantillaYCargarPreciosYStockDesdeUnaPlanilla()
    {
        IniciarSesion();
        var (producto, otro) = (Producto("PL-1", "Correa de alternador"), Producto("PL-2", "Tensor de correa"));
        var bodega = Ubicacion("Bodega Planilla");
        var ruta = Path.Combine(Carpeta, Guid.NewGuid() + ".xlsx");
        // The template is written to the path given on standard input.
        Assert.Contains("Modal: Plantilla descargada exitosamente en: " + ruta, ConRuta(ruta, "pulsar ApiController.DescargarPlantillaNegocios"));
        using (var libro = new XLWorkbook(ruta))
        {
            var hoja = libro.Worksheet(1);
            Assert.Equal(new[] { "Código Interno", "Flete (%)", "Flete", "Ley REP (%)", "Ley REP", "Crédito (%)", "Otros Costos", "Costo Factura Neto", "Precio Final",
                "Cantidad", "Stock Crítico", "Ubicación", "Observaciones" }, hoja.Row(1).CellsUsed().Select(c => c.GetString()));
            // Rows go under the header row, and Observaciones is left empty. PL-1 is typed in
            // lower case; PL-2 has a zero cost; PL-3 names a location that does not exist. Null
            // cells stay blank.
            var filas = new[]
            {
                new object[] { "pl-1", 5, 500, null, 200, null, 300, 10000, 19990, 8, 2, "Bodega Planilla" },
                new object[] { "PL-2", null, null, null, null, null, null, 0, 5000, 1, 0, "Bodega Planilla" },
                new object[] { "PL-3", null, null, null, null, null, null, 4000, 7990, 3, 0, "No existe" }
            };
            // Sheet rows start at 2 and columns at 1.
            for (var r = 0; r < filas.Length; r++)
                for (var c = 0; c < filas[r].Length; c++) hoja.Cell(r + 2, c + 1).Value = XLCellValue.FromObject(filas[r][c]);
            libro.Save();
        }
        var salida = ConRuta(ruta, "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaNegocios");
        // Rows are counted as in the sheet, header included, so the second data row is "Fila 3".
        // The rows with errors are dropped, and the rest still load.
        Assert.Contains("Fila 3: Costo Factura Neto inválido o menor o igual a 0. Negocio descartado.", salida);
        Assert.Contains("Fila 4: Ubicación Stock 'No existe' no encontrada. Negocio descartado.", salida);
        Assert.Contains("Modal: Carga masiva de negocios: 1 productos con su precio y su stock.", salida);
        // The sheet's cost adds its amounts only (500 + 200 + 300 + 10000); the margin is what the price leaves over it
        var negocio = Ultimo(producto);
        // The net is 19.990 ÷ 1,19 = 16.798,32. The margin is (16.798,32 − 11.000) ÷ 11.000 =
        // 52,71%, kept as 52,7.
        Assert.Equal((19990m, 11000m, 16798.32m, 52.7f), (negocio.PrecioFinal, negocio.CostoTotal, negocio.Neto, negocio.Margen.Value));
        // PL-2's row was dropped, so PL-2 has no stock.
        Assert.Equal((8, 0), (Cantidad(producto, bodega), Cantidad(otro, bodega)));
        // A code the server does not know refuses the whole sheet
        using (var libro = new XLWorkbook(ruta))
        {
            // Row 3 is given an unknown code and a valid cost, so its only fault is the code.
            libro.Worksheet(1).Cell(3, 1).Value = "XX-9";
            libro.Worksheet(1).Cell(3, 8).Value = 4000;
            libro.Save();
        }
        Assert.Contains("Modal: No existe el producto con código interno XX-9.", ConRuta(ruta, "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaNegocios"));
        // The refused sheet leaves the earlier stock and price as they were.
        Assert.Equal((8, 19990m), (Cantidad(producto, bodega), Ultimo(producto).PrecioFinal));
    }

    [Fact]
    public void UnaFacturaNoSeRepiteNiCambiaNiCargaASuMedias()
    {
        IniciarSesion();
        Empresa("76666777-5", "Neumaticos Sur Ltda");
        var producto = Producto("RF-1", "Neumatico 175/70");
        var bodega = Ubicacion("Bodega Reglas");
        Ejecutar("abrir FacturaHandler", "abrir DocumentoFacturaHandler");
        // A removed line leaves the totals
        Factura("766667775", 700, "Bodega Reglas", "RF-1 40000 4", "RF-1 1000 1");
        // With row 2 removed, only 40.000 × 4 = 160.000 is left, and 160.000 × 1,19 = 190.400.
        Ejecutar($"pulsar {Fila(2)}.Quitar");
        Assert.Equal(("160.000", "190.400"), (F("Neto_field"), F("Total_field")));
        // Factura already saved 700, so this second save counts as a change.
        Assert.Contains("Modal: Factura de compra modificada con éxito.", Ejecutar("pulsar FacturaGuardar"));
        var id = Datos.documentoConsultado.Id.Value;
        Assert.Equal((1, 160000m), (Datos.documentoConsultado.ListaItem.Items.Count, Datos.documentoConsultado.Neto));
        Ejecutar("pulsar FacturaHandler.LimpiarFactura");
        // The same number from the same supplier cannot be saved again.
        Assert.Contains("Modal: Ya existe la factura N° 700 de NEUMATICOS SUR LTDA.", Factura("766667775", 700, "Bodega Reglas", "RF-1 100 1"));

        // A load refused for one of its lines changes no stock and leaves the invoice saved
        var json = "{\"NumeroDocumento\":701,\"IdSucursal\":1,\"ListaItem\":{\"Items\":[{\"Codigo\":" + producto + ",\"Cantidad\":2,\"IdUbicacionStock\":" + bodega
            + "},{\"Codigo\":" + producto + ",\"Cantidad\":2,\"IdUbicacionStock\":9999}]}}";
        Ejecutar("pulsar ApiController.CrearOModificarFacturaCompra " + json);
        Assert.Contains("Modal: La ubicación 9999 no existe en la sucursal 1.", Ejecutar("pulsar ApiController.AumentarStockPorDocumento " + Datos.documentoConsultado.Id));
        // The first line's location gets nothing either: the whole load is refused.
        Assert.Equal(0, Cantidad(producto, bodega));
        Ejecutar("pulsar DocumentoFacturaHandler.SoliciartFacturasGuardadas");
        Assert.Contains("701", Numeros());

        // Once loaded, it cannot change
        Ejecutar("pulsar ApiController.AumentarStockPorDocumento " + id);
        // The same JSON is sent with invoice 700's id and number, after 700 was loaded.
        Assert.Contains("Modal: La factura ya tiene su stock cargado: no se puede modificar.", Ejecutar("pulsar ApiController.CrearOModificarFacturaCompra "
            + json.Replace("{\"NumeroDocumento\":701", "{\"Id\":" + id + ",\"NumeroDocumento\":700")));
        // The stock stays at the 4 units from loading invoice 700.
        Assert.Equal(4, Cantidad(producto, bodega));
    }

    [Fact]
    public void LosCalculosDelPrecioQueHaceLaPantalla()
    {
        IniciarSesion();
        Empresa("77888999-4", "Baterias del Norte SpA");
        var producto = Producto("CP-1", "Bateria 60 Ah");
        Ubicacion("Bodega Calculos");
        Ejecutar("abrir FacturaHandler", "abrir DocumentoFacturaHandler");
        Factura("778889994", 900, "Bodega Calculos", "CP-1 100000 1");
        Ejecutar("pulsar FacturaCargarStock");
        Abrir(900);
        // A line with REP levy and variation: 100.000 × 1,08 + 2.000; a final price under that cost is refused; 119.000 is 100.000 + 19.000 of VAT
        var fila = "NegocioFacturaHandler.ItemsTransform[1]";
        Ejecutar("pulsar FacturaCargarNegocio", $"escribir {fila}.leyRep_Input 5", $"escribir {fila}.variacion_Input 3", $"escribir {fila}.leyRep_valor_Input 2000",
            $"escribir {fila}.precioFinal_Input 100000");
        // The cost is 100.000 × (1 + 5% + 3%) + 2.000 = 110.000. With no margin, 110.000 × 1,19 =
        // 130.900, rounded up to 131.000.
        Assert.Equal(("110.000", "131.000"), (Campo(fila + ".CostoTotal_Input"), Campo(fila + ".sugerido_Input")));
        Assert.Contains("el precio final deCP-1 no puede ser menor a su costo total", Ejecutar("pulsar NegocioFacturaHandler.CargarPreciosDeFacturaDeCompra"));
        Ejecutar($"escribir {fila}.precioFinal_Input 119000", "pulsar NegocioFacturaHandler.CargarPreciosDeFacturaDeCompra");
        var negocio = Ultimo(producto);
        // The margin is (100.000 − 110.000) ÷ 110.000 = −9,09%, kept as −9,1.
        Assert.Equal((100000m, 19000m, 110000m, 5f, 3f, 2000m, -9.1f), (Math.Round(negocio.Neto), Math.Round(negocio.Iva), negocio.CostoTotal, negocio.LeyRepPorcentaje.Value,
            negocio.VariacionPorcentaje.Value, negocio.LeyRep, negocio.Margen.Value));

        // The pricing screen: cost 1.000 + 5% freight + 2% credit + 50 of freight = 1.120; a margin on no cost, and no price, are refused
        Ejecutar("pulsar " + fila + ".ModificarNegocio", "pulsar VistaNegocio.LimpiarCostos", "escribir VistaNegocio.Margen_Porcentaje_field 30");
        // LimpiarCostos leaves the total cost at zero, so a margin cannot be computed.
        Assert.Contains("Modal: El costo total debe ser mayor que 0 para calcular el precio de venta sugerido.", Ejecutar("pulsar VistaNegocio.CalcularMargen"));
        Ejecutar("escribir VistaNegocio.CostoFactura_field 1000", "escribir VistaNegocio.Flete_Porcentaje_field 5", "escribir VistaNegocio.Credito_Procentaje_field 2",
            "escribir VistaNegocio.Flete_field 50", "pulsar VistaNegocio.RecalcularCosto");
        // The margin is 1.120 × 30% = 336. The suggested price is (1.120 + 336) × 1,19 = 1.732,64,
        // shown as 1.733.
        Assert.Equal(("1.120", "336", "1.733"), (Texto("VistaNegocio.CostoTotalText"), Texto("VistaNegocio.MARGEN_Text"), Texto("VistaNegocio.PRECIOSUGERIDO_Text")));
        Assert.Contains("Modal: No es posible calcular IVA y Neto con un Precio de Venta menor o igual a 0.",
            Ejecutar("escribir VistaNegocio.PrecioVentaPublico_field 0", "pulsar VistaNegocio.CalcularNetoIva"));
    }
}
