// Part of the HTTPS stand-in (stand-in for the outside web services the code calls over HTTPS, which cannot be had here).
// One ASP.NET Core app on 127.0.0.1:443 with a self-signed certificate for every host name it serves; /etc/hosts points
// those names at this machine. Each service is one file that maps its routes to its own host names (RequireHost);
// a call to a host or route no file maps gets 404.
// Usage: HttpsStandIn [port] [certificate PEM] [key PEM]. Defaults: 443, certs/standin.crt, certs/standin.key
// (made by make-cert.sh beside this file).
using System.Security.Cryptography.X509Certificates;
using HttpsStandIn;

var port = args.Length > 0 ? int.Parse(args[0]) : 443;
var here = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../.."));
var certPath = args.Length > 1 ? args[1] : Path.Combine(here, "certs/standin.crt");
var keyPath = args.Length > 2 ? args[2] : Path.Combine(here, "certs/standin.key");

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = here });
var certificate = X509Certificate2.CreateFromPemFile(certPath, keyPath);
builder.WebHost.ConfigureKestrel(kestrel =>
    kestrel.Listen(System.Net.IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));

builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.MapLicenceServer();
app.MapSepApi();
app.MapCertPortal();
app.MapEInvoicePlatform();
app.Run();
