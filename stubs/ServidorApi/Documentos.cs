// Replacement backend: documents (vouchers, quotes, invoices...) with their item lists, and the saved lists.
using System.Text.Json;
using System.Text.Json.Nodes;

public class Item
{
    public int Id, IdTipoItem, Cantidad;
    public int? Codigo, IdUbicacionStock;
    public string CodigoInterno, Descripcion;
    public decimal PrecioUnitario, DescuentoUnitario, DescuentoTotal, ValorTotal;
    public bool Estado = true;
    public float DescuentoPorcentaje;
}

public class ListaItem
{
    public int IdListaItem, IdSucursal;
    public string Comentario;
    public DateTime FechaModificacion = DateTime.Now;
    public bool Estado = true;
    public List<Item> Items = new();
}

public class Documento
{
    public int Id, NumeroDocumento, IdSucursal, IdTipoDocumento, IdTipoCliente, IdTipoAfecto, IdTipoPago, DiasCredito;
    public int? IdVendedor;
    public string RutEmisor, NombreEmisor, RutReceptor, NombreReceptor, GiroEmisor, GiroReceptor, ComunaEmisor, ComunaReceptor,
        CiudadEmisor, CiudadReceptor, DireccionEmisor, DireccionReceptor, EmailEmisor, EmailReceptor, TelefonoEmisor, TelefonoReceptor,
        NombreVendedor, Comentarios;
    public decimal TotalDescuentos, Neto, Iva, Total;
    public DateTime FechaEmision = DateTime.Now;
    public DateTime? FechaVencimiento;
    public ListaItem ListaItem = new();
    public int IdListaItem => ListaItem.IdListaItem;

    /// <summary>The name of the document's type, as the program shows it.</summary>
    public string NombreTipo => IdTipoDocumento switch
    {
        1 => "Factura", 2 => "Boleta", 3 => "Guía de despacho", 4 => "Cotización", 5 => "Voucher - Venta de Sala", 6 => "Comprobante de pago",
        7 => "Factura de Compra Guardada", 8 => "Factura de Compra Ingresada", 13 => "Voucher - Orden de trabajo", 14 => "Nota de Credito",
        15 => "Reserva de Stock", 16 => "Voucher Anulado", _ => "Desconocido"
    };

    public JsonNode Json() => Api.Camel(this);
}

public partial class Datos
{
    public List<Documento> Documentos = new();
    public List<ListaItem> Listas = new();

    /// <summary>Stores a new document, with the next number of its type in its branch, or replaces the
    /// one with its id, keeping its date (and its number, unless its type changes). Its items are a list of its own.</summary>
    public Documento GuardarDocumento(Documento doc)
    {
        var anterior = Documentos.FirstOrDefault(x => x.Id == doc.Id);
        doc.ListaItem ??= new ListaItem();
        int Numero() => Documentos.Where(x => x.IdSucursal == doc.IdSucursal && x.IdTipoDocumento == doc.IdTipoDocumento)
            .Select(x => x.NumeroDocumento).DefaultIfEmpty().Max() + 1;
        if (anterior == null)
        {
            doc.Id = Api.Siguiente(Documentos, x => x.Id);
            doc.NumeroDocumento = Numero();
            doc.ListaItem.IdListaItem = SiguienteLista();
            Documentos.Add(doc);
        }
        else
        {
            // A document that changes type (a quote made a voucher, a voucher issued as boleta) takes the next number of its new type.
            if (doc.IdTipoDocumento != anterior.IdTipoDocumento) doc.NumeroDocumento = Numero();
            else if (doc.NumeroDocumento == 0) doc.NumeroDocumento = anterior.NumeroDocumento;
            doc.FechaEmision = anterior.FechaEmision;
            doc.ListaItem.IdListaItem = anterior.ListaItem.IdListaItem;
            Documentos[Documentos.IndexOf(anterior)] = doc;
        }
        Ordenar(doc.ListaItem, doc.IdSucursal);
        return doc;
    }

    /// <summary>Stores a saved list under its id, or as a new one.</summary>
    public ListaItem GuardarLista(ListaItem lista)
    {
        var indice = Listas.FindIndex(l => l.IdListaItem == lista.IdListaItem);
        if (indice < 0)
        {
            lista.IdListaItem = SiguienteLista();
            Listas.Add(lista);
        }
        else Listas[indice] = lista;
        Ordenar(lista, lista.IdSucursal);
        return lista;
    }

    int SiguienteLista() => Listas.Select(l => l.IdListaItem).Concat(Documentos.Select(x => x.ListaItem.IdListaItem))
        .Concat(Ordenes.Select(o => o.IdListaItem)).DefaultIfEmpty().Max() + 1;

    static void Ordenar(ListaItem lista, int idSucursal)
    {
        if (lista.IdSucursal == 0) lista.IdSucursal = idSucursal;
        lista.FechaModificacion = DateTime.Now;
        for (var i = 0; i < lista.Items.Count; i++) lista.Items[i].Id = i + 1;
    }
}

public static partial class Api
{
    public static void MapDocumentos(WebApplication app)
    {
        var d = Datos.D;
        IEnumerable<JsonNode> Json(IEnumerable<Documento> docs) => docs.Select(x => x.Json());

        app.MapPost("/api/Documento/CrearOModificarDocumento", (JsonObject b) =>
        {
            var doc = b.Leer<Documento>();
            if (doc.IdSucursal == 0 || d.Sucursales.All(s => s.Id != doc.IdSucursal)) return Falla("La sucursal no existe.");
            if (b.IntN("Id") is int id && d.Documentos.All(x => x.Id != id)) return Falla("El documento no existe.");
            return Ok(d.GuardarDocumento(doc).Json(), "Documento registrado con éxito.");
        });
        app.MapPost("/api/Documento/ObtenerDocumentoConListaItems", (JsonObject b) =>
            d.Documentos.FirstOrDefault(x => x.Id == b.Int("IdDocumento")) is Documento doc ? Ok(doc.Json()) : Falla("El documento no existe."));
        app.MapPost("/api/Documento/ObtenerDocumentosPorNumero", (JsonObject b) => Ok(Json(d.Documentos
            .Where(x => x.IdSucursal == b.Int("IdSucursal") && x.NumeroDocumento == b.Int("NumeroDocumento")))));

        app.MapPost("/api/Lista/CrearOModificarListaItem", (JsonObject b) =>
        {
            var lista = b.Leer<ListaItem>();
            if (b.IntN("IdListaItem") is int id && id != 0 && d.Listas.All(l => l.IdListaItem != id)) return Falla("La lista no existe.");
            return Ok(Camel(d.GuardarLista(lista)), "Lista guardada con éxito.");
        });
        app.MapPost("/api/Lista/ObtenerListaItemPorId", (JsonObject b) =>
            d.Listas.Concat(d.Ordenes.Select(o => o.Carro)).FirstOrDefault(l => l.IdListaItem == b.Int("IdListaItem")) is ListaItem lista ? Ok(Camel(lista)) : Falla("La lista no existe."));
    }
}
