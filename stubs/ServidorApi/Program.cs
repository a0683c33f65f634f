// Replacement for the program's backend API: an in-memory server with the endpoints that src/ApiController*.cs calls.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.ListenLocalhost(32771, l => l.UseHttps(Certificado())));
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.IncludeFields = true;
    o.SerializerOptions.NumberHandling = JsonNumberHandling.AllowReadingFromString;
});
var app = builder.Build();
// One request at a time: the data lives in plain lists.
var turno = new SemaphoreSlim(1);
app.Use(async (contexto, siguiente) => { await turno.WaitAsync(); try { await siguiente(); } finally { turno.Release(); } });
Datos.Cargar(Path.Combine(AppContext.BaseDirectory, "datos.json"));
foreach (var mapa in typeof(Api).GetMethods().Where(m => m.Name.StartsWith("Map")))
    mapa.Invoke(null, new object[] { app });
// The server's routes, as a plain JSON array.
app.MapGet("/api", (EndpointDataSource fuentes) => fuentes.Endpoints.OfType<RouteEndpoint>().Select(e => e.RoutePattern.RawText));
Console.WriteLine("ServidorApi escuchando en https://localhost:32771");
app.Run();

// Self-signed certificate for localhost, made at every start.
static X509Certificate2 Certificado()
{
    using var rsa = RSA.Create(2048);
    var pedido = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var nombres = new SubjectAlternativeNameBuilder();
    nombres.AddDnsName("localhost");
    nombres.AddIpAddress(IPAddress.Loopback);
    nombres.AddIpAddress(IPAddress.IPv6Loopback);
    pedido.CertificateExtensions.Add(nombres.Build());
    using var cert = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
}
