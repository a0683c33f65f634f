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
    static readonly string Carpeta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pos-pruebas", "planillas")).FullName;

    /// <summary>Picks an option of a searchable dropdown as the user does: types, then clicks the first match.</summary>
    string Elegir(string lista, string texto) => Ejecutar("escribir " + lista + " " + texto, "pulsar " + lista + ".content[0]");

    /// <summary>Answers the file dialog that the command opens with this path.</summary>
    string ConRuta(string ruta, string comando)
    {
        Console.SetIn(new StringReader(ruta + "\n"));
        return Ejecutar(comando);
    }

    /// <summary>A brand, an origin and a category with a subcategory, made through their forms.</summary>
    void Clasificar(string marca, string origen, string categoria, string subcategoria)
    {
        Ejecutar("pulsar ApiController.AltaOModificarOrigen {\"Nombre\":\"" + origen + "\"}", "abrir VistaMarcas",
            "escribir VistaMarcas.NombreMarcaIngresado " + marca, "pulsar VistaMarcas.AgregarMarca", "abrir VistaCategoriaySubcategorias",
            "escribir VistaCategoriaySubcategorias.NombreCategoriaIngresado " + categoria, "pulsar VistaCategoriaySubcategorias.AgregarCategoria");
        Elegir("VistaCategoriaySubcategorias.CategoriasDropdown", categoria);
        Ejecutar("escribir VistaCategoriaySubcategorias.NombreSubcategoriaIngresado " + subcategoria, "pulsar VistaCategoriaySubcategorias.AgregarSubcategoria",
            "cerrar VistaMarcas", "cerrar VistaCategoriaySubcategorias");
    }

    /// <summary>Downloads a template, fills its rows as the user does in a spreadsheet and returns the file.</summary>
    string Llenar(string descarga, params object[][] filas)
    {
        var ruta = Path.Combine(Carpeta, Guid.NewGuid() + ".xlsx");
        ConRuta(ruta, "pulsar ApiController." + descarga);
        using (var libro = new XLWorkbook(ruta))
        {
            for (var r = 0; r < filas.Length; r++)
                for (var c = 0; c < filas[r].Length; c++) libro.Worksheet(1).Cell(r + 2, c + 1).Value = XLCellValue.FromObject(filas[r][c]);
            libro.Save();
        }
        return ruta;
    }

    static object[] Producto(string codigo, string descripcion, string origen = null, string marca = null, string categoria = null, string subcategoria = null) =>
        new object[] { codigo, null, "REF-" + codigo, null, descripcion, origen, marca, categoria, subcategoria, "UNIDAD", "OEM-" + codigo };

    /// <summary>The index of the row of a list that shows this text.</summary>
    int Fila(string lista, string texto)
    {
        var t = Ver<Transform>(lista);
        for (var i = 0; i < t.childCount; i++)
            if (t.GetChild(i).GetComponentsInChildren<TMP_Text>().Any(x => x.text == texto)) return i;
        throw new Exception("No hay fila con " + texto);
    }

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
        Assert.Matches(@"MarcasTransform\[\d+\]\.Nombre: NISSAN", vista);
        Assert.Matches(@"CategoriaTransform\[(\d+)\]\.Nombre: FILTROS\r?\n.*CategoriaTransform\[\1\]\[1\]\.Nombre: ACEITE", vista);
    }

    [Fact]
    public void CrearYRenombrarUnaCategoriaYUnaSubcategoria()
    {
        IniciarSesion();
        Assert.Contains("Modal: Debe seleccionar una categoría,Debe ingresar un nombre para la nueva subcategoría.",
            Ejecutar("abrir VistaCategoriaySubcategorias", "pulsar VistaCategoriaySubcategorias.AgregarSubcategoria"));
        Clasificar("Kia", "Alemania", "Motor", "Bujias");
        Ejecutar("abrir VistaCategoriaySubcategorias", "pulsar VistaCategoriaySubcategorias.FormularioModificarCategoriaYSubcategoria");
        Elegir("VistaCategoriaySubcategorias.CategoriaAModificarDropdown", "Motor");
        Assert.Equal("MOTOR", Ver<TMP_InputField>("VistaCategoriaySubcategorias.NombreCategoriaModificado.Contenido").text);
        Assert.Contains("Modal: Se modificó la categoría MOTOR Y ENCENDIDO.", Ejecutar(
            "escribir VistaCategoriaySubcategorias.NombreCategoriaModificado Motor y encendido", "pulsar VistaCategoriaySubcategorias.ModificarNombreCategoria"));
        Elegir("VistaCategoriaySubcategorias.CategoriaAModificarSubcategoriaDropdown", "Motor y");
        Elegir("VistaCategoriaySubcategorias.SubcategoriaAModificarDropdown", "Bujias");
        Assert.Contains("Modal: Se modificó la subcategoría BUJIAS DE IRIDIO.", Ejecutar(
            "escribir VistaCategoriaySubcategorias.NombreSubcategoriaModificada Bujias de iridio", "pulsar VistaCategoriaySubcategorias.ModificarSubcategoria"));
        var categoria = DataManager.Instance.categorias.Single(c => c.Nombre == "MOTOR Y ENCENDIDO");
        Assert.Equal("BUJIAS DE IRIDIO", Assert.Single(categoria.Subcategorias).Nombre);
    }

    [Fact]
    public void CrearYRenombrarMarcaYMedidaYElegirElOrigenEnElProducto()
    {
        IniciarSesion();
        Assert.Contains("Modal: Revisar los siguientes valores :  Nombre completo.", Ejecutar("abrir VistaMarcas", "pulsar VistaMarcas.AgregarMarca"));
        Assert.Contains("Modal: Se creó la marca SUBARU.", Ejecutar("escribir VistaMarcas.NombreMarcaIngresado Subaru", "pulsar VistaMarcas.AgregarMarca"));
        Ejecutar("pulsar VistaMarcas.FormularioModificarMarca");
        Elegir("VistaMarcas.MarcaDropdown", "Subaru");
        Assert.Contains("Modal: Se modificó la marca SUBARU MOTORS.", Ejecutar("escribir VistaMarcas.NombreMarcaModificado Subaru Motors", "pulsar VistaMarcas.ModificarMarca"));
        Assert.Contains(DataManager.Instance.marcas, m => m.Nombre == "SUBARU MOTORS");

        Assert.Contains("Modal: Se creó la medida LITRO.", Ejecutar("abrir VistaMedidas", "escribir VistaMedidas.NombreMedidaIngresado litro", "pulsar VistaMedidas.AgregarMedida"));
        Ejecutar("pulsar VistaMedidas.FormularioModificarMedida");
        Elegir("VistaMedidas.MedidaDropdown", "litro");
        Assert.Contains("Modal: Se modificó la medida LITROS.", Ejecutar("escribir VistaMedidas.NombreMedidaModificado Litros", "pulsar VistaMedidas.ModificarMedida"));
        Assert.Contains(DataManager.Instance.medidas, m => m.UnidadMedida == "LITROS");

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
        Assert.Equal(("PR-1", "MAZDA", "Japon", "PASTILLAS"), (producto.CodigoProveedor, DataManager.Instance.GetMarca(producto.IdMarca.Value),
            DataManager.Instance.GetNombreOrigenById(producto.IdOrigen.Value), DataManager.Instance.GetSubcategoria(producto.IdCategoria.Value, producto.IdSubcategoria.Value)));
        Assert.Equal(new[] { "04465-33450" }, producto.Oems);

        Ejecutar("cerrar VistaProducto", "escribir ProductosHandler.searchCodigo P-100", "pulsar ProductosHandler.AplicarFiltros", "pulsar ProductosHandler.ColumnTransform[1].ModificarProducto");
        Assert.Equal("Modificar Producto", Ver<TMP_Text>("VistaProducto.Titulo").text);
        Assert.Equal("PASTILLAS", Ver<TMP_InputField>("VistaProducto.SubcategoriaDropdown.inputField").text);
        Assert.Equal("No se encontraron proveedores registrados", Ver<TMP_Text>("VistaProducto.OutTextProveedores").text);
        Assert.Contains("Modal: Producto modificado exitosamente.", Ejecutar("escribir VistaProducto.NombreCorto_field Pastilla del.", "pulsar VistaProducto.AltaProduto"));
        Assert.Contains("ProductosHandler.ColumnTransform[1].Nombre: PASTILLA DEL.", Ejecutar("ver ProductosHandler.ColumnTransform[1]"));
        Assert.Equal("NP-77", DataManager.Instance.productos.Single(p => p.CodigoInterno == "P-100").NumerosParte.Single());
    }

    [Fact]
    public void ListarFiltrarYPaginarLosProductos()
    {
        IniciarSesion();
        Clasificar("Hyundai", "India", "Lubricantes", "Sinteticos");
        var filas = Enumerable.Range(1, 12).Select(i => Producto("LU-" + i.ToString("00"), "Aceite " + i + "W40", categoria: i <= 3 ? "Lubricantes" : null)).ToArray();
        ConRuta(Llenar("DescargarPlantillaProductos", filas), "pulsar ExcelFileLoader.OpenFileAndLoadPlanillaProductos");
        Ejecutar("abrir ProductosHandler");
        Assert.Equal("1", Ver<TMP_Text>("ProductosHandler.paginaActualText").text);
        Assert.True(int.Parse(Ver<TMP_Text>("ProductosHandler.TotalPaginasText").text) >= 2);
        Ejecutar("pulsar ProductosHandler.botonPaginaSiguiente");
        Assert.Equal("2", Ver<TMP_Text>("ProductosHandler.paginaActualText").text);
        Ejecutar("pulsar ProductosHandler.PaginaAnterior", "escribir ProductosHandler.searchCodigo LU-1*", "tecla Return");
        Assert.Equal(new[] { "LU-10", "LU-11", "LU-12" }, Ver<Transform>("ProductosHandler.ColumnTransform").Cast<Transform>().Skip(1).Select(f => f.GetComponent<FilaProducto>().CodInterno.text));
        Ejecutar("tecla Delete", "elegir ProductosHandler.FiltroCategorias LUBRICANTES", "pulsar ProductosHandler.AplicarFiltros");
        Assert.Equal(4, Ver<Transform>("ProductosHandler.ColumnTransform").childCount);
        Ejecutar("tecla Delete", "escribir ProductosHandler.searchInputField *4W40", "pulsar ProductosHandler.AplicarFiltros");
        Assert.Equal("LU-04", Ver<TMP_Text>("ProductosHandler.ColumnTransform[1].CodInterno").text);
    }

    [Fact]
    public void BuscarLosProductosDeUnDocumentoPorSuNumero()
    {
        IniciarSesion();
        Ejecutar("abrir ProductosHandler", "pulsar ProductosHandler.BuscarPorDocumento");
        Assert.Equal("Debe ingresar un número de documento.", Ver<TMP_Text>("ProductosHandler.OutDocumentoConsultaText").text);
        Ejecutar("escribir ProductosHandler.searchNDocumento 12A", "pulsar ProductosHandler.BuscarPorDocumento");
        Assert.Equal("El número de documento debe ser un valor numérico válido.", Ver<TMP_Text>("ProductosHandler.OutDocumentoConsultaText").text);
        Ejecutar("escribir ProductosHandler.searchNDocumento 4521", "pulsar ProductosHandler.BuscarPorDocumento");
        Assert.Equal("No se encontraron documentos con ese número.", Ver<TMP_Text>("ProductosHandler.OutDocumentoConsultaText").text);
    }
}
