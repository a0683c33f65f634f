// Replacement backend: payments of documents and the cash totals made from them, cash withdrawals, the items sold.
using System.Text.Json.Nodes;

public class ImportePago { public int IdTipoPago; public decimal Monto; public string NumeroComprobante; }

public class Pago
{
    public int Id, IdDocumento, IdColaborador, IdSucursal, IdCaja, IdEstadoPago;
    public decimal TotalPagado;
    public DateTime Fecha = DateTime.Now;
    public List<ImportePago> Importes = new();
}

public class Retiro
{
    public int Id, IdCaja, IdCajero, IdSucursal, IdAdministrador, Documento;
    public string Comentario, Receptor;
    public decimal Monto;
    public DateTime Fecha = DateTime.Now;
    public string NombreAdministrador => Datos.D.Colaboradores.FirstOrDefault(c => c.Id == IdAdministrador)?.Persona?.NombreCompleto;
    public string NombreCajero => Datos.D.Colaboradores.FirstOrDefault(c => c.Id == IdCajero)?.Persona?.NombreCompleto;
    public string NombreCaja => Datos.D.Cajas.FirstOrDefault(c => c.Id == IdCaja)?.NombreCaja;
    public string NombreSucursal => Datos.D.Sucursales.FirstOrDefault(s => s.Id == IdSucursal)?.Nombre;
}

public partial class Datos
{
    public List<Pago> Pagos = new();
    public List<Retiro> Retiros = new();
}

public static partial class Api
{
    /// <summary>The amounts of some payments by kind of payment (1 cash, 2 credit card, 3 debit card, 4 transfer, 5 cheque, 6 current account).</summary>
    static object PorTipo(IEnumerable<Pago> pagos)
    {
        decimal Suma(int tipo) => pagos.SelectMany(p => p.Importes).Where(i => i.IdTipoPago == tipo).Sum(i => i.Monto);
        return new { efectivo = Suma(1), tarjetaCredito = Suma(2), tarjetaDebito = Suma(3), transferenciaBancaria = Suma(4), cheque = Suma(5), cuentaCorriente = Suma(6) };
    }

    /// <summary>The totals of each day with payments.</summary>
    static IEnumerable<JsonNode> PorDia(IEnumerable<Pago> pagos) => pagos.GroupBy(p => p.Fecha.Date).OrderBy(g => g.Key).Select(g =>
    {
        var dia = Camel(PorTipo(g)).AsObject();
        dia["fecha"] = g.Key;
        dia["totalRecaudado"] = g.Sum(p => p.TotalPagado);
        return (JsonNode)dia;
    });

    public static void MapPagos(WebApplication app)
    {
        var d = Datos.D;
        bool EnMes(DateTime f, JsonNode b) => (b.IntN("Mes") is not int mes || f.Month == mes) && (b.IntN("Anio") is not int anio || f.Year == anio);

        app.MapPost("/api/Pago/RegistrarPagoYActualizarDocumento", (JsonObject b) =>
        {
            if (d.Documentos.FirstOrDefault(x => x.Id == b.Int("IdDocumento")) is not Documento doc) return Falla("El documento no existe.");
            if (d.Pagos.Any(p => p.IdDocumento == doc.Id)) return Falla("El documento ya está pagado.");
            var pago = b.Leer<Pago>();
            if (d.Cajas.FirstOrDefault(c => c.Id == pago.IdCaja) is not Caja caja || caja.IdSucursal != pago.IdSucursal) return Falla("La caja no existe en la sucursal.");
            if (pago.Importes.Count == 0 || pago.Importes.Sum(i => i.Monto) != doc.Total) return Falla("Los importes no suman el total del documento.");
            (pago.Id, pago.Fecha) = (Siguiente(d.Pagos, p => p.Id), DateTime.Now);
            d.Pagos.Add(pago);
            (doc.IdTipoAfecto, doc.IdTipoPago) = (b.Int("IdTipoAfecto"), pago.Importes[0].IdTipoPago);
            return Ok(doc.Json(), "Pago registrado y documento actualizado con éxito.");
        });
        app.MapPost("/api/Pago/ObtenerPagoPorIdDocumento", (JsonObject b) => d.Pagos.FirstOrDefault(p => p.IdDocumento == b.Int("IdDocumento")) is Pago p
            ? Ok(new { id = p.Id, id_documento = p.IdDocumento, id_colaborador = p.IdColaborador, id_sucursal = p.IdSucursal, id_caja = p.IdCaja,
                id_ListaItem = d.Documentos.First(x => x.Id == p.IdDocumento).IdListaItem, id_estado_pago = p.IdEstadoPago, fecha_modificacion = p.Fecha, total_Pagado = p.TotalPagado })
            : Falla("El documento no tiene pago registrado."));
        app.MapPost("/api/Pago/ObtenerPagosPorCajaYDia", (JsonObject b) => Ok(d.Pagos.Where(p => p.IdCaja == b.Int("IdCaja") && p.Fecha.Date == b.Fecha("Fecha")?.Date)
            .Select(p =>
            {
                var fila = Camel(PorTipo(new[] { p })).AsObject();
                (fila["fechaHoraPago"], fila["totalPagado"], fila["idDocumento"], fila["idSucursal"], fila["idColaborador"]) = (p.Fecha, p.TotalPagado, p.IdDocumento, p.IdSucursal, p.IdColaborador);
                fila["numerosComprobante"] = string.Join(", ", p.Importes.Select(i => i.NumeroComprobante));
                return fila;
            })));
        app.MapPost("/api/Pago/ObtenerTotalesRecaudadosPorDia", (JsonObject b) => Ok(PorDia(d.Pagos.Where(p => p.IdSucursal == b.Int("IdSucursal") && EnMes(p.Fecha, b)))));
        // A filter sent as null (month, year or register) takes them all.
        app.MapPost("/api/Pago/ObtenerTotalesRecaudadosPorDiaYCaja", (JsonObject b) => Ok(PorDia(d.Pagos.Where(p => p.IdSucursal == b.Int("IdSucursal") && EnMes(p.Fecha, b)
            && (b.IntN("IdCaja") is not int caja || p.IdCaja == caja)))));

        app.MapPost("/api/Sucursal/IngresarRetiro", (JsonObject b) =>
        {
            var r = b.Leer<Retiro>();
            if (d.Cajas.FirstOrDefault(c => c.Id == r.IdCaja) is not Caja caja || caja.IdSucursal != r.IdSucursal) return Falla("La caja no existe en la sucursal.");
            if (r.Monto <= 0) return Falla("El monto del retiro debe ser mayor a 0.");
            (r.Id, r.Fecha, r.Documento) = (Siguiente(d.Retiros, x => x.Id), DateTime.Now, d.Retiros.Count(x => x.IdSucursal == r.IdSucursal) + 1);
            d.Retiros.Add(r);
            return Ok(new { Id = r.Id, id_caja = r.IdCaja, id_cajero = r.IdCajero, id_sucursal = r.IdSucursal, id_administrador = r.IdAdministrador, comentario = r.Comentario,
                documento = r.Documento, fecha = r.Fecha, monto = r.Monto, receptor = r.Receptor, nombreAdministrador = r.NombreAdministrador, nombreCajero = r.NombreCajero,
                nombreCaja = r.NombreCaja, nombreSucursal = r.NombreSucursal });
        });
        IResult Retiros(Func<Retiro, bool> filtro) => Ok(d.Retiros.Where(filtro).Select(r => Camel(r)));
        app.MapPost("/api/Sucursal/TraerRetirosPorCajaYDia", (JsonObject b) => Retiros(r => r.IdCaja == b.Int("IdCaja") && r.Fecha.Date == b.Fecha("Fecha")?.Date));
        app.MapPost("/api/Sucursal/TraerRetirosPorMes", (JsonObject b) => Retiros(r => r.IdSucursal == b.Int("IdSucursal") && EnMes(r.Fecha, b)));
        app.MapPost("/api/Sucursal/TraerRetirosPorMesYCaja", (JsonObject b) => Retiros(r => r.IdSucursal == b.Int("IdSucursal") && r.IdCaja == b.Int("IdCaja") && EnMes(r.Fecha, b)));

        // The lines of the branch's boletas and facturas issued between the two days, both included.
        app.MapPost("/api/Documento/ObtenerItemsVendidos", (JsonObject b) => Ok(d.Documentos
            .Where(x => x.IdSucursal == b.Int("IdSucursal") && (x.IdTipoDocumento == 1 || x.IdTipoDocumento == 2)
                && x.FechaEmision.Date >= b.Fecha("FechaInicio")?.Date && x.FechaEmision.Date <= b.Fecha("FechaFin")?.Date)
            .SelectMany(x => x.ListaItem.Items.Select(i =>
            {
                var producto = i.IdTipoItem == 1 ? d.Productos.FirstOrDefault(p => p.Id == i.Codigo) : null;
                var categoria = producto?.IdCategoria ?? (i.IdTipoItem == 2 ? d.Servicios.FirstOrDefault(s => s.Id == i.Codigo)?.IdTipoServicio : null);
                return new { codigo = i.Codigo, codigoInterno = i.CodigoInterno, codigoProveedor = producto?.CodigoProveedor, cantidad = i.Cantidad, descuentoTotal = i.DescuentoTotal,
                    valorTotal = i.ValorTotal, tipoItem = i.IdTipoItem, categoria, fecha = x.FechaEmision, idDocumento = x.Id };
            }))));
    }
}
