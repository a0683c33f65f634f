/*
 * Drives the sales screens end to end by sending text commands to Ejecutar, then checks the
 * scene's texts and the data DataManager holds. The helpers build fixtures the way a user would: a
 * stock location, products with stock and price, and services with a type of their own. Each test
 * then opens the cart and issues documents from it. Every test logs in first, makes its own data,
 * and walks one flow: search, cart totals, saved lists, vouchers, quotes, edits and cancellations,
 * the cashier's invoicing, receivers, document lookup, stock moves and refusals. Where a count
 * depends on what other tests made, it is read from DataManager instead of being fixed.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The tests of a class share one server: each works with product codes, locations and client names of its own.
public class VentasTests : Prueba
{
    /// <summary>
    /// Reads DataManager.Instance on every access, so each check sees the lists and documents as
    /// the last command left them.
    /// </summary>
    static DataManager Datos => DataManager.Instance;

    string Texto(string ruta) => Ver<TMP_Text>(ruta).text;

    /// <summary>
    /// Reads the TMP_InputField under the field's Contenido child, so callers pass only the field's
    /// own path, such as VistaDocumento.Rut_field.
    /// </summary>
    string Campo(string ruta) => Ver<TMP_InputField>(ruta + ".Contenido").text;

    /// <summary>
    /// Picks an option in a searchable list by typing the text and pressing the first entry of its
    /// content. The text must put the wanted option first, which is why locations and types carry
    /// each test's own suffix.
    /// </summary>
    static string[] Elegir(string lista, string texto) => new[] { "escribir " + lista + " " + texto, "pulsar " + lista + ".content[0]" };

    /// <summary>
    /// Counts children minus one, so the child at index 0 is never counted. That is why rows are
    /// addressed from [1] and the list checks Skip(1); a list with no rows gives 0.
    /// </summary>
    int Filas(string lista) => Ver<Transform>(lista).childCount - 1;

    /// <summary>A stock location of the branch, made through its form.</summary>
    void Ubicacion(string nombre) => Ejecutar(new[] { "abrir VistaUbicacionStock", "pulsar VistaUbicacionStock.FormularioAgregarUbicacion",
        "escribir VistaUbicacionStock.NombreUbicacion_field " + nombre }.Concat(Elegir("VistaUbicacionStock.PlazasDropdown", "Centro"))
        .Concat(Elegir("VistaUbicacionStock.SucursalDropdown", "Casa Matriz")).Concat(new[] { "pulsar VistaUbicacionStock.AltaUbicacionStock", "cerrar VistaUbicacionStock" }).ToArray());

    /// <summary>A product made through its form, its stock added at a location through the stock form, and its price; returns its id.</summary>
    int Producto(string codigo, string descripcion, int precio = 0, int stock = 0, string ubicacion = null)
    {
        // The product form gets only the code and description; stock and price come from the steps
        // below.
        Ejecutar("abrir ProductosHandler", "abrir VistaProducto", "pulsar VistaProducto.FormularioAltaProducto", "escribir VistaProducto.CodigoInterno_field " + codigo,
            "escribir VistaProducto.DescripccionProducto_field " + descripcion, "pulsar VistaProducto.AltaProduto", "cerrar VistaProducto");
        // Single throws if the code exists twice on the shared server, so every call needs a code
        // unused by any test.
        var id = Datos.productos.Single(p => p.CodigoInterno == codigo).Id;
        // The location is only used when stock is added, so it may be null otherwise. The steps
        // filter by the exact code, open the first row's edit action, and close VistaProducto.
        // They then add the quantity at Casa Matriz and the given location, with critical stock 1
        // and a fixed comment.
        if (stock > 0)
            Ejecutar(new[] { "escribir ProductosHandler.searchCodigo \"" + codigo + "\"", "pulsar ProductosHandler.AplicarFiltros", "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto",
                "cerrar VistaProducto", "abrir VistaStock", "pulsar VistaStock.FormularioAgregarStock" }.Concat(Elegir("VistaStock.SucursalDropdown", "Casa Matriz"))
                .Concat(Elegir("VistaStock.UbicacionesDropdown", ubicacion)).Concat(new[] { "escribir VistaStock.AgregarStock_field " + stock,
                "escribir VistaStock.AgregarStockCritico_field 1", "escribir VistaStock.ComentarioAgregar_field Ingreso inicial", "pulsar VistaStock.AgregarStock", "cerrar VistaStock" }).ToArray());
        // The price goes straight to the API for branch 1. A price of 0 adds nothing, so such
        // products show price "0" in the POS list, as BP-02 to BP-11 and RE-3 do.
        if (precio > 0) Ejecutar($"pulsar ApiController.AltaNegocio {{\"IdProducto\":{id},\"IdSucursal\":1,\"PrecioFinal\":{precio}}}");
        // Runs whether or not stock or price was added, so the product handler never stays open
        // for the next step.
        Ejecutar("cerrar ProductosHandler");
        return id;
    }

    /// <summary>A service of a type of its own, made through their forms.</summary>
    void Servicio(string tipo, string nombre, int precio) => Ejecutar(new[] { "abrir VistaCategoriaServicios", "escribir VistaCategoriaServicios.NombreCategoriaNueva_field " + tipo,
        "pulsar VistaCategoriaServicios.AgregarCatServicio", "cerrar VistaCategoriaServicios", "abrir ServiciosHandler", "abrir VistaServicio", "pulsar VistaServicio.FormularioAltaServicio",
        "escribir VistaServicio.NombreServicio_field " + nombre, "escribir VistaServicio.DescripcionServicio_field " + nombre, "escribir VistaServicio.PrecioNeto_field " + precio,
        "escribir VistaServicio.HH_field 30" }.Concat(Elegir("VistaServicio.CategoriaDropdown", tipo))
        .Concat(new[] { "pulsar VistaServicio.AltaServicio", "cerrar VistaServicio", "cerrar ServiciosHandler" }).ToArray());

    /// <summary>The cart with its product and service searches open.</summary>
    void Pos() => Ejecutar("abrir PosHandler", "abrir POSProductosHandler", "abrir POSServiciosHandler");

    /// <summary>Adds a product to the cart from its row, found by its code (the list reloads unfiltered when stock changes).</summary>
    string AlCarro(string codigo) => Ejecutar("escribir POSProductosHandler.searchCodigo \"" + codigo + "\"", "pulsar POSProductosHandler.AplicarFiltros",
        "pulsar POSProductosHandler.ProductosTransform[1].AgregarProducto");

    /// <summary>
    /// The phone starts with '+'; the last test shows a phone without it is refused, and the
    /// document viewer test reads this number back on the printed copy.
    /// </summary>
    static string[] Receptor(string rut, string nombre) => new[] { "escribir VistaDocumento.Rut_field " + rut,
        "escribir VistaDocumento.NombreRazonSocial_field " + nombre, "escribir VistaDocumento.telefono_principal_field +56912345678" };

    /// <summary>Issues the cart as a voucher, or as a quote, to a receiver; returns the stored document.</summary>
    Documento Emitir(string nombre, string rut = "11111111-1", bool cotizacion = false)
    {
        // The type name picks the cart button and the document form button alike, e.g.
        // PosHandler.GenerarCotizacion and then VistaDocumento.GenerarCotizacion.
        var tipo = cotizacion ? "Cotizacion" : "Voucher";
        // Fails the test unless the success modal appears, so a refused document never reaches the
        // return below.
        Assert.Contains("Modal: Documento registrado con éxito", Ejecutar(new[] { "pulsar PosHandler.Generar" + tipo }.Concat(Receptor(rut, nombre))
            .Concat(new[] { "pulsar VistaDocumento.Generar" + tipo }).ToArray()));
        // The caller reads the id, number, type, totals and items of the document the last issue
        // left for printing.
        return Datos.documentoParaImpresion;
    }

    /// <summary>
    /// Sums the product's quantities over every stock record, across locations; 5 added and 2 sold
    /// give 3.
    /// </summary>
    int Cantidad(int producto)
    {
        // Reloads the latest stock first, so the sum reflects the last sale, edit, cancellation or
        // stock update, not an earlier load.
        Ejecutar("pulsar ApiController.TraerTodosLosUltimosStock");
        return Datos.stockProductos.Where(s => s.IdProducto == producto).Sum(s => s.Cantidad);
    }

    /// <summary>
    /// Only BP-01 gets stock and price. BP-02 to BP-11 exist to test the code pattern and to fill
    /// more than one page.
    /// </summary>
    [Fact]
    public void BuscarProductosYServiciosParaVenderYElDetalleDeUnProducto()
    {
        IniciarSesion();
        Ubicacion("Bodega BP");
        Producto("BP-01", "Pastilla 1", 9990, 4, "Bodega BP");
        // Codes are zero-padded, giving BP-02 to BP-11.
        for (var i = 2; i <= 11; i++) Producto("BP-" + i.ToString("00"), "Pastilla " + i);
        Servicio("Frenos BS", "Rectificado BS", 20000);
        Pos();
        // The pattern BP-1* matches codes starting with BP-1, so BP-10 and BP-11 but not BP-01;
        // descriptions show in capitals.
        Ejecutar("escribir POSProductosHandler.searchCodigo BP-1*");
        Assert.Equal(new[] { "PASTILLA 10", "PASTILLA 11" }, Ver<Transform>("POSProductosHandler.ProductosTransform").Cast<Transform>().Skip(1)
            .Select(f => f.GetComponent<FilaProductoVenta>().Descripcion.text));
        Ejecutar("pulsar POSProductosHandler.LimpiarFiltros", "escribir POSProductosHandler.searchInputField pastilla 7");
        // BP-07 has neither stock nor price, so both columns read "0".
        Assert.Equal(("BP-07", "0", "0"), (Texto("POSProductosHandler.ProductosTransform[1].CodInterno"), Texto("POSProductosHandler.ProductosTransform[1].Stock"),
            Texto("POSProductosHandler.ProductosTransform[1].Precio")));
        // The exact code is passed in quotes, unlike the pattern above, so only BP-01's row comes
        // up before its detail is opened.
        Ejecutar("pulsar POSProductosHandler.LimpiarFiltros", "escribir POSProductosHandler.searchCodigo \"BP-01\"", "pulsar POSProductosHandler.ProductosTransform[1].VerVistaDetalle");
        // Prices use a dot as thousands separator, so 9990 shows as "9.990". Branch and global
        // stock are both 4 because the only stock sits at one location of this branch.
        Assert.Equal(("BP-01", "PASTILLA 1", "9.990", "4", "4"), (Texto("VistaDettalleProducto.CodigoInternoText"), Texto("VistaDettalleProducto.DescripccionText"),
            Texto("VistaDettalleProducto.PrecioText"), Texto("VistaDettalleProducto.StockSucursalText"), Texto("VistaDettalleProducto.StockGlobalText")));
        Assert.Equal(("Casa Matriz", "BODEGA BP", "4"), (Texto("VistaDettalleProducto.StockContent[1].Sucursal"),
            Texto("VistaDettalleProducto.StockContent[1].NombreUbicacion"), Texto("VistaDettalleProducto.StockContent[1].Cantidad")));
        Assert.False(Ver<GameObject>("VistaDettalleProducto.PanelCargaStock").activeSelf);
        // Page two is checked against the total in DataManager, because other tests add products
        // to the same server. With 10 rows a page, 23 products would give (23+9)/10 = 3 pages, and
        // page two would hold min(10, 13) = 10 rows.
        Ejecutar("pulsar POSProductosHandler.LimpiarFiltros", "pulsar POSProductosHandler.botonPaginaSiguiente");
        var total = Datos.productosVenta.Count;
        Assert.Equal(("2", ((total + 9) / 10).ToString(), total.ToString()), (Texto("POSProductosHandler.paginaActualText"),
            Texto("POSProductosHandler.TotalPaginasText"), Texto("POSProductosHandler.totalElementosText")));
        Assert.Equal(System.Math.Min(10, total - 10), Filas("POSProductosHandler.ProductosTransform"));
        // A code matching nothing gives "0" for page, pages and total, and disables both page
        // buttons.
        Ejecutar("escribir POSProductosHandler.searchCodigo ninguno-bp");
        Assert.Equal(("0", "0", "0", false, false), (Texto("POSProductosHandler.paginaActualText"), Texto("POSProductosHandler.TotalPaginasText"),
            Texto("POSProductosHandler.totalElementosText"), Ver<UnityEngine.UI.Button>("POSProductosHandler.botonPaginaAnterior").interactable,
            Ver<UnityEngine.UI.Button>("POSProductosHandler.botonPaginaSiguiente").interactable));

        // The category is this test's own, so one service remains. Its price 20000 shows as
        // "20.000", and the HH of 30 set by Servicio shows as "30 min".
        Ejecutar("elegir POSServiciosHandler.FiltroCategorias FRENOS BS");
        Assert.Equal(("RECTIFICADO BS", "20.000", "30 min"), (Texto("POSServiciosHandler.ServiciosTransform[1].Nombre"),
            Texto("POSServiciosHandler.ServiciosTransform[1].Precio"), Texto("POSServiciosHandler.ServiciosTransform[1].HH")));
        Assert.Equal(1, Filas("POSServiciosHandler.ServiciosTransform"));
        // A product word matches no service, so the service list is empty.
        Ejecutar("escribir POSServiciosHandler.searchInputField pastilla");
        Assert.Equal(0, Filas("POSServiciosHandler.ServiciosTransform"));
    }

    /// <summary>
    /// The same product is added twice from its row; the cart keeps one row of quantity 2, not two
    /// rows.
    /// </summary>
    [Fact]
    public void ElCarroSumaProductosServiciosYCargosYCambiaEntreAfectoYExento()
    {
        IniciarSesion();
        Ubicacion("Bodega CA");
        Producto("CA-1", "Amortiguador", 11900, 5, "Bodega CA");
        Servicio("Direccion CA", "Alineacion CA", 15000);
        Pos();
        AlCarro("CA-1");
        AlCarro("CA-1");
        Ejecutar("escribir POSServiciosHandler.searchInputField alineacion ca", "pulsar POSServiciosHandler.ServiciosTransform[1].AgregarServicio",
            "abrir VistaCargoExtra", "pulsar VistaCargoExtra.FormularioCargoExtra", "escribir VistaCargoExtra.descripccionInput Instalacion",
            "escribir VistaCargoExtra.valorInput 5.000", "pulsar VistaCargoExtra.AgregarCargoExtra");
        // Rows are typed P for the product, S for the service and E for the extra charge, in the
        // order they were added.
        Assert.Equal(new[] { ("P", "2", "23.800"), ("S", "1", "15.000"), ("E", "1", "5.000") }, Ver<Transform>("PosHandler.ItemsTransform").Cast<Transform>().Skip(1)
            .Select(f => f.GetComponent<FilaItem>()).Select(f => (f.Tipo.text, f.cantidad.text, f.Valor.text)));
        // The total has VAT included: 23800 + 15000 + 5000 = 43800. The net is 43800 / 1.19 =
        // 36806.7, shown as 36.807, and VAT is the rest, 6.993.
        Assert.Equal(("36.807", "6.993", "43.800"), (Texto("PosHandler.NetoText"), Texto("PosHandler.IVAText"), Texto("PosHandler.TotalText")));

        // The service doubles to 30000, the product drops to one (11900) and the charge goes,
        // leaving 41900. The net is 41900 / 1.19 = 35210.1, shown as 35.210, and VAT is 6.690.
        Ejecutar("pulsar PosHandler.ItemsTransform[2].IncrementarCantidad", "pulsar PosHandler.ItemsTransform[1].DecrementarCantidad", "pulsar PosHandler.ItemsTransform[3].RemoverItem");
        Assert.Equal(new[] { "1", "2" }, Ver<Transform>("PosHandler.ItemsTransform").Cast<Transform>().Skip(1).Select(f => f.GetComponent<FilaItem>().cantidad.text));
        Assert.Equal(("35.210", "6.690", "41.900"), (Texto("PosHandler.NetoText"), Texto("PosHandler.IVAText"), Texto("PosHandler.TotalText")));
        // Exempt keeps the net as it was and drops the VAT, so the total equals the net, 35.210.
        Ejecutar("elegir PosHandler.TipoAfecto Exento");
        Assert.Equal(("35.210", "0", "35.210"), (Texto("PosHandler.NetoText"), Texto("PosHandler.IVAText"), Texto("PosHandler.TotalText")));

        // A page button shows that page's rows alone.
        Escena.Poner("PosHandler.elementosPorPagina", 1);
        // With one row a page, the product's quantity is raised first; paging must then still show
        // only the second row, the service.
        Ejecutar("pulsar PosHandler.ItemsTransform[1].IncrementarCantidad", "pulsar PosHandler.botonPaginaSiguiente");
        Assert.Equal(("2", "S"), (Texto("PosHandler.paginaActualText"), Texto("PosHandler.ItemsTransform[1].Tipo")));
        Assert.Equal(1, Filas("PosHandler.ItemsTransform"));
    }

    [Fact]
    public void GuardarUnCarroComoListaActualizarlaAbrirlaYLimpiarElCarro()
    {
        IniciarSesion();
        Ubicacion("Bodega LI");
        Producto("LI-1", "Plumilla", 4990, 6, "Bodega LI");
        Pos();
        AlCarro("LI-1");
        // Saving with a comment shows the update modal, and the cart view VistaCarro is closed
        // afterwards.
        Assert.Contains("Modal: Lista Actualizada de manera exitosa.", Ejecutar("pulsar PosHandler.ModalGuardarLista", "escribir PosHandler.ComentarioLista Borrador Soto",
            "pulsar PosHandler.AltaLista"));
        Assert.False(Ver<GameObject>("VistaCarro").activeSelf);
        // Updated right after its save, with an item and the comment changed: the same list holds both.
        Ejecutar("pulsar PosHandler.ItemsTransform[1].IncrementarCantidad", "escribir PosHandler.ComentarioLista Lista Soto", "pulsar PosHandler.ModificarLista");
        // Clearing empties both the rows and the list comment.
        Ejecutar("pulsar PosHandler.LimpiarCarro");
        Assert.Equal((0, ""), (Filas("PosHandler.ItemsTransform"), Ver<TMP_InputField>("PosHandler.ComentarioLista").text));

        Ejecutar("abrir VistaListas", "pulsar VistaListas.SolicitarListas");
        // Both comments end in " Soto", so Single throws if the draft and the updated list were
        // stored apart. This is what proves the update wrote into the same list.
        var fila = Enumerable.Range(1, Filas("VistaListas.CarrosTransform")).Select(i => "VistaListas.CarrosTransform[" + i + "]").Single(f => Texto(f + ".Comentario").EndsWith(" Soto"));
        // Items counts item lines, not units: one product line at quantity 2.
        Assert.Equal(("1", "Lista Soto"), (Texto(fila + ".Items"), Texto(fila + ".Comentario")));
        Ejecutar("pulsar " + fila + ".Editar");
        // Editing loads the stored list into the cart: 2 × 4990 = 9.980, with the comment back in
        // its field.
        Assert.Equal(("LI-1", "9.980", "Lista Soto"), (Texto("PosHandler.ItemsTransform[1].CodInterno"), Texto("PosHandler.TotalText"), Ver<TMP_InputField>("PosHandler.ComentarioLista").text));
        Assert.Contains("Modal: Lista Actualizada de manera exitosa.", Ejecutar("pulsar PosHandler.ItemsTransform[1].IncrementarCantidad", "pulsar PosHandler.ModificarLista"));
        // The list is requested by its row's id on an empty cart, so the cart shows what was
        // stored: 3 units, 3 × 4990 = 14.970. The loading screen is hidden afterwards.
        Ejecutar("pulsar PosHandler.LimpiarCarro", "pulsar PosHandler.SolicitarLista " + Texto(fila + ".Id"));
        Assert.Equal(("3", "14.970"), (Ver<TMP_InputField>("PosHandler.ItemsTransform[1].cantidad").text, Texto("PosHandler.TotalText")));
        Assert.False(Ver<GameObject>("PantallaCarga").activeSelf);
    }

    [Fact]
    public void UnVoucherGuardaSusItemsYSuNumeroYBajaElStock()
    {
        IniciarSesion();
        Ubicacion("Bodega VO");
        var producto = Producto("VO-1", "Radiador", 11900, 5, "Bodega VO");
        Pos();
        AlCarro("VO-1");
        AlCarro("VO-1");
        // The comment typed in the cart before the document form opens is kept as the item list's
        // comment.
        Ejecutar("abrir VistaCargoExtra", "pulsar VistaCargoExtra.FormularioCargoExtra", "escribir VistaCargoExtra.descripccionInput Despacho",
            "escribir VistaCargoExtra.valorInput 3000", "pulsar VistaCargoExtra.AgregarCargoExtra", "escribir PosHandler.ComentarioLista Retira manana", "pulsar PosHandler.GenerarVoucher");
        Assert.Equal("Voucher de Venta", Texto("VistaDocumento.TituloText"));
        // The document form is already open here, and Emitir presses GenerarVoucher once more
        // before filling it. The total is 23800 + 3000 = 26800, and the net is 26800 / 1.19 =
        // 22521.008, kept as 22521.01, leaving VAT 4278.99.
        var voucher = Emitir("Pedro Soto");
        // The document keeps the cart's total with its VAT, and the net to the cent.
        Assert.Equal((5, "PEDRO SOTO", 26800m, 22521.01m, 4278.99m, "Retira manana"), (voucher.IdTipoDocumento, voucher.NombreReceptor, voucher.Total,
            voucher.Neto, voucher.Iva, voucher.ListaItem.Comentario));
        // The extra charge is stored as an item with an empty code and quantity 1.
        Assert.Equal(new[] { ("VO-1", 2, 23800m), ("", 1, 3000m) }, voucher.ListaItem.Items.Select(i => (i.CodigoInterno, i.Cantidad, i.ValorTotal)));
        // Only the two product units lower stock: 5 - 2 = 3.
        Assert.Equal(3, Cantidad(producto));
        Assert.False(Ver<GameObject>("VistaDocumento").activeSelf);
        // Issuing closes the document form and empties the cart, with both its counters at "0".
        Assert.Equal((0, "0", "0"), (Filas("PosHandler.ItemsTransform"), Texto("PosHandler.totalElementosText"), Texto("PosHandler.paginaActualText")));

        // The cart was cleared with the voucher: the next sale is a new voucher, not the first one again.
        AlCarro("VO-1");
        // The row shows the lowered stock of 3 when the product is added again.
        Assert.Equal("3", Texto("POSProductosHandler.ProductosTransform[1].Stock"));
        var otro = Emitir("Ana Diaz", "22222222-2");
        // The next voucher takes the first one's number plus one, and stock drops to 2.
        Assert.Equal((voucher.NumeroDocumento + 1, 2), (otro.NumeroDocumento, Cantidad(producto)));
        // Fetched by id, the first voucher still has its receiver and both items, so the second
        // sale did not touch it.
        Ejecutar("pulsar ApiController.ObtenerDocumentoConListaItems " + voucher.Id);
        Assert.Equal(("PEDRO SOTO", 2), (Datos.documentoConsultado.NombreReceptor, Datos.documentoConsultado.ListaItem.Items.Count));
    }

    [Fact]
    public void UnaCotizacionSeAbreEnElCarroYSeHaceVoucher()
    {
        IniciarSesion();
        Ubicacion("Bodega CO");
        var producto = Producto("CO-1", "Bateria", 59900, 4, "Bodega CO");
        Pos();
        AlCarro("CO-1");
        // The quote button opens the same document form with the COTIZACION title.
        Ejecutar("pulsar PosHandler.GenerarCotizacion");
        Assert.Equal("COTIZACION", Texto("VistaDocumento.TituloText"));
        var cotizacion = Emitir("Rosa Cotiza", cotizacion: true);
        // Unlike the vouchers of type 5, the quote has type 4. It leaves stock at 4, yet still
        // clears the cart.
        Assert.Equal((4, 4, 0), (cotizacion.IdTipoDocumento, Cantidad(producto), Filas("PosHandler.ItemsTransform")));

        // The quote is found by the receiver's name and loaded into the cart with its number and
        // client. The generate voucher button shows and the cancel button does not.
        Ejecutar("abrir CotizacionesHandler", "pulsar CotizacionesHandler.SolicitarCotizaciones", "escribir CotizacionesHandler.searchNombre rosa cotiza",
            "pulsar CotizacionesHandler.AplicarFiltrosVoucher", "pulsar CotizacionesHandler.ColumnTransform[1].Seleccionar");
        Assert.Equal(("N. Documento : " + cotizacion.NumeroDocumento, "Cliente : ROSA COTIZA", "CO-1"), (Texto("PosHandler.NumeroDocumentoText"),
            Texto("PosHandler.NombreCliente_Text"), Texto("PosHandler.ItemsTransform[1].CodInterno")));
        Assert.Equal((true, false), (Ver<GameObject>("PosHandler.BotonGenerarVoucher").activeSelf, Ver<GameObject>("PosHandler.BotonAnularVoucher").activeSelf));
        Ejecutar("pulsar PosHandler.ItemsTransform[1].IncrementarCantidad");
        // Issuing the loaded quote as a voucher keeps the same document id and turns its type to
        // 5. Stock drops only now, by the two units: 4 - 2 = 2.
        var voucher = Emitir("Rosa Cotiza");
        Assert.Equal((cotizacion.Id, 5, 2), (voucher.Id, voucher.IdTipoDocumento, Cantidad(producto)));
        // Once it is a voucher, the quote no longer appears among quotes.
        Ejecutar("pulsar CotizacionesHandler.SolicitarCotizaciones", "escribir CotizacionesHandler.searchNombre rosa cotiza", "pulsar CotizacionesHandler.AplicarFiltrosVoucher");
        Assert.Equal(0, Filas("CotizacionesHandler.ColumnTransform"));
    }

    [Fact]
    public void UnVoucherDelDiaSeModificaYSeAnulaYElStockLoSigue()
    {
        IniciarSesion();
        Ubicacion("Bodega MO");
        var producto = Producto("MO-1", "Alternador", 89900, 6, "Bodega MO");
        Pos();
        AlCarro("MO-1");
        AlCarro("MO-1");
        // Two of six units are sold, leaving 4.
        var voucher = Emitir("Hugo Modifica", "22222222-2");
        Assert.Equal(4, Cantidad(producto));
        // Returns the steps that list the day's vouchers, filter by this receiver and open the
        // first. They are reused below because the edit clears the cart.
        string[] Abrir() => new[] { "pulsar POSVoucherHandler.SolicitarVouchersDia", "escribir POSVoucherHandler.searchNombre hugo modifica",
            "pulsar POSVoucherHandler.AplicarFiltrosVoucher", "pulsar POSVoucherHandler.ColumnTransform[1].Seleccionar" };
        Ejecutar(new[] { "abrir POSVoucherHandler" }.Concat(Abrir()).ToArray());
        // The loaded voucher shows its number, the receiver's RUT and quantity 2. Modify and
        // cancel show, generate does not.
        Assert.Equal(("N. Documento : " + voucher.NumeroDocumento, "Rut : 22222222-2", "2"), (Texto("PosHandler.NumeroDocumentoText"), Texto("PosHandler.Rut_Text"),
            Ver<TMP_InputField>("PosHandler.ItemsTransform[1].cantidad").text));
        Assert.Equal((true, true, false), (Ver<GameObject>("PosHandler.BotonModificarVoucher").activeSelf, Ver<GameObject>("PosHandler.BotonAnularVoucher").activeSelf,
            Ver<GameObject>("PosHandler.BotonGenerarVoucher").activeSelf));

        // Editing to 3 units takes one more from stock (6 - 3 = 3), keeps the receiver, and stores
        // 3 × 89900 = 269700. The cart is cleared afterwards.
        Assert.Contains("Modal: Documento registrado con éxito", Ejecutar("pulsar PosHandler.ItemsTransform[1].IncrementarCantidad", "pulsar PosHandler.ModificarVoucher"));
        Assert.Equal((3, "22222222-2", 269700m, 0), (Cantidad(producto), Datos.documentoParaImpresion.RutReceptor, Datos.documentoParaImpresion.Total, Filas("PosHandler.ItemsTransform")));
        Ejecutar(Abrir());
        Assert.Equal("3", Ver<TMP_InputField>("PosHandler.ItemsTransform[1].cantidad").text);
        // Cancelling returns all 3 units (stock back to 6) and gives the same document type 16,
        // keeping its items.
        Assert.Contains("Modal: Voucher anulado exitosamente", Ejecutar("pulsar PosHandler.EliminarVoucher"));
        Assert.Equal((6, 16, voucher.Id), (Cantidad(producto), Datos.documentoParaImpresion.IdTipoDocumento, Datos.documentoParaImpresion.Id));
        Ejecutar("pulsar ApiController.ObtenerDocumentoConListaItems " + voucher.Id);
        Assert.Equal(("MO-1", 3), (Datos.documentoConsultado.ListaItem.Items.Single().CodigoInterno, Datos.documentoConsultado.ListaItem.Items.Single().Cantidad));
        // After cancelling, the cart header shows "-" and no rows.
        Assert.Equal(("-", 0), (Texto("PosHandler.NumeroDocumentoText"), Filas("PosHandler.ItemsTransform")));
    }

    [Fact]
    public void LaCajaEmiteLosVouchersComoFacturaConElNumeroSiguiente()
    {
        IniciarSesion();
        Ubicacion("Bodega CJ");
        Producto("CJ-1", "Embrague", 45000, 4, "Bodega CJ");
        Pos();
        AlCarro("CJ-1");
        // Two vouchers of one CJ-1 each at 45000 go to two receivers; the search "caja" lists Luis
        // first.
        var primero = Emitir("Luis Caja");
        AlCarro("CJ-1");
        Emitir("Sara Caja", "22222222-2");
        Ejecutar("cerrar PosHandler", "abrir VoucherHandler", "escribir VoucherHandler.searchNombre caja", "pulsar VoucherHandler.AplicarFiltrosVoucher");
        Assert.Equal(new[] { "LUIS CAJA", "SARA CAJA" }, Ver<Transform>("VoucherHandler.ColumnTransform").Cast<Transform>().Skip(1)
            .Select(f => f.GetComponent<FilaVoucher>().NombreCliente.text));
        Ejecutar("pulsar VoucherHandler.ColumnTransform[1].Seleccionar");
        // Selecting a voucher fills the receiver fields, its number and the seller text. The next
        // button shows because a second voucher follows in the list.
        Assert.Equal(("LUIS CAJA", "+56912345678", primero.NumeroDocumento.ToString(), "Administrador General"), (Campo("VoucherHandler.NombreRazonSocial_field"),
            Campo("VoucherHandler.telefono_principal_field"), Texto("VoucherHandler.NumeroDocumentoText"), Texto("VoucherHandler.VendedorText")));
        Assert.True(Ver<GameObject>("VoucherHandler.BotonSiguienteVoucher").activeSelf);

        // Issued second first: each takes the next invoice number, not its voucher's.
        Ejecutar("pulsar VoucherHandler.CargarVoucherSiguiente", "elegir VoucherHandler.TipoDocumento Factura");
        Assert.Contains("Modal: Documento registrado con éxito", Ejecutar("pulsar VoucherHandler.ValidarVoucher"));
        // Validation in this screen leaves its result in documentoConsultado, not in
        // documentoParaImpresion as issuing from the cart does.
        var factura = Datos.documentoConsultado;
        Assert.Equal((1, "SARA CAJA", 45000m), (factura.IdTipoDocumento, factura.NombreReceptor, factura.Total));
        // Luis's voucher keeps its id, becomes type 1 and takes the number after Sara's invoice.
        // The email is stored in capitals.
        Ejecutar("pulsar VoucherHandler.CargarVoucherAnterior", "escribir VoucherHandler.Email_field luis@correo.cl", "pulsar VoucherHandler.ValidarVoucher");
        Assert.Equal((primero.Id, 1, factura.NumeroDocumento + 1, "LUIS@CORREO.CL"), (Datos.documentoConsultado.Id, Datos.documentoConsultado.IdTipoDocumento,
            Datos.documentoConsultado.NumeroDocumento, Datos.documentoConsultado.EmailReceptor));

        // The week list is filtered with the Return key instead of the filter button, and holds
        // both documents.
        Ejecutar("pulsar VoucherHandler.SolicitarVoucherSemana", "escribir VoucherHandler.searchNombre caja", "tecla Return");
        Assert.Equal(2, Filas("VoucherHandler.ColumnTransform"));
        // A sale validated after clearing the screen does not overwrite the voucher loaded before.
        Ejecutar("pulsar VoucherHandler.ColumnTransform[1].Seleccionar", "pulsar VoucherHandler.VaciarVoucher", "abrir PosHandler");
        AlCarro("CJ-1");
        // The loaded voucher is emptied before a new cart sale is validated with another receiver.
        // Reloading the day's vouchers must still show Luis's name on his document.
        Ejecutar("cerrar PosHandler", "escribir VoucherHandler.Rut_field 11111111-1", "escribir VoucherHandler.NombreRazonSocial_field Otra Persona",
            "escribir VoucherHandler.telefono_principal_field +56911110000", "pulsar VoucherHandler.ValidarVoucher", "pulsar VoucherHandler.SolicitarVouchersDia");
        Assert.Equal("LUIS CAJA", Datos.documentos.Single(d => d.Id == primero.Id).NombreReceptor);
    }

    [Fact]
    public void ElReceptorSeLlenaDesdeUnaConsultaOUnClienteCopiado()
    {
        IniciarSesion();
        // Makes one person and one company client through their forms, then copies the company
        // from the client list.
        Ejecutar("abrir ClientesHandler", "abrir VistaClienteParticular", "pulsar VistaClienteParticular.FormularioAltaPersonaCliente",
            "escribir VistaClienteParticular.Rut_field 15000000-9", "escribir VistaClienteParticular.NombreCompleto_field Marta Receptora",
            "escribir VistaClienteParticular.Email_field marta@correo.cl", "escribir VistaClienteParticular.telefono_principal_field +56911112222",
            "escribir VistaClienteParticular.calle_field Los Aromos 12", "pulsar VistaClienteParticular.AltaCliente", "cerrar VistaClienteParticular",
            "abrir VistaClienteEmpresa", "pulsar VistaClienteEmpresa.FormularioAltaEmpresaCliente", "escribir VistaClienteEmpresa.Rut_field 76543210-3",
            "escribir VistaClienteEmpresa.NombreRazonSocial_field Taller Receptor SpA", "escribir VistaClienteEmpresa.Email_field taller@correo.cl",
            "escribir VistaClienteEmpresa.telefono_principal_field +56225556666", "escribir VistaClienteEmpresa.calle_field Av Sur 50",
            "pulsar VistaClienteEmpresa.AltaCliente", "cerrar VistaClienteEmpresa",
            "escribir ClientesHandler.searchInputField taller receptor", "pulsar ClientesHandler.ColumnTransform[1].Copiar", "cerrar ClientesHandler");
        Pos();
        Ejecutar("abrir VistaCargoExtra", "pulsar VistaCargoExtra.FormularioCargoExtra", "escribir VistaCargoExtra.descripccionInput Diagnostico",
            "escribir VistaCargoExtra.valorInput 10000", "pulsar VistaCargoExtra.AgregarCargoExtra", "pulsar PosHandler.GenerarVoucher");
        // The paste button shows in the document form because a client was copied.
        Assert.True(Ver<GameObject>("VistaDocumento.PegarDatosDelClienteButton").activeSelf);
        Ejecutar("pulsar VistaDocumento.PopulateClienteGuardadoData");
        Assert.Equal(("76543210-3", "TALLER RECEPTOR SPA", "+56225556666"), (Campo("VistaDocumento.Rut_field"), Campo("VistaDocumento.NombreRazonSocial_field"),
            Campo("VistaDocumento.telefono_principal_field")));

        // The RUT is queried without a dash. The found person is reported in the form's output
        // text, not as a modal, and fills RUT with its dash, name and street in capitals.
        Assert.DoesNotContain("Modal: Persona encontrada.", Ejecutar("abrir ConsultarCliente", "escribir VistaDocumento.BuscadorClienteDocumento 150000009",
            "pulsar VistaDocumento.BuscadorClienteDocumento.BotonConsulta", "cerrar ConsultarCliente"));
        Assert.Equal(("15000000-9", "MARTA RECEPTORA", "LOS AROMOS 12", "Persona encontrada"), (Campo("VistaDocumento.Rut_field"),
            Campo("VistaDocumento.NombreRazonSocial_field"), Campo("VistaDocumento.calle_field"), Texto("VistaDocumento.Output_Text")));
        // With the query type set to company, the company's RUT fills the form instead.
        Ejecutar("elegir VistaDocumento.BuscadorClienteDocumento.TipoCliente Empresa", "escribir VistaDocumento.BuscadorClienteDocumento 765432103",
            "pulsar VistaDocumento.BuscadorClienteDocumento.BotonConsulta");
        Assert.Equal(("76543210-3", "AV SUR 50"), (Campo("VistaDocumento.Rut_field"), Campo("VistaDocumento.calle_field")));
        // A voucher holding only an extra charge is accepted. Its stored name is the company's, so
        // the company query replaced the person's name too.
        Assert.Contains("Modal: Documento registrado con éxito", Ejecutar("pulsar VistaDocumento.GenerarVoucher"));
        Assert.Equal("TALLER RECEPTOR SPA", Datos.documentoParaImpresion.NombreReceptor);

        // The cashier screen has its own client query, which fills its fields the same way, email
        // in capitals.
        Ejecutar("abrir VoucherHandler", "escribir VoucherHandler.BuscadorClienteVoucher 150000009", "pulsar VoucherHandler.BuscadorClienteVoucher.BotonConsulta");
        Assert.Equal(("15000000-9", "MARTA@CORREO.CL", "LOS AROMOS 12"), (Campo("VoucherHandler.Rut_field"), Campo("VoucherHandler.Email_field"), Campo("VoucherHandler.calle_field")));
    }

    [Fact]
    public void LosDocumentosEmitidosSeBuscanYSeVenConSusItems()
    {
        IniciarSesion();
        Ubicacion("Bodega DV");
        Producto("DV-1", "Termostato", 23800, 3, "Bodega DV");
        Pos();
        AlCarro("DV-1");
        // The comment typed before issuing is kept and shown later in the document viewer.
        Ejecutar("escribir PosHandler.ComentarioLista Garantia 6 meses");
        Emitir("Nora Boleta");
        AlCarro("DV-1");
        Emitir("Nora Voucher");
        // Only Nora Boleta's voucher is validated in the cashier screen; Nora Voucher's is left as
        // issued.
        Ejecutar("cerrar PosHandler", "abrir VoucherHandler", "escribir VoucherHandler.searchNombre nora boleta", "pulsar VoucherHandler.AplicarFiltrosVoucher",
            "pulsar VoucherHandler.ColumnTransform[1].Seleccionar", "pulsar VoucherHandler.ValidarVoucher", "cerrar VoucherHandler");

        // Searching "nora" lists just one row, the validated one, as a Boleta of 23.800; the other
        // voucher is not among the documents.
        Ejecutar("abrir DocumentosHandler", "pulsar DocumentosHandler.SolicitarDocumentos", "escribir DocumentosHandler.searchNombre nora", "pulsar DocumentosHandler.AplicarFiltrosVoucher");
        Assert.Equal(("Boleta", "NORA BOLETA", "23.800"), (Texto("DocumentosHandler.ColumnTransform[1].Tipo"), Texto("DocumentosHandler.ColumnTransform[1].NombreCliente"),
            Texto("DocumentosHandler.ColumnTransform[1].Total")));
        Assert.Equal(1, Filas("DocumentosHandler.ColumnTransform"));
        // The print view is opened first, then the list is filtered by the code in lower case,
        // dv-1, and the row is selected.
        Ejecutar("abrir VistaImpresionDocumento", "pulsar DocumentosHandler.LimpiarFiltrosVoucher", "escribir DocumentosHandler.searchCodInterno dv-1",
            "pulsar DocumentosHandler.AplicarFiltrosVoucher", "pulsar DocumentosHandler.ColumnTransform[1].Seleccionar");
        // The viewer shows the net 23800 / 1.19 = 20.000 and VAT 3.800, with one product row of
        // type P.
        Assert.Equal(("Boleta", "NORA BOLETA", "SERVITECA, VENTA DE REPUESTOS Y ACCESORIOS DE VEHICULOS", "Garantia 6 meses", "20.000", "3.800"), (Texto("DocumentoViewer.TipoDocumento_Text"),
            Texto("DocumentoViewer.RazonSocialReceptorText"), Texto("DocumentoViewer.GiroEmisorText"), Texto("DocumentoViewer.Comentario_Text"),
            Texto("DocumentoViewer.Neto_Text"), Texto("DocumentoViewer.TotalIVA_Text")));
        Assert.Equal(("DV-1", "TERMOSTATO", "P", "1", "23.800"), (Texto("DocumentoViewer.ColumnTransform[1].CodInterno"), Texto("DocumentoViewer.ColumnTransform[1].Descripcion"),
            Texto("DocumentoViewer.ColumnTransform[1].Tipo"), Texto("DocumentoViewer.ColumnTransform[1].cantidad"), Texto("DocumentoViewer.ColumnTransform[1].Valor")));
        Assert.True(Ver<GameObject>("DocumentoViewer.ImprimirComprbantePago").activeSelf);
        // The print view shows Emitir's default RUT 11111111-1 and the phone set by Receptor.
        Assert.Equal(("EMPRESA DEMO SPA", "11111111-1", "NORA BOLETA", "+56912345678"), (Texto("VistaImpresionDocumento.RazonSocialEmisorText"),
            Texto("VistaImpresionDocumento.RutReceptorText"), Texto("VistaImpresionDocumento.NombreReceptorText"), Texto("VistaImpresionDocumento.TelefonoReceptorText")));
    }

    [Fact]
    public void LosDocumentosDeLaSemanaYElStockQueSaleConUnDocumento()
    {
        IniciarSesion();
        Ubicacion("Bodega SE");
        var producto = Producto("SE-1", "Correa", 7990, 5, "Bodega SE");
        Servicio("Lavado SE", "Lavado SE", 8000);
        Pos();
        AlCarro("SE-1");
        AlCarro("SE-1");
        // The first quote takes the two SE-1 units and clears the cart, so the second quote holds
        // the service alone.
        var cotizacion = Emitir("Ines Semana", cotizacion: true);
        Ejecutar("escribir POSServiciosHandler.searchInputField lavado se", "pulsar POSServiciosHandler.ServiciosTransform[1].AgregarServicio");
        var servicios = Emitir("Ines Servicio", cotizacion: true);

        // Every document returned for branch 1 this week was issued within the last seven days,
        // counting today.
        Ejecutar("pulsar ApiController.ObtenerDocumentosSemanaActual 1");
        Assert.Contains(Datos.documentos, x => x.Id == cotizacion.Id && x.ListaItem.Items.Single().Cantidad == 2);
        Assert.All(Datos.documentos, x => Assert.True(x.FechaEmision >= System.DateTime.Today.AddDays(-6) && x.IdSucursal == 1));

        // The quote did not lower stock; updating stock by the document takes its 2 units (5 - 2 =
        // 3). It also records a "Venta" movement with the document's id, number and quantity 2.
        Assert.Contains("Modal: Stock del documento actualizado con éxito.", Ejecutar("pulsar ApiController.ActualizarStockPorDocumento " + cotizacion.Id));
        Assert.Equal(3, Cantidad(producto));
        Ejecutar("pulsar ApiController.ObtenerStockPorProductoYSucursal " + producto + " 1");
        Assert.Equal(("Venta", cotizacion.Id, cotizacion.NumeroDocumento, 2), (Datos.stockProductoConsultado[0].NombreOperacion, Datos.stockProductoConsultado[0].IdDocumento,
            Datos.stockProductoConsultado[0].NumeroDocumento, Datos.stockProductoConsultado[0].CantidadModificada));
        // A repeated update is refused, a services-only document is refused for lacking products
        // with a location, and id 9999 is refused. Stock stays at 3.
        Assert.Contains("Modal: El stock del documento ya fue actualizado.", Ejecutar("pulsar ApiController.ActualizarStockPorDocumento " + cotizacion.Id));
        Assert.Contains("Modal: El documento no tiene productos con ubicación.", Ejecutar("pulsar ApiController.ActualizarStockPorDocumento " + servicios.Id));
        Assert.Contains("Modal: El documento no existe.", Ejecutar("pulsar ApiController.ActualizarStockPorDocumento 9999"));
        Assert.Equal(3, Cantidad(producto));
    }

    [Fact]
    public void UnCarroVacioUnProductoSinStockOSinPrecioYUnReceptorIncompletoNoSeVenden()
    {
        IniciarSesion();
        Ubicacion("Bodega RE");
        // RE-1 has a price but no stock, RE-2 has one unit, and RE-3 has stock but no price.
        Producto("RE-1", "Filtro sin stock", 5000);
        Producto("RE-2", "Filtro ultimo", 5000, 1, "Bodega RE");
        Producto("RE-3", "Filtro sin precio", 0, 2, "Bodega RE");
        Pos();
        // An empty cart refuses both the voucher and saving a list, and the document form stays
        // closed.
        Assert.Contains("Modal: Debe haber al menos un item en el carro.", Ejecutar("pulsar PosHandler.GenerarVoucher"));
        Assert.Contains("Modal: Revisar los siguientes valores : Debe haber al menos un item en el carro.", Ejecutar("pulsar PosHandler.AltaLista"));
        Assert.False(Ver<GameObject>("VistaDocumento").activeSelf);
        // Neither product enters the cart; at the end only RE-2's row is there.
        Assert.Contains("Modal: Stock Insuficiente", AlCarro("RE-1"));
        Assert.Contains("Modal: No se puden agregar productos con Precio 0", AlCarro("RE-3"));
        // RE-2's only unit goes in without a modal. A second add from its row and raising its
        // quantity are both refused, each matched with its own spelling, since Assert.Contains
        // compares case-sensitively.
        Assert.DoesNotContain("Modal:", AlCarro("RE-2"));
        Assert.Contains("Modal: Stock Insuficiente", AlCarro("RE-2"));
        Assert.Contains("Modal: Stock insuficiente", Ejecutar("pulsar PosHandler.ItemsTransform[1].IncrementarCantidad"));
        // Lowering quantity 1 keeps the row at 1, with a total of 5.000.
        Ejecutar("pulsar PosHandler.ItemsTransform[1].DecrementarCantidad");
        Assert.Equal(("1", "5.000"), (Ver<TMP_InputField>("PosHandler.ItemsTransform[1].cantidad").text, Texto("PosHandler.TotalText")));
        // An extra charge of 0 without a description reports both problems in one message.
        Assert.Contains("Modal: Revisar los siguientes valores : Debe ingresar un valor mayor a 0, Debre ingresar una Descripccin para el cargo,.", Ejecutar(
            "abrir VistaCargoExtra", "pulsar VistaCargoExtra.FormularioCargoExtra", "escribir VistaCargoExtra.valorInput 0", "pulsar VistaCargoExtra.AgregarCargoExtra"));

        // RUT 11111111-2 is refused as not valid, and a phone without '+' is refused. The cart
        // keeps its row and the document form stays open.
        Assert.Contains("Modal: Revisar los siguientes valores :  Rut no válido, Telefono principal debe incluir simbolo '+'.", Ejecutar("pulsar PosHandler.GenerarVoucher",
            "escribir VistaDocumento.Rut_field 11111111-2", "escribir VistaDocumento.NombreRazonSocial_field Sin Rut", "escribir VistaDocumento.telefono_principal_field 56912345678",
            "pulsar VistaDocumento.GenerarVoucher"));
        Assert.Equal((1, true), (Filas("PosHandler.ItemsTransform"), Ver<GameObject>("VistaDocumento").activeSelf));
        // Clearing leaves the total text empty rather than "0", and no rows.
        Ejecutar("pulsar PosHandler.LimpiarCarro");
        Assert.Equal(("", 0), (Texto("PosHandler.TotalText"), Filas("PosHandler.ItemsTransform")));
    }
}
