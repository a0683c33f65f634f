// Replacement backend: the discounts of a branch, and those tied to one of its products or services.
using System.Text.Json.Nodes;

public class Descuento
{
    public int Id, IdSucursal;
    public string NombreDescuento;
    public float PorcentajeDescuento;
    public DateTime? FechaInicio, FechaTermino;
    public DateTime FechaModificacion;
    public bool SinTermino, Estado;

    /// <summary>Takes the values that the forms send; without a start date it keeps its own, or starts now.</summary>
    public void Tomar(JsonNode b)
    {
        (IdSucursal, NombreDescuento, PorcentajeDescuento) = (b.Int("IdSucursal"), b.Str("NombreDescuento"), (float)b.Dec("PorcentajeDescuento"));
        (FechaInicio, FechaTermino) = (b.Fecha("FechaInicio") ?? FechaInicio ?? DateTime.Now, b.Fecha("FechaTermino"));
        (SinTermino, Estado, FechaModificacion) = (b.Bool("SinTermino"), b.Bool("Estado"), DateTime.Now);
    }

    public string Falta(Datos d) =>
        string.IsNullOrWhiteSpace(NombreDescuento) ? "El descuento debe tener nombre."
        : PorcentajeDescuento <= 0 || PorcentajeDescuento >= 100 ? "El porcentaje de descuento debe ser mayor que 0 y menor que 100."
        : !d.Sucursales.Any(s => s.Id == IdSucursal) ? "La sucursal del descuento no existe."
        : !SinTermino && FechaTermino < FechaInicio ? "La fecha de término del descuento es anterior a la de inicio."
        : null;

    /// <summary>Active from its start until it is deactivated or its end date (that whole day) has passed.</summary>
    public bool Activo => Estado && FechaInicio <= DateTime.Now && (SinTermino || !(FechaTermino < DateTime.Today));

    public object Json() => new
    {
        id = Id, idSucursal = IdSucursal, fechaInicio = FechaInicio, fechaTermino = FechaTermino, fechaModificacion = FechaModificacion,
        sinTermino = SinTermino, nombreDescuento = NombreDescuento, estado = Activo, porcentajeDescuento = PorcentajeDescuento
    };
}

/// <summary>A discount tied to a product or to a service.</summary>
public class RelacionDescuento { public int Id, IdDescuento, IdItem; }

public partial class Datos
{
    public List<Descuento> Descuentos = new();
    public List<RelacionDescuento> DescuentosProductos = new(), DescuentosServicios = new();
}

public static partial class Api
{
    public static void MapDescuentos(WebApplication app)
    {
        var d = Datos.D;
        // The active discounts of a branch tied to its products or services, with their tie.
        IEnumerable<(RelacionDescuento r, Descuento x)> Activos(List<RelacionDescuento> relaciones, int idSucursal) =>
            relaciones.Join(d.Descuentos, r => r.IdDescuento, x => x.Id, (r, x) => (r, x)).Where(t => t.x.IdSucursal == idSucursal && t.x.Activo);
        // Stores a new discount, tied to a product or service when a list of ties is given.
        IResult Crear(JsonObject b, List<RelacionDescuento> relaciones, int idItem, string mensaje)
        {
            var descuento = new Descuento();
            descuento.Tomar(b);
            if (descuento.Falta(d) is string falta) return Falla(falta);
            descuento.Id = Siguiente(d.Descuentos, x => x.Id);
            d.Descuentos.Add(descuento);
            relaciones?.Add(new RelacionDescuento { Id = Siguiente(relaciones, r => r.Id), IdDescuento = descuento.Id, IdItem = idItem });
            return Ok(null, mensaje);
        }

        app.MapPost("/api/Descuento/CrearDescuentoSucursal", (JsonObject b) => Crear(b, null, 0, "Descuento de sucursal creado exitosamente."));
        app.MapPost("/api/Descuento/CrearDescuentoYRelacionarProducto", (JsonObject b) =>
            !d.Productos.Any(p => p.Id == b.Int("IdProducto")) ? Falla("El producto del descuento no existe.")
            : Crear(b, d.DescuentosProductos, b.Int("IdProducto"), "Descuento del producto creado exitosamente."));
        app.MapPost("/api/Descuento/CrearDescuentoYRelacionarServicio", (JsonObject b) =>
            !d.Servicios.Any(s => s.Id == b.Int("IdServicio") && s.IdSucursal == b.Int("IdSucursal")) ? Falla("El servicio del descuento no existe en la sucursal.")
            : Crear(b, d.DescuentosServicios, b.Int("IdServicio"), "Descuento del servicio creado exitosamente."));
        app.MapPost("/api/Descuento/CrearOModificarDescuento", (JsonObject b) =>
        {
            var id = b.IntN("Id");
            if (id == null) return Crear(b, null, 0, "Descuento creado exitosamente.");
            var i = d.Descuentos.FindIndex(x => x.Id == id);
            if (i < 0) return Falla("El descuento no existe.");
            var descuento = new Descuento { Id = d.Descuentos[i].Id, FechaInicio = d.Descuentos[i].FechaInicio };
            descuento.Tomar(b);
            if (descuento.Falta(d) is string falta) return Falla(falta);
            d.Descuentos[i] = descuento;
            return Ok(null, descuento.Estado ? "Descuento modificado exitosamente." : "Descuento modificado y dado de baja.");
        });
        app.MapPost("/api/Descuento/DarBajaDescuento", (JsonObject b) =>
        {
            var descuento = d.Descuentos.FirstOrDefault(x => x.Id == b.Int("IdDescuento"));
            if (descuento == null) return Falla("El descuento no existe.");
            if (!descuento.Estado) return Falla("El descuento ya está dado de baja.");
            (descuento.Estado, descuento.FechaModificacion) = (false, DateTime.Now);
            return Ok(null, "Descuento dado de baja exitosamente.");
        });

        // The branch's own discounts, active or not: "estado" tells whether it applies today.
        app.MapPost("/api/Descuento/ObtenerDescuentosActivosPorSucursal", (JsonObject b) => Ok(d.Descuentos
            .Where(x => x.IdSucursal == b.Int("IdSucursal") && !d.DescuentosProductos.Concat(d.DescuentosServicios).Any(r => r.IdDescuento == x.Id))
            .Select(x => x.Json())));
        app.MapPost("/api/Descuento/ObtenerDescuentosProductosPorSucursal", (JsonObject b) => Ok(Activos(d.DescuentosProductos, b.Int("IdSucursal"))
            .Join(d.Productos, t => t.r.IdItem, p => p.Id, (t, p) => new
            {
                idDescuentoProducto = t.r.Id, idDescuento = t.x.Id, nombreDescuento = t.x.NombreDescuento, porcentajeDescuento = t.x.PorcentajeDescuento,
                fechaInicio = t.x.FechaInicio, fechaTermino = t.x.FechaTermino, idProducto = p.Id, nombreProducto = p.NombreCorto, descripcionProducto = p.DescripcionProducto
            })));
        app.MapPost("/api/Descuento/ObtenerDescuentosServiciosPorSucursal", (JsonObject b) => Ok(Activos(d.DescuentosServicios, b.Int("IdSucursal"))
            .Join(d.Servicios, t => t.r.IdItem, s => s.Id, (t, s) => new
            {
                id_descuento_servicio = t.r.Id, id_descuento = t.x.Id, nombre_descuento = t.x.NombreDescuento, porcentaje_descuento = t.x.PorcentajeDescuento,
                fecha_inicio = t.x.FechaInicio, fecha_termino = t.x.FechaTermino, id_servicio = s.Id, nombre_servicio = s.Nombre, descripcion_servicio = s.Descripcion
            })));
        app.MapPost("/api/Descuento/ObtenerDescuentosActivosPorProductoYSucursal", (JsonObject b) => Ok(Activos(d.DescuentosProductos, b.Int("IdSucursal"))
            .Where(t => t.r.IdItem == b.Int("IdProducto")).Select(t => new
            {
                idDescuentoProducto = t.r.Id, idDescuento = t.x.Id, nombreDescuento = t.x.NombreDescuento, procentajeDescuento = t.x.PorcentajeDescuento,
                fechaInicio = t.x.FechaInicio, fechaTermino = t.x.FechaTermino, sinTermino = t.x.SinTermino, fechaModificacion = t.x.FechaModificacion
            })));
        app.MapPost("/api/Descuento/ObtenerDescuentosActivosPorServicioYSucursal", (JsonObject b) => Ok(Activos(d.DescuentosServicios, b.Int("IdSucursal"))
            .Where(t => t.r.IdItem == b.Int("IdServicio")).Select(t => new
            {
                idDescuentoServicio = t.r.Id, idDescuento = t.x.Id, nombreDescuento = t.x.NombreDescuento, procentajeDescuento = t.x.PorcentajeDescuento,
                fechaInicio = t.x.FechaInicio, fechaTermino = t.x.FechaTermino, sinTermino = t.x.SinTermino, fechaModificacion = t.x.FechaModificacion
            })));
    }
}
