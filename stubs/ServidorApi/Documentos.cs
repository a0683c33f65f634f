// Replacement backend: documents (invoices, vouchers...), as far as the products screen looks them up by number.
using System.Text.Json.Nodes;

public class Documento
{
    public int Id, IdSucursal, IdTipoDocumento, NumeroDocumento;
    public DateTime FechaEmision = DateTime.Now;
    public List<int> Productos = new();

    /// <summary>The name of the document's type, as the program shows it.</summary>
    public string NombreTipo => IdTipoDocumento switch
    {
        1 => "Factura", 2 => "Boleta", 3 => "Guía de despacho", 4 => "Cotización", 5 => "Voucher - Venta de Sala", 6 => "Comprobante de pago",
        7 => "Factura de Compra Guardada", 8 => "Factura de Compra Ingresada", 13 => "Voucher - Orden de trabajo", 14 => "Nota de Credito",
        15 => "Reserva de Stock", 16 => "Voucher Anulado", _ => "Desconocido"
    };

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
