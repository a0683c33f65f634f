/*
 * These tests drive the stock screens with text commands ("abrir", "pulsar", "escribir", "elegir",
 * "cerrar") passed to Ejecutar. They check the results in two ways: the texts read back with Ver,
 * and the lists held by DataManager. The helpers create products, branches, locations and stock
 * through the same forms a user fills, then look the new record's id up in DataManager. Each test
 * logs in, builds its own records, then works through listing, adding, adjusting, moving, rotation
 * or history, asserting on the modal messages in Ejecutar's output. The helpers leave screens open
 * or closed in set ways, so the order of calls in a test matters.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The tests of a class share one server: each works with product codes and location names of its own.
public class StockTests : Prueba
{
    /// <summary>
    /// Shortcut to the singleton. Each read sees whatever the latest command loaded into it, so a
    /// list has to be refreshed by a command before it is read.
    /// </summary>
    static DataManager Datos => DataManager.Instance;

    /// <summary>Picks an option of a searchable dropdown as the user does: types, then clicks the first match.</summary>
    static string[] Elegir(string lista, string texto) => new[] { "escribir " + lista + " " + texto, "pulsar " + lista + ".content[0]" };

    /// <summary>
    /// Reads the text of the TMP_Text at a command path, such as "StockHandler.paginaActualText" or
    /// a row path with ".Cantidad" added.
    /// </summary>
    string Texto(string ruta) => Ver<TMP_Text>(ruta).text;

    /// <summary>A product made through its form, with the products list open; returns its id.</summary>
    int Producto(string codigo, string descripcion, string categoria = null)
    {
        // Opens the products list, then the product view, then the creation form, and types the
        // code and the description.
        Ejecutar("abrir ProductosHandler", "abrir VistaProducto", "pulsar VistaProducto.FormularioAltaProducto",
            "escribir VistaProducto.CodigoInterno_field " + codigo, "escribir VistaProducto.DescripccionProducto_field " + descripcion);
        // The category is picked only when one is given, and its name has to match an existing
        // category. For that reason the first test creates "Embragues" before any product uses it.
        if (categoria != null) Ejecutar(Elegir("VistaProducto.CategoriaDrodown", categoria));
        // Saving and then closing the view leaves the products list open, which FormularioAgregar
        // expects.
        Ejecutar("pulsar VistaProducto.AltaProduto", "cerrar VistaProducto");
        // Single throws when no product or more than one product has this code. Because the server
        // is shared, each test needs codes of its own.
        return Datos.productos.Single(p => p.CodigoInterno == codigo).Id;
    }

    /// <summary>A location made through its form under a branch of the plaza Centro; returns its id.</summary>
    int Ubicacion(string nombre, string sucursal = "Casa Matriz")
    {
        // Fills the name, picks the plaza Centro and then the branch through their searchable
        // dropdowns, saves, and closes the view.
        Ejecutar(new[] { "abrir VistaUbicacionStock", "pulsar VistaUbicacionStock.FormularioAgregarUbicacion", "escribir VistaUbicacionStock.NombreUbicacion_field " + nombre }
            .Concat(Elegir("VistaUbicacionStock.PlazasDropdown", "Centro")).Concat(Elegir("VistaUbicacionStock.SucursalDropdown", sucursal))
            .Concat(new[] { "pulsar VistaUbicacionStock.AltaUbicacionStock", "cerrar VistaUbicacionStock" }).ToArray());
        // Location names come back upper-cased, so the name is compared with nombre.ToUpper(). The
        // branch check tells apart two locations with the same name in different branches, as with
        // "Repisa" in the last test. Branches made by Sucursal come back upper-cased, so callers
        // pass e.g. "SUCURSAL TRASLADO".
        return Datos.ubicaciones.Single(u => u.NombreUbicacion == nombre.ToUpper() && Datos.ObtenerNombreSucursalPorId(u.IdSucursal) == sucursal).Id;
    }

    /// <summary>Opens the add-stock form for a product chosen from its row of the products list.</summary>
    string[] FormularioAgregar(string codigo) => new[] { "abrir ProductosHandler", "escribir ProductosHandler.searchCodigo " + codigo,
        "pulsar ProductosHandler.AplicarFiltros", "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto", "cerrar VistaProducto",
        "abrir VistaStock", "pulsar VistaStock.FormularioAgregarStock" };

    /// <summary>Adds stock of a product at a location of a branch, through the add-stock form.</summary>
    string Agregar(string codigo, string ubicacion, int cantidad, string sucursal = "Casa Matriz") => Ejecutar(FormularioAgregar(codigo)
        .Concat(Elegir("VistaStock.SucursalDropdown", sucursal)).Concat(Elegir("VistaStock.UbicacionesDropdown", ubicacion))
        .Concat(new[] { "escribir VistaStock.AgregarStock_field " + cantidad, "escribir VistaStock.AgregarStockCritico_field 2",
            "escribir VistaStock.ComentarioAgregar_field Ingreso inicial", "pulsar VistaStock.AgregarStock", "cerrar VistaStock" }).ToArray());

    /// <summary>A product's quantity at a location, as the stock list brings it.</summary>
    int Cantidad(int producto, int ubicacion)
    {
        // Reloads the latest stock first. Without this, stockProductos would still hold the list
        // from an earlier load.
        Ejecutar("pulsar ApiController.TraerTodosLosUltimosStock");
        // A product with no row at the location counts as 0. For example, a destination reads 0
        // before anything has been moved to it.
        return Datos.stockProductos.SingleOrDefault(s => s.IdProducto == producto && s.IdUbicacionStock == ubicacion)?.Cantidad ?? 0;
    }

    /// <summary>The stock list's row of a product at a location, found with the code filter.</summary>
    string Fila(string codigo, string ubicacion)
    {
        // Filters the stock list by the code followed by "*". Callers open StockHandler before
        // using this.
        Ejecutar("escribir StockHandler.searchCodigo " + codigo + "*", "pulsar StockHandler.AplicarFiltros");
        // The filter results are read from the list's row container, not from DataManager.
        var filas = Ver<Transform>("StockHandler.ColumnTransform");
        // The range starts at 1 and skips child 0, which is not a row. With 3 children, only
        // indices 1 and 2 are checked. Single requires exactly one row whose location name
        // matches.
        var i = Enumerable.Range(1, filas.childCount - 1).Single(n => filas.GetChild(n).GetComponent<FilaStock>().NombreUbicacion.text == ubicacion);
        return $"StockHandler.ColumnTransform[{i}]";
    }

    /// <summary>The locations list's row of a location, on the page that shows it.</summary>
    string FilaUbicacion(int id)
    {
        // Assumes the list shows the locations in Datos.ubicaciones order, 10 to a page.
        var i = Datos.ubicaciones.FindIndex(u => u.Id == id);
        // Turns i / 10 pages. For index 23 it clicks "next" twice, reaching page 3.
        for (var pagina = 1; pagina <= i / 10; pagina++) Ejecutar("pulsar UbicacionesHandler.botonPaginaSiguiente");
        // Gives the row within the page, skipping child 0. Index 23 gives row 23 % 10 + 1 = 4.
        return $"UbicacionesHandler.ColumnTransform[{i % 10 + 1}]";
    }

    /// <summary>Sends stock lines as the sales and work-order screens do.</summary>
    string ActualizarStock(params (int Producto, int Ubicacion, int Cantidad, int Operacion)[] lineas) => Ejecutar("pulsar ApiController.ActualizarStockMultiple {\"ListaStock\":["
        + string.Join(",", lineas.Select(l => $"{{\"Codigo\":{l.Producto},\"Cantidad\":{l.Cantidad},\"IdUbicacionStock\":{l.Ubicacion},\"IdSucursal\":1,\"IdTipoOperacion\":{l.Operacion}}}")) + "]}");

    /// <summary>A second branch of the plaza Centro, made through its form.</summary>
    void Sucursal(string nombre) => Ejecutar(new[] { "abrir SucursalesHandler", "abrir VistaSucursal", "pulsar VistaSucursal.FormularioAltaSucursal",
        "escribir VistaSucursal.NombreSucursal_field " + nombre, "escribir VistaSucursal.Email_field bodega@empresa-demo.example",
        "escribir VistaSucursal.telefono_principal_field +56922226666" }.Concat(Elegir("VistaSucursal.PlazasDropdownWithSearch", "Centro"))
        .Concat(new[] { "pulsar VistaSucursal.AltaSucursal", "cerrar VistaSucursal", "cerrar SucursalesHandler" }).ToArray());

    /// <summary>
    /// Eleven products, LS-01 to LS-11, each get stock equal to their number at "Estante 1". Only
    /// LS-10 and LS-11 belong to the category Embragues.
    /// </summary>
    [Fact]
    public void ListarFiltrarYPaginarElStockYSusUbicaciones()
    {
        IniciarSesion();
        // Creates the category first so that Producto can pick it for LS-10 and LS-11.
        Ejecutar("abrir VistaCategoriaySubcategorias", "escribir VistaCategoriaySubcategorias.NombreCategoriaIngresado Embragues",
            "pulsar VistaCategoriaySubcategorias.AgregarCategoria", "cerrar VistaCategoriaySubcategorias");
        // The location's id is kept so its row can be found in the locations list later.
        var estante = Ubicacion("Estante 1");
        for (var i = 1; i <= 11; i++)
        {
            // i.ToString("00") pads the code, so i = 7 gives "LS-07" with description "Correa 7",
            // and i = 10 gives "LS-10", "Disco de embrague 10".
            Producto("LS-" + i.ToString("00"), (i >= 10 ? "Disco de embrague " : "Correa ") + i, i >= 10 ? "Embragues" : null);
            // Each product gets quantity i, and Agregar fixes the critical quantity at 2.
            Agregar("LS-" + i.ToString("00"), "Estante 1", i);
        }
        // The category filter is filled at the stock screen's first opening.
        Ejecutar("abrir StockHandler", "abrir UbicacionesHandler");
        // The list starts on page 1.
        Assert.Equal("1", Texto("StockHandler.paginaActualText"));
        // Only ">= 2" is checked, since stock rows left by the other tests on the shared server
        // can add more pages.
        Assert.True(int.Parse(Texto("StockHandler.TotalPaginasText")) >= 2);
        // Turning the page moves the page counter to 2.
        Ejecutar("pulsar StockHandler.botonPaginaSiguiente");
        Assert.Equal("2", Texto("StockHandler.paginaActualText"));
        // Works because UbicacionesHandler was opened just above.
        var fila = FilaUbicacion(estante);
        // The locations list shows the upper-cased name, and its Codigo column shows the
        // location's id.
        Assert.Equal(("ESTANTE 1", estante.ToString()), (Texto(fila + ".NombreUbicacion"), Texto(fila + ".Codigo")));

        // "LS-0" matches LS-01 to LS-09 but not LS-10 or LS-11, hence 9 rows.
        Ejecutar("escribir StockHandler.searchCodigo LS-0", "pulsar StockHandler.AplicarFiltros");
        // The count leaves out child 0.
        Assert.Equal(9, Ver<Transform>("StockHandler.ColumnTransform").childCount - 1);
        // Clears the code filter, then searches the free-text field.
        Ejecutar("pulsar StockHandler.LimpiarFiltrosDeBusqueda", "escribir StockHandler.searchInputField correa 7", "pulsar StockHandler.AplicarFiltros");
        // "correa 7" leaves LS-07 as the first row, with its quantity 7 and Agregar's critical
        // quantity 2.
        Assert.Equal(("LS-07", "ESTANTE 1", "7", "2"), (Texto("StockHandler.ColumnTransform[1].CodIntProducto"), Texto("StockHandler.ColumnTransform[1].NombreUbicacion"),
            Texto("StockHandler.ColumnTransform[1].Cantidad"), Texto("StockHandler.ColumnTransform[1].CantidadCritica")));
        // The category filter lists names in upper case.
        Ejecutar("pulsar StockHandler.LimpiarFiltrosDeBusqueda", "elegir StockHandler.FiltroCategorias EMBRAGUES", "pulsar StockHandler.AplicarFiltros");
        // Skip(1) drops child 0. The remaining rows must be exactly LS-10 and LS-11, in that
        // order, with their quantities.
        Assert.Equal(new[] { ("LS-10", "10"), ("LS-11", "11") }, Ver<Transform>("StockHandler.ColumnTransform").Cast<Transform>().Skip(1)
            .Select(f => (f.GetComponent<FilaStock>().CodIntProducto.text, f.GetComponent<FilaStock>().Cantidad.text)));
    }

    [Fact]
    public void AgregarStockDeUnProductoAUnaUbicacion()
    {
        IniciarSesion();
        Producto("AG-1", "Filtro de aceite");
        Ubicacion("Bodega Agregar");
        // The stock list is opened here so that Fila can filter it later.
        Ejecutar("abrir StockHandler");
        // Saving with a quantity but no reason is refused. The assertion matches the modal text
        // exactly as the screen writes it.
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe ingresar el motivo de la mdoficacion.",
            Ejecutar(FormularioAgregar("AG-1").Concat(new[] { "escribir VistaStock.AgregarStock_field 12", "pulsar VistaStock.AgregarStock" }).ToArray()));
        // Even after the refusal, the form still shows the product's code and its upper-cased
        // description.
        Assert.Equal(("AG-1", "FILTRO DE ACEITE"), (Texto("VistaStock.Agregar_CodInt"), Texto("VistaStock.Agregar_Descripccion")));
        Assert.Contains("Modal: Stock agregado con éxito.", Agregar("AG-1", "Bodega Agregar", 12));
        // Fila's Single also checks that there is exactly one row for this product at this
        // location.
        var fila = Fila("AG-1", "BODEGA AGREGAR");
        // Gives 12, plus the critical quantity 2 that Agregar fills.
        Assert.Equal(("12", "2"), (Texto(fila + ".Cantidad"), Texto(fila + ".CantidadCritica")));
        // A second add at the same location should change the existing row rather than add a new
        // one.
        Agregar("AG-1", "Bodega Agregar", 5);
        // 12 + 5 = 17. A second row would make Fila's Single throw.
        Assert.Equal("17", Texto(Fila("AG-1", "BODEGA AGREGAR") + ".Cantidad"));
    }

    [Fact]
    public void AjustarUnaFilaDeStockDesdeLaListaYDesdeElStockDelProducto()
    {
        IniciarSesion();
        var producto = Producto("AJ-1", "Pastilla de freno");
        Ubicacion("Bodega Ajuste");
        Agregar("AJ-1", "Bodega Ajuste", 12);
        Ejecutar("abrir StockHandler");
        // Opens the adjust form from the product's row in the stock list.
        Ejecutar("pulsar " + Fila("AJ-1", "BODEGA AJUSTE") + ".ModificarStock");
        // The form is filled in advance with the current quantity 12, the code and the branch.
        Assert.Equal(("12", "AJ-1", "Casa Matriz"), (Ver<TMP_InputField>("VistaStock.ModificarStock_field.Contenido").text, Texto("VistaStock.CondInt"), Texto("VistaStock.Sucursal")));
        // A new quantity without a reason is refused.
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe ingresar el motivo de la modificacion.",
            Ejecutar("escribir VistaStock.ModificarStock_field 10", "pulsar VistaStock.ModificarStock"));
        // The 10 typed in the previous step is still in the field. Adding a critical quantity and
        // a reason lets the save succeed.
        Assert.Contains("Modal: Stock modificado con éxito.", Ejecutar("escribir VistaStock.ModificarStockCritico_field 4",
            "escribir VistaStock.ComentarioModificar_field Conteo fisico", "pulsar VistaStock.ModificarStock"));
        var fila = Fila("AJ-1", "BODEGA AJUSTE");
        // Both the quantity and the critical quantity have been replaced, not added to.
        Assert.Equal(("10", "4"), (Texto(fila + ".Cantidad"), Texto(fila + ".CantidadCritica")));

        // The same adjust form can also be reached from the product's stock screen. The product's
        // id is passed to SolicitarStock, and row 1 is the first real row.
        Ejecutar("cerrar VistaStock", "cerrar StockHandler", "abrir StockNegocioHandler", "pulsar StockNegocioHandler.SolicitarStock " + producto,
            "pulsar StockNegocioHandler.StockContent[1].ModificarStock");
        // Prefilled with the 10 saved above.
        Assert.Equal("10", Ver<TMP_InputField>("VistaStock.ModificarStock_field.Contenido").text);
        // Asking for the stock again after saving reloads the rows, so that row 1 shows the new
        // quantity.
        Ejecutar("escribir VistaStock.ModificarStock_field 9", "escribir VistaStock.ComentarioModificar_field Merma", "pulsar VistaStock.ModificarStock",
            "pulsar StockNegocioHandler.SolicitarStock " + producto);
        Assert.Equal("9", Texto("StockNegocioHandler.StockContent[1].Cantidad"));
        // A product with no stock, listed after one with stock, shows none.
        var otro = Producto("AJ-2", "Pastilla sin stock");
        // SolicitarStock runs for the new product right after the screen has shown AJ-1's rows.
        Ejecutar("abrir StockNegocioHandler", "pulsar StockNegocioHandler.SolicitarStock " + otro);
        // The total reads "0" and only child 0 remains, so none of AJ-1's rows are left over.
        Assert.Equal(("0", 0), (Ver<TMP_InputField>("StockNegocioHandler.StockTotalText").text, Ver<Transform>("StockNegocioHandler.StockContent").childCount - 1));
    }

    [Fact]
    public void CrearYRenombrarUnaUbicacion()
    {
        IniciarSesion();
        Ejecutar("abrir UbicacionesHandler", "abrir VistaUbicacionStock", "pulsar VistaUbicacionStock.FormularioAgregarUbicacion");
        // An empty form reports both the missing name and the missing branch in one message.
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe ingresar un Nombre para la ubicacion, Debe seleccionar Sucursal.",
            Ejecutar("pulsar VistaUbicacionStock.AltaUbicacionStock"));
        Ejecutar(new[] { "escribir VistaUbicacionStock.NombreUbicacion_field Mezanine" }.Concat(Elegir("VistaUbicacionStock.PlazasDropdown", "Centro"))
            .Concat(Elegir("VistaUbicacionStock.SucursalDropdown", "Casa Matriz")).ToArray());
        // Name, plaza and branch are now filled, so creating the location succeeds.
        Assert.Contains("Modal: Ubicación creada con éxito.", Ejecutar("pulsar VistaUbicacionStock.AltaUbicacionStock"));
        // The stored name is upper-cased, and Single relies on no other test using "Mezanine".
        var id = Datos.ubicaciones.Single(u => u.NombreUbicacion == "MEZANINE").Id;
        var fila = FilaUbicacion(id);
        // The row shows the branch as typed and the plaza as "Plaza Centro".
        Assert.Equal(("MEZANINE", "Casa Matriz", "Plaza Centro"), (Texto(fila + ".NombreUbicacion"), Texto(fila + ".Sucursal"), Texto(fila + ".Plaza")));

        // The modify form is filled by picking the branch first and then one of its locations.
        Ejecutar(new[] { "pulsar VistaUbicacionStock.FormularioModificarUbicacion" }.Concat(Elegir("VistaUbicacionStock.ModUbicacion_SucursalDropdown", "Casa Matriz"))
            .Concat(Elegir("VistaUbicacionStock.ModUbicacionesDropdown", "Mezanine")).ToArray());
        // Picking the location loads its current name into the field.
        Assert.Equal("MEZANINE", Ver<TMP_InputField>("VistaUbicacionStock.ModNombreUbicacion_field.Contenido").text);
        Assert.Contains("Modal: Ubicación modificada con éxito.", Ejecutar("escribir VistaUbicacionStock.ModNombreUbicacion_field Mezanine norte",
            "pulsar VistaUbicacionStock.ModificarUbicacionStock"));
        // The same id now carries the new name, upper-cased.
        Assert.Equal("MEZANINE NORTE", Texto(FilaUbicacion(id) + ".NombreUbicacion"));
    }

    [Fact]
    public void MoverStockEntreSucursalesYNoMasDeLoQueHay()
    {
        IniciarSesion();
        var producto = Producto("MV-1", "Amortiguador");
        // The second branch has to exist before a location can be created under it.
        Sucursal("Sucursal Traslado");
        var origen = Ubicacion("Bodega Origen");
        // The branch name is passed upper-cased, as Ubicacion compares it.
        var destino = Ubicacion("Bodega Destino", "SUCURSAL TRASLADO");
        Agregar("MV-1", "Bodega Origen", 10);
        // The move form is opened from the product's stock screen. Origin and destination are each
        // picked as a branch, then a location.
        Ejecutar(new[] { "abrir StockHandler", "abrir StockNegocioHandler", "pulsar StockNegocioHandler.SolicitarStock " + producto, "abrir MoverStock",
            "pulsar MoverStock.FormularioModificarStock" }.Concat(Elegir("MoverStock.Origen_SucursalDropdown", "Casa Matriz"))
            .Concat(Elegir("MoverStock.Origen_UbicacionesDropdown", "Bodega Origen")).Concat(Elegir("MoverStock.Destino_SucursalDropdown", "Sucursal Traslado"))
            .Concat(Elegir("MoverStock.Destino_UbicacionesDropdown", "Bodega Destino")).ToArray());
        // After the picks, the form shows 10 at the origin and 0 at the destination.
        Assert.Equal(("10", "0"), (Texto("MoverStock.StockOrigen"), Texto("MoverStock.StockDestino")));
        // Moving 11 when 10 are available is refused.
        Assert.Contains("Modal: Revisar los siguientes valores :  El Stock a Mover debe ser menor o igual que el Stock Disponible.",
            Ejecutar("escribir MoverStock.CantidadAMover_field 11", "escribir MoverStock.Comentario_field Reponer sucursal", "pulsar MoverStock.IntentarMoverStock"));
        // The comment typed before is kept, and moving 4 succeeds.
        Assert.Contains("Modal: Stock movido con éxito.", Ejecutar("escribir MoverStock.CantidadAMover_field 4", "pulsar MoverStock.IntentarMoverStock"));
        // 10 - 4 = 6 at the origin, and 4 at the destination.
        Assert.Equal((6, 4), (Cantidad(producto, origen), Cantidad(producto, destino)));
        // Emptying the quantity after a move does not send the last amount again.
        Assert.Contains("Debe ingresar la cantidad a mover", Ejecutar("escribir MoverStock.CantidadAMover_field", "pulsar MoverStock.IntentarMoverStock"));
        // Both locations still hold 6 and 4, so the empty quantity moved nothing.
        Assert.Equal((6, 4), (Cantidad(producto, origen), Cantidad(producto, destino)));
        // The destination row in the stock list names the other branch.
        var fila = Fila("MV-1", "BODEGA DESTINO");
        Assert.Equal(("SUCURSAL TRASLADO", "4"), (Texto(fila + ".Sucursal"), Texto(fila + ".Cantidad")));
    }

    [Fact]
    public void MoverElStockDeUnaFacturaAOtraUbicacion()
    {
        IniciarSesion();
        // Two products share a receiving location, where FC-1 gets 6 and FC-2 gets 3.
        var (a, b) = (Producto("FC-1", "Bujia"), Producto("FC-2", "Cable de bujia"));
        var (recepcion, bodega) = (Ubicacion("Recepcion Factura"), Ubicacion("Bodega Factura"));
        Agregar("FC-1", "Recepcion Factura", 6);
        Agregar("FC-2", "Recepcion Factura", 3);
        // The purchase invoice as its screen looks it up (the invoices' endpoints are the purchase area's).
        var factura = new Documento { Id = 900, NumeroDocumento = 4521, NombreEmisor = "REPUESTOS DEMO SPA", IdTipoDocumento = 8, IdSucursal = 1,
            ListaItem = new ListaItem { Items = new List<Item> { new Item { IdTipoItem = 1, Codigo = a, Cantidad = 4, IdUbicacionStock = recepcion },
                new Item { IdTipoItem = 1, Codigo = b, Cantidad = 3, IdUbicacionStock = recepcion } } } };
        // The screen reads the invoice from documentoConsultado. Its items move 4 of FC-1's 6 and
        // all 3 of FC-2's.
        Datos.documentoConsultado = factura;
        // The invoice form takes its origin from the items' location, not from a dropdown.
        Ejecutar("abrir StockHandler", "abrir MoverStock", "pulsar MoverStock.FormularioMoverSotckPorDocumento");
        // The form shows the invoice number, the upper-cased origin location and the issuer.
        Assert.Equal(("4521", "RECEPCION FACTURA", "REPUESTOS DEMO SPA"), (Texto("MoverStock.NDocumento_Text"), Texto("MoverStock.UbiacionOrigenFactura_Text"), Texto("MoverStock.Emisor_Text")));
        // Picking the items' own location as the destination is refused.
        Assert.Contains("Modal: Revisar los siguientes valores :  El Origen debe se diferente del Destino.", Ejecutar(Elegir("MoverStock.Destino_SucursalDropdown", "Casa Matriz")
            .Concat(Elegir("MoverStock.Destino_UbicacionesDropdown", "Recepcion Factura")).Concat(new[] { "pulsar MoverStock.IntentarMoverFacturaStock" }).ToArray()));
        // Only the location is picked again, and the branch stays Casa Matriz from the previous
        // step.
        Assert.Contains("Modal: Stock del documento trasladado con éxito.", Ejecutar(Elegir("MoverStock.Destino_UbicacionesDropdown", "Bodega Factura")
            .Concat(new[] { "pulsar MoverStock.IntentarMoverFacturaStock" }).ToArray()));
        // At reception, 6 - 4 = 2 of FC-1 and 3 - 3 = 0 of FC-2 remain. The warehouse now holds 4
        // and 3.
        Assert.Equal((2, 0, 4, 3), (Cantidad(a, recepcion), Cantidad(b, recepcion), Cantidad(a, bodega), Cantidad(b, bodega)));
        // The move also rewrites the location of each item in the same invoice object.
        Assert.All(factura.ListaItem.Items, i => Assert.Equal(bodega, i.IdUbicacionStock));
    }

    [Fact]
    public void LaRotacionMuestraLoCompradoVendidoYRemanenteEnElPeriodo()
    {
        IniciarSesion();
        var producto = Producto("RO-1", "Neumatico");
        var (patio, galpon) = (Ubicacion("Patio Rotacion"), Ubicacion("Galpon Rotacion"));
        Agregar("RO-1", "Patio Rotacion", 10);
        // Operation 2 adds 5 at the second location, and the rotation counts these as bought.
        ActualizarStock((producto, galpon, 5, 2));
        // Operation 5 takes 3 from the first location, and the rotation shows it as "Venta".
        ActualizarStock((producto, patio, 3, 5));
        Ejecutar("abrir VistaNegocio", "pulsar VistaNegocio.ModificarNegocio " + producto, "pulsar VistaNegocio.VerRotacionDelProducto");
        // The remaining stock is 10 + 5 - 3 = 12, across both locations.
        Assert.Equal(("RO-1", "Stock Comprado : 5", "Stock Vendido : 3", "Stock Remanente : 12"), (Texto("RotacionStockHandler.CodInterno_Text"),
            Texto("RotacionStockHandler.StockComprado_Text"), Texto("RotacionStockHandler.StockVendido_Text"), Texto("RotacionStockHandler.StockRemanente_Text")));
        // Row 1 is the most recent move, the sale: 10 before, 3 changed, 7 after.
        Assert.Equal(("Venta", "PATIO ROTACION", "10", "3", "7"), (Texto("RotacionStockHandler.StockContent[1].Operacion"), Texto("RotacionStockHandler.StockContent[1].Ubicacion"),
            Texto("RotacionStockHandler.StockContent[1].CantidadAntetior"), Texto("RotacionStockHandler.StockContent[1].CantidadModificada"), Texto("RotacionStockHandler.StockContent[1].CantidadTotal")));
        // Row 3 is the oldest, the first add. Its reason is the comment Agregar typed,
        // upper-cased.
        Assert.Equal(("Ingreso de stock", "INGRESO INICIAL"), (Texto("RotacionStockHandler.StockContent[3].Operacion"), Texto("RotacionStockHandler.StockContent[3].Motivo")));
        // A range of only yesterday leaves out every move made by this test today.
        var ayer = System.DateTime.Today.AddDays(-1);
        Ejecutar("escribir RotacionStockHandler.datePickerInicio.dayInput " + ayer.Day, "escribir RotacionStockHandler.datePickerInicio.monthInput " + ayer.Month,
            "escribir RotacionStockHandler.datePickerInicio.yearInput " + ayer.Year, "escribir RotacionStockHandler.datePickerFin.dayInput " + ayer.Day,
            "escribir RotacionStockHandler.datePickerFin.monthInput " + ayer.Month, "escribir RotacionStockHandler.datePickerFin.yearInput " + ayer.Year,
            "pulsar RotacionStockHandler.botonFiltrarFechas");
        // No moves fall in the range.
        Assert.Equal("0 Movimientos encontrados en el período seleccionado.", Texto("RotacionStockHandler.OutText"));
        // Only child 0 is left in the list.
        Assert.Equal(1, Ver<Transform>("RotacionStockHandler.StockContent").childCount);
        // The bought, sold and remaining totals all drop to 0 with the range.
        Assert.Equal(("Stock Comprado : 0", "Stock Vendido : 0", "Stock Remanente : 0"), (Texto("RotacionStockHandler.StockComprado_Text"),
            Texto("RotacionStockHandler.StockVendido_Text"), Texto("RotacionStockHandler.StockRemanente_Text")));
    }

    [Fact]
    public void ElStockDeUnProductoEnLaSucursalYSuValor()
    {
        IniciarSesion();
        var producto = Producto("SN-1", "Bateria");
        Sucursal("Sucursal Negocio");
        Ubicacion("Bodega Negocio 1");
        Ubicacion("Bodega Negocio 2");
        // The third location belongs to the other branch.
        Ubicacion("Bodega Negocio 3", "SUCURSAL NEGOCIO");
        Agregar("SN-1", "Bodega Negocio 1", 4);
        Agregar("SN-1", "Bodega Negocio 2", 6);
        // The add form needs the other branch picked before its location.
        Agregar("SN-1", "Bodega Negocio 3", 5, "SUCURSAL NEGOCIO");
        Ejecutar("abrir StockNegocioHandler", "pulsar StockNegocioHandler.SolicitarStock " + producto);
        // The response holds all three rows, from both branches.
        Assert.Equal(3, Datos.stockConsultado.Count);
        // Only the two Casa Matriz rows are listed.
        Assert.Equal(new[] { "BODEGA NEGOCIO 1", "BODEGA NEGOCIO 2" }, Ver<Transform>("StockNegocioHandler.StockContent").Cast<Transform>().Skip(1)
            .Select(f => f.GetComponent<FilaStock>().NombreUbicacion.text));
        // The total is 4 + 6 = 10, leaving out the 5 at the other branch.
        Assert.Equal("10", Ver<TMP_InputField>("StockNegocioHandler.StockTotalText").text);
        // The loading panel is hidden once the rows have arrived.
        Assert.False(Ver<GameObject>("StockNegocioHandler.PanelCargaStock").activeSelf);
        // No purchase invoice yet: the weighted cost, and so the stock's value, is 0.
        Assert.Equal("0", Ver<TMP_InputField>("FacturasNegocioHandler.ValorEnStockText").text);
    }

    [Fact]
    public void ElHistorialDeUnProductoEnUnaUbicacion()
    {
        IniciarSesion();
        var producto = Producto("HI-1", "Radiador");
        var (uno, dos) = (Ubicacion("Historial Uno"), Ubicacion("Historial Dos"));
        Agregar("HI-1", "Historial Uno", 8);
        Agregar("HI-1", "Historial Dos", 2);
        // Sells 1 of the 2 at the second location.
        ActualizarStock((producto, dos, 1, 5));
        // The arguments are the product id, branch 1 and the location id.
        Ejecutar($"pulsar ApiController.ObtenerStockPorProductoYSucursalYUbicacion {producto} 1 {dos}");
        // Newest first: the sale takes 2 to 1 with a change of 1, and the first add takes 0 to 2.
        Assert.Equal(new[] { ("Venta", 2, 1, 1), ("Ingreso de stock", 0, 2, 2) }, Datos.stockProductoConsultado
            .Select(s => (s.NombreOperacion, s.CantidadAnterior, s.CantidadModificada, s.Cantidad)));
        // Every history row belongs to the asked location, even though the first location also has
        // moves.
        Assert.All(Datos.stockProductoConsultado, s => Assert.Equal("HISTORIAL DOS", s.UbicacionStockNombre));
    }

    [Fact]
    public void UnMovimientoPideCantidadYNoDejaElOrigenBajoCero()
    {
        IniciarSesion();
        var producto = Producto("RM-1", "Termostato");
        var (origen, destino) = (Ubicacion("Regla Origen"), Ubicacion("Regla Destino"));
        Agregar("RM-1", "Regla Origen", 5);
        // With everything picked but no quantity, the form refuses the move.
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe ingresar la cantidad a mover.", Ejecutar(new[] { "abrir StockNegocioHandler", "pulsar StockNegocioHandler.SolicitarStock " + producto,
            "abrir MoverStock", "pulsar MoverStock.FormularioModificarStock", "escribir MoverStock.Comentario_field Sin cantidad" }
            .Concat(Elegir("MoverStock.Origen_SucursalDropdown", "Casa Matriz")).Concat(Elegir("MoverStock.Origen_UbicacionesDropdown", "Regla Origen"))
            .Concat(Elegir("MoverStock.Destino_SucursalDropdown", "Casa Matriz")).Concat(Elegir("MoverStock.Destino_UbicacionesDropdown", "Regla Destino"))
            .Concat(new[] { "pulsar MoverStock.IntentarMoverStock" }).ToArray()));
        // Calls the endpoint directly with 6, more than the 5 at the origin, which no form check
        // stands in front of.
        var mover = $"pulsar ApiController.MoverStock {{\"IdProducto\":{producto},\"Cantidad\":6,\"IdSucursalOrigen\":1,\"IdUbicacionStockOrigen\":{origen},\"IdSucursalDestino\":1,\"IdUbicacionStockDestino\":{destino},\"Comentario\":\"X\"}}";
        // The message gives the result 5 - 6 = -1 and the 5 available.
        Assert.Contains("Modal: El stock de RM-1 en REGLA ORIGEN no puede quedar en -1: hay 5.", Ejecutar(mover));
        // The same move with destination branch 9 is refused, since the location belongs to branch
        // 1.
        Assert.Contains("Modal: La ubicación " + destino + " no existe en la sucursal 9.", Ejecutar(mover.Replace("\"IdSucursalDestino\":1", "\"IdSucursalDestino\":9")));
        // Neither refusal changed any stock.
        Assert.Equal((5, 0), (Cantidad(producto, origen), Cantidad(producto, destino)));
    }

    [Fact]
    public void LasVentasSacanStockTodoONadaYUnaLineaNegativaLoDevuelve()
    {
        IniciarSesion();
        var (a, b) = (Producto("VT-1", "Limpiaparabrisas"), Producto("VT-2", "Ampolleta"));
        var sala = Ubicacion("Sala Ventas");
        Agregar("VT-1", "Sala Ventas", 4);
        Agregar("VT-2", "Sala Ventas", 1);
        // Each line takes 2, but VT-2 has only 1.
        var salida = ActualizarStock((a, sala, 2, 5), (b, sala, 2, 5));
        Assert.Contains("Warning: Problema al Actualizar Stock", salida);
        // One short line rejects the whole batch, and the message gives 1 - 2 = -1.
        Assert.Contains("Modal: El stock de VT-2 en SALA VENTAS no puede quedar en -1: hay 1.", salida);
        // VT-1 keeps its 4 as well, because its line was not applied either.
        Assert.Equal((4, 1), (Cantidad(a, sala), Cantidad(b, sala)));
        // An unknown operation code is refused.
        Assert.Contains("Warning: Problema al Actualizar Stock", ActualizarStock((a, sala, 1, 99)));
        // Success events are counted from here on, so the earlier refusals are not included.
        var exitos = Contar("StockModificacionOAltaExitoso");
        // A valid batch: 4 - 3 = 1 of VT-1 and 1 - 1 = 0 of VT-2.
        ActualizarStock((a, sala, 3, 5), (b, sala, 1, 5));
        // A negative sale line adds back: 1 + 2 = 3.
        ActualizarStock((a, sala, -2, 5));
        // Two successes, one for each accepted call.
        Assert.Equal((2, 3, 0), (exitos(), Cantidad(a, sala), Cantidad(b, sala)));
        Ejecutar($"pulsar ApiController.ObtenerStockPorProductoYSucursal {a} 1");
        // The newest history entry records -2, taking the stock from 1 to 3.
        Assert.Equal((-2, 1, 3), (Datos.stockProductoConsultado[0].CantidadModificada, Datos.stockProductoConsultado[0].CantidadAnterior, Datos.stockProductoConsultado[0].Cantidad));
    }

    [Fact]
    public void NoSeAgregaCeroNiSeAjustaBajoCero()
    {
        IniciarSesion();
        Producto("CE-1", "Tapa de radiador");
        Ubicacion("Bodega Cero");
        // An add of 0 is refused.
        Assert.Contains("Modal: La cantidad a agregar debe ser mayor que 0.", Agregar("CE-1", "Bodega Cero", 0));
        Agregar("CE-1", "Bodega Cero", 3);
        Ejecutar("abrir StockHandler");
        // Opens the adjust form from the row, with the stock list already open.
        Ejecutar("pulsar " + Fila("CE-1", "BODEGA CERO") + ".ModificarStock");
        // A new quantity of -1 is refused, and the message gives the 3 available.
        Assert.Contains("Modal: El stock de CE-1 en BODEGA CERO no puede quedar en -1: hay 3.", Ejecutar("escribir VistaStock.ModificarStock_field -1",
            "escribir VistaStock.ComentarioModificar_field Error de conteo", "pulsar VistaStock.ModificarStock"));
        // The quantity stays 3.
        Assert.Equal("3", Texto(Fila("CE-1", "BODEGA CERO") + ".Cantidad"));
    }

    [Fact]
    public void UnNombreDeUbicacionNoSeRepiteEnSuSucursal()
    {
        IniciarSesion();
        Sucursal("Sucursal Nombres");
        Ubicacion("Repisa");
        // The same name is allowed in a different branch.
        Ubicacion("Repisa", "SUCURSAL NOMBRES");
        // This count relies on no other test creating "Repisa".
        Assert.Equal(2, Datos.ubicaciones.Count(u => u.NombreUbicacion == "REPISA"));
        // Asks for the locations of the second branch only.
        Ejecutar("pulsar ApiController.TraerUbicacionesPorSucursal " + Datos.sucursales.Single(s => s.Nombre == "SUCURSAL NOMBRES").id);
        // Only that branch's REPISA comes back.
        Assert.Equal(new[] { "REPISA" }, Datos.ubicacionStockConsultado.Select(u => u.NombreUbicacion));
        Ubicacion("Vitrina");
        // Renaming "Vitrina" to "repisa" clashes, once upper-cased, with the REPISA already in
        // Casa Matriz.
        Assert.Contains("Modal: Ya existe la ubicación REPISA en la sucursal.", Ejecutar(new[] { "abrir VistaUbicacionStock", "pulsar VistaUbicacionStock.FormularioModificarUbicacion" }
            .Concat(Elegir("VistaUbicacionStock.ModUbicacion_SucursalDropdown", "Casa Matriz")).Concat(Elegir("VistaUbicacionStock.ModUbicacionesDropdown", "Vitrina"))
            .Concat(new[] { "escribir VistaUbicacionStock.ModNombreUbicacion_field repisa", "pulsar VistaUbicacionStock.ModificarUbicacionStock" }).ToArray()));
        // The refused rename leaves VITRINA in place.
        Assert.Contains(Datos.ubicaciones, u => u.NombreUbicacion == "VITRINA");
    }
}
