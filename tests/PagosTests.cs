/*
 * Runs whole sales through the point-of-sale UI and checks payments, cash withdrawals,
 * per-register collection figures and the sales report against what the API calls store in
 * DataManager. PruebaDeVentas builds the command scripts shared by both test classes: Extra adds a
 * free-text charge to the cart, Vender turns a cart into a voucher and then into a boleta or
 * factura at the voucher desk, Caja switches the active register, and Pagar fills the payment form
 * one row per amount and presses register. Because PagosTests share one server, their tests find
 * documents by unique client names and filter figures by a register or by ids of their own.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Sales made through the cart and the voucher desk, for the payment, report and printing tests.</summary>
public abstract class PruebaDeVentas : Prueba
{
    protected static DataManager Datos => DataManager.Instance;
    /// <summary>
    /// Being static readonly, the date is fixed once for the whole class, so every test compares
    /// against the same day.
    /// </summary>
    protected static readonly DateTime Hoy = DateTime.Today;

    protected string Texto(string ruta) => Ver<TMP_Text>(ruta).text;

    /// <summary>
    /// Builds a '|'-separated script in the same form as Vender's carro, which Vender splits into
    /// commands; for example, Extra("Lavado", 12000) adds one 12000 line described as Lavado.
    /// </summary>
    protected static string Extra(string descripcion, int valor) => "abrir VistaCargoExtra|pulsar VistaCargoExtra.FormularioCargoExtra|escribir VistaCargoExtra.descripccionInput "
        + descripcion + "|escribir VistaCargoExtra.valorInput " + valor + "|pulsar VistaCargoExtra.AgregarCargoExtra";

    /// <summary>Issues the cart (lines separated by '|') as a voucher to a client; unless only the voucher is asked, issues it as a boleta or
    /// factura at the voucher desk, where it stays loaded. Returns the stored document.</summary>
    protected Documento Vender(string cliente, string carro, string tipo = "Boleta")
    {
        // The cart becomes a voucher with a fixed RUT and phone. The client name is used as the
        // business name, which is what the voucher desk later searches by.
        Ejecutar(("cerrar VoucherHandler|abrir PosHandler|pulsar PosHandler.LimpiarCarro|" + carro + "|pulsar PosHandler.GenerarVoucher|escribir VistaDocumento.Rut_field 11111111-1|escribir VistaDocumento.NombreRazonSocial_field "
            + cliente + "|escribir VistaDocumento.telefono_principal_field +56912345678|pulsar VistaDocumento.GenerarVoucher|cerrar PosHandler").Split('|'));
        // A plain voucher is never issued as boleta or factura, and the object returned is the one
        // DataManager keeps for printing.
        if (tipo == "Voucher") return Datos.documentoParaImpresion;
        // The desk is filtered by client name and the first listed row is selected, so each client
        // name must be unique among vouchers on a shared server.
        Ejecutar("abrir VoucherHandler", "escribir VoucherHandler.searchNombre " + cliente, "pulsar VoucherHandler.AplicarFiltrosVoucher",
            "pulsar VoucherHandler.ColumnTransform[1].Seleccionar", "elegir VoucherHandler.TipoDocumento " + tipo);
        Assert.Contains("Modal: Documento registrado con éxito", Ejecutar("pulsar VoucherHandler.ValidarVoucher"));
        // After validation, the issued document is read back from documentoConsultado, and the
        // desk keeps it loaded for Pagar.
        return Datos.documentoConsultado;
    }

    /// <summary>
    /// The register name is typed into the dropdown's search and the first filtered entry is
    /// picked, so the name must select the intended register first.
    /// </summary>
    protected void Caja(string nombre) => Ejecutar("abrir SucursalesHandler", "abrir CambioDeCaja", "escribir CambioDeCaja.CajasDropdown " + nombre,
        "pulsar CambioDeCaja.CajasDropdown.content[0]", "pulsar CambioDeCaja.CambiarCaja", "cerrar CambioDeCaja", "cerrar SucursalesHandler");

    /// <summary>Opens the payment form of the document loaded at the desk and types its amount rows: kind, receipt and amount.</summary>
    protected string Pagar(params (string tipo, string comprobante, string monto)[] importes) => Ejecutar(new[] { "pulsar VoucherHandler.BotonIngresarPago" }
        .Concat(importes.SelectMany((x, i) => (i > 0 ? new[] { "pulsar PagoHandler.AgregarImporte" } : new string[0]).Concat(new[] {
            $"elegir PagoHandler.importesContent[{i + 1}].TipoPago {x.tipo}", $"escribir PagoHandler.importesContent[{i + 1}].ComprobanteInput {x.comprobante}",
            $"escribir PagoHandler.importesContent[{i + 1}].AbonoInput {x.monto}" }))).Concat(new[] { "pulsar PagoHandler.RegistrarPago" }).ToArray());
}

// The tests of this class share one server: each pays its own documents and keeps its figures to its own registers.
public class PagosTests : PruebaDeVentas
{
    /// <summary>
    /// Month without padding, a space, then the year, e.g. month 7 gives "7 " followed by the year;
    /// the monthly API commands take this form.
    /// </summary>
    string Mes(DateTime fecha) => fecha.Month + " " + fecha.Year;

    [Fact]
    public void UnVoucherEmitidoSePagaConImportesDeDistintoTipo()
    {
        IniciarSesion();
        Caja("Caja 1");
        var boleta = Vender("Juan Pago", Extra("Diagnostico", 30000));
        // The form is opened by hand instead of with Pagar: the single row pays 20000 of the 30000
        // total, so the form shows 30.000 to pay, 10.000 pending and 20.000 paid, and registering
        // is refused until they match.
        Ejecutar("pulsar VoucherHandler.BotonIngresarPago", "escribir PagoHandler.importesContent[1].ComprobanteInput 1", "escribir PagoHandler.importesContent[1].AbonoInput 20000");
        Assert.Equal(("30.000", "10.000", "20.000"), (Ver<TMP_InputField>("PagoHandler.totalAPagarText").text, Ver<TMP_InputField>("PagoHandler.saldoPendienteText").text,
            Texto("PagoHandler.totalAbonadoText")));
        Assert.Contains("Modal: Revisar los siguientes valores :  El Total abonado y el Total a Pagar deben coincidir.", Ejecutar("pulsar PagoHandler.RegistrarPago"));

        // A second row by debit card covers the remaining amount; "10.000" typed with a thousands
        // dot is read as 10000, since the totals then match and the payment registers.
        Assert.Contains("Modal: Pago registrado y documento actualizado con éxito.", Ejecutar("pulsar PagoHandler.AgregarImporte", "elegir PagoHandler.importesContent[2].TipoPago Tarjeta de Débito",
            "escribir PagoHandler.importesContent[2].ComprobanteInput 4455", "escribir PagoHandler.importesContent[2].AbonoInput 10.000", "pulsar PagoHandler.RegistrarPago"));
        // The paid boleta is checked by its numeric type, payment and afecto ids; the factura in
        // the next test ends with type 1 instead of 2.
        Assert.Equal((boleta.Id, 2, 1, 9), (Datos.documentoParaImpresion.Id, Datos.documentoParaImpresion.IdTipoDocumento, Datos.documentoParaImpresion.IdTipoPago,
            Datos.documentoParaImpresion.IdTipoAfecto));
        Ejecutar("pulsar ApiController.ObtenerPagoPorIdDocumento " + boleta.Id);
        // The stored payment holds the full 30000, register 1 chosen by Caja, the document's item
        // list and today's date.
        Assert.Equal((30000m, 1, 2, boleta.IdListaItem, Hoy), (Datos.pagoConsultado.TotalPagado, Datos.pagoConsultado.IdCaja, Datos.pagoConsultado.IdEstadoPago,
            Datos.pagoConsultado.IdListaItem, Datos.pagoConsultado.FechaModificacion.Date));
    }

    [Fact]
    public void UnPagoQueNoCuadraSinComprobanteOUnaFacturaSinNumeroNoSeRegistran()
    {
        IniciarSesion();
        Caja("Caja 1");
        var factura = Vender("Rosa Factura", Extra("Pintura", 8000), "Factura");
        // Three faults at once are listed in one modal: no factura number in the comment, 9000
        // paid against 8000, and a cheque with no receipt. The form's own line also warns that the
        // amounts exceed the total.
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe ingresar el numero de Factura en comentario, El Total abonado y el Total a Pagar deben coincidir,Debe ingresar comprobate para el importe.",
            Pagar(("Cheque", "", "9000")));
        Assert.Equal("Los importes no puden ser mayores que el Total a Pagar.", Texto("PagoHandler.OutText"));
        // An amount emptied counts as 0; a form with no rows has nothing to pay with.
        Ejecutar("escribir PagoHandler.importesContent[1].AbonoInput ");
        // With the amount at 0, the pending balance returns to the full 8.000.
        Assert.Equal(("0", "8.000"), (Ver<TMP_InputField>("PagoHandler.importesContent[1].AbonoInput").text, Ver<TMP_InputField>("PagoHandler.saldoPendienteText").text));
        Assert.Contains("Debe agregar y completar al menos un importe.", Ejecutar("pulsar PagoHandler.importesContent[1].EliminarFila", "pulsar PagoHandler.RegistrarPago"));
        // Deleting the only row leaves just the container's non-row child, so childCount - 1 is 0.
        Assert.Equal(0, Ver<Transform>("PagoHandler.importesContent").childCount - 1);

        // The factura number is written into the payment comment before Pagar reopens the form,
        // and it is still there when the payment registers.
        Ejecutar("escribir PagoHandler.pagoComentariosText F-101");
        Assert.Contains("Modal: Pago registrado", Pagar(("Cheque", "77", "8000")));
        Assert.Equal((factura.Id, 1, 1, 5), (Datos.documentoParaImpresion.Id, Datos.documentoParaImpresion.IdTipoDocumento, Datos.documentoParaImpresion.IdTipoAfecto, Datos.documentoParaImpresion.IdTipoPago));
        // Registering again on the already paid document is refused, so it cannot be paid twice.
        Assert.Contains("Modal: El documento ya está pagado.", Ejecutar("pulsar PagoHandler.RegistrarPago"));
        Assert.Contains("Modal: El documento no tiene pago registrado.", Ejecutar("pulsar ApiController.ObtenerPagoPorIdDocumento 9999"));
    }

    [Fact]
    public void UnRetiroAutorizadoPorElAdministradorSeGuardaYSeListaPorDiaYMes()
    {
        IniciarSesion();
        Caja("Caja 1");
        // The form takes the register chosen by Caja and the logged-in cashier's name.
        Ejecutar("abrir VistaRetiro", "pulsar VistaRetiro.PreapararFormularioRetiro", "escribir VistaRetiro.MotivoRetiro_field Deposito banco", "escribir VistaRetiro.ReceptorRetiro_field Ana Rojas");
        Assert.Equal(("Caja 1", "Administrador General"), (Texto("VistaRetiro.NombreCaja"), Texto("VistaRetiro.NombreCajero")));
        // With no amount the request is refused on the form itself, and the admin modal never
        // opens.
        Assert.Contains("Modal: Revisar los siguientes valores : El Monto no es valido.", Ejecutar("pulsar VistaRetiro.SolicitarRetiro"));
        Assert.False(Ver<GameObject>("ModalAdmin").activeSelf);
        Ejecutar("escribir VistaRetiro.MontoRetiro_field 150000", "pulsar VistaRetiro.SolicitarRetiro");
        // The accepted amount is redisplayed with a thousands dot, and the admin modal opens to
        // authorize it.
        Assert.Equal(("150.000", true), (Ver<TMP_InputField>("VistaRetiro.MontoRetiro_field.Contenido").text, Ver<GameObject>("ModalAdmin").activeSelf));
        Assert.Contains("Modal: Retiro ingresado exitosamente.", Ejecutar("escribir ModalAdmin.Rut_field 12345678-5", "escribir ModalAdmin.Password_field ADMIN123", "pulsar ModalAdmin.Login"));
        var retiro = Datos.retiroIngresado;
        // Comment and receptor come back upper-cased, names are filled in for the ids, and the
        // admin modal closes on success.
        Assert.Equal((150000m, "DEPOSITO BANCO", "ANA ROJAS", "Administrador General", "Caja 1", "Casa Matriz", false), (retiro.Monto, retiro.Comentario, retiro.Receptor,
            retiro.NombreAdministrador, retiro.NombreCaja, retiro.NombreSucursal, Ver<GameObject>("ModalAdmin").activeSelf));

        // Other tests in the class may add withdrawals to register 1 today, so the row is found by
        // its id.
        Ejecutar("pulsar ApiController.TraerRetirosPorCajaYDia 1 " + Hoy.ToString("yyyy-MM-dd"));
        Assert.Equal(("ANA ROJAS", 1), (Datos.retirosDelDia.Single(r => r.Id == retiro.Id).Receptor, Datos.retirosDelDia.Single(r => r.Id == retiro.Id).IdCaja));
        Ejecutar("pulsar ApiController.TraerRetirosPorMes 1 " + Mes(Hoy));
        Assert.Equal(Hoy, Datos.retirosDelMes.Single(r => r.Id == retiro.Id).Fecha.Date);
        // Unlike an empty field, 0 passes the form and reaches authorization, where it is refused
        // with the modal below.
        Assert.Contains("Modal: El monto del retiro debe ser mayor a 0.", Ejecutar("escribir VistaRetiro.MontoRetiro_field 0", "pulsar VistaRetiro.SolicitarRetiro",
            "escribir ModalAdmin.Password_field ADMIN123", "pulsar ModalAdmin.Login"));
        // A direct API call with register 99 is rejected because that register does not belong to
        // branch 1.
        Assert.Contains("Modal: La caja no existe en la sucursal.", Ejecutar("pulsar ApiController.IngresarRetiro {\"IdCaja\":99,\"IdSucursal\":1,\"Monto\":1000}"));
    }

    [Fact]
    public void LasCifrasDeCajaSumanLosPagosYRetirosPorTipoDiaYCaja()
    {
        IniciarSesion();
        // A fresh register "Norte" is created in branch 1 and its id read back, so its figures
        // cannot mix with registers other tests use.
        Ejecutar("pulsar ApiController.ActualizarCaja {\"NombreCaja\":\"Norte\",\"IdSucursal\":1}", "pulsar ApiController.TraerCajasPorSucursal 1");
        var norte = Datos.cajasConsultadas.Single(c => c.NombreCaja == "Norte").Id;
        Caja("Caja 1");
        // Setup: a 12000 cash sale on Caja 1, then on Norte an 8000 sale paid 5000 by cheque and
        // 3000 by transfer, plus a 2000 withdrawal.
        Vender("Eva Uno", Extra("Lavado", 12000));
        Pagar(("Efectivo", "0", "12000"));
        Caja("Norte");
        var boleta = Vender("Eva Norte", Extra("Pulido", 8000));
        Assert.Contains("Modal: Pago registrado", Pagar(("Cheque", "C1", "5000"), ("Transferencia Bancaria", "T1", "3000")));
        Ejecutar($"pulsar ApiController.IngresarRetiro {{\"IdCaja\":{norte},\"IdCajero\":1,\"IdSucursal\":1,\"IdAdministrador\":1,\"Monto\":2000,\"Receptor\":\"Banco\"}}");
        // Counters start after the setup, so the final check counts only the listings below: 1
        // daily collection, 4 monthly (two via Total, two by branch), 1 daily withdrawal and 2
        // monthly withdrawal listings.
        var (dia, mes, retirosDia, retirosMes) = (Contar("ListaRecaudacionDiariaRecibida"), Contar("listaRecaudacionesDelMesRecibida"), Contar("RetirosDiariosRecibidos"), Contar("RetirosMensualesRecibidos"));

        Ejecutar($"pulsar ApiController.ObtenerPagosPorCajaYDia {norte} {Hoy:yyyy-MM-dd}");
        // Norte has one payment today, with its amount split by kind and its receipt numbers
        // joined with ", ".
        var pago = Datos.importesDelDia.Single();
        Assert.Equal((boleta.Id, 8000m, 5000m, 3000m, 0m, "C1, T1"), (pago.IdDocumento, pago.TotalPagado, pago.Cheque, pago.TransferenciaBancaria, pago.Efectivo, pago.NumerosComprobante));
        decimal Total(string caja)
        {
            // Fetches a month of per-day totals for one register and picks today's row by date.
            Ejecutar($"pulsar ApiController.ObtenerTotalesRecaudadosPorDiaYCaja 1 {Mes(Hoy)} {caja}");
            return Datos.importesDelMesPorDia.Single(t => t.Fecha == Hoy).TotalRecaudado;
        }
        // Norte's total is the 8000 boleta alone; the 2000 withdrawal does not lower it.
        Assert.Equal(8000m, Total(norte.ToString()));
        Assert.Equal((5000m, 0m), (Datos.importesDelMesPorDia.Single().Cheque, Datos.importesDelMesPorDia.Single().Efectivo));
        // Caja 1 is shared with other tests, so its total is read rather than assumed; the branch
        // total for today must be that figure plus Norte's 8000.
        var enCaja1 = Total("1");
        Ejecutar("pulsar ApiController.ObtenerTotalesRecaudadosPorDia 1 " + Mes(Hoy));
        Assert.Equal(enCaja1 + 8000m, Datos.importesDelMesPorDia.Single(t => t.Fecha == Hoy).TotalRecaudado);
        // A month with no payments yields an empty list, not rows of zero.
        Ejecutar("pulsar ApiController.ObtenerTotalesRecaudadosPorDia 1 " + Mes(Hoy.AddMonths(1)));
        Assert.Empty(Datos.importesDelMesPorDia);

        Ejecutar($"pulsar ApiController.TraerRetirosPorCajaYDia {norte} {Hoy:yyyy-MM-dd}");
        // Receptor is compared upper-cased because the withdrawal sent with "Banco" may come back
        // upper-cased, as the form-made one did.
        Assert.Equal(("BANCO", "Norte"), (Datos.retirosDelDia.Single().Receptor.ToUpper(), Datos.retirosDelDia.Single().NombreCaja));
        Ejecutar($"pulsar ApiController.TraerRetirosPorMesYCaja 1 {norte} {Mes(Hoy)}");
        Assert.Equal(2000m, Datos.retirosDelMes.Single().Monto);
        // The previous month holds no Norte withdrawal.
        Ejecutar($"pulsar ApiController.TraerRetirosPorMesYCaja 1 {norte} {Mes(Hoy.AddMonths(-1))}");
        Assert.Empty(Datos.retirosDelMes);
        Assert.Equal((1, 4, 1, 2), (dia(), mes(), retirosDia(), retirosMes()));
    }
}

// The report reads every boleta and factura of the branch: its test has a server of its own.
public class ReporteDeVentasTests : PruebaDeVentas
{
    [Fact]
    public void ElReporteListaLosItemsVendidosPorTipoYCategoriaFiltraOrdenaYAbreSuDocumento()
    {
        IniciarSesion();
        // Seeds a category, a stock location, a product with 5 units priced 11900, a service type
        // and a 20000 service. It then opens the product and service pickers so the cart can add
        // them.
        Ejecutar("pulsar ApiController.AltaOModificarCategoria {\"Nombre\":\"Filtros\"}", "pulsar ApiController.AltaOModificarUbicacionStock {\"NombreUbicacion\":\"Bodega\",\"IdSucursal\":1}",
            "pulsar ApiController.AltaOModificarProducto {\"CodigoInterno\":\"RV-1\",\"CodigoProveedor\":\"PRV-9\",\"DescripcionProducto\":\"Filtro\",\"IdCategoria\":1}",
            "pulsar ApiController.AgregarStock {\"IdProducto\":1,\"IdSucursal\":1,\"IdUbicacionStock\":1,\"Cantidad\":5,\"IdColaborador\":1}",
            "pulsar ApiController.AltaNegocio {\"IdProducto\":1,\"IdSucursal\":1,\"PrecioFinal\":11900}", "pulsar ApiController.AltaTipoServicio {\"TipoServicioNombre\":\"Frenos\"}",
            "pulsar ApiController.AltaServicio {\"Nombre\":\"Rectificado\",\"Descripcion\":\"Rectificado\",\"Precio\":20000,\"Minutos\":30,\"IdSucursal\":1,\"IdTipoServicio\":1}",
            "abrir POSProductosHandler", "abrir POSServiciosHandler");
        // This voucher is never issued, and the report leaves it out, since only the three rows of
        // the boleta appear below.
        Vender("Solo Voucher", Extra("Sin emitir", 1000), "Voucher");
        // The reported sale has a 5000 extra, the 20000 service and the product twice, 2 x 11900 =
        // 23800.
        var boleta = Vender("Luis Reporte", Extra("Instalacion", 5000) + "|pulsar POSServiciosHandler.ServiciosTransform[1].AgregarServicio"
            + "|pulsar POSProductosHandler.ProductosTransform[1].AgregarProducto|pulsar POSProductosHandler.ProductosTransform[1].AgregarProducto");
        Ejecutar("abrir ReporteDeVentaHandler");
        // Before a report is requested, the status reads zero items.
        Assert.Equal("0 Items encontrados en el rango de fechas.", Texto("ReporteDeVentaHandler.OutConsultaText"));

        // Reads one field from every data row; child 0 is skipped, which is why the count is
        // childCount - 1.
        string[] Filas(string campo) => Enumerable.Range(1, Ver<Transform>("ReporteDeVentaHandler.ItemsTransform").childCount - 1)
            .Select(i => Texto($"ReporteDeVentaHandler.ItemsTransform[{i}].{campo}")).ToArray();
        string Totales() => Texto("ReporteDeVentaHandler.TotalVendidoProductos") + "; " + Texto("ReporteDeVentaHandler.TotalVendidoServicio") + "; " + Texto("ReporteDeVentaHandler.TotalVendidoExtras");
        Ejecutar("pulsar ReporteDeVentaHandler.SolicitarReporteDeVentas");
        // Default order follows the cart: extra, service, product; the extra has no type.
        Assert.Equal(new[] { "No especificado", "Servicio", "Producto" }, Filas("TipoItem"));
        Assert.Equal(new[] { "5.000", "20.000", "23.800" }, Filas("ValorTotal"));
        Assert.Equal(("PRV-9", "FILTROS", "2", Hoy.ToString("dd-MM-yyyy")), (Filas("CodigoProveedor")[2], Filas("Categoria")[2], Filas("CantidadTotal")[2], Filas("Fecha")[2]));
        Assert.Equal("Total vendido en Productos 23.800; Total vendido en Servicios 20.000; Total vendido en Otros 5.000", Totales());
        // Category totals mirror the item rows, one category each.
        Assert.Equal(new[] { ("Sin categoría", "5.000"), ("FRENOS", "20.000"), ("FILTROS", "23.800") }, Ver<Transform>("ReporteDeVentaHandler.CategoriasTransform")
            .Cast<Transform>().Skip(1).Select(f => f.GetComponent<FilaCategoriaReporte>()).Select(f => (f.Categoria.text, f.ValorTotal.text)));

        Ejecutar("pulsar ReporteDeVentaHandler.OrdenarPorTipo");
        Assert.Equal(new[] { "Producto", "Servicio", "No especificado" }, Filas("TipoItem"));
        // "prv" matches the supplier code PRV-9 regardless of case, and the totals are recomputed
        // over the filtered rows only.
        Ejecutar("escribir ReporteDeVentaHandler.searchCodigo prv", "pulsar ReporteDeVentaHandler.FiltrarVentasPorCodigo");
        Assert.Equal(("RV-1", "Total vendido en Productos 23.800; Total vendido en Servicios 0; Total vendido en Otros 0"), (Filas("CodigoInterno").Single(), Totales()));
        Ejecutar("pulsar ReporteDeVentaHandler.LimpiarFiltrosDeBusqueda", "pulsar ReporteDeVentaHandler.OrdenarPorCategoria");
        Assert.Equal(new[] { "FILTROS", "FRENOS", "Sin categoria" }, Filas("Categoria"));

        // After sorting by category, row 2 is the FRENOS service, and opening it shows the boleta
        // it was sold on.
        Ejecutar("pulsar ReporteDeVentaHandler.ItemsTransform[2].VerDocumento");
        Assert.Equal(("Boleta", "LUIS REPORTE", boleta.Id), (Texto("DocumentoViewer.TipoDocumento_Text"), Texto("DocumentoViewer.RazonSocialReceptorText"), Datos.documentoConsultado.Id));
        // Ending the range yesterday leaves out today's sales, so no rows remain.
        var ayer = Hoy.AddDays(-1);
        Ejecutar($"escribir ReporteDeVentaHandler.datePickerFin.dayInput {ayer.Day}", $"escribir ReporteDeVentaHandler.datePickerFin.monthInput {ayer.Month}",
            $"escribir ReporteDeVentaHandler.datePickerFin.yearInput {ayer.Year}", "pulsar ReporteDeVentaHandler.SolicitarReporteDeVentas");
        Assert.Equal(("0 Items encontrados en el rango de fechas.", 0), (Texto("ReporteDeVentaHandler.OutConsultaText"), Filas("Numero").Length));
        // Sorting the empty result does not bring back the previous range's rows.
        Ejecutar("pulsar ReporteDeVentaHandler.OrdenarPorTipo");
        Assert.Equal((0, "Total vendido en Productos 0; Total vendido en Servicios 0; Total vendido en Otros 0"), (Filas("Numero").Length, Totales()));
    }
}
