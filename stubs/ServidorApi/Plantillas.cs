// Replacement backend: the .xlsx sheets for the bulk loads, with the columns that ExcelFileLoader reads.
using ClosedXML.Excel;

public static partial class Api
{
    static readonly string[] ColumnasProductos =
    {
        "Código Interno", "Código Proveedor", "Código Referencia", "Nombre Corto", "Descripción", "Origen", "Marca", "Categoría",
        "Subcategoría", "Medida", "OEM 1", "OEM 2", "OEM 3", "OEM 4", "OEM 5", "N° Parte 1", "N° Parte 2", "N° Parte 3", "N° Parte 4", "N° Parte 5"
    };
    static readonly string[] ColumnasServicios = { "Nombre", "Descripción", "Precio", "Minutos", "Tipo de Servicio", "Observaciones" };

    public static void MapPlantillas(WebApplication app)
    {
        var d = Datos.D;
        app.MapGet("/api/Producto/GenerarPlantillaCargaMasivaProductos", () => Planilla("PlantillaCargaMasivaProductos", ColumnasProductos, new List<object[]>()));
        app.MapGet("/api/Servicio/GenerarPlantillaCargaMasivaServicios", () => Planilla("PlantillaCargaMasivaServicios", ColumnasServicios, new List<object[]>()));
        // The stored products in the template's columns, names in place of ids: the sheet loads back.
        app.MapGet("/api/Producto/GenerarPlanillaProductosExistentes", () => Planilla("ProductosExistentes", ColumnasProductos, d.Productos.Select(p =>
            new object[]
            {
                p.CodigoInterno, p.CodigoProveedor, p.CodigoReferencia, p.NombreCorto, p.DescripcionProducto,
                d.Origenes.FirstOrDefault(x => x.Id == p.IdOrigen)?.Nombre, d.Marcas.FirstOrDefault(x => x.Id == p.IdMarca)?.Nombre,
                d.Categorias.FirstOrDefault(x => x.Id == p.IdCategoria)?.Nombre, d.Subcategorias.FirstOrDefault(x => x.Id == p.IdSubcategoria)?.Nombre,
                p.Medida
            }.Concat(p.Oems.Concat(Enumerable.Repeat<string>(null, 5)).Take(5)).Concat(p.NumerosParte.Concat(Enumerable.Repeat<string>(null, 5)).Take(5)).ToArray())));
    }

    /// <summary>A workbook of one sheet: the header row, then the rows.</summary>
    static IResult Planilla(string nombre, string[] columnas, IEnumerable<object[]> filas)
    {
        using var libro = new XLWorkbook();
        var hoja = libro.AddWorksheet("Hoja1");
        foreach (var (fila, r) in filas.Prepend(columnas).Select((f, i) => (f, i + 1)))
            for (var c = 0; c < fila.Length; c++) hoja.Cell(r, c + 1).Value = XLCellValue.FromObject(fila[c]);
        using var datos = new MemoryStream();
        libro.SaveAs(datos);
        return Results.File(datos.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", nombre + ".xlsx");
    }
}
