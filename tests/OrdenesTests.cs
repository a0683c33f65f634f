/*
 * Tests work orders end to end through the scene's typed commands against the shared server:
 * creating, listing, navigating, closing, billing and validating them. Preparar makes the shared
 * catalogue once, guarded by a static flag, because the server and its data live for the whole
 * class; each test then makes its own orders with plates of its own. Cabecera, Carro and Elegir
 * return command arrays that tests join in order, so the header is filled before the cart and each
 * dropdown text is typed before its first option is pressed. Results are checked both on scene
 * texts and on the DataManager data the program fills from server replies.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The tests of a class share one server: its services, product, client and staff are made once, each test makes its own orders.
public class OrdenesTests : Prueba
{
    /// <summary>
    /// Static, so it outlives each test instance. The server keeps what Preparar records for the
    /// whole class, so it must be made only once.
    /// </summary>
    static bool preparado;
    /// <summary>
    /// Data the program fills from server replies; tests read the last order, document, operators
    /// and lists from here.
    /// </summary>
    static DataManager Datos => DataManager.Instance;

    string Texto(string ruta) => Ver<TMP_Text>(ruta).text;
    /// <summary>
    /// Input fields keep their text under a child named Contenido.
    /// </summary>
    string Campo(string ruta) => Ver<TMP_InputField>(ruta + ".Contenido").text;
    /// <summary>
    /// Text of the option currently selected, rather than the dropdown's index.
    /// </summary>
    string Opcion(string ruta) { var d = Ver<TMP_Dropdown>(ruta); return d.options[d.value].text; }
    /// <summary>
    /// Typing filters the dropdown, then pressing content[0] picks the first remaining option. The
    /// text must therefore make the wanted option come first.
    /// </summary>
    static string[] Elegir(string lista, string texto) => new[] { "escribir " + lista + " " + texto, "pulsar " + lista + ".content[0]" };

    /// <summary>Signs in; the first time, makes through their forms two services, a product with stock and price, a client,
    /// a mechanic (Pedro) and a workshop chief (Ana).</summary>
    void Preparar()
    {
        // Sign-in runs on every call, because each test starts with a fresh scene.
        IniciarSesion();
        if (preparado) return;
        preparado = true;
        // The category comes first because both services choose it from their dropdown.
        Ejecutar("abrir VistaCategoriaServicios", "escribir VistaCategoriaServicios.NombreCategoriaNueva_field Mecanica",
            "pulsar VistaCategoriaServicios.AgregarCatServicio", "cerrar VistaCategoriaServicios", "abrir ServiciosHandler", "abrir VistaServicio");
        // Made in this order, so list row 1 is Alineacion (20.000, 60 minutes, 10% bonus) and row
        // 2 is Lavado (10.000, 30 minutes, no bonus).
        foreach (var (nombre, precio, minutos, bono) in new[] { ("Alineacion", 20000, 60, 10), ("Lavado", 10000, 30, 0) })
            Ejecutar(new[] { "pulsar VistaServicio.FormularioAltaServicio", "escribir VistaServicio.NombreServicio_field " + nombre,
                "escribir VistaServicio.DescripcionServicio_field " + nombre + " completo", "escribir VistaServicio.PrecioNeto_field " + precio,
                "escribir VistaServicio.HH_field " + minutos, "escribir VistaServicio.BonificacionPorcentaje_field " + bono }
                .Concat(Elegir("VistaServicio.CategoriaDropdown", "Mecanica")).Concat(new[] { "pulsar VistaServicio.AltaServicio" }).ToArray());
        // The product gets 50 units at a location named Bodega and a price of 11.900 for branch 1;
        // the price request names product id 1.
        Ejecutar(new[] { "cerrar VistaServicio", "cerrar ServiciosHandler", "abrir ProductosHandler", "abrir VistaProducto", "pulsar VistaProducto.FormularioAltaProducto",
            "escribir VistaProducto.CodigoInterno_field OT-1", "escribir VistaProducto.DescripccionProducto_field Aceite 10W40", "pulsar VistaProducto.AltaProduto",
            "cerrar VistaProducto", "abrir VistaUbicacionStock", "pulsar VistaUbicacionStock.FormularioAgregarUbicacion", "escribir VistaUbicacionStock.NombreUbicacion_field Bodega" }
            .Concat(Elegir("VistaUbicacionStock.PlazasDropdown", "Centro")).Concat(Elegir("VistaUbicacionStock.SucursalDropdown", "Casa"))
            .Concat(new[] { "pulsar VistaUbicacionStock.AltaUbicacionStock", "cerrar VistaUbicacionStock", "escribir ProductosHandler.searchCodigo OT-1",
                "pulsar ProductosHandler.AplicarFiltros", "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto", "cerrar VistaProducto",
                "abrir VistaStock", "pulsar VistaStock.FormularioAgregarStock" })
            .Concat(Elegir("VistaStock.SucursalDropdown", "Casa")).Concat(Elegir("VistaStock.UbicacionesDropdown", "Bodega"))
            .Concat(new[] { "escribir VistaStock.AgregarStock_field 50", "escribir VistaStock.AgregarStockCritico_field 2", "escribir VistaStock.ComentarioAgregar_field Ingreso", "pulsar VistaStock.AgregarStock",
                "cerrar VistaStock", "cerrar ProductosHandler", "pulsar ApiController.AltaNegocio {\"IdProducto\":1,\"IdSucursal\":1,\"PrecioFinal\":11900}",
                "abrir ClientesHandler", "abrir VistaClienteParticular" }).ToArray());
        // Three people are registered as clients. The first is the client Cabecera looks up by
        // default, and the other two are then made staff through a lookup by their RUT.
        foreach (var (rut, nombre) in new[] { ("16000001-5", "Marta Rios"), ("18765432-7", "Pedro Soto"), ("15111222-6", "Ana Vera") })
            Ejecutar("pulsar VistaClienteParticular.FormularioAltaPersonaCliente", "escribir VistaClienteParticular.Rut_field " + rut,
                "escribir VistaClienteParticular.NombreCompleto_field " + nombre, "escribir VistaClienteParticular.Email_field cliente@correo.cl",
                "escribir VistaClienteParticular.telefono_principal_field +56911112222", "escribir VistaClienteParticular.calle_field Los Aromos 12",
                "escribir VistaClienteParticular.comuna_field Nunoa", "escribir VistaClienteParticular.ciudad_field Santiago", "pulsar VistaClienteParticular.AltaCliente");
        Ejecutar("cerrar VistaClienteParticular", "cerrar ClientesHandler", "abrir ColaboradoresHandler", "abrir VistaColaborador");
        // Each staff member is found by RUT and given a password, a role picked by the text Mec or
        // Jefe, and the main branch.
        foreach (var (rut, cargo) in new[] { ("18765432-7", "Mec"), ("15111222-6", "Jefe") })
            Ejecutar(new[] { "pulsar VistaColaborador.FormularioAltaColaborador", "escribir BuscadorRut.Contenido " + rut, "pulsar BuscadorRut.BotonConsulta",
                "escribir VistaColaborador.Password_field clave123" }.Concat(Elegir("VistaColaborador.CargoDropdown", cargo))
                .Concat(Elegir("VistaColaborador.SucursalDropdown", "Casa")).Concat(new[] { "pulsar VistaColaborador.AltaColaborador" }).ToArray());
        Ejecutar("cerrar VistaColaborador", "cerrar ColaboradoresHandler");
    }

    /// <summary>The form's header: requester, reason, the client found by its RUT and a vehicle by its plate with its data.</summary>
    static string[] Cabecera(string patente, string rut = "160000015") => new[] { "abrir OTHandler", "pulsar OTHandler.NuevaOTE", "escribir OTHandler.Solicitante_field Juan Perez",
        "escribir OTHandler.Comentario_field Ruido delantero", "escribir ClienteOTHandler.Rut_field " + rut, "pulsar ConsultarClienteOT.BotonConsulta",
        "escribir VehiculoHandler.Patente_field " + patente, "pulsar VehiculoHandler.BotonConsulta", "escribir VehiculoHandler.Kilometraje_field 45000",
        "escribir VehiculoHandler.Marca_field Toyota", "escribir VehiculoHandler.Modelo_field Corolla", "escribir VehiculoHandler.Year_field 2018" };

    /// <summary>Adds from the sale lists' rows the product (once per time) and a service, whose operator line gets Pedro.</summary>
    static string[] Carro(int productos, int servicio = 1) => new[] { "abrir POSProductosHandler", "pulsar POSProductosHandler.ActualizarListaProductos" }
        .Concat(Enumerable.Repeat("pulsar POSProductosHandler.ProductosTransform[1].AgregarProducto", productos))
        .Concat(new[] { "cerrar POSProductosHandler", "abrir POSServiciosHandler", "pulsar POSServiciosHandler.ActualizarListaServicios",
            $"pulsar POSServiciosHandler.ServiciosTransform[{servicio}].AgregarServicio", "cerrar POSServiciosHandler",
            "pulsar ServicioOperadorHandler.ItemsTransform[1].Asignar" }).Concat(Elegir("VistaOperadorServicio.OperadoresDropdown", "pedro"))
        .Concat(new[] { "pulsar VistaOperadorServicio.AsignarColaborador" }).ToArray();

    /// <summary>A saved order of one product and one service; returns its number.</summary>
    int Orden(string patente)
    {
        // Header, one product, service row 1 with its operator, then save; afterwards
        // Datos.ordenConsultada holds the saved order.
        Ejecutar(Cabecera(patente).Concat(Carro(1)).Concat(new[] { "pulsar OTHandler.GenerarOT" }).ToArray());
        return Datos.ordenConsultada.NumeroOrden;
    }

    /// <summary>An order made straight through ApiController (no items), for lists.</summary>
    string OrdenSimple(string patente, string solicitante) => "pulsar ApiController.CrearOModificarOrdenDeTrabajo {\"RutCliente\":\"16000001-5\",\"TipoCliente\":1003,"
        + $"\"NombreCliente\":\"MARTA\",\"PatenteVehiculo\":\"{patente}\",\"IdSupervisor\":1,\"IdSucursal\":1,\"IdEstadoOT\":1,\"Solicitante\":\"{solicitante}\",\"ListaItem\":{{}}}}";

    /// <summary>
    /// Reloads the latest stock rows and returns the quantity of the single row; Single throws if
    /// there is not exactly one.
    /// </summary>
    int Stock()
    {
        Ejecutar("pulsar ApiController.TraerTodosLosUltimosStock");
        return Datos.stockProductos.Single().Cantidad;
    }

    [Fact]
    public void SeCreaUnaOrdenConClienteVehiculoYCarroYElStockSigueASusProductos()
    {
        Preparar();
        // One row per page, so that the cart's pages can be checked with few items.
        Escena.Poner("CarroOTHandler.elementosPorPagina", 1);
        var stock = Stock();
        // The plate abcd12 is new, so the lookup reports it missing and the vehicle is saved with
        // the order. The cart gets two units of the product, service row 1 and a 5.000 charge.
        var salida = Ejecutar(Cabecera("abcd12").Concat(Carro(2)).Concat(new[] { "abrir VistaCargoExtra", "pulsar VistaCargoExtra.FormularioCargoExtra",
            "escribir VistaCargoExtra.valorInput 5000", "escribir VistaCargoExtra.descripccionInput Retiro", "pulsar VistaCargoExtra.AgregarCargoExtra",
            "cerrar VistaCargoExtra", "pulsar OTHandler.GenerarOT" }).ToArray());
        Assert.Contains("Modal: Patente no encontrada", salida);
        Assert.Contains("Modal: Orden de trabajo Guardada.", salida);
        // Saving the order takes its products out of stock: two units here.
        Assert.Equal(stock - 2, Stock());
        var orden = Datos.ordenConsultada;
        Assert.Equal(orden.NumeroOrden.ToString(), Texto("OTHandler.NumeroText"));
        // Three items: the product line, the service and the charge.
        Assert.Equal(("ABCD12", 45000, "MARTA RIOS", 3), (orden.Patente, orden.Kilometraje, Campo("ClienteOTHandler.NombreRazonSocial_field"), orden.Carro.Items.Count));
        // 23.800 for two products, 20.000 for the service and 5.000 for the charge give 48.800.
        Assert.Equal("48.800", Texto("CarroOTHandler.TotalText"));
        // With one row per page, the product line and the charge fill two pages, and page 2 holds
        // the charge, whose type shows E.
        Ejecutar("pulsar CarroOTHandler.botonPaginaSiguiente");
        Assert.Equal(("2", "2", "E"), (Texto("CarroOTHandler.paginaActualText"), Texto("CarroOTHandler.TotalPaginasText"), Texto("CarroOTHandler.ItemsTransform[1].Tipo")));
        Assert.Equal("PEDRO SOTO", Texto("ServicioOperadorHandler.ItemsTransform[1].NombreOperario"));
        Assert.True(Ver<GameObject>("OTHandler.BotonImprimirOT").activeSelf);

        // A new order that looks up the same plate finds the vehicle saved with the first order
        // and fills in its data.
        Ejecutar("pulsar OTHandler.NuevaOTE", "escribir VehiculoHandler.Patente_field abcd12", "pulsar VehiculoHandler.BotonConsulta");
        Assert.Equal(("TOYOTA", "2018", "Vehículo encontrado"), (Campo("VehiculoHandler.Marca_field"), Campo("VehiculoHandler.Year_field"), Texto("VehiculoHandler.OutText")));
        // Order numbers go up by one, and this next order takes one more unit of stock.
        Assert.Equal(orden.NumeroOrden + 1, Orden("abcd13"));
        Assert.Equal(stock - 3, Stock());
    }

    [Fact]
    public void SeListanFiltranYPaginanLasOrdenesDelDiaDeLaSemanaYTodas()
    {
        Preparar();
        // Eleven orders made through ApiController with requester Paginas and plates PAG1 to
        // PAG11.
        Ejecutar(Enumerable.Range(1, 11).Select(i => OrdenSimple("PAG" + i, "Paginas")).ToArray());
        Ejecutar("abrir ListasOTHandler", "escribir ListasOTHandler.Solicitante_Input paginas", "pulsar ListasOTHandler.AplicarFiltros");
        // 11 rows make 2 pages; page 2 starts with PAG11, so ten rows fit on a page.
        Assert.Equal(("11", "2", "PAG1"), (Texto("ListasOTHandler.totalElementosText"), Texto("ListasOTHandler.TotalPaginasText"), Texto("ListasOTHandler.ColumnTransform[1].Patente")));
        Ejecutar("pulsar ListasOTHandler.botonPaginaSiguiente");
        Assert.Equal(("2", "PAG11", "Sin Iniciar"), (Texto("ListasOTHandler.paginaActualText"), Texto("ListasOTHandler.ColumnTransform[1].Patente"), Texto("ListasOTHandler.ColumnTransform[1].Estado")));
        // Return applies the plate filter. pag1 matches PAG1, PAG10 and PAG11, hence 3.
        Ejecutar("escribir ListasOTHandler.Patente_Input pag1", "tecla Return");
        Assert.Equal("3", Texto("ListasOTHandler.totalElementosText"));
        // No plate contains "sin", so the list shows its empty message with zero rows and pages.
        Ejecutar("escribir ListasOTHandler.Patente_Input sin", "tecla Return");
        Assert.Equal("No hay Ordenes registradas este dia.", Texto("ListasOTHandler.OutText_OTs"));
        Assert.Equal(("0", "0"), (Texto("ListasOTHandler.totalElementosText"), Texto("ListasOTHandler.TotalPaginasText")));
        var todas = Datos.ordenesConsultadas.Count;
        // Delete clears the filter; reloading the day's orders keeps the same count.
        Ejecutar("tecla Delete", "pulsar ListasOTHandler.SolicitarOTsDia");
        Assert.Equal(todas, Datos.ordenesConsultadas.Count);
        Ejecutar("pulsar ListasOTHandler.SolicitarOTsSemana");
        // The week's view shows the same total, since every order was made today.
        Assert.Equal(todas.ToString(), Texto("ListasOTHandler.totalElementosText"));
        // The form was never opened: the order opened from its row fills it whole
        Ejecutar("escribir ListasOTHandler.Patente_Input pag11", "tecla Return", "pulsar ListasOTHandler.ColumnTransform[1].Editar");
        // Opening the row loads that order into the form, with its number, plate and requester
        // filled in.
        Assert.Equal((Datos.ordenConsultada.NumeroOrden.ToString(), "PAG11", "Paginas"), (Texto("OTHandler.NumeroText"), Campo("VehiculoHandler.Patente_field"), Campo("OTHandler.Solicitante_field")));
    }

    [Fact]
    public void UnaOrdenSeAbreDesdeSuFilaYSeVaALaAnteriorYLaSiguiente()
    {
        Preparar();
        // The first order uses the default person client.
        var primera = Orden("nav101");
        // The second order's customer is a company, pasted from the clients list
        Ejecutar("pulsar ApiController.AltaClienteEmpresa {\"rut\":\"76543210-3\",\"razon_social\":\"Andes\",\"email\":\"taller@andes.cl\",\"telefono_principal\":\"+56225556666\",\"id_tipoCliente\":1004}",
            "abrir ClientesHandler", "escribir ClientesHandler.searchInputField andes", "pulsar ClientesHandler.ColumnTransform[1].Copiar", "cerrar ClientesHandler");
        // Second order: after the header's person lookup, the copied company client replaces that
        // person before the cart is added.
        Ejecutar(Cabecera("nav102").Append("pulsar ClienteOTHandler.PopulateClienteGuardadoData").Concat(Carro(1)).Append("pulsar OTHandler.GenerarOT").ToArray());
        var segunda = Datos.ordenConsultada.NumeroOrden;
        // Filtering by plate leaves the first order in row 1, and Editar opens it in the order
        // form.
        Ejecutar("cerrar OTHandler", "abrir ListasOTHandler", "escribir ListasOTHandler.Patente_Input nav101", "pulsar ListasOTHandler.AplicarFiltros",
            "pulsar ListasOTHandler.ColumnTransform[1].Editar");
        Assert.True(Ver<GameObject>("OTHandler").activeSelf);
        Assert.Equal((primera.ToString(), "JUAN PEREZ", "MARTA RIOS", "NAV101", "ALINEACION COMPLETO", "PEDRO SOTO"), (Texto("OTHandler.NumeroText"),
            Campo("OTHandler.Solicitante_field"), Campo("ClienteOTHandler.NombreRazonSocial_field"), Campo("VehiculoHandler.Patente_field"),
            Texto("CarroOTHandler.ItemsTransformServicios[1].Descripcion"), Texto("ServicioOperadorHandler.ItemsTransform[1].NombreOperario")));
        // A following order exists, so the next button is active.
        Assert.True(Ver<GameObject>("OTHandler.BotonSiguienteOT").activeSelf);
        // PageDown moves to the next order, shown with the company client type.
        Ejecutar("tecla PageDown");
        Assert.Equal((segunda.ToString(), "NAV102", "Empresa"), (Texto("OTHandler.NumeroText"), Campo("VehiculoHandler.Patente_field"), Opcion("ClienteOTHandler.TipoCliente")));
        Ejecutar("pulsar OTHandler.BotonAnteriorOT");
        Assert.Equal((primera.ToString(), "Particular"), (Texto("OTHandler.NumeroText"), Opcion("ClienteOTHandler.TipoCliente")));
        // Saving the second order again keeps its number and the client type 1004 that the company
        // was made with.
        Ejecutar("pulsar OTHandler.BotonSiguienteOT", "pulsar OTHandler.GenerarOT");
        Assert.Equal((segunda, 1004), (Datos.ordenConsultada.NumeroOrden, Datos.ordenConsultada.IdTipoCliente));
    }

    [Fact]
    public void CerrarUnaOrdenFinalizaSusServiciosYLaBloqueaHastaQueUnAdministradorLaHabilita()
    {
        Preparar();
        Orden("cer101");
        // Option index 1 of the notice and state dropdowns leads to state id 2 and notice id 2,
        // while the operator line stays at state 1, as asserted.
        Ejecutar("elegir OTHandler.AvisoOT 1", "elegir OTHandler.EstadoOT 1", "pulsar OTHandler.GenerarOT");
        Assert.Equal((2, 2, 1), (Datos.ordenConsultada.IdEstadoOT, Datos.ordenConsultada.IdEstadoNotificacionOT, Datos.operadoresConsultados.Single().IdEstadoServicio));
        // Choosing Cerrado with an exit mileage filled saves the order at once, with no separate
        // save press.
        Assert.Contains("Modal: Orden de trabajo Guardada.", Ejecutar("escribir VehiculoHandler.Kilometraje_Salida_field 45100", "elegir OTHandler.EstadoOT Cerrado"));
        // Closing sets the order state to 3, finishes its service line (state 4, shown as
        // Realizado) and records an exit date.
        Assert.Equal((3, 4), (Datos.ordenConsultada.IdEstadoOT, Datos.operadoresConsultados.Single().IdEstadoServicio));
        Assert.NotNull(Datos.ordenConsultada.FechaSalida);
        Assert.Equal("Realizado", Opcion("ServicioOperadorHandler.ItemsTransform[1].EstadoServicio"));
        // A closed order is locked: edit is offered instead of save, the fields are read-only and
        // cart changes are refused.
        Assert.True(Ver<GameObject>("OTHandler.BotonEditarOT").activeSelf);
        Assert.False(Ver<GameObject>("OTHandler.BotonGuardarOT").activeSelf);
        Assert.False(Ver<TMP_InputField>("VehiculoHandler.Patente_field.Contenido").interactable);
        Assert.Contains("Modal: No es posible modificar la los items de una OT Cerrada.", Ejecutar("abrir POSProductosHandler",
            "pulsar POSProductosHandler.ActualizarListaProductos", "pulsar POSProductosHandler.ProductosTransform[1].AgregarProducto", "cerrar POSProductosHandler"));

        // Unlocking asks for an administrator in a modal; a wrong password keeps the order locked.
        Ejecutar("pulsar OTHandler.SolicitarAdminParaEditarOTBloqueda");
        Assert.True(Ver<GameObject>("ModalAdmin").activeSelf);
        Assert.Contains("RUT o contraseña incorrectos.", Ejecutar("escribir ModalAdmin.Rut_field 12345678-5", "escribir ModalAdmin.Password_field MALA", "pulsar ModalAdmin.Login"));
        Assert.False(Ver<GameObject>("OTHandler.BotonGuardarOT").activeSelf);
        Ejecutar("escribir ModalAdmin.Password_field ADMIN123", "pulsar ModalAdmin.Login");
        Assert.False(Ver<GameObject>("ModalAdmin").activeSelf);
        Assert.True(Ver<GameObject>("OTHandler.BotonGuardarOT").activeSelf);
        Assert.True(Ver<TMP_InputField>("VehiculoHandler.Patente_field.Contenido").interactable);
        // Once unlocked, the state can be moved back and saved.
        Ejecutar("elegir OTHandler.EstadoOT 1", "pulsar OTHandler.GenerarOT");
        Assert.Equal(2, Datos.ordenConsultada.IdEstadoOT);
    }

    [Fact]
    public void ElVoucherDeUnaOrdenCerradaQuedaAsignadoAElla()
    {
        Preparar();
        Orden("vou101");
        // A voucher is refused while the order is not yet closed, even with the exit mileage
        // filled in.
        Assert.Contains("Modal: Debe cambiar el estado de OT a Cerrado y guardar cambios antes generar voucher.",
            Ejecutar("escribir VehiculoHandler.Kilometraje_Salida_field 45100", "pulsar OTHandler.GenerarVoucher"));
        Ejecutar("elegir OTHandler.EstadoOT Cerrado");
        // Once the order is closed, the voucher is registered and linked to it.
        var salida = Ejecutar("pulsar OTHandler.GenerarVoucher");
        var voucher = Datos.documentoConsultado;
        Assert.Contains("Modal: Documento registrado con éxito", salida);
        Assert.Contains($"Modal: Voucher - Orden de trabajo N° {voucher.NumeroDocumento} asignado a la orden de trabajo N° {Datos.ordenConsultada.NumeroOrden}.", salida);
        // The total of 31.900 is the 11.900 product plus the 20.000 service; the receiver data
        // come from the order's client.
        Assert.Equal((13, "16000001-5", 31900m, "Administrador General", "SANTIAGO"), (voucher.IdTipoDocumento, voucher.RutReceptor, voucher.Total, voucher.NombreVendedor,
            voucher.CiudadReceptor));
        Assert.Equal("SERVITECA, VENTA DE REPUESTOS Y ACCESORIOS DE VEHICULOS", voucher.GiroEmisor);
        // Reloading the order and asking again returns the voucher already linked to it rather
        // than a new one.
        Ejecutar("pulsar OTHandler.SolicitarOTPorIdActual", "pulsar OTHandler.GenerarVoucher");
        Assert.Equal(voucher.Id, Datos.ordenConsultada.NumeroDocumento);
        Assert.Equal((voucher.Id, voucher.NumeroDocumento), (Datos.documentoConsultado.Id, Datos.documentoConsultado.NumeroDocumento));
    }

    [Fact]
    public void SeAsignanOperadoresYEstadosALosServiciosYSeCambiaElSupervisor()
    {
        Preparar();
        // Carro(0) adds only service row 1, with its operator.
        Ejecutar(Cabecera("ope101").Concat(Carro(0)).ToArray());
        Ejecutar("abrir POSServiciosHandler", "pulsar POSServiciosHandler.ActualizarListaServicios", "pulsar POSServiciosHandler.ServiciosTransform[2].AgregarServicio",
            "cerrar POSServiciosHandler", "pulsar CarroOTHandler.ItemsTransformServicios[1].IncrementarCantidad");
        Assert.Equal(("3", "2 Horas 30 min"), (Texto("ServicioOperadorHandler.CantidadTotalServicios"), Texto("ServicioOperadorHandler.TiempoTotalEstimado")));
        // Saving is refused while the two new operator lines have no operator.
        Assert.Contains("Modal: Revisar los siguientes valores :  debe asociar Operadores a servicios y Guardar OT.", Ejecutar("pulsar OTHandler.GenerarOT"));
        // Rows 2 and 3 are the lines without an operator; row 1 already got one from Carro.
        for (var fila = 2; fila <= 3; fila++)
            Ejecutar(new[] { $"pulsar ServicioOperadorHandler.ItemsTransform[{fila}].Asignar" }.Concat(Elegir("VistaOperadorServicio.OperadoresDropdown", "pedro"))
                .Concat(new[] { "pulsar VistaOperadorServicio.AsignarColaborador" }).ToArray());
        // Each row's state is chosen and then sent on its own before the supervisor dialog is
        // opened.
        Ejecutar("elegir ServicioOperadorHandler.ItemsTransform[1].EstadoServicio En Pausa", "pulsar ServicioOperadorHandler.ItemsTransform[1].ActualizarEstadoServicio",
            "elegir ServicioOperadorHandler.ItemsTransform[3].EstadoServicio Realizado", "pulsar ServicioOperadorHandler.ItemsTransform[3].ActualizarEstadoServicio",
            "pulsar ServicioOperadorHandler.CambiarSupervisor");
        Assert.True(Ver<GameObject>("VistaSupervisor").activeSelf);
        Ejecutar(Elegir("VistaSupervisor.ColaboradoresDropdown", "pedro").Concat(new[] { "pulsar VistaSupervisor.AsignarColaborador", "pulsar OTHandler.GenerarOT" }).ToArray());
        Assert.False(Ver<GameObject>("VistaSupervisor").activeSelf);
        // The supervisor becomes the mechanic, whose id 2 is also the operator on every line.
        Assert.Equal(("PEDRO SOTO", 2), (Texto("OTHandler.Supervisor_Text"), Datos.ordenConsultada.IdSupervisor));
        // Sorted (service, state) pairs: service 1 twice, at states 3 and 4, and service 2 at
        // state 1.
        Assert.Equal(new[] { (1, 3), (1, 4), (2, 1) }, Datos.operadoresConsultados.Select(o => (o.IdServicio, o.IdEstadoServicio)).OrderBy(x => x));
        Assert.All(Datos.operadoresConsultados, o => Assert.Equal(2, o.IdOperador));
        Assert.Equal(("En Pausa", "Realizado"), (Opcion("ServicioOperadorHandler.ItemsTransform[1].EstadoServicio"), Opcion("ServicioOperadorHandler.ItemsTransform[3].EstadoServicio")));
        // A service value of more than 7 digits with cents is read back whole
        Ejecutar(OrdenSimple("VAL101", "Valor").Replace("\"ListaItem\":{}", "\"ListaItem\":{},\"OperadoresServicios\":[{\"IdServicio\":1,\"IdEstadoServicio\":1,\"ValorServicio\":123456789.5}]"));
        // Reads back that order's operator lines by the order's id.
        Ejecutar("pulsar ApiController.ObtenerOperadoresPorOrdenDeTrabajo " + Datos.ordenConsultada.Id);
        Assert.Equal(123456789.5m, Datos.operadoresConsultados.Single().ValorServicio);
    }

    [Fact]
    public void UnDescuentoSeAplicaYSeQuitaEnUnaLineaYElCarroSeGuardaComoLista()
    {
        Preparar();
        // Opens the product so that the discount form applies to it, then makes a 10% discount.
        Ejecutar("abrir ProductosHandler", "escribir ProductosHandler.searchCodigo OT-1", "pulsar ProductosHandler.AplicarFiltros",
            "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto", "cerrar VistaProducto", "cerrar ProductosHandler", "abrir VistaDescuento",
            "pulsar VistaDescuento.FormularioAltaDescuentoProducto", "escribir VistaDescuento.DescripccionDescuento_field Promo", "escribir VistaDescuento.Procentaje_field 10",
            "pulsar VistaDescuento.CalcularDescuentoProducto", "pulsar VistaDescuento.AltaDescuentoProducto");
        Ejecutar(Cabecera("des101").Concat(Carro(1)).Concat(new[] { "pulsar CarroOTHandler.ItemsTransform[1].BuscarDescuentos" }).ToArray());
        // 10% of 11.900 is 1.190, which leaves 10.710.
        Assert.Equal(("PROMO", "10710"), (Texto("VistaListaDescuentos.descuentoContent[1].Descuento"), Texto("VistaListaDescuentos.descuentoContent[1].ValorConDescuento")));
        Ejecutar("pulsar VistaListaDescuentos.descuentoContent[1].Aplicar");
        // The cart total drops from 31.900 to 30.710, and the form shows that it has unsaved
        // changes.
        Assert.Equal(("1.190", "30.710", "CAMBIOS SIN GUARDAR"), (Texto("CarroOTHandler.ItemsTransform[1].Descuento"), Texto("CarroOTHandler.TotalText"), Texto("OTHandler.TituloText")));
        // Removing the discount restores the line and the total.
        Ejecutar("pulsar VistaListaDescuentos.SolicitarQuitarDescuento", "cerrar VistaListaDescuentos");
        Assert.Equal(("0", "31.900"), (Texto("CarroOTHandler.ItemsTransform[1].Descuento"), Texto("CarroOTHandler.TotalText")));

        // The saved list is read back by its id: the order saved next takes the following one.
        Assert.Contains("Modal: Lista Actualizada de manera exitosa.", Ejecutar("escribir CarroOTHandler.ComentarioLista Cambio de aceite", "pulsar CarroOTHandler.AltaLista"));
        Ejecutar("pulsar OTHandler.GenerarOT");
        // Loads that list through ApiController into Datos.listaConsultada; it holds the product
        // and the service.
        Ejecutar("pulsar ApiController.ObtenerListaPorId " + (Datos.ordenConsultada.IdListaItem - 1));
        Assert.Equal(("Cambio de aceite", 2), (Datos.listaConsultada.Comentario, Datos.listaConsultada.Items.Count));
        // Loaded into a new order's cart, its service gets an operator line, which must have its operator to save
        Assert.Contains("debe asociar Operadores a servicios", Ejecutar(Cabecera("des102").Concat(new[] { "pulsar VistaListas.SolicitarListas",
            "pulsar CarroOTHandler.CargarLista " + Datos.listaConsultada.IdListaItem, "pulsar OTHandler.GenerarOT" }).ToArray()));
        // The loaded list brings in one service line.
        Assert.Equal("1", Texto("ServicioOperadorHandler.CantidadTotalServicios"));
    }

    [Fact]
    public void LosServiciosDeUnEmpleadoSeRevisanPorFechasYAbrenSuOrden()
    {
        Preparar();
        Orden("emp101");
        // Closing the order finishes its service for the mechanic, so it counts as done.
        Ejecutar("escribir VehiculoHandler.Kilometraje_Salida_field 45100", "elegir OTHandler.EstadoOT Cerrado", "cerrar OTHandler", "abrir ColaboradoresHandler");
        // The staff row is the RUT's index in the loaded list plus one, because rows count from 1.
        var fila = "ColaboradoresHandler.ColumnTransform[" + (Datos.colaboradores.FindIndex(c => c.rut_persona == "18765432-7") + 1) + "]";
        Ejecutar("pulsar " + fila + ".VerServicos");
        Assert.Equal("PEDRO SOTO", Texto("ServiciosOperadorHandler.NombreColaborador_Text"));
        var hechos = Datos.operadoresConsultados.Count(s => s.IdEstadoServicio == 4);
        Assert.Equal("Servicios realizados : " + hechos, Texto("ServiciosOperadorHandler.CantidadServicios_Text"));
        // Each finished Alineacion earns 10% of 20.000, that is 2.000, formatted with Spanish
        // digit grouping.
        Assert.Equal("Monto total en bonos : " + (2000 * hechos).ToString("N0", new System.Globalization.CultureInfo("es-ES")), Texto("ServiciosOperadorHandler.MontoTotalBonos_Text"));
        var ayer = DateTime.Today.AddDays(-1);
        // Start and end both set to yesterday, so no services fall in the range.
        Ejecutar("escribir ServiciosOperadorHandler.datePickerInicio.dayInput " + ayer.Day, "escribir ServiciosOperadorHandler.datePickerInicio.monthInput " + ayer.Month,
            "escribir ServiciosOperadorHandler.datePickerInicio.yearInput " + ayer.Year, "escribir ServiciosOperadorHandler.datePickerFin.dayInput " + ayer.Day,
            "escribir ServiciosOperadorHandler.datePickerFin.monthInput " + ayer.Month, "escribir ServiciosOperadorHandler.datePickerFin.yearInput " + ayer.Year,
            "pulsar ServiciosOperadorHandler.botonFiltrarFechas");
        Assert.Equal("0 Servicos proporcioando por el Colaborador entre las fechas seleccionadas.", Texto("ServiciosOperadorHandler.OutText"));
        // Moving the end to today brings the services back; the last row is the order just closed.
        Ejecutar("escribir ServiciosOperadorHandler.datePickerFin.dayInput " + DateTime.Today.Day, "escribir ServiciosOperadorHandler.datePickerFin.monthInput " + DateTime.Today.Month,
            "escribir ServiciosOperadorHandler.datePickerFin.yearInput " + DateTime.Today.Year, "pulsar ServiciosOperadorHandler.botonFiltrarFechas");
        var ultima = Datos.operadoresConsultados.Count;
        Assert.Equal("Reliazado", Texto($"ServiciosOperadorHandler.StockContent[{ultima}].Estado"));
        // Ver opens that service's order in the order form.
        Ejecutar($"pulsar ServiciosOperadorHandler.StockContent[{ultima}].Ver");
        Assert.True(Ver<GameObject>("OTHandler").activeSelf);
        Assert.Equal("EMP101", Campo("VehiculoHandler.Patente_field"));
    }

    [Fact]
    public void LoQueFaltaOEstaMalLoDiceElFormularioYNoSeGuarda()
    {
        Preparar();
        // The first save has no requester. The RUT typed next belongs to no person, so the second
        // save has no client.
        var salida = Ejecutar("abrir OTHandler", "pulsar OTHandler.GenerarOT", "escribir OTHandler.Solicitante_field Juan", "escribir OTHandler.Comentario_field Revision",
            "escribir ClienteOTHandler.Rut_field 200000005", "pulsar ConsultarClienteOT.BotonConsulta", "pulsar OTHandler.GenerarOT");
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe el ingresar Solicitante y Guardar OT.", salida);
        Assert.Contains("Modal: Persona no encontrada", salida);
        Assert.Equal("Persona no registrada", Texto("ClienteOTHandler.Output_Text"));
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe ingresar datos del cliente, y Guardar OT.", salida);

        // Copies the first client row so it can be pasted into the order; the vehicle checks fail
        // next.
        Assert.Contains("Modal: Datos del cliente copiados con exito.", Ejecutar("abrir ClientesHandler", "pulsar ClientesHandler.ColumnTransform[1].Copiar", "cerrar ClientesHandler"));
        salida = Ejecutar("pulsar ClienteOTHandler.PopulateClienteGuardadoData", "pulsar OTHandler.GenerarOT");
        Assert.Equal("MARTA RIOS", Campo("ClienteOTHandler.NombreRazonSocial_field"));
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe ingresar una Patente.", salida);
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe ingresar datos del Vehiculo y Guardar OT.", salida);
        // A mileage with a comma is rejected as not a number.
        Assert.Contains("Kilometraje debe ser un número válido", Ejecutar("escribir VehiculoHandler.Patente_field err101", "escribir VehiculoHandler.Kilometraje_field 45,5", "pulsar OTHandler.GenerarOT"));

        // With a valid mileage and a cart, choosing Cerrado without an exit mileage is refused,
        // the state stays En Proceso and nothing is saved.
        salida = Ejecutar(new[] { "escribir VehiculoHandler.Patente_field err101", "escribir VehiculoHandler.Kilometraje_field 1000" }.Concat(Carro(1))
            .Concat(new[] { "elegir OTHandler.EstadoOT Cerrado" }).ToArray());
        Assert.Contains("Modal: Revisar los siguientes valores :  Revise el kilometraje de salida y luego Guarde OT.", salida);
        Assert.Equal("En Proceso", Opcion("OTHandler.EstadoOT"));
        Assert.DoesNotContain("Guardada", salida);
        Ejecutar("pulsar ServicioOperadorHandler.ItemsTransform[1].Asignar");
        // The staff member made with the role Jefe appears in neither the operator list nor the
        // supervisor list.
        Assert.Equal(new[] { "PEDRO SOTO" }, Ver<VistaOperadorServicio>("VistaOperadorServicio").colaboradores.Select(c => c.Persona.nombre_completo));
        Ejecutar("cerrar VistaOperadorServicio", "pulsar ServicioOperadorHandler.CambiarSupervisor");
        Assert.Equal(new[] { "Administrador General", "PEDRO SOTO" }, Ver<VistaSupervisor>("VistaSupervisor").colaboradores.Select(c => c.Persona.nombre_completo));
    }

    [Fact]
    public void ElServidorNumeraPorSucursalYRechazaOrdenesSinPatenteOInexistentes()
    {
        Preparar();
        // Creates a new branch whose first order must be numbered 1, so numbering counts per
        // branch.
        Ejecutar(new[] { "abrir SucursalesHandler", "abrir VistaSucursal", "pulsar VistaSucursal.FormularioAltaSucursal", "escribir VistaSucursal.NombreSucursal_field Norte",
            "escribir VistaSucursal.Email_field norte@empresa-demo.example", "escribir VistaSucursal.telefono_principal_field +56922226666" }
            .Concat(Elegir("VistaSucursal.PlazasDropdownWithSearch", "Centro")).Concat(new[] { "pulsar VistaSucursal.AltaSucursal", "cerrar VistaSucursal" }).ToArray());
        // The branch name is stored in upper case.
        var norte = Datos.sucursales.Single(x => x.Nombre == "NORTE").id;
        Assert.Contains("Modal: Orden de trabajo Guardada.", Ejecutar(OrdenSimple("NOR1", "Norte").Replace("\"IdSucursal\":1", "\"IdSucursal\":" + norte)));
        Assert.Equal((1, norte), (Datos.ordenConsultada.NumeroOrden, Datos.ordenConsultada.IdSucursal));
        // The server rejects an order with an empty plate.
        Assert.Contains("Modal: La orden debe tener la patente del vehículo.", Ejecutar(OrdenSimple("", "Nadie")));
        // Unknown ids report a missing order and missing operators.
        Assert.Contains("Modal: La orden de trabajo no existe.", Ejecutar("pulsar ApiController.ObtenerOTPorId 999"));
        Assert.Contains("Modal: Sin Operadores ingresado en esta OT", Ejecutar("pulsar ApiController.ObtenerOperadoresPorOrdenDeTrabajo 999"));
    }
}
