/*
 * Drives the discount screens end to end through the shared test harness: each test signs in,
 * sends "abrir", "pulsar", "escribir", "elegir" and "cerrar" commands through Ejecutar, and
 * asserts on the text it returns, on view text read with Ver, or on the lists held by DataManager.
 * DescuentosTests builds products and services through their own forms, then creates, edits,
 * lists, deactivates and filters product, service and branch discounts, some of them through
 * ApiController with raw JSON. DescuentosEnVentaTests builds one priced product, one service and
 * two branch discounts a single time per run, then checks how row, branch and fixed-value
 * discounts change the totals of a sale. Several tests reach views left open by earlier steps, so
 * the order of commands inside a test matters.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The tests of a class share one server: each works with names and codes of its own.
public class DescuentosTests : Prueba
{
    /// <summary>
    /// Formats a date as yyyy-MM-dd, offset by a number of days from today; for example -1 is
    /// yesterday. It fills the FechaInicio and FechaTermino fields of the JSON sent to
    /// ApiController.
    /// </summary>
    static string Dia(int dias) => DateTime.Today.AddDays(dias).ToString("yyyy-MM-dd");

    string Texto(string ruta) => Ver<TMP_Text>(ruta).text;

    /// <summary>
    /// Types the text into the dropdown's search field, then presses the first entry it offers. The
    /// text must pick out a single option, or another option may be chosen.
    /// </summary>
    string Elegir(string lista, string texto) => Ejecutar("escribir " + lista + " " + texto, "pulsar " + lista + ".content[0]");

    /// <summary>The path of the row of a list that shows this text.</summary>
    string Fila(string lista, string texto)
    {
        // Child 0 is skipped because the list's first child is not a data row; the returned path
        // indexes the row the same way the view paths do, for example "X.ColumnTransform[2]".
        var t = Ver<Transform>(lista);
        for (var i = 1; i < t.childCount; i++)
            if (t.GetChild(i).GetComponentsInChildren<TMP_Text>().Any(x => x.text == texto)) return lista + "[" + i + "]";
        // Throwing here makes a test fail clearly when the expected row was never created, rather
        // than pressing a wrong path.
        throw new Exception("No hay fila con " + texto);
    }

    /// <summary>
    /// Reads the named cell of every row after the first child, in display order. A row without
    /// that child makes Find return null and the call throw.
    /// </summary>
    string[] Columna(string lista, string columna) =>
        Ver<Transform>(lista).Cast<Transform>().Skip(1).Select(f => f.Find(columna).GetComponent<TMP_Text>().text).ToArray();

    /// <summary>A product made through its form, then opened from its row as the user does; returns its id.</summary>
    int Producto(string codigo, string descripcion)
    {
        // The product is searched by its code and opened from row 1 of the filtered list, so the
        // code must be unique on the server. This is also why each test uses its own code (DP-1,
        // DL-1 and so on).
        Ejecutar("abrir ProductosHandler", "abrir VistaProducto", "pulsar VistaProducto.FormularioAltaProducto", "escribir VistaProducto.CodigoInterno_field " + codigo,
            "escribir VistaProducto.DescripccionProducto_field " + descripcion, "pulsar VistaProducto.AltaProduto", "cerrar VistaProducto",
            "escribir ProductosHandler.searchCodigo " + codigo, "pulsar ProductosHandler.AplicarFiltros", "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto", "cerrar VistaProducto");
        // Single throws if the code matches no product or more than one, so a duplicate code from
        // another test stops this test here.
        return DataManager.Instance.productos.Single(p => p.CodigoInterno == codigo).Id;
    }

    /// <summary>A service of the branch at 20000, made through its form, then opened from its row with its discounts.</summary>
    void Servicio(string nombre)
    {
        // The category is named "Tipo " plus the service name so each service gets a category of
        // its own, which the dropdown search can pick without matching another one.
        Ejecutar("abrir VistaCategoriaServicios", "escribir VistaCategoriaServicios.NombreCategoriaNueva_field Tipo " + nombre, "pulsar VistaCategoriaServicios.AgregarCatServicio",
            "cerrar VistaCategoriaServicios", "abrir ServiciosHandler", "abrir VistaServicio", "pulsar VistaServicio.FormularioAltaServicio",
            "escribir VistaServicio.NombreServicio_field " + nombre, "escribir VistaServicio.DescripcionServicio_field " + nombre + " completo",
            "escribir VistaServicio.PrecioNeto_field 20000", "escribir VistaServicio.HH_field 60", "escribir VistaServicio.BonificacionPorcentaje_field 0");
        // The category has to be chosen before AltaServicio is pressed, because the other fields
        // are already filled at that point.
        Elegir("VistaServicio.CategoriaDropdown", "Tipo " + nombre);
        Ejecutar("pulsar VistaServicio.AltaServicio", "cerrar VistaServicio");
        // Rows show names in upper case, so the row is looked up with ToUpper. VistaServicio is
        // left open on this service, and its discount list is what later steps read.
        Ejecutar("pulsar " + Fila("ServiciosHandler.ColumnTransform", nombre.ToUpper()) + ".ModificarServicio");
    }

    /// <summary>Fills the product or service discount form, previews the percentage and sends it.</summary>
    string Descuento(string nombre, string porcentaje, string calcular, string enviar) => Ejecutar("escribir VistaDescuento.DescripccionDescuento_field " + nombre,
        "escribir VistaDescuento.Procentaje_field " + porcentaje, "pulsar VistaDescuento." + calcular, "pulsar VistaDescuento." + enviar);

    /// <summary>
    /// Opens the branch discount view and its form on every call, so each attempt starts with an
    /// empty form. Returns the harness output so the caller can check the modal text.
    /// </summary>
    string DescuentoSucursal(string nombre, string porcentaje) => Ejecutar("abrir VistaDescuentoSucursal", "pulsar VistaDescuentoSucursal.FormularioAltaDescuentoSucursal",
        "escribir VistaDescuentoSucursal.DescripccionDescuento_field " + nombre, "escribir VistaDescuentoSucursal.Procentaje_field " + porcentaje,
        "pulsar VistaDescuentoSucursal.AltaDescuentoSucursal");

    /// <summary>
    /// Walks the whole life of a service discount, then of a product discount, including the
    /// rejections for a missing or out-of-range percentage.
    /// </summary>
    [Fact]
    public void CrearModificarYDarDeBajaDescuentosDeUnServicioYDeUnProducto()
    {
        IniciarSesion();
        Servicio("Cambio de pastillas");
        // A new service starts with no discounts, so its list shows a count of zero.
        Assert.Equal("0 Descuentos encontrados.", Texto("VistaServicio.descuentoOutText"));
        // The first AltaDescuentoServicio press comes before any field is filled. Only the name is
        // typed after it, so the next press still has no calculated percentage.
        Ejecutar("abrir VistaDescuento", "pulsar VistaDescuento.FormularioAltaDescuentoServicio", "pulsar VistaDescuento.AltaDescuentoServicio", "escribir VistaDescuento.DescripccionDescuento_field Invierno");
        Assert.Contains("Modal: Debe calcular un porcetaje de descuento mayor a 0.", Ejecutar("pulsar VistaDescuento.AltaDescuentoServicio"));
        // The percentage has to be calculated before sending. Tracing it: the price is 20000, 15%
        // of it is 3000, and the price with the discount is 17000.
        Ejecutar("escribir VistaDescuento.Procentaje_field 15", "pulsar VistaDescuento.CalcularDescuentoServicio");
        Assert.Equal(("20000", "3000", "17000"), (Texto("VistaDescuento.PrecioActual_text"), Texto("VistaDescuento.Descuento_text"), Texto("VistaDescuento.ValorConDescuento_text")));
        Assert.Contains("Modal: Descuento del servicio creado exitosamente.", Ejecutar("pulsar VistaDescuento.AltaDescuentoServicio"));
        // A successful send hides VistaDescuento, so the next row can be pressed on VistaServicio.
        Assert.False(Ver<GameObject>("VistaDescuento").activeSelf);
        // Row 1 is the first data row, because child 0 is skipped as in Fila. Names are stored in
        // upper case.
        Assert.Equal(("INVIERNO", "15%", "17000"), (Texto("VistaServicio.descuentoContent[1].Descuento"), Texto("VistaServicio.descuentoContent[1].Procentaje"),
            Texto("VistaServicio.descuentoContent[1].ValorConDescuento")));

        Ejecutar("pulsar VistaServicio.descuentoContent[1].Modificar");
        // Modificar loads the stored name into the form, in upper case, before any edit.
        Assert.Equal("INVIERNO", Ver<TMP_InputField>("VistaDescuento.DescripccionDescuento_field.Contenido").text);
        Assert.Contains("Modal: Descuento modificado exitosamente.", Descuento("Invierno fuerte", "20", "CalcularDescuentoServicio", "ModificarDescuentoServicio"));
        // At 20%, 20000 less 4000 gives 16000.
        Assert.Equal(("INVIERNO FUERTE", "20%", "16000"), (Texto("VistaServicio.descuentoContent[1].Descuento"), Texto("VistaServicio.descuentoContent[1].Procentaje"),
            Texto("VistaServicio.descuentoContent[1].ValorConDescuento")));
        // Quitar deactivates the discount, and the service's list counts zero again.
        Assert.Contains("Modal: Descuento dado de baja exitosamente.", Ejecutar("pulsar VistaServicio.descuentoContent[1].Quitar"));
        Assert.Equal("0 Descuentos encontrados.", Texto("VistaServicio.descuentoOutText"));

        var producto = Producto("DP-1", "Filtro de aceite");
        // VistaServicio is closed first. The product form then takes the product that Producto
        // opened last, whose code and description it shows.
        Ejecutar("cerrar VistaServicio", "abrir VistaDescuento", "pulsar VistaDescuento.FormularioAltaDescuentoProducto");
        Assert.Equal(("DP-1", "FILTRO DE ACEITE"), (Texto("VistaDescuento.CodInterno_text"), Texto("VistaDescuento.Descripcion_text")));
        Assert.Contains("Modal: Descuento del producto creado exitosamente.", Descuento("Liquidacion", "10", "CalcularDescuentoProducto", "AltaDescuentoProducto"));
        // SolicitarDescuentos takes the product id and loads that product's discounts into
        // DescuentoNegocioHandler.
        Ejecutar("abrir DescuentoNegocioHandler", "pulsar DescuentoNegocioHandler.SolicitarDescuentos " + producto, "pulsar DescuentoNegocioHandler.descuentoContent[1].Modificar");
        // Opened from a row, the form switches its title to edit mode and shows the stored 10.
        Assert.Equal(("Modificar Descuento", "10"), (Texto("VistaDescuento.TituloText"), Ver<TMP_InputField>("VistaDescuento.Procentaje_field.Contenido").text));
        Assert.Contains("Modal: Descuento modificado exitosamente.", Descuento("Liquidacion total", "12", "CalcularDescuentoProducto", "ModificarDescuentoProducto"));
        // The list is asked for again after the edit, so the row shows the stored values and not
        // stale ones.
        Ejecutar("pulsar DescuentoNegocioHandler.SolicitarDescuentos " + producto);
        Assert.Equal(("LIQUIDACION TOTAL", "12%"), (Texto("DescuentoNegocioHandler.descuentoContent[1].Descuento"), Texto("DescuentoNegocioHandler.descuentoContent[1].Procentaje")));
        // A percentage of 150 gets the same message as a missing one, and nothing is changed.
        Assert.Contains("Modal: Debe calcular un porcetaje de descuento mayor a 0.", Ejecutar("pulsar DescuentoNegocioHandler.descuentoContent[1].Modificar",
            "escribir VistaDescuento.Procentaje_field 150", "pulsar VistaDescuento.CalcularDescuentoProducto", "pulsar VistaDescuento.ModificarDescuentoProducto"));
        // A new service discount with a name but no calculated percentage is refused with the same
        // message.
        Assert.Contains("Modal: Debe calcular un porcetaje de descuento mayor a 0.", Ejecutar("abrir VistaDescuento", "pulsar VistaDescuento.FormularioAltaDescuentoServicio",
            "escribir VistaDescuento.DescripccionDescuento_field Verano", "pulsar VistaDescuento.AltaDescuentoServicio"));
    }

    /// <summary>
    /// Adds eleven discounts to one product, then reads them from the paged branch-wide list and
    /// from the product's own list.
    /// </summary>
    [Fact]
    public void ListarLosDescuentosDeLaSucursalPorPaginasYLosDeUnProducto()
    {
        IniciarSesion();
        var producto = Producto("DL-1", "Bujia de iridio");
        // Each discount is named "Lote i" with i percent, so the eleven are 1% to 11%. Every one
        // is created through a freshly opened form.
        for (var i = 1; i <= 11; i++)
        {
            Ejecutar("abrir VistaDescuento", "pulsar VistaDescuento.FormularioAltaDescuentoProducto");
            Descuento("Lote " + i, i.ToString(), "CalcularDescuentoProducto", "AltaDescuentoProducto");
        }
        Ejecutar("abrir DescuentosProductosHandler");
        // Eleven children are one non-data child plus ten rows. Other tests on the same server add
        // their own discounts, so the count of pages is read from the view rather than assumed.
        Assert.Equal(11, Ver<Transform>("DescuentosProductosHandler.ColumnTransform").childCount);
        var descripciones = Columna("DescuentosProductosHandler.ColumnTransform", "DescripccionProducto").ToList();
        // Starts at page 2 because page 1 was read before the loop. Each step checks the page
        // number shown, so a skipped page fails the test.
        for (var pagina = 2; pagina <= int.Parse(Texto("DescuentosProductosHandler.TotalPaginasText")); pagina++)
        {
            Ejecutar("pulsar DescuentosProductosHandler.botonPaginaSiguiente");
            Assert.Equal(pagina.ToString(), Texto("DescuentosProductosHandler.paginaActualText"));
            descripciones.AddRange(Columna("DescuentosProductosHandler.ColumnTransform", "DescripccionProducto"));
        }
        // Rows from other tests' products may appear on these pages, so only this product's
        // description is counted, and it must appear eleven times.
        Assert.Equal(11, descripciones.Count(d => d == "BUJIA DE IRIDIO"));

        Ejecutar("abrir DescuentoNegocioHandler", "pulsar DescuentoNegocioHandler.SolicitarDescuentos " + producto);
        // The product's own list holds all eleven on one page.
        Assert.Equal(("11", "1"), (Texto("DescuentoNegocioHandler.totalElementosText"), Texto("DescuentoNegocioHandler.TotalPaginasText")));
        // The rows keep the order of creation, LOTE 1 to LOTE 11.
        Assert.Equal(Enumerable.Range(1, 11).Select(i => "LOTE " + i), Columna("DescuentoNegocioHandler.descuentoContent", "Descuento"));
        Assert.False(Ver<GameObject>("DescuentoNegocioHandler.PanelCargaDescuentos").activeSelf);

        Servicio("Lavado de motor");
        Ejecutar("abrir VistaDescuento", "pulsar VistaDescuento.FormularioAltaDescuentoServicio");
        Descuento("Motor limpio", "25", "CalcularDescuentoServicio", "AltaDescuentoServicio");
        Ejecutar("cerrar ProductosHandler", "abrir ProductosHandler");
        // Reads DataManager after ProductosHandler is reopened. The stored service description
        // comes from Servicio's "completo" suffix, in upper case.
        var servicio = Assert.Single(DataManager.Instance.descuentosServicios, d => d.NombreServicio == "LAVADO DE MOTOR");
        Assert.Equal(("MOTOR LIMPIO", 25f, "LAVADO DE MOTOR COMPLETO"), (servicio.NombreDescuento, servicio.PorcentajeDescuento, servicio.DescripcionServicio));
    }

    /// <summary>
    /// Creates, edits and deactivates a branch discount, after checking both form rejections.
    /// </summary>
    [Fact]
    public void CrearModificarYDarDeBajaUnDescuentoDeLaSucursal()
    {
        IniciarSesion();
        Ejecutar("abrir DescuentosSucursalHandler");
        // With no name and a zero percentage, both errors come back in one modal, joined by a
        // comma.
        Assert.Contains("Modal: Debe escribir un nombre para el descuento,Debe ingresar un porcetaje de descuento mayor a 0.", DescuentoSucursal("", "0"));
        // With the name now given, only the percentage error remains.
        Assert.Contains("Modal: Debe ingresar un porcetaje de descuento mayor a 0.", DescuentoSucursal("Cliente frecuente", "0"));
        Assert.Contains("Modal: Descuento de sucursal creado exitosamente.", DescuentoSucursal("Cliente frecuente", "8"));
        Assert.False(Ver<GameObject>("VistaDescuentoSucursal").activeSelf);
        // The row is found by name because other tests add branch discounts to the same list, so
        // its index is not fixed.
        var fila = Fila("DescuentosSucursalHandler.ColumnTransform", "CLIENTE FRECUENTE");
        Assert.Equal(("8", "ACTIVO"), (Texto(fila + ".Porcentaje"), Texto(fila + ".Estado")));

        Ejecutar("pulsar " + fila + ".Editar");
        Assert.Equal(("Modificar Descuento", "8"), (Texto("VistaDescuentoSucursal.TituloText"), Ver<TMP_InputField>("VistaDescuentoSucursal.Procentaje_field.Contenido").text));
        // The edited percentage is shown in the same row, so the path found earlier is still
        // valid.
        Assert.Contains("Modal: Descuento modificado exitosamente.", Ejecutar("escribir VistaDescuentoSucursal.Procentaje_field 15", "pulsar VistaDescuentoSucursal.ModificarDescuentoSucusarl"));
        Assert.Equal("15", Texto(fila + ".Porcentaje"));
        // Choosing Baja in the edit form changes the discount and deactivates it in one step.
        Assert.Contains("Modal: Descuento modificado y dado de baja.", Ejecutar("pulsar " + fila + ".Editar", "elegir VistaDescuentoSucursal.AltaOBaja Baja",
            "pulsar VistaDescuentoSucursal.ModificarDescuentoSucusarl"));
        // A deactivated branch discount stays in the list, marked INACTIVO.
        Assert.Equal(("CLIENTE FRECUENTE", "INACTIVO"), (Texto(fila + ".NombreDescuento"), Texto(fila + ".Estado")));
    }

    /// <summary>
    /// Checks which product discounts apply on which days, and that an edit keeps the start date of
    /// a branch discount.
    /// </summary>
    [Fact]
    public void UnDescuentoRigeDesdeSuInicioHastaElDiaDeSuTermino()
    {
        IniciarSesion();
        var producto = Producto("DF-1", "Amortiguador");
        // Posts the JSON straight to ApiController so the dates can be set, which the form does
        // not allow. Every discount is 5% on branch 1.
        string Crear(string nombre, int inicio, int termino, bool sinTermino) => Ejecutar("pulsar ApiController.CrearDescuentoYRelacionarProducto {\"NombreDescuento\":\"" + nombre
            + "\",\"IdSucursal\":1,\"PorcentajeDescuento\":5,\"IdProducto\":" + producto + ",\"FechaInicio\":\"" + Dia(inicio) + "\",\"FechaTermino\":\"" + Dia(termino)
            + "\",\"SinTermino\":" + sinTermino.ToString().ToLower() + "}");
        // Tracing each case against today (day 0): FUTURO runs days 1 to 5, VENCIDO runs -10 to
        // -1, HASTA-HOY ends on day 0, and SIN-TERMINO has an end date in the past but SinTermino
        // set to true.
        Crear("FUTURO", 1, 5, false);
        Crear("VENCIDO", -10, -1, false);
        Crear("HASTA-HOY", -10, 0, false);
        Crear("SIN-TERMINO", -10, -1, true);
        // An end date before the start is refused.
        Assert.Contains("Modal: La fecha de término del descuento es anterior a la de inicio.", Crear("AL-REVES", 0, -1, false));
        Ejecutar("abrir DescuentoNegocioHandler", "pulsar DescuentoNegocioHandler.SolicitarDescuentos " + producto);
        // Only the discount whose end date is today and the one without an end remain. This shows
        // the end day still counts, while a future start or a past end takes a discount off the
        // list.
        Assert.Equal(new[] { "HASTA-HOY", "SIN-TERMINO" }, Columna("DescuentoNegocioHandler.descuentoContent", "Descuento"));

        // A branch discount that starts tomorrow is listed as inactive, and a change from its form keeps its start.
        Ejecutar("pulsar ApiController.CrearDescuentoSucursal {\"NombreDescuento\":\"TEMPORADA\",\"IdSucursal\":1,\"PorcentajeDescuento\":5,\"FechaInicio\":\"" + Dia(1) + "\",\"SinTermino\":true}",
            "abrir DescuentosSucursalHandler");
        // The row is looked up by name because this list also holds other tests' branch discounts.
        var fila = Fila("DescuentosSucursalHandler.ColumnTransform", "TEMPORADA");
        Assert.Equal("INACTIVO", Texto(fila + ".Estado"));
        // The form sends only the new percentage. The discount still shows INACTIVO afterwards, so
        // its start date of tomorrow was kept.
        Ejecutar("pulsar " + fila + ".Editar", "escribir VistaDescuentoSucursal.Procentaje_field 7", "pulsar VistaDescuentoSucursal.ModificarDescuentoSucusarl");
        Assert.Equal(("7", "INACTIVO"), (Texto(fila + ".Porcentaje"), Texto(fila + ".Estado")));
    }

    /// <summary>
    /// Deactivates a product discount, then checks that it leaves both lists and that a second
    /// deactivation, or an unknown id, is refused.
    /// </summary>
    [Fact]
    public void UnDescuentoDadoDeBajaSaleDeLasListasYNoSeDaDeBajaDosVeces()
    {
        IniciarSesion();
        var producto = Producto("DB-1", "Radiador");
        Ejecutar("abrir VistaDescuento", "pulsar VistaDescuento.FormularioAltaDescuentoProducto");
        Descuento("Radiador oferta", "30", "CalcularDescuentoProducto", "AltaDescuentoProducto");
        Ejecutar("abrir DescuentoNegocioHandler", "pulsar DescuentoNegocioHandler.SolicitarDescuentos " + producto);
        // Reads the id from the product's particular list, which SolicitarDescuentos has just
        // loaded with exactly one discount.
        var id = Assert.Single(DataManager.Instance.descuentosProductosParticular).IdDescuento;
        Assert.Contains("Modal: Descuento dado de baja exitosamente.", Ejecutar("pulsar DescuentoNegocioHandler.descuentoContent[1].Quitar"));
        // Both lists are loaded again after the removal, so the checks below see fresh data.
        Ejecutar("pulsar DescuentoNegocioHandler.SolicitarDescuentos " + producto, "abrir DescuentosProductosHandler");
        Assert.Equal("0 Descuentos encontrados.", Texto("DescuentoNegocioHandler.descuentoOutText"));
        Assert.DoesNotContain(DataManager.Instance.descuentosProductos, d => d.IdDescuento == id);
        // The discount still exists but is inactive, so the message differs from the one for an
        // unknown id.
        Assert.Contains("Modal: El descuento ya está dado de baja.", Ejecutar("pulsar ApiController.DarBajaDescuento " + id));
        Assert.Contains("Modal: El descuento no existe.", Ejecutar("pulsar ApiController.DarBajaDescuento 9999"));
        // An edit through CrearOModificarDescuento with an unknown Id is refused and does not
        // create a new discount.
        Assert.Contains("Modal: El descuento no existe.", Ejecutar(
            "pulsar ApiController.CrearOModificarDescuento {\"Id\":9999,\"NombreDescuento\":\"OTRO\",\"IdSucursal\":1,\"PorcentajeDescuento\":5,\"SinTermino\":true}"));
    }

    /// <summary>
    /// Creates discounts on a second branch and checks that each branch's lists show only its own.
    /// </summary>
    [Fact]
    public void CadaSucursalVeSoloSusDescuentos()
    {
        IniciarSesion();
        var producto = Producto("DS-1", "Alternador");
        Servicio("Revision electrica");
        // ServicioConsultado is the service that Servicio left open. Its id is read now, before
        // other calls may change it.
        var servicio = DataManager.Instance.ServicioConsultado.Id;
        // ActualizarSucursal creates the NORTE branch in plaza 1. ListarSucursales refreshes
        // DataManager.sucursales so its id can be read.
        Ejecutar("pulsar ApiController.ActualizarSucursal {\"Nombre\":\"NORTE\",\"IdPlaza\":1}", "pulsar ApiController.ListarSucursales");
        var norte = DataManager.Instance.sucursales.Single(s => s.Nombre == "NORTE").id;
        // Builds the JSON for any of the three create calls. The item argument adds the product or
        // service field, and stays empty for a branch discount.
        string Crear(string metodo, string nombre, int sucursal, string item = "") => Ejecutar("pulsar ApiController." + metodo + " {\"NombreDescuento\":\"" + nombre
            + "\",\"IdSucursal\":" + sucursal + ",\"PorcentajeDescuento\":5,\"SinTermino\":true" + item + "}");
        Crear("CrearDescuentoSucursal", "NORTE-SUCURSAL", norte);
        Crear("CrearDescuentoYRelacionarProducto", "NORTE-PRODUCTO", norte, ",\"IdProducto\":" + producto);
        // The service belongs to the branch at 1, so it cannot be related to NORTE.
        Assert.Contains("Modal: El servicio del descuento no existe en la sucursal.", Crear("CrearDescuentoYRelacionarServicio", "NORTE-SERVICIO", norte, ",\"IdServicio\":" + servicio));
        Crear("CrearDescuentoYRelacionarProducto", "CENTRO-PRODUCTO", 1, ",\"IdProducto\":" + producto);

        Ejecutar("cerrar VistaServicio", "abrir DescuentosSucursalHandler", "abrir DescuentosProductosHandler", "abrir DescuentoNegocioHandler",
            "pulsar DescuentoNegocioHandler.SolicitarDescuentos " + producto);
        // Seen from branch 1, the branch list holds neither NORTE's discount nor the product
        // discount.
        Assert.DoesNotContain(DataManager.Instance.descuentosSucursal, d => d.NombreDescuento == "NORTE-SUCURSAL" || d.NombreDescuento == "CENTRO-PRODUCTO");
        // Only branch 1's discount is loaded for the product, even though NORTE-PRODUCTO relates
        // to the same product.
        Assert.Equal(new[] { "CENTRO-PRODUCTO" }, DataManager.Instance.descuentosProductos.Where(d => d.IdProducto == producto).Select(d => d.NombreDescuento));
        Assert.Equal(new[] { "CENTRO-PRODUCTO" }, Columna("DescuentoNegocioHandler.descuentoContent", "Descuento"));

        // The lists are closed so that reopening them after the switch loads them for NORTE.
        Ejecutar("cerrar DescuentosSucursalHandler", "cerrar DescuentosProductosHandler", "abrir CambioDeSucursal");
        Elegir("CambioDeSucursal.PlazasDropdown", "Plaza Centro");
        Elegir("CambioDeSucursal.SucursalDropdown", "NORTE");
        Ejecutar("pulsar CambioDeSucursal.CambiarSucursal", "abrir DescuentosSucursalHandler", "abrir DescuentosProductosHandler",
            "pulsar DescuentoNegocioHandler.SolicitarDescuentos " + producto);
        // After the switch every list shows only NORTE's discounts. ALTERNADOR appears once, for
        // NORTE-PRODUCTO.
        Assert.Equal(new[] { "NORTE-SUCURSAL" }, Columna("DescuentosSucursalHandler.ColumnTransform", "NombreDescuento"));
        Assert.Equal(new[] { "ALTERNADOR" }, Columna("DescuentosProductosHandler.ColumnTransform", "DescripccionProducto"));
        Assert.Equal(new[] { "NORTE-PRODUCTO" }, Columna("DescuentoNegocioHandler.descuentoContent", "Descuento"));
    }

    /// <summary>
    /// Sends invalid create requests straight to ApiController and checks that each one is refused
    /// and nothing is stored.
    /// </summary>
    [Fact]
    public void SinNombrePorcentajeSucursalOProductoValidosNoSeCreaElDescuento()
    {
        IniciarSesion();
        // Adds IdSucursal 1 and SinTermino to whatever fields the call gives, so each case leaves
        // out or breaks just one rule.
        string Crear(string metodo, string campos) => Ejecutar("pulsar ApiController." + metodo + " {\"IdSucursal\":1,\"SinTermino\":true," + campos + "}");
        Assert.Contains("Modal: El descuento debe tener nombre.", Crear("CrearDescuentoSucursal", "\"PorcentajeDescuento\":5"));
        // 100 is outside the allowed range, because the percentage has to be above 0 and below
        // 100.
        Assert.Contains("Modal: El porcentaje de descuento debe ser mayor que 0 y menor que 100.", Crear("CrearDescuentoSucursal", "\"NombreDescuento\":\"TODO\",\"PorcentajeDescuento\":100"));
        // Sent in full here, since it needs an IdSucursal that differs from the one Crear fixes.
        Assert.Contains("Modal: La sucursal del descuento no existe.", Ejecutar("pulsar ApiController.CrearDescuentoSucursal {\"NombreDescuento\":\"LEJOS\",\"IdSucursal\":99,\"PorcentajeDescuento\":5}"));
        Assert.Contains("Modal: El producto del descuento no existe.", Crear("CrearDescuentoYRelacionarProducto", "\"NombreDescuento\":\"NADA\",\"PorcentajeDescuento\":5,\"IdProducto\":9999"));
        Ejecutar("abrir DescuentosSucursalHandler");
        // The list is reloaded first. None of the rejected names, the empty one included, may
        // appear in it.
        Assert.DoesNotContain(DataManager.Instance.descuentosSucursal, d => new[] { "", "TODO", "LEJOS", "NADA" }.Contains(d.NombreDescuento));
    }
}

// Discounts in a sale, on a server of their own: product 1 and service 1 share their code, as the cart's rows do.
public class DescuentosEnVentaTests : Prueba
{
    /// <summary>
    /// Static, so the setup runs once per test run. Later tests in the class reuse the data, which
    /// depends on the class sharing one server.
    /// </summary>
    static bool preparado;

    string Texto(string ruta) => Ver<TMP_Text>(ruta).text;

    (string, string, string) Totales() => (Texto("PosHandler.TotalText"), Texto("PosHandler.TotalDescuentosText"), Texto("PosHandler.NetoText"));

    /// <summary>
    /// Returns the commands instead of running them, so they can be joined into a longer single
    /// Ejecutar call.
    /// </summary>
    static string[] Elegir(string lista, string texto) => new[] { "escribir " + lista + " " + texto, "pulsar " + lista + ".content[0]" };

    /// <summary>
    /// The three steps of the admin approval modal. The password is a parameter so a wrong one can
    /// be tried.
    /// </summary>
    static string[] Admin(string clave) => new[] { "escribir ModalAdmin.Rut_field 12345678-5", "escribir ModalAdmin.Password_field " + clave, "pulsar ModalAdmin.Login" };

    /// <summary>Signs in; the first time, makes through their forms a product with stock, priced 23800, with a 15% discount,
    /// a service at 20000 with a 10% discount, and the branch's discounts of 5% and 10%.</summary>
    void Preparar()
    {
        IniciarSesion();
        // Every test signs in, but only the first one builds the data. The flag is set before the
        // commands run, so a failure partway through is not retried.
        if (preparado) return;
        preparado = true;
        // The storage location is made before the stock that uses it. AltaNegocio prices product 1
        // at 23800 before its discount is created, so the preview has a price to work from. The
        // service's row is opened from ColumnTransform[1], which relies on this server holding
        // only this service.
        Ejecutar(new[] { "abrir VistaUbicacionStock", "pulsar VistaUbicacionStock.FormularioAgregarUbicacion", "escribir VistaUbicacionStock.NombreUbicacion_field Bodega" }
            .Concat(Elegir("VistaUbicacionStock.PlazasDropdown", "Centro")).Concat(Elegir("VistaUbicacionStock.SucursalDropdown", "Casa"))
            .Concat(new[] { "pulsar VistaUbicacionStock.AltaUbicacionStock", "cerrar VistaUbicacionStock", "abrir ProductosHandler", "abrir VistaProducto",
                "pulsar VistaProducto.FormularioAltaProducto", "escribir VistaProducto.CodigoInterno_field PF-1", "escribir VistaProducto.DescripccionProducto_field Pastillas",
                "pulsar VistaProducto.AltaProduto", "cerrar VistaProducto", "escribir ProductosHandler.searchCodigo PF-1", "pulsar ProductosHandler.AplicarFiltros",
                "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto", "cerrar VistaProducto", "abrir VistaStock", "pulsar VistaStock.FormularioAgregarStock" })
            .Concat(Elegir("VistaStock.SucursalDropdown", "Casa")).Concat(Elegir("VistaStock.UbicacionesDropdown", "Bodega"))
            .Concat(new[] { "escribir VistaStock.AgregarStock_field 8", "escribir VistaStock.AgregarStockCritico_field 1", "escribir VistaStock.ComentarioAgregar_field Ingreso",
                "pulsar VistaStock.AgregarStock", "cerrar VistaStock", "pulsar ApiController.AltaNegocio {\"IdProducto\":1,\"IdSucursal\":1,\"PrecioFinal\":23800}",
                "abrir VistaDescuento", "pulsar VistaDescuento.FormularioAltaDescuentoProducto", "escribir VistaDescuento.DescripccionDescuento_field Promo frenos",
                "escribir VistaDescuento.Procentaje_field 15", "pulsar VistaDescuento.CalcularDescuentoProducto", "pulsar VistaDescuento.AltaDescuentoProducto",
                "cerrar ProductosHandler", "abrir VistaCategoriaServicios", "escribir VistaCategoriaServicios.NombreCategoriaNueva_field Frenos",
                "pulsar VistaCategoriaServicios.AgregarCatServicio", "cerrar VistaCategoriaServicios", "abrir ServiciosHandler", "abrir VistaServicio",
                "pulsar VistaServicio.FormularioAltaServicio", "escribir VistaServicio.NombreServicio_field Cambio de pastillas", "escribir VistaServicio.DescripcionServicio_field Cambio",
                "escribir VistaServicio.PrecioNeto_field 20000", "escribir VistaServicio.HH_field 45" })
            .Concat(Elegir("VistaServicio.CategoriaDropdown", "Frenos")).Concat(new[] { "pulsar VistaServicio.AltaServicio", "cerrar VistaServicio",
                "pulsar ServiciosHandler.ColumnTransform[1].ModificarServicio", "abrir VistaDescuento", "pulsar VistaDescuento.FormularioAltaDescuentoServicio",
                "escribir VistaDescuento.DescripccionDescuento_field Mano de obra", "escribir VistaDescuento.Procentaje_field 10", "pulsar VistaDescuento.CalcularDescuentoServicio",
                "pulsar VistaDescuento.AltaDescuentoServicio", "cerrar VistaServicio", "cerrar ServiciosHandler", "abrir DescuentosSucursalHandler" }).ToArray());
        // Created in this order, so the 5% discount is row 1 of AplicarDescuentoSucursal and the
        // 10% discount is row 2.
        foreach (var (nombre, porcentaje) in new[] { ("Cliente frecuente", 5), ("Flota", 10) })
            Ejecutar("abrir VistaDescuentoSucursal", "pulsar VistaDescuentoSucursal.FormularioAltaDescuentoSucursal", "escribir VistaDescuentoSucursal.DescripccionDescuento_field " + nombre,
                "escribir VistaDescuentoSucursal.Procentaje_field " + porcentaje, "pulsar VistaDescuentoSucursal.AltaDescuentoSucursal");
        // Every test starts a sale from here, with these views closed.
        Ejecutar("cerrar DescuentosSucursalHandler");
    }

    /// <summary>A sale of two units of the product and the service: 67.600.</summary>
    void Carro() => Ejecutar("abrir PosHandler", "abrir POSProductosHandler", "abrir POSServiciosHandler", "escribir POSProductosHandler.searchCodigo PF-1",
        "pulsar POSProductosHandler.ProductosTransform[1].AgregarProducto", "pulsar POSProductosHandler.ProductosTransform[1].AgregarProducto",
        "escribir POSServiciosHandler.searchInputField cambio", "pulsar POSServiciosHandler.ServiciosTransform[1].AgregarServicio");

    /// <summary>
    /// Applies and removes the product row's discount, then the service row's, and checks the row
    /// values and the sale totals each time.
    /// </summary>
    [Fact]
    public void EnUnaVentaSeAplicaYSeQuitaElDescuentoDeUnaFila()
    {
        Preparar();
        Carro();
        // Row 1 of the cart is the product, with two units. Row 2 is the service.
        Ejecutar("pulsar PosHandler.ItemsTransform[1].BuscarDescuentos");
        // The preview is per unit: 23800 less 15% gives 20230.
        Assert.Equal(("PF-1", "PROMO FRENOS", "15%", "20230"), (Texto("VistaListaDescuentos.CodInterno_text"), Texto("VistaListaDescuentos.descuentoContent[1].Descuento"),
            Texto("VistaListaDescuentos.descuentoContent[1].Procentaje"), Texto("VistaListaDescuentos.descuentoContent[1].ValorConDescuento")));
        Ejecutar("pulsar VistaListaDescuentos.descuentoContent[1].Aplicar");
        // Tracing the product row: 15% of 23800 is 3570 per unit and 7140 for two, which leaves
        // 47600 - 7140 = 40460. The service row is untouched.
        Assert.Equal(("3.570", "7.140", "40.460", "0"), (Texto("PosHandler.ItemsTransform[1].Descuento"), Texto("PosHandler.ItemsTransform[1].DescuentoTotal"),
            Texto("PosHandler.ItemsTransform[1].Valor"), Texto("PosHandler.ItemsTransform[2].Descuento")));
        // Tracing the totals: 67600 - 7140 = 60460, and the neto is 60460 / 1.19 = 50806.7,
        // rounded to 50.807.
        Assert.Equal(("60.460", "7.140", "50.807"), Totales());
        // Exempt, the row's discount is not taken off the neto a second time.
        Ejecutar("elegir PosHandler.TipoAfecto Exento");
        // Exempt, the total equals the neto of 50.807, while the discount total is still shown.
        Assert.Equal(("50.807", "7.140", "50.807"), Totales());
        // Going back to Afecto before removing the discount puts the totals back on the taxed
        // basis. 67600 / 1.19 gives 56.807.
        Ejecutar("elegir PosHandler.TipoAfecto Afecto", "pulsar VistaListaDescuentos.SolicitarQuitarDescuento");
        Assert.Equal(("0", "47.600"), (Texto("PosHandler.ItemsTransform[1].Descuento"), Texto("PosHandler.ItemsTransform[1].Valor")));
        Assert.Equal(("67.600", "0", "56.807"), Totales());

        // 10% of the service's 20000 is 2000, so the total is 67600 - 2000 = 65600. The product
        // row stays at 0.
        Ejecutar("cerrar VistaListaDescuentos", "pulsar PosHandler.ItemsTransform[2].BuscarDescuentos", "pulsar VistaListaDescuentos.descuentoContent[1].Aplicar");
        Assert.Equal(("0", "2.000", "65.600"), (Texto("PosHandler.ItemsTransform[1].Descuento"), Texto("PosHandler.ItemsTransform[2].Descuento"), Texto("PosHandler.TotalText")));
        Ejecutar("pulsar VistaListaDescuentos.SolicitarQuitarDescuento");
        Assert.Equal(("67.600", "0"), (Texto("PosHandler.TotalText"), Texto("PosHandler.ItemsTransform[2].Descuento")));
    }

    /// <summary>
    /// Applies a branch percentage and a fixed value, both approved by the admin, then swaps the
    /// percentage and removes everything.
    /// </summary>
    [Fact]
    public void EnUnaVentaSeAplicanConAprobacionUnDescuentoDeLaSucursalYUnoEnValorYSeQuitan()
    {
        Preparar();
        Carro();
        // A 12.5% discount shows that fractional percentages work. It is created only in this
        // test, so it lands in row 3.
        Ejecutar("pulsar ApiController.CrearDescuentoSucursal {\"NombreDescuento\":\"MEDIO\",\"IdSucursal\":1,\"PorcentajeDescuento\":12.5,\"SinTermino\":true}");
        Ejecutar("abrir AplicarDescuentoSucursal");
        // 12.5% off 67600 is 8450, which leaves 59150.
        Assert.Equal(("MEDIO", "59.150"), (Texto("AplicarDescuentoSucursal.ColumnTransform[3].NombreDescuento"), Texto("AplicarDescuentoSucursal.ColumnTransform[3].PrecioConDescuento")));
        Assert.Equal(("FLOTA", "10", "60.840"), (Texto("AplicarDescuentoSucursal.ColumnTransform[2].NombreDescuento"), Texto("AplicarDescuentoSucursal.ColumnTransform[2].Porcentaje"),
            Texto("AplicarDescuentoSucursal.ColumnTransform[2].PrecioConDescuento")));
        // Ten percent needs approval, so the admin modal opens and nothing is applied until the
        // login succeeds.
        Ejecutar("pulsar AplicarDescuentoSucursal.ColumnTransform[2].AplicarDescuento");
        Assert.True(Ver<GameObject>("ModalAdmin").activeSelf);
        Assert.Contains("Modal: Autorización exitosa: El usuario tiene permisos.", Ejecutar(Admin("ADMIN123")));
        Assert.False(Ver<GameObject>("ModalAdmin").activeSelf);
        // The branch percentage is spread over the rows: 10% of 23800 is 2380 on the product row,
        // and 2000 on the service.
        Assert.Equal(("2.380", "2.000"), (Texto("PosHandler.ItemsTransform[1].Descuento"), Texto("PosHandler.ItemsTransform[2].Descuento")));
        // Tracing it: the discounts are 2 × 2380 + 2000 = 6760, so the total is 60840, and 60840 /
        // 1.19 gives 51.126.
        Assert.Equal(("60.840", "6.760", "51.126"), Totales());

        // The value is written with a dot as the thousands separator, as the totals show it.
        // Approval then takes 5000 off the total: 60840 - 5000 = 55840, with 11760 in discounts.
        Ejecutar(new[] { "escribir AplicarDescuentoSucursal.DescuentoValor 5.000", "pulsar AplicarDescuentoSucursal.ValidadDescuentoValorManual" }.Concat(Admin("ADMIN123")).ToArray());
        Assert.Equal(("55.840", "11.760", "5.000"), (Texto("PosHandler.TotalText"), Texto("PosHandler.TotalDescuentosText"), Texto("PosHandler.DescuentoAdicionalText")));
        // Another percentage takes the place of the first, and the value stays.
        Ejecutar("pulsar AplicarDescuentoSucursal.ColumnTransform[1].AplicarDescuento");
        // The 5% row needs no approval. 67600 × 0.95 = 64220, less the kept 5000, gives 59220.
        Assert.Equal(("59.220", "5.000"), (Texto("PosHandler.TotalText"), Texto("PosHandler.DescuentoAdicionalText")));
        // QuitarDescuento removes both the percentage and the value, and all three totals return
        // to their values without a discount.
        Assert.Contains("Modal: Descuentos Removidos.", Ejecutar("pulsar AplicarDescuentoSucursal.QuitarDescuento"));
        Assert.Equal(("67.600", "0", "56.807"), Totales());
    }

    /// <summary>
    /// Checks that 5% is applied at once, that 10% and any fixed value wait for a correct admin
    /// login, and that text which is not a number is refused.
    /// </summary>
    [Fact]
    public void SoloDesdeElDiezPorCientoYParaUnValorSeEsperaAlAdministrador()
    {
        Preparar();
        Carro();
        Ejecutar("abrir AplicarDescuentoSucursal", "pulsar AplicarDescuentoSucursal.ColumnTransform[1].AplicarDescuento");
        Assert.False(Ver<GameObject>("ModalAdmin").activeSelf);
        // 5% off 67600 leaves 64220, with no modal shown.
        Assert.Equal("64.220", Texto("PosHandler.TotalText"));

        Ejecutar("pulsar AplicarDescuentoSucursal.ColumnTransform[2].AplicarDescuento");
        // A wrong password keeps the modal open and leaves the 5% total in place.
        Assert.Contains("RUT o contraseña incorrectos.", Ejecutar(Admin("MALA")));
        Assert.Equal(("64.220", true), (Texto("PosHandler.TotalText"), Ver<GameObject>("ModalAdmin").activeSelf));
        // The modal is closed by hand. "cinco mil" is text that is not a number, so it is refused
        // before any approval is asked.
        Ejecutar("cerrar ModalAdmin", "escribir AplicarDescuentoSucursal.DescuentoValor cinco mil");
        Assert.Contains("Modal: El valor ingresado no es un número válido.", Ejecutar("pulsar AplicarDescuentoSucursal.ValidadDescuentoValorManual"));
        Assert.False(Ver<GameObject>("ModalAdmin").activeSelf);

        // A value's approval applies the value alone, and a new value takes the place of the last.
        foreach (var valor in new[] { "5.000", "2.000" })
            Ejecutar(new[] { "escribir AplicarDescuentoSucursal.DescuentoValor " + valor, "pulsar AplicarDescuentoSucursal.ValidadDescuentoValorManual" }.Concat(Admin("ADMIN123")).ToArray());
        // The refused 10% never took effect, so the 5% stays: 2 × 1190 + 1000 = 3380. The later
        // value of 2000 replaced the 5000, which gives 5380 in discounts and 67600 - 5380 = 62220.
        Assert.Equal(("62.220", "5.380"), (Texto("PosHandler.TotalText"), Texto("PosHandler.TotalDescuentosText")));
    }

    /// <summary>
    /// Stacks a row discount and a branch discount, removes the branch one and then the row one,
    /// and checks what remains after each.
    /// </summary>
    [Fact]
    public void QuitarElDescuentoDeLaSucursalDejaElDeLaFilaYQuitarAmbosDevuelveLosTotales()
    {
        Preparar();
        Carro();
        Ejecutar("pulsar PosHandler.ItemsTransform[1].BuscarDescuentos", "pulsar VistaListaDescuentos.descuentoContent[1].Aplicar", "cerrar VistaListaDescuentos",
            "abrir AplicarDescuentoSucursal", "pulsar AplicarDescuentoSucursal.ColumnTransform[1].AplicarDescuento");
        // Both discounts are taken from the full unit price: 3570 + 1190 = 4760 per unit on the
        // product, and 1000 on the service. That gives 67600 - 9520 - 1000 = 57080.
        Assert.Equal(("4.760", "1.000", "57.080"), (Texto("PosHandler.ItemsTransform[1].Descuento"), Texto("PosHandler.ItemsTransform[2].Descuento"), Texto("PosHandler.TotalText")));
        Ejecutar("pulsar AplicarDescuentoSucursal.QuitarDescuento");
        // Only the product row's 15% is left, so the totals match the row-discount case: 60460.
        Assert.Equal(("3.570", "0", "60.460"), (Texto("PosHandler.ItemsTransform[1].Descuento"), Texto("PosHandler.ItemsTransform[2].Descuento"), Texto("PosHandler.TotalText")));
        Ejecutar("pulsar PosHandler.ItemsTransform[1].BuscarDescuentos", "pulsar VistaListaDescuentos.SolicitarQuitarDescuento");
        // With the row discount removed as well, every total returns to its undiscounted value.
        Assert.Equal(("67.600", "0", "56.807"), Totales());
    }
}
