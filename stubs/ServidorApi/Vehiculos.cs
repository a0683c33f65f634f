// Replacement backend: the vehicles, one per plate, made or updated by their form or by the work orders that bring them.
using System.Text.Json.Nodes;

public class Vehiculo
{
    public int Id;
    public int? Kilometraje, ProximoServicio;
    public short? Year;
    public string Patente, Marca, Version, Modelo, Motor, Chassis, Color, Faire, Faceite, Fcabina, Fcomb, Trasera, Delantera;

    /// <summary>Takes the values a body brings under these names; what it leaves out is kept.</summary>
    public void Tomar(JsonNode b)
    {
        (Kilometraje, ProximoServicio) = (b.IntN("Kilometraje") ?? Kilometraje, b.IntN("ProximoServicio") ?? ProximoServicio);
        Year = b.IntN("Year") is int y ? (short)y : Year;
        foreach (var f in typeof(Vehiculo).GetFields().Where(f => f.FieldType == typeof(string) && f.Name != nameof(Patente)))
            f.SetValue(this, b.Str(f.Name) ?? f.GetValue(this));
    }

    public JsonNode Json() => Api.Camel(this);
}

public partial class Datos
{
    public List<Vehiculo> Vehiculos = new();

    /// <summary>The vehicle with this plate, made when there is none; null for an empty plate.</summary>
    public Vehiculo GuardarVehiculo(string patente, JsonNode b)
    {
        patente = patente?.Trim().ToUpperInvariant();
        if (string.IsNullOrEmpty(patente)) return null;
        var v = Vehiculos.FirstOrDefault(x => x.Patente == patente);
        if (v == null) Vehiculos.Add(v = new Vehiculo { Id = Api.Siguiente(Vehiculos, x => x.Id), Patente = patente });
        v.Tomar(b);
        return v;
    }
}

public static partial class Api
{
    public static void MapVehiculos(WebApplication app)
    {
        var d = Datos.D;
        app.MapPost("/api/Vehiculo/AltaOModificarVehiculo", (JsonObject b) => d.GuardarVehiculo(b.Str("Patente"), b) is Vehiculo v
            ? Ok(v.Json(), "Vehículo " + v.Patente + " guardado con éxito.") : Falla("Debe ingresar la patente del vehículo."));
        app.MapPost("/api/Vehiculo/TraerVehiculoPorPatente", (JsonObject b) =>
            d.Vehiculos.FirstOrDefault(v => v.Patente == b.Str("Patente")?.Trim().ToUpperInvariant()) is Vehiculo v ? Ok(v.Json()) : Falla("Patente no encontrada."));
        app.MapPost("/api/Vehiculo/TraerVehiculoPorId", (JsonObject b) =>
            d.Vehiculos.FirstOrDefault(v => v.Id == b.Int("IdVehiculo")) is Vehiculo v ? Ok(v.Json()) : Falla("Vehículo no encontrado."));
    }
}
