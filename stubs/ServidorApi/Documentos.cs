// Replacement backend: documents (invoices, vouchers...), as far as the products screen looks them up by number.
using System.Text.Json.Nodes;

public class Documento
{
    public int Id, IdSucursal, IdTipoDocumento, NumeroDocumento;
    public DateTime FechaEmision = DateTime.Now;
    public List<int> Productos = new();

    public object Json() => new
    {
        id = Id, numeroDocumento = NumeroDocumento, idSucursal = IdSucursal, idTipoDocumento = IdTipoDocumento, fechaEmision = FechaEmision,
        listaItem = new { fechaModificacion = FechaEmision, idSucursal = IdSucursal, items = Productos.Select(p => new { codigo = p, idTipoItem = 1 }) }
    };
}

public partial class Datos
{
    public List<Documento> Documentos = new();
}

public static partial class Api
{
    public static void MapDocumentos(WebApplication app)
    {
        var d = Datos.D;
        app.MapPost("/api/Documento/ObtenerDocumentosPorNumero", (JsonObject b) => Ok(d.Documentos
            .Where(x => x.IdSucursal == b.Int("IdSucursal") && x.NumeroDocumento == b.Int("NumeroDocumento")).Select(x => x.Json())));
    }
}
