// Replacement backend: the work orders of each branch, with their customer, vehicle, cart, services and operators, and their vouchers.
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

/// <summary>A service unit of an order: its operator and its state (1 not started ... 4 done), dated when the state last changed.</summary>
public class OperadorServicio
{
    public int Id, IdOT, IdServicio, IdEstadoServicio = 1;
    public int? IdOperador;
    public decimal ValorServicio;
    public string NombreServicio;
    public DateTime? Fecha;
}

public class OrdenDeTrabajo
{
    public int Id, NumeroOrden, IdSucursal, IdCliente, IdTipoCliente, IdVehiculo, IdEstadoOT = 1, IdSupervisor, TiempoEstimado;
    public int? NumeroDocumento, IdEstadoNotificacionOT, Kilometraje, KilometrajeSalida, ProximoServicio;
    public short? Year;
    public string RutCliente, NombreCliente, Solicitante, Comentario, ComentarioSalida, Patente, Marca, Version, Modelo, Motor, Chassis, Color,
        Faire, Faceite, Fcabina, Fcomb, Trasera, Delantera;
    public decimal ValorServicios;
    public DateTime FechaEntrada, FechaModificacion;
    public DateTime? FechaSalida;
    public ListaItem Carro = new();
    [JsonIgnore] public List<OperadorServicio> Operadores = new();

    public int IdListaItem => Carro.IdListaItem;
    public JsonNode Json() => Api.Camel(this);
}

public partial class Datos
{
    public List<OrdenDeTrabajo> Ordenes = new();

    /// <summary>Stores an order as its form sends it: a new one takes the next number of its branch; the vehicle is stored
    /// under its plate and a customer not yet known is registered; closing an order finishes its services.</summary>
    public string GuardarOrden(JsonNode b, out OrdenDeTrabajo orden)
    {
        var o = orden = b.Leer<OrdenDeTrabajo>();
        var anterior = b.IntN("Id") is int id ? Ordenes.FirstOrDefault(x => x.Id == id) : null;
        if (b.IntN("Id") != null && anterior == null) return "La orden de trabajo no existe.";
        if (Sucursales.All(s => s.Id != o.IdSucursal)) return "La sucursal no existe.";
        if (string.IsNullOrWhiteSpace(o.RutCliente)) return "La orden debe tener un cliente.";
        if (Colaboradores.All(c => c.Id != o.IdSupervisor)) return "El supervisor no existe.";
        var operadores = b["OperadoresServicios"]?.Leer<List<OperadorServicio>>() ?? new();
        if (operadores.FirstOrDefault(s => Servicios.All(x => x.Id != s.IdServicio)) is OperadorServicio sinServicio) return $"El servicio {sinServicio.IdServicio} no existe.";
        if (operadores.Any(s => s.IdOperador != null && Colaboradores.All(c => c.Id != s.IdOperador))) return "El operador asignado no existe.";
        var vehiculo = GuardarVehiculo(b.Str("PatenteVehiculo"), b);
        if (vehiculo == null) return "La orden debe tener la patente del vehículo.";

        (o.Patente, o.IdVehiculo, o.Fcabina, o.IdTipoCliente, o.RutCliente) = (vehiculo.Patente, vehiculo.Id, vehiculo.Fcabina, b.Int("TipoCliente"), Api.Rut(o.RutCliente));
        if (o.IdTipoCliente == Cliente.TipoEmpresa ? EmpresaPorRut(o.RutCliente) == null : PersonaPorRut(o.RutCliente) == null)
        {
            if (o.IdTipoCliente == Cliente.TipoEmpresa)
                GuardarEmpresa(new JsonObject { ["rut"] = o.RutCliente, ["razon_social"] = o.NombreCliente, ["direccion"] = b.Str("DireccionCliente"), ["comuna"] = b.Str("ComunaCliente"),
                    ["ciudad"] = b.Str("CiudadCliente"), ["telefono_principal"] = b.Str("TelefonoCliente"), ["telefono_secundario"] = b.Str("TelefonoSecundarioCliente"), ["email"] = b.Str("EmailCliente") });
            else
                GuardarPersona(o.RutCliente, o.NombreCliente, null, b.Str("DireccionCliente"), b.Str("ComunaCliente"), b.Str("CiudadCliente"),
                    b.Str("TelefonoCliente"), b.Str("TelefonoSecundarioCliente"), b.Str("EmailCliente"));
        }
        o.IdCliente = GuardarCliente(o.RutCliente, o.IdTipoCliente, out _).Id;

        o.Carro = b["ListaItem"]?.Leer<ListaItem>() ?? new ListaItem();
        o.Carro.IdListaItem = anterior?.Carro.IdListaItem ?? SiguienteLista();
        Ordenar(o.Carro, o.IdSucursal);
        var siguiente = Api.Siguiente(Ordenes.SelectMany(x => x.Operadores).ToList(), s => s.Id);
        foreach (var s in operadores)
        {
            if (o.IdEstadoOT == 3) s.IdEstadoServicio = 4;
            var previo = anterior?.Operadores.FirstOrDefault(x => x.Id == s.Id);
            s.Id = previo?.Id ?? siguiente++;
            s.NombreServicio ??= Servicios.First(x => x.Id == s.IdServicio).Nombre;
            s.Fecha = previo != null && previo.IdEstadoServicio == s.IdEstadoServicio ? previo.Fecha : DateTime.Now;
        }
        o.Operadores = operadores;

        o.FechaModificacion = DateTime.Now;
        if (o.IdEstadoOT == 3) o.FechaSalida ??= DateTime.Now;
        if (anterior == null)
        {
            (o.Id, o.FechaEntrada) = (Api.Siguiente(Ordenes, x => x.Id), DateTime.Now);
            o.NumeroOrden = Ordenes.Where(x => x.IdSucursal == o.IdSucursal).Select(x => x.NumeroOrden).DefaultIfEmpty().Max() + 1;
            Ordenes.Add(o);
        }
        else
        {
            (o.Id, o.NumeroOrden, o.FechaEntrada, o.NumeroDocumento) = (anterior.Id, anterior.NumeroOrden, anterior.FechaEntrada, o.NumeroDocumento ?? anterior.NumeroDocumento);
            Ordenes[Ordenes.IndexOf(anterior)] = o;
        }
        foreach (var s in o.Operadores) s.IdOT = o.Id;
        return null;
    }
}

public static partial class Api
{
    public static void MapOrdenesDeTrabajo(WebApplication app)
    {
        var d = Datos.D;
        IResult Lista(JsonNode b, Func<OrdenDeTrabajo, bool> cual) =>
            Ok(d.Ordenes.Where(o => o.IdSucursal == b.Int("IdSucursal") && cual(o)).Select(o => o.Json()));
        var lunes = () => DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
        object Operador(OperadorServicio s) => new
        {
            id = s.Id, idOT = s.IdOT, idServicio = s.IdServicio, idOperador = s.IdOperador, idEstadoServicio = s.IdEstadoServicio,
            valorServicio = s.ValorServicio, nombreServicio = s.NombreServicio, fecha = s.Fecha
        };

        app.MapPost("/api/OrdenDeTrabajo/CrearOModificarOrdenDeTrabajo", (JsonObject b) =>
            d.GuardarOrden(b, out var o) is string error ? Falla(error) : Ok(o.Json(), $"Orden de trabajo N° {o.NumeroOrden} guardada."));
        app.MapPost("/api/OrdenDeTrabajo/ObtenerOTPorId", (JsonObject b) =>
            d.Ordenes.FirstOrDefault(o => o.Id == b.Int("IdOrdenTrabajo")) is OrdenDeTrabajo o ? Ok(o.Json()) : Falla("La orden de trabajo no existe."));
        app.MapPost("/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoDiaActual", (JsonObject b) => Lista(b, o => o.FechaEntrada.Date == DateTime.Today));
        app.MapPost("/api/OrdenDeTrabajo/ObtenerOrdenesDeTrabajoSemanaActual", (JsonObject b) => Lista(b, o => o.FechaEntrada >= lunes()));
        app.MapPost("/api/OrdenDeTrabajo/ObtenerOTsPorSucursal", (JsonObject b) => Lista(b, o => true));
        app.MapPost("/api/OrdenDeTrabajo/ObtenerOperadoresPorOrdenDeTrabajo", (JsonObject b) =>
            d.Ordenes.FirstOrDefault(o => o.Id == b.Int("IdOrdenTrabajo")) is OrdenDeTrabajo o ? Ok(o.Operadores.Select(Operador)) : Falla("La orden de trabajo no existe."));
        // This one's failure is read from "mensaje".
        app.MapPost("/api/OrdenDeTrabajo/ObtenerServiciosPorOperador", (JsonObject b) => d.Colaboradores.Any(c => c.Id == b.Int("IdOperario"))
            ? Ok(d.Ordenes.SelectMany(o => o.Operadores).Where(s => s.IdOperador == b.Int("IdOperario")).OrderBy(s => s.Fecha).Select(Operador))
            : Results.Json(new { success = false, mensaje = "El colaborador no existe." }));
        // The order keeps the id of its voucher under NumeroDocumento: the form sends it back as the voucher's id to update it.
        app.MapPost("/api/Documento/AsignarDocumentoAOrden", (JsonObject b) =>
        {
            if (d.Ordenes.FirstOrDefault(o => o.Id == b.Int("IdOrdenTrabajo")) is not OrdenDeTrabajo o) return Falla("La orden de trabajo no existe.");
            if (d.Documentos.FirstOrDefault(x => x.Id == b.Int("IdDocumento")) is not Documento doc) return Falla("El documento no existe.");
            (o.NumeroDocumento, o.FechaModificacion) = (doc.Id, DateTime.Now);
            return Ok(null, $"{doc.NombreTipo} N° {doc.NumeroDocumento} asignado a la orden de trabajo N° {o.NumeroOrden}.");
        });
    }
}
