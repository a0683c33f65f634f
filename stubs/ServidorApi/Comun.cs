// Replacement backend: the answer envelope, body readers and the in-memory data, seeded from datos.json.
using System.Text.Json;
using System.Text.Json.Nodes;

public static partial class Api
{
    /// <summary>The envelope that ApiController reads: success, mensaje and objetoGenerico.</summary>
    public static IResult Ok(object objetoGenerico = null, string mensaje = "Operación exitosa.") =>
        Results.Json(new { success = true, mensaje, objetoGenerico });

    public static IResult Falla(string error) => Results.Json(new { success = false, error });

    public static string Str(this JsonNode b, string k) => b?[k]?.ToString();
    public static int? IntN(this JsonNode b, string k) => decimal.TryParse(b.Str(k), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? (int)v : null;
    public static int Int(this JsonNode b, string k) => b.IntN(k) ?? 0;
    public static decimal Dec(this JsonNode b, string k) => decimal.TryParse(b.Str(k), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
    static readonly JsonSerializerOptions camel = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, IncludeFields = true, Converters = { new Importe() } };

    /// <summary>Amounts written without trailing zeros (18000, not 18000.0): the client shows some back as it reads them.</summary>
    sealed class Importe : System.Text.Json.Serialization.JsonConverter<decimal>
    {
        public override decimal Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) => r.GetDecimal();
        public override void Write(Utf8JsonWriter w, decimal v, JsonSerializerOptions o) => w.WriteNumberValue(v / 1.0000000000000000000000000000m);
    }
    static readonly JsonSerializerOptions leer = new()
    {
        PropertyNameCaseInsensitive = true, IncludeFields = true, NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
    };

    /// <summary>A stored record as the client reads it: its member names in camelCase.</summary>
    public static JsonNode Camel(object o) => JsonSerializer.SerializeToNode(o, camel);

    /// <summary>A body read into a record, whatever the case of its names.</summary>
    public static T Leer<T>(this JsonNode b) => b.Deserialize<T>(leer);

    public static bool Bool(this JsonNode b, string k) => b?[k] is JsonValue v && v.TryGetValue(out bool r) && r;
    public static DateTime? Fecha(this JsonNode b, string k) => DateTime.TryParse(b.Str(k), out var f) ? f : null;

    /// <summary>A RUT as stored: without dots, upper case.</summary>
    public static string Rut(string rut) => rut?.Replace(".", "").Trim().ToUpperInvariant();

    public static int Siguiente<T>(List<T> lista, Func<T, int> id) => lista.Count == 0 ? 1 : lista.Max(id) + 1;
}

/// <summary>Everything the server holds while it runs; each area adds its lists in its own file.</summary>
public partial class Datos
{
    public static Datos D = new();

    public static void Cargar(string ruta)
    {
        var opciones = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
        D = JsonSerializer.Deserialize<Datos>(File.ReadAllText(ruta), opciones);
    }
}
