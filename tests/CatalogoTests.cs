/*
 * Drives the catalogue screens (brands, origins, categories, measures, products, providers,
 * service types and services) through command strings passed to Ejecutar, and checks the text it
 * returns, the on-screen values read with Ver, and the lists in DataManager.Instance. Setup
 * helpers build data through the same forms a user would use. Clasificar creates a classification,
 * and Producto lays out one template row. Spreadsheet tests follow a fixed chain: Llenar downloads
 * a template through a file dialog answered by ConRuta and writes rows into it with ClosedXML,
 * ExcelFileLoader then loads that file, and Leer reads downloaded workbooks back with
 * ExcelDataReader. Most tests call IniciarSesion before any command.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using ExcelDataReader;
using TMPro;
using UnityEngine;
using Xunit;

// The tests of a class share one server: each works with names and codes of its own.
public class CatalogoTests : Prueba
{
    /// <summary>
    /// Static, so the folder is created once when the class is first used; CreateDirectory returns
    /// the existing folder if it is already there. Each file placed in it gets a new Guid name, so
    /// tests sharing the folder never overwrite each other's workbooks.
    /// </summary>
    static readonly string Carpeta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pos-pruebas", "planillas")).FullName;

    /// <summary>Picks an option of a searchable dropdown as the user does: types, then clicks the first match.</summary>
    string Elegir(string lista, string texto) => Ejecutar("escribir " + lista + " " + texto, "pulsar " + lista + ".content[0]");

    /// <summary>Answers the file dialog that the command opens with this path.</summary>
    string ConRuta(string ruta, string comando)
    {
        // Console.SetIn replaces standard input for the whole process, so it must be set before
        // the command runs for the dialog to read the path. The trailing newline ends the line
        // that the dialog reads.
        Console.SetIn(new StringReader(ruta + "\n"));
        return Ejecutar(comando);
    }

    /// <summary>A brand, an origin and a category with a subcategory, made through their forms.</summary>
    void Clasificar(string marca, string origen, string categoria, string subcategoria)
    {
        // The origin is created through a direct ApiController call with a JSON body, not through
        // a form. It therefore keeps the casing it is given: Japon stays Japon, while brands and
        // categories come back in upper case.
        Ejecutar("pulsar ApiController.AltaOModificarOrigen {\"Nombre\":\"" + origen + "\"}", "abrir VistaMarcas",
            "escribir VistaMarcas.NombreMarcaIngresado " + marca, "pulsar VistaMarcas.AgregarMarca", "abrir VistaCategoriaySubcategorias",
            "escribir VistaCategoriaySubcategorias.NombreCategoriaIngresado " + categoria, "pulsar VistaCategoriaySubcategorias.AgregarCategoria");
        // A subcategory can only be added under a selected category, so the category is picked
        // between creating it and typing the subcategory name.
        Elegir("VistaCategoriaySubcategorias.CategoriasDropdown", categoria);
        // Both views are closed at the end, so a later "abrir" starts them from a fresh state.
        Ejecutar("escribir VistaCategoriaySubcategorias.NombreSubcategoriaIngresado " + subcategoria, "pulsar VistaCategoriaySubcategorias.AgregarSubcategoria",
            "cerrar VistaMarcas", "cerrar VistaCategoriaySubcategorias");
    }

    /// <summary>Downloads a template, fills its rows as the user does in a spreadsheet and returns the file.</summary>
    string Llenar(string descarga, params object[][] filas)
    {
        // The Guid name keeps each downloaded template separate, even when one test calls Llenar
        // several times.
        var ruta = Path.Combine(Carpeta, Guid.NewGuid() + ".xlsx");
        // The download writes the template to the given path; the same file is then edited in
        // place and returned.
        ConRuta(ruta, "pulsar ApiController." + descarga);
        using (var libro = new XLWorkbook(ruta))
        {
            // Data starts in sheet row 2 because row 1 holds the header, which is the only row in
            // a fresh template. With r = 0 and c = 0 the value lands in cell A2. Each value goes
            // through XLCellValue.FromObject, so numbers stay numeric cells.
            for (var r = 0; r < filas.Length; r++)
                for (var c = 0; c < filas[r].Length; c++) libro.Worksheet(1).Cell(r + 2, c + 1).Value = XLCellValue.FromObject(filas[r][c]);
            // Save writes back to the path the workbook was opened from, which is the path Llenar
            // returns.
            libro.Save();
        }
        return ruta;
    }

    /// <summary>
    /// Builds one 11-column product row in template order: internal code, provider code (blank),
    /// reference code, short name (blank), description, origin, brand, category, subcategory,
    /// measure and an eleventh column. For example, Producto("EX-1", "Amortiguador trasero") gives
    /// REF-EX-1 in column 2, UNIDAD in column 9 and OEM-EX-1 in column 10, which is what the export
    /// check reads back.
    /// </summary>
    static object[] Producto(string codigo, string descripcion, string origen = null, string marca = null, string categoria = null, string subcategoria = null) =>
        new object[] { codigo, null, "REF-" + codigo, null, descripcion, origen, marca, categoria, subcategoria, "UNIDAD", "OEM-" + codigo };

    /// <summary>The index of the row of a list that shows this text.</summary>
    int Fila(string lista, string texto)
    {
        // Searches only the direct children of the list transform, but looks at every TMP_Text
        // inside each child and requires an exact text match. The returned index is the one the
        // "[n]" paths use, where the tests treat child 0 as a header and data rows as starting at
        // 1.
        var t = Ver<Transform>(lista);
        for (var i = 0; i < t.childCount; i++)
            if (t.GetChild(i).GetComponentsInChildren<TMP_Text>().Any(x => x.text == texto)) return i;
        // Throws when no row matches, so a missing row fails the test here and not at a later
        // lookup.
        throw new Exception("No hay fila con " + texto);
    }

    /// <summary>
    /// Reads the first sheet of a workbook into one string array per row, with each cell converted
    /// by ToString or left null when empty. Each array has that row's FieldCount entries; the
    /// template check below relies on this giving 20 columns.
    /// </summary>
    static string[][] Leer(string ruta)
    {
        using (var archivo = File.OpenRead(ruta))
        using (var lector = ExcelReaderFactory.CreateReader(archivo))
        {
            var filas = new System.Collections.Generic.List<string[]>();
            while (lector.Read()) filas.Add(Enumerable.Range(0, lector.FieldCount).Select(i => lector.GetValue(i)?.ToString()).ToArray());
            return filas.ToArray();
        }
    }

    [Fact]
    public void LasClasificacionesMuestranMarcasYCategoriasConSusSubcategorias()
    {
        IniciarSesion();
        Ejecutar("abrir ClasificacionesHandler");
        Clasificar("Nissan", "Corea", "Filtros", "Aceite");
        var vista = Ejecutar("ver ClasificacionesHandler");
        // Names are shown in upper case, so the brand typed as Nissan is expected as NISSAN.
        Assert.Matches(@"MarcasTransform\[\d+\]\.Nombre: NISSAN", vista);
        // The backreference \1 makes the subcategory line belong to the same category index.
        // Because "." does not match a newline, the ACEITE line must come right after the FILTROS
        // line, as child [1] of that category.
        Assert.Matches(@"CategoriaTransform\[(\d+)\]\.Nombre: FILTROS\r?\n.*CategoriaTransform\[\1\]\[1\]\.Nombre: ACEITE", vista);
    }

    [Fact]
    public void CrearYRenombrarUnaCategoriaYUnaSubcategoria()
    {
        IniciarSesion();
        // With no category chosen and no name typed, both problems are reported in one modal,
        // joined by a comma.
        Assert.Contains("Modal: Debe seleccionar una categoría,Debe ingresar un nombre para la nueva subcategoría.",
            Ejecutar("abrir VistaCategoriaySubcategorias", "pulsar VistaCategoriaySubcategorias.AgregarSubcategoria"));
        Clasificar("Kia", "Alemania", "Motor", "Bujias");
        Ejecutar("abrir VistaCategoriaySubcategorias", "pulsar VistaCategoriaySubcategorias.FormularioModificarCategoriaYSubcategoria");
        Elegir("VistaCategoriaySubcategorias.CategoriaAModificarDropdown", "Motor");
        // Picking a category fills the rename field with its stored upper-case name.
        Assert.Equal("MOTOR", Ver<TMP_InputField>("VistaCategoriaySubcategorias.NombreCategoriaModificado.Contenido").text);
        Assert.Contains("Modal: Se modificó la categoría MOTOR Y ENCENDIDO.", Ejecutar(
            "escribir VistaCategoriaySubcategorias.NombreCategoriaModificado Motor y encendido", "pulsar VistaCategoriaySubcategorias.ModificarNombreCategoria"));
        // Only "Motor y" is typed; Elegir clicks the first match, which has to be the renamed
        // MOTOR Y ENCENDIDO.
        Elegir("VistaCategoriaySubcategorias.CategoriaAModificarSubcategoriaDropdown", "Motor y");
        Elegir("VistaCategoriaySubcategorias.SubcategoriaAModificarDropdown", "Bujias");
        Assert.Contains("Modal: Se modificó la subcategoría BUJIAS DE IRIDIO.", Ejecutar(
            "escribir VistaCategoriaySubcategorias.NombreSubcategoriaModificada Bujias de iridio", "pulsar VistaCategoriaySubcategorias.ModificarSubcategoria"));
        // Single fails if the rename left two categories or none, so this proves the rename
        // changed the existing category in place.
        var categoria = DataManager.Instance.categorias.Single(c => c.Nombre == "MOTOR Y ENCENDIDO");
        // Assert.Single also shows that renaming the subcategory did not add a second one.
        Assert.Equal("BUJIAS DE IRIDIO", Assert.Single(categoria.Subcategorias).Nombre);
    }

    [Fact]
    public void CrearYRenombrarMarcaYMedidaYElegirElOrigenEnElProducto()
    {
        IniciarSesion();
        // An empty brand name is rejected with the name field listed as the missing value.
        Assert.Contains("Modal: Revisar los siguientes valores :  Nombre completo.", Ejecutar("abrir VistaMarcas", "pulsar VistaMarcas.AgregarMarca"));
        Assert.Contains("Modal: Se creó la marca SUBARU.", Ejecutar("escribir VistaMarcas.NombreMarcaIngresado Subaru", "pulsar VistaMarcas.AgregarMarca"));
        Ejecutar("pulsar VistaMarcas.FormularioModificarMarca");
        Elegir("VistaMarcas.MarcaDropdown", "Subaru");
        Assert.Contains("Modal: Se modificó la marca SUBARU MOTORS.", Ejecutar("escribir VistaMarcas.NombreMarcaModificado Subaru Motors", "pulsar VistaMarcas.ModificarMarca"));
        Assert.Contains(DataManager.Instance.marcas, m => m.Nombre == "SUBARU MOTORS");

        // The measure typed as litro is stored as LITRO.
        Assert.Contains("Modal: Se creó la medida LITRO.", Ejecutar("abrir VistaMedidas", "escribir VistaMedidas.NombreMedidaIngresado litro", "pulsar VistaMedidas.AgregarMedida"));
        Ejecutar("pulsar VistaMedidas.FormularioModificarMedida");
        // The lower-case filter still finds the upper-case stored name, the same way "bra" finds
        // BRASIL below.
        Elegir("VistaMedidas.MedidaDropdown", "litro");
        Assert.Contains("Modal: Se modificó la medida LITROS.", Ejecutar("escribir VistaMedidas.NombreMedidaModificado Litros", "pulsar VistaMedidas.ModificarMedida"));
        Assert.Contains(DataManager.Instance.medidas, m => m.UnidadMedida == "LITROS");

        // An origin made through the API call has to appear in the product form's dropdown without
        // the form being reopened.
        Ejecutar("pulsar ApiController.AltaOModificarOrigen {\"Nombre\":\"BRASIL\"}", "abrir VistaProducto", "pulsar VistaProducto.FormularioAltaProducto");
        Elegir("VistaProducto.OrigenDropdown", "bra");
        Assert.Contains("VistaProducto.OrigenDropdown.inputField = \"BRASIL\"", Ejecutar("ver VistaProducto.OrigenDropdown"));
    }

    [Fact]
    public void CrearUnProductoYEditarloDesdeSuFila()
    {
        IniciarSesion();
        Clasificar("Mazda", "Japon", "Frenos", "Pastillas");
        Ejecutar("abrir ProductosHandler", "abrir VistaProducto", "pulsar VistaProducto.FormularioAltaProducto");
        // An empty product form reports both the empty description and the need for at least a
        // reference or internal code.
        Assert.Contains("Modal:  Descripcion factura no se pude enviar vacio, Se debe ingresar como minimo un Codigo de Referencia o un Codigo Interno.",
            Ejecutar("pulsar VistaProducto.AltaProduto"));
        Ejecutar("escribir VistaProducto.CodigoInterno_field P-100", "escribir VistaProducto.CodigoRef_field R-100", "escribir VistaProducto.CodigoProveedor_field PR-1",
            "escribir VistaProducto.NombreCorto_field Pastilla", "escribir VistaProducto.DescripccionProducto_field Pastilla de freno delantera",
            "escribir VistaProducto.Medida_field juego", "escribir VistaProducto.OEM_1 04465-33450", "escribir VistaProducto.NParte_2 NP-77");
        Elegir("VistaProducto.MarcaDropdown", "Mazda");
        Elegir("VistaProducto.OrigenDropdown", "Japon");
        Elegir("VistaProducto.CategoriaDrodown", "Frenos");
        Elegir("VistaProducto.SubcategoriaDropdown", "Pastillas");
        Assert.Contains("Modal: Producto creado exitosamente.", Ejecutar("pulsar VistaProducto.AltaProduto"));
        var producto = DataManager.Instance.productos.Single(p => p.CodigoInterno == "P-100");
        // The ids stored on the product are resolved back to names. The brand and subcategory come
        // back upper-cased, while the origin keeps the casing it was created with, Japon.
        Assert.Equal(("PR-1", "MAZDA", "Japon", "PASTILLAS"), (producto.CodigoProveedor, DataManager.Instance.GetMarca(producto.IdMarca.Value),
            DataManager.Instance.GetNombreOrigenById(producto.IdOrigen.Value), DataManager.Instance.GetSubcategoria(producto.IdCategoria.Value, producto.IdSubcategoria.Value)));
        // Only the OEM_1 entry goes into Oems; the NParte_2 entry goes into NumerosParte, which is
        // checked further down.
        Assert.Equal(new[] { "04465-33450" }, producto.Oems);

        // Row [1] is the first data row after the code filter, so this edits P-100.
        Ejecutar("cerrar VistaProducto", "escribir ProductosHandler.searchCodigo P-100", "pulsar ProductosHandler.AplicarFiltros", "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto");
        Assert.Equal("Modificar Producto", Ver<TMP_Text>("VistaProducto.Titulo").text);
        Assert.Equal("PASTILLAS", Ver<TMP_InputField>("VistaProducto.SubcategoriaDropdown.inputField").text);
        // The product has no providers linked yet, so the provider section shows its empty
        // message.
        Assert.Equal("No se encontraron proveedores registrados", Ver<TMP_Text>("VistaProducto.OutTextProveedores").text);
        Assert.Contains("Modal: Producto modificado exitosamente.", Ejecutar("escribir VistaProducto.NombreCorto_field Pastilla del.", "pulsar VistaProducto.AltaProduto"));
        // Filters are applied again so the list shows the new short name, which is stored in upper
        // case.
        Assert.Contains("ProductosHandler.ColumnTransform[1].Nombre: PASTILLA DEL.", Ejecutar("pulsar ProductosHandler.AplicarFiltros", "ver ProductosHandler.ColumnTransform[1]"));
        Assert.Equal("NP-77", DataManager.Instance.productos.Single(p => p.CodigoInterno == "P-100").NumerosParte.Single());
        // A product made, or opened, after another holds only what is chosen for it: no brand, no measure cleared before saving, no category
        Ejecutar("pulsar VistaProducto.FormularioAltaProducto", "escribir VistaProducto.DescripccionProducto_field Pastilla trasera", "escribir VistaProducto.Medida_field juego",
            "pulsar VistaProducto.AltaProduto", "escribir VistaProducto.Medida_field", "escribir VistaProducto.CodigoInterno_field P-101", "pulsar VistaProducto.AltaProduto", "pulsar ProductosHandler.AplicarFiltros",
            "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto", "escribir ProductosHandler.searchCodigo P-101", "pulsar ProductosHandler.AplicarFiltros", "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto");
        // P-100's edit is opened just before P-101's, so any brand, measure or category left over
        // from P-100 or from the earlier failed save would show up in these three values.
        var otro = DataManager.Instance.productos.Single(p => p.CodigoInterno == "P-101");
        Assert.Equal((null, null, ""), (otro.IdMarca, otro.Medida, Ver<TMP_InputField>("VistaProducto.CategoriaDrodown.inputField").text));
    }

    [Fact]
    public void ListarFiltrarYPaginarLosProductos()
    {
        IniciarSesion();
        Clasificar("Hyundai", "India", "Lubricantes", "Sinteticos");
        // Twelve products, LU-01 to LU-12 (the "00" format pads the number), of which only the
        // first three get the Lubricantes category.
        var filas = Enumerable.Range(1, 12).Select(i => Producto("LU-" + i.ToString("00"), "Aceite " + i + "W40", categoria: i <= 3 ? "Lubricantes" : null)).ToArray();
        ConRuta(Llenar("DescargarPlantillaProductos", filas), "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaProductos");
        Ejecutar("abrir ProductosHandler");
        Assert.Equal("1", Ver<TMP_Text>("ProductosHandler.paginaActualText").text);
        // Checked with >= only, because other tests' products on the shared server also count
        // toward the page total.
        Assert.True(int.Parse(Ver<TMP_Text>("ProductosHandler.TotalPaginasText").text) >= 2);
        Ejecutar("pulsar ProductosHandler.botonPaginaSiguiente");
        Assert.Equal("2", Ver<TMP_Text>("ProductosHandler.paginaActualText").text);
        // The pattern LU-1* matches LU-10, LU-11 and LU-12 but not LU-01. That gives 3 items on 1
        // page, and the current page goes back from 2 to 1.
        Ejecutar("escribir ProductosHandler.searchCodigo LU-1*", "tecla Return");
        Assert.Equal(("3", "1", "1"), (Ver<TMP_Text>("ProductosHandler.totalElementosText").text, Ver<TMP_Text>("ProductosHandler.TotalPaginasText").text, Ver<TMP_Text>("ProductosHandler.paginaActualText").text));
        Assert.Equal(new[] { "LU-10", "LU-11", "LU-12" }, Ver<Transform>("ProductosHandler.ColumnTransform").Cast<Transform>().Skip(1).Select(f => f.GetComponent<FilaProducto>().CodInterno.text));
        // Delete is sent before each new filter, and the expected count depends on it clearing the
        // previous code pattern. Four children are the header plus LU-01, LU-02 and LU-03.
        Ejecutar("tecla Delete", "elegir ProductosHandler.FiltroCategorias LUBRICANTES", "pulsar ProductosHandler.AplicarFiltros");
        Assert.Equal(4, Ver<Transform>("ProductosHandler.ColumnTransform").childCount);
        // The leading wildcard matches descriptions ending in 4W40; with only twelve rows, that is
        // just "Aceite 4W40", product LU-04.
        Ejecutar("tecla Delete", "escribir ProductosHandler.searchInputField *4W40", "pulsar ProductosHandler.AplicarFiltros");
        Assert.Equal("LU-04", Ver<TMP_Text>("ProductosHandler.ColumnTransform[1].CodInterno").text);
        // A lone quote in the code search must not produce an error; it just gives zero results.
        Assert.DoesNotContain("Error", Ejecutar("tecla Delete", "escribir ProductosHandler.searchCodigo \"", "pulsar ProductosHandler.AplicarFiltros"));
        Assert.Equal("0", Ver<TMP_Text>("ProductosHandler.totalElementosText").text);
    }

    [Fact]
    public void BuscarLosProductosDeUnDocumentoPorSuNumero()
    {
        IniciarSesion();
        Ejecutar("abrir ProductosHandler", "pulsar ProductosHandler.BuscarPorDocumento");
        // The three document-number checks are, in order: empty input, non-numeric input (12A),
        // and a number with no documents.
        Assert.Equal("Debe ingresar un número de documento.", Ver<TMP_Text>("ProductosHandler.OutDocumentoConsultaText").text);
        Ejecutar("escribir ProductosHandler.searchNDocumento 12A", "pulsar ProductosHandler.BuscarPorDocumento");
        Assert.Equal("El número de documento debe ser un valor numérico válido.", Ver<TMP_Text>("ProductosHandler.OutDocumentoConsultaText").text);
        Ejecutar("escribir ProductosHandler.searchNDocumento 4521", "pulsar ProductosHandler.BuscarPorDocumento");
        Assert.Equal("No se encontraron documentos con ese número.", Ver<TMP_Text>("ProductosHandler.OutDocumentoConsultaText").text);
    }

    /// <summary>Stands in for the company lookup's answer (its endpoint is the clients' area), as ApiController gives it.</summary>
    void EmpresaEncontrada(string rut, string razonSocial)
    {
        // Sets the company as if a lookup had answered, then raises the event asset so that
        // listening views react. It is called only after the provider form is open, so the form
        // shows the company.
        DataManager.Instance.EmpresaConsultada = new Empresa { rut_empresa = rut, razon_social = razonSocial };
        ((GameEventSO)Escena.Activos["RespuestaDatosEmpresa"]).Raise();
    }

    [Fact]
    public void ListarCrearYEditarUnProveedorConSusProductos()
    {
        IniciarSesion();
        ConRuta(Llenar("DescargarPlantillaProductos", Producto("PV-1", "Filtro de aire"), Producto("PV-2", "Filtro de cabina")),
            "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaProductos");
        Ejecutar("abrir ProductosHandler", "abrir ProveedoresHandler", "abrir VistaProveedor", "pulsar VistaProveedor.FormularioAltaProveedor");
        EmpresaEncontrada("11111111-1", "EMPRESA DEMO SPA");
        Assert.Equal("EMPRESA DEMO SPA", Ver<TMP_Text>("VistaProveedor.razonSocial").text);
        // A provider with no products is rejected before it is saved.
        Assert.Contains("Modal: Revisar los siguientes valores :  Debe al menos ingresar un producto por Proveedo.", Ejecutar("pulsar VistaProveedor.AltaProveedor"));
        // The lower-case search pv-1 finds product PV-1.
        Ejecutar("escribir VistaProveedor.CodigoProducto pv-1", "pulsar VistaProveedor.BuscarProducto", "pulsar VistaProveedor.ProductosTransform[1].AgregarProducto");
        Assert.Equal(("PV-1", "1"), (Ver<TMP_Text>("VistaProveedor.ProductosProveedorTransform[1].CodInterno").text, Ver<TMP_Text>("VistaProveedor.totalElementosText").text));
        Ejecutar("pulsar VistaProveedor.AltaProveedor");
        // The provider view closes after a successful save.
        Assert.False(Ver<GameObject>("VistaProveedor").activeSelf);
        Assert.Contains("ProveedoresHandler.ColumnTransform[1].Rut: 11111111-1", Ejecutar("ver ProveedoresHandler.ColumnTransform[1]"));
        Assert.Equal(("EMPRESA DEMO SPA", "1", "Activo"), (Ver<TMP_Text>("ProveedoresHandler.ColumnTransform[1].Nombre").text,
            Ver<TMP_Text>("ProveedoresHandler.ColumnTransform[1].CantidadProductos").text, Ver<TMP_Text>("ProveedoresHandler.ColumnTransform[1].Estado").text));

        Ejecutar("pulsar ProveedoresHandler.ColumnTransform[1].ModificarProveedor");
        Assert.Equal("11111111-1", Ver<TMP_Text>("VistaProveedor.rutEmpresa").text);
        // Adds PV-2 by searching its description and removes the row for PV-1, so the provider
        // still has one product after the edit.
        Ejecutar("pulsar VistaProveedor.LimpiarBuscador", "escribir VistaProveedor.DescripccionProducto cabina", "pulsar VistaProveedor.BuscarProducto", "pulsar VistaProveedor.ProductosTransform[1].AgregarProducto",
            "pulsar VistaProveedor.ProductosProveedorTransform[1].QuitarProducto", "pulsar VistaProveedor.ModificarProveedor");
        Assert.Equal("1", Ver<TMP_Text>("ProveedoresHandler.ColumnTransform[1].CantidadProductos").text);
        Ejecutar("escribir ProductosHandler.searchCodigo PV-2", "pulsar ProductosHandler.AplicarFiltros", "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto");
        // PV-2's product form now lists the provider it was linked to.
        Assert.Equal("EMPRESA DEMO SPA", Ver<TMP_Text>("VistaProducto.ProveedoresTransform[1].Nombre").text);
        Ejecutar("abrir VistaProveedor", "pulsar VistaProveedor.FormularioAltaProveedor", "escribir VistaProveedor.CodigoProducto pv-1", "pulsar VistaProveedor.BuscarProducto", "pulsar VistaProveedor.ProductosTransform[1].AgregarProducto");
        // Two children are the header plus the PV-1 row.
        Assert.Equal(2, Ver<Transform>("VistaProveedor.ProductosProveedorTransform").childCount);
        // No company was looked up in this new form, so the Rut is reported as missing.
        Assert.Contains("Modal: Revisar los siguientes valores :  Rut.", Ejecutar("pulsar VistaProveedor.AltaProveedor"));
    }

    [Fact]
    public void ListarCrearYEditarServiciosYSusTipos()
    {
        IniciarSesion();
        // The new service type is stored in upper case.
        Assert.Contains("Modal: Se creó el tipo de servicio ALINEACION.", Ejecutar("abrir VistaCategoriaServicios", "pulsar VistaCategoriaServicios.FormularioAltaCategoriaServicio",
            "escribir VistaCategoriaServicios.NombreCategoriaNueva_field alineacion", "pulsar VistaCategoriaServicios.AgregarCatServicio"));
        Ejecutar("cerrar VistaCategoriaServicios", "abrir VistaCategoriaServicios", "pulsar VistaCategoriaServicios.FormularioModificarCategoriaServicio");
        Elegir("VistaCategoriaServicios.CategoriaDropdown", "alineacion");
        Assert.Contains("Modal: Se modificó el tipo de servicio ALINEACION Y BALANCEO.", Ejecutar(
            "escribir VistaCategoriaServicios.NombreModificaCategoria_field Alineacion y balanceo", "pulsar VistaCategoriaServicios.ModificarCatServicio"));

        Ejecutar("abrir ServiciosHandler", "abrir VistaServicio", "pulsar VistaServicio.FormularioAltaServicio");
        // An empty service form lists all five missing values in one modal.
        Assert.Contains("Modal: Revisar los siguientes valores: El precio neto no puede estar vacío,HH en minutos, no puede estar vacío,Debe ingresar un nombre para el servicio,Debe ingresar una descripción para el servicio,Debe seleccionar una categoria.",
            Ejecutar("pulsar VistaServicio.AltaServicio"));
        Ejecutar("escribir VistaServicio.NombreServicio_field Alineacion total", "escribir VistaServicio.DescripcionServicio_field Alineacion de 4 ruedas",
            "escribir VistaServicio.PrecioNeto_field 12500", "escribir VistaServicio.HH_field 90", "escribir VistaServicio.BonificacionPorcentaje_field 10",
            "escribir VistaServicio.BonificacionValor_field 1000");
        Elegir("VistaServicio.CategoriaDropdown", "alineacion y");
        Assert.Contains("Modal: Servicio creado exitosamente.", Ejecutar("pulsar VistaServicio.AltaServicio"));
        var fila = "ServiciosHandler.ColumnTransform[" + Fila("ServiciosHandler.ColumnTransform", "ALINEACION TOTAL") + "]";
        // The price is shown with a dot as thousands separator (12500 becomes 12.500), and 90
        // minutes becomes "1 Hora 30 min".
        Assert.Equal(("ALINEACION Y BALANCEO", "12.500", "1 Hora 30 min"), (Ver<TMP_Text>(fila + ".Categoria").text, Ver<TMP_Text>(fila + ".Precio").text, Ver<TMP_Text>(fila + ".HH").text));

        Ejecutar("cerrar VistaServicio", "pulsar " + fila + ".ModificarServicio");
        // The edit form shows the raw price, 12500, without formatting, and shows the branch name.
        Assert.Equal(("Modificar Servicio", "12500", "Casa Matriz"), (Ver<TMP_Text>("VistaServicio.Titulo").text,
            Ver<TMP_InputField>("VistaServicio.PrecioNeto_field.Contenido").text, Ver<TMP_Text>("VistaServicio.NombreSucursal").text));
        // With 45 minutes the HH column has no hour part.
        Assert.Contains("Modal: Servicio modificado exitosamente.", Ejecutar("escribir VistaServicio.HH_field 45", "pulsar VistaServicio.ModificarServicio"));
        // The row index is looked up again, because the list is rebuilt after the save.
        fila = "ServiciosHandler.ColumnTransform[" + Fila("ServiciosHandler.ColumnTransform", "ALINEACION TOTAL") + "]";
        Assert.Equal(("12.500", "45 min"), (Ver<TMP_Text>(fila + ".Precio").text, Ver<TMP_Text>(fila + ".HH").text));
        // An edit closed and opened again saves the bonus total of its fields: 1000 + 10% of 12500
        Ejecutar("cerrar VistaServicio", "abrir VistaServicio", "pulsar VistaServicio.ModificarServicio");
        // The check below reads DataManager.Instance.servicios after this reload.
        Ejecutar("pulsar ServiciosHandler.RecargarSucursales");
        Assert.Contains(DataManager.Instance.servicios, s => s.Nombre == "ALINEACION TOTAL" && s.BonificacionValor == 1000 && s.BonificacionPorcentaje == 10 && s.BonificacionTotal == 2250);
    }

    [Fact]
    public void DescargarLasPlantillasYLosProductosExistentes()
    {
        IniciarSesion();
        ConRuta(Llenar("DescargarPlantillaProductos", Producto("EX-1", "Amortiguador trasero")), "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaProductos");
        var productos = Path.Combine(Carpeta, Guid.NewGuid() + ".xlsx");
        // The success message includes the exact path chosen in the dialog.
        Assert.Contains("Modal: Plantilla descargada exitosamente en: " + productos, ConRuta(productos, "pulsar ApiController.DescargarPlantillaProductos"));
        // The downloaded template holds only a header row. Its first ten headers are checked here,
        // and the next line checks that it has 20 columns.
        Assert.Equal(new[] { "Código Interno", "Código Proveedor", "Código Referencia", "Nombre Corto", "Descripción", "Origen", "Marca", "Categoría", "Subcategoría", "Medida" },
            Assert.Single(Leer(productos)).Take(10));
        Assert.Equal(20, Leer(productos)[0].Length);
        var servicios = Path.Combine(Carpeta, Guid.NewGuid() + ".xlsx");
        ConRuta(servicios, "pulsar ApiController.DescargarPlantillaServicios");
        // The services template has a single row of six headers.
        Assert.Equal(new[] { "Nombre", "Descripción", "Precio", "Minutos", "Tipo de Servicio", "Observaciones" }, Assert.Single(Leer(servicios)));
        var existentes = Path.Combine(Carpeta, Guid.NewGuid() + ".xlsx");
        Assert.Contains("Modal: Archivo de productos descargado exitosamente en: " + existentes, ConRuta(existentes, "pulsar ApiController.DescargarProductosExistentesExcel"));
        // The export uses the same column layout Producto writes, so the values at indices 0, 2, 4
        // and 10 match what was loaded.
        Assert.Contains(Leer(existentes), f => f[0] == "EX-1" && f[2] == "REF-EX-1" && f[4] == "Amortiguador trasero" && f[10] == "OEM-EX-1");
    }

    [Fact]
    public void CargarProductosYServiciosDesdeUnaPlanillaConUnaFilaMala()
    {
        IniciarSesion();
        Clasificar("Ford", "Usa", "Suspension", "Resortes");
        Ejecutar("abrir VistaCategoriaServicios", "escribir VistaCategoriaServicios.NombreCategoriaNueva_field Lavado", "pulsar VistaCategoriaServicios.AgregarCatServicio");
        // Llenar writes these four rows to sheet rows 2 to 5. CM-2 is in row 3, and the CM-1
        // duplicate is in row 5.
        var hoja = Llenar("DescargarPlantillaProductos", Producto("CM-1", "Resorte delantero", "usa", "ford", "suspension", "resortes"),
            Producto("CM-2", "SIN DESCRIPCIÓN"), Producto("CM-3", "Resorte trasero"), Producto("CM-1", "Resorte repetido"));
        var salida = ConRuta(hoja, "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaProductos");
        Assert.Contains("Modal: Fila 3: Descripción del Producto inválida. Producto descartado.", salida);
        Assert.Contains("Fila 5: Código Interno 'CM-1' duplicado. Producto descartado.", salida);
        // Of the four rows, the row-3 description and the row-5 duplicate are discarded, leaving 2
        // created.
        Assert.Contains("Modal: Carga masiva de productos: 2 creados, 0 actualizados.", salida);
        Ejecutar("abrir ProductosHandler", "escribir ProductosHandler.searchCodigo CM-*", "tecla Return");
        Assert.Equal(new[] { "CM-1", "CM-3" }, Ver<Transform>("ProductosHandler.ColumnTransform").Cast<Transform>().Skip(1).Select(f => f.GetComponent<FilaProducto>().CodInterno.text));
        var producto = DataManager.Instance.productos.Single(p => p.CodigoInterno == "CM-1");
        // The lower-case usa, ford and resortes in the sheet resolve to the existing
        // classification, and Medida comes from the UNIDAD that Producto writes.
        Assert.Equal(("FORD", "Usa", "RESORTES", "UNIDAD"), (DataManager.Instance.GetMarca(producto.IdMarca.Value), DataManager.Instance.GetNombreOrigenById(producto.IdOrigen.Value),
            DataManager.Instance.GetSubcategoria(producto.IdCategoria.Value, producto.IdSubcategoria.Value), producto.Medida));
        // A sheet whose only row has an empty internal code gives no valid products.
        Assert.Contains("Modal: No se encontraron productos válidos en el archivo Excel.",
            ConRuta(Llenar("DescargarPlantillaProductos", Producto("", "Sin codigo")), "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaProductos"));

        // Services rows go to sheet rows 2 to 4. Encerado, with an empty description, is row 3;
        // Pulido has empty minutes but is still accepted.
        var servicios = Llenar("DescargarPlantillaServicios", new object[] { "Lavado full", "Lavado exterior e interior", 15000, 40, "lavado" },
            new object[] { "Encerado", "", 9000, 30, "lavado" }, new object[] { "Pulido", "Pulido de focos", 7000, "", "lavado" });
        Ejecutar("abrir ServiciosHandler");
        salida = ConRuta(servicios, "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaServicios");
        Assert.Contains("Modal: Fila 3: Descripción del servicio inválida. Servicio descartado.", salida);
        Assert.Contains("Modal: Carga masiva de servicios exitosa.", salida);
        // A service loaded without minutes shows "No ingresada" in the HH column.
        Assert.Equal("No ingresada", Ver<TMP_Text>("ServiciosHandler.ColumnTransform[" + Fila("ServiciosHandler.ColumnTransform", "Pulido") + "].HH").text);
        Assert.Contains(DataManager.Instance.servicios, s => s.Nombre == "Lavado full" && s.Precio == 15000 && s.Minutos == 40 && s.IdSucursal == 1);
        // Saving an unchanged edit of a service loaded from the sheet must succeed.
        Assert.Contains("Modal: Servicio modificado exitosamente.", Ejecutar("pulsar ServiciosHandler.ColumnTransform[" + Fila("ServiciosHandler.ColumnTransform", "Lavado full") + "].ModificarServicio",
            "pulsar VistaServicio.ModificarServicio"));
    }

    [Fact]
    public void UnOrigenHechoPorSuLlamadaQuedaListado()
    {
        IniciarSesion();
        Assert.Contains("Modal: Se creó el origen ITALIA.", Ejecutar("pulsar ApiController.AltaOModificarOrigen {\"Nombre\":\"ITALIA\"}"));
        var id = DataManager.Instance.origenes.Single(o => o.Nombre == "ITALIA").Id;
        // Passing the Id renames the existing origin instead of creating a new one.
        Assert.Contains("Modal: Se modificó el origen ITALIA-UE.", Ejecutar("pulsar ApiController.AltaOModificarOrigen {\"Id\":" + id + ",\"Nombre\":\"ITALIA-UE\"}"));
        Assert.Equal("ITALIA-UE", DataManager.Instance.GetNombreOrigenById(id));
    }

    [Fact]
    public void LosNombresNoSeRepitenEnSuGrupoYSoloSeRenombraLoQueExiste()
    {
        IniciarSesion();
        // Names are compared without regard to case: españa after ESPAÑA is refused, and the
        // message repeats the name as typed.
        Assert.Contains("Modal: Ya existe el origen españa.", Ejecutar("pulsar ApiController.AltaOModificarOrigen {\"Nombre\":\"ESPAÑA\"}",
            "pulsar ApiController.AltaOModificarOrigen {\"Nombre\":\"españa\"}"));
        // A rename with an Id that does not exist is refused.
        Assert.Contains("Modal: No existe el origen 999.", Ejecutar("pulsar ApiController.AltaOModificarOrigen {\"Id\":999,\"Nombre\":\"CHILE\"}"));
        Clasificar("Chery", "Chile", "Escape", "Silenciador");
        Clasificar("Dfsk", "Peru", "Carroceria", "Silenciador");
        // The same subcategory name is allowed under two different categories.
        Assert.Equal(2, DataManager.Instance.categorias.Count(c => c.Subcategorias.Any(x => x.Nombre == "SILENCIADOR")));
        Ejecutar("abrir VistaCategoriaySubcategorias");
        Elegir("VistaCategoriaySubcategorias.CategoriasDropdown", "Escape");
        // Within a single category, a repeated subcategory name is refused.
        Assert.Contains("Modal: Ya existe la subcategoría SILENCIADOR.", Ejecutar("escribir VistaCategoriaySubcategorias.NombreSubcategoriaIngresado silenciador",
            "pulsar VistaCategoriaySubcategorias.AgregarSubcategoria"));
        Elegir("VistaCategoriaySubcategorias.CategoriaAModificarDropdown", "Carroceria");
        // Renaming a category to a name that another category already has is refused.
        Assert.Contains("Modal: Ya existe la categoría ESCAPE.", Ejecutar("escribir VistaCategoriaySubcategorias.NombreCategoriaModificado escape",
            "pulsar VistaCategoriaySubcategorias.ModificarNombreCategoria"));
    }

    [Fact]
    public void UnCodigoInternoRepetidoSoloAdvierteYNoSeGuarda()
    {
        IniciarSesion();
        // The counter is created before the saves and called afterward, so it counts only the
        // saves made in between.
        var guardados = Contar("ProductoModificacionOAltaExitoso");
        Ejecutar("abrir ProductosHandler", "abrir VistaProducto", "pulsar VistaProducto.FormularioAltaProducto", "escribir VistaProducto.CodigoInterno_field D-1",
            "escribir VistaProducto.DescripccionProducto_field Disco de freno", "pulsar VistaProducto.AltaProduto", "pulsar VistaProducto.FormularioAltaProducto",
            "escribir VistaProducto.CodigoInterno_field D-1", "escribir VistaProducto.DescripccionProducto_field Otro disco");
        Assert.Contains("Modal: Advertencia: ya existe un producto con el código interno D-1; no se guardó.", Ejecutar("pulsar VistaProducto.AltaProduto"));
        // Only the first D-1 save counts; the repeated code gives a warning without a save.
        Assert.Equal(1, guardados());
        Assert.Equal("DISCO DE FRENO", DataManager.Instance.productos.Single(p => p.CodigoInterno == "D-1").DescripcionProducto);
    }

    [Fact]
    public void UnProveedorNuevoPideUnaEmpresaRegistrada()
    {
        IniciarSesion();
        ConRuta(Llenar("DescargarPlantillaProductos", Producto("NE-1", "Correa de distribucion")), "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaProductos");
        Ejecutar("abrir ProductosHandler", "abrir VistaProveedor", "pulsar VistaProveedor.FormularioAltaProveedor");
        EmpresaEncontrada("22222222-2", "SIN REGISTRO LTDA");
        Ejecutar("escribir VistaProveedor.CodigoProducto NE-1", "pulsar VistaProveedor.BuscarProducto", "pulsar VistaProveedor.ProductosTransform[1].AgregarProducto");
        Assert.Contains("Modal: La empresa 22222222-2 no está registrada.", Ejecutar("pulsar VistaProveedor.AltaProveedor"));
        // The view stays open when the company is not registered.
        Assert.True(Ver<GameObject>("VistaProveedor").activeSelf);
    }

    [Fact]
    public void LasCargasMasivasActualizanPorCodigoYNoTomanTiposDeServicioDesconocidos()
    {
        IniciarSesion();
        Ejecutar("abrir ProductosHandler");
        ConRuta(Llenar("DescargarPlantillaProductos", Producto("AC-1", "Bateria 45 Ah")), "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaProductos");
        var existentes = Path.Combine(Carpeta, Guid.NewGuid() + ".xlsx");
        ConRuta(existentes, "pulsar ApiController.DescargarProductosExistentesExcel");
        // The exported file contains every product on the shared server, so re-loading it creates
        // none and updates some. The regex accepts any positive count.
        Assert.Matches("Modal: Carga masiva de productos: 0 creados, [1-9][0-9]* actualizados.", ConRuta(existentes, "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaProductos"));
        // Updating by code did not add a second AC-1.
        Assert.Single(DataManager.Instance.productos, p => p.CodigoInterno == "AC-1");

        var servicios = Llenar("DescargarPlantillaServicios", new object[] { "Rotacion", "Rotacion de neumaticos", 8000, 20, "no existe" });
        // An unknown service type makes the whole upload fail with the server's 400 response.
        Assert.Contains("Modal: Error en la carga masiva de servicios: HTTP/1.1 400 Bad Request", ConRuta(servicios, "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaServicios"));
        Ejecutar("abrir ServiciosHandler");
        // Nothing from the failed upload is saved.
        Assert.DoesNotContain(DataManager.Instance.servicios, s => s.Nombre == "Rotacion");
    }
}
