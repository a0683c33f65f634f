// Replacement backend: the services of each branch, made from the form or in bulk from a sheet.
using System.Text.Json.Nodes;

public class Servicio
{
    public int Id, IdSucursal, IdTipoServicio;
    public int? Minutos;
    public string Nombre, Descripcion;
    public decimal Precio;
    public float? BonificacionPorcentaje;
    public decimal? BonificacionValor, BonificacionTotal;

    /// <summary>Takes a service's values as the form and the bulk load send them; amounts lose the
    /// trailing zeros the client writes (12500.0 is kept as 12500), and a bonus percentage or total
    /// not sent is kept as 0, the number the form reads.</summary>
    public void Tomar(JsonNode b)
    {
        (Nombre, Descripcion, IdSucursal, IdTipoServicio) = (b.Str("Nombre"), b.Str("Descripcion"), b.Int("IdSucursal"), b.Int("IdTipoServicio"));
        (Precio, Minutos) = (b.Dec("Precio") / 1.0000000000000000000000000000m, b.IntN("Minutos"));
        BonificacionPorcentaje = (float)b.Dec("BonificacionPorcentaje");
        BonificacionValor = b["BonificacionValor"] == null ? null : b.Dec("BonificacionValor") / 1.0000000000000000000000000000m;
        BonificacionTotal = b.Dec("BonificacionTotal") / 1.0000000000000000000000000000m;
    }

    /// <summary>Why the branch or the service type cannot take it, or null.</summary>
    public string Falta(Datos d) =>
        string.IsNullOrWhiteSpace(Nombre) ? "El servicio debe tener nombre."
        : !d.Sucursales.Any(s => s.Id == IdSucursal) ? "La sucursal del servicio " + Nombre + " no existe."
        : !d.TiposServicio.Any(t => t.Id == IdTipoServicio) ? "El tipo de servicio de " + Nombre + " no existe."
        : null;

    public object Json() => new
    {
        id = Id, nombre = Nombre, descripcion = Descripcion, precio = Precio, minutos = Minutos, idSucursal = IdSucursal,
        idTipoServicio = IdTipoServicio, bonificacionPorcentaje = BonificacionPorcentaje, bonificacionValor = BonificacionValor,
        bonificacionTotal = BonificacionTotal
    };
}

public partial class Datos
{
    public List<Servicio> Servicios = new();
}

public static partial class Api
{
    public static void MapServicios(WebApplication app)
    {
        var d = Datos.D;
        app.MapPost("/api/Servicio/TraerServiciosPorSucursal", (JsonObject b) =>
            Ok(d.Servicios.Where(s => s.IdSucursal == b.Int("IdSucursal")).Select(s => s.Json())));
        app.MapPost("/api/Servicio/AltaOModificarServicio", (JsonObject b) =>
        {
            var id = b.IntN("Id");
            var servicio = new Servicio();
            servicio.Tomar(b);
            if (servicio.Falta(d) is string falta) return Falla(falta);
            servicio.Id = id ?? Siguiente(d.Servicios, s => s.Id);
            var i = d.Servicios.FindIndex(s => s.Id == servicio.Id);
            if (id != null && i < 0) return Falla("El servicio no existe.");
            if (i < 0) d.Servicios.Add(servicio); else d.Servicios[i] = servicio;
            return Ok(servicio.Json(), id == null ? "Servicio creado exitosamente." : "Servicio modificado exitosamente.");
        });
        // The client reads only the HTTP status here: a sheet that cannot be taken whole is a 400.
        // A service already named so in its branch is updated.
        app.MapPost("/api/Servicio/CargaMasivaServicios", (JsonArray filas) =>
        {
            var servicios = filas.Select(f => { var s = new Servicio(); s.Tomar(f); return s; }).ToList();
            var falta = servicios.Count == 0 ? "La planilla no trae servicios." : servicios.Select(s => s.Falta(d)).FirstOrDefault(f => f != null);
            if (falta != null) return Results.Json(new { success = false, error = falta }, statusCode: 400);
            foreach (var s in servicios)
            {
                var i = d.Servicios.FindIndex(x => x.IdSucursal == s.IdSucursal && x.Nombre == s.Nombre);
                s.Id = i < 0 ? Siguiente(d.Servicios, x => x.Id) : d.Servicios[i].Id;
                if (i < 0) d.Servicios.Add(s); else d.Servicios[i] = s;
            }
            return Ok(null, "Carga masiva de servicios: " + servicios.Count + " guardados.");
        });
    }
}
