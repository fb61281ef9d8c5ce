// Part of the FTP stand-in (stand-in for the maker's update server, ftp.updates.example, which cannot be had here).
// Serves a folder of update folders over FTP (FubarDev.FtpServer with its .NET file system) to CheckUpdate's FluentFTP
// client: /TellaNex/TellaNex-<version>/Build NNNN and /VersionUpgrade/TellaNex/TellaNex-<version>/Build NNNN.
// Usage: FtpStandIn [port] [root folder]; the login it accepts is FTP_STANDIN_USER / FTP_STANDIN_PASSWORD
// (default: the login CheckUpdate sends). Defaults: port 21, the updates folder beside this file.
using FtpStandIn;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

var port = args.Length > 0 ? int.Parse(args[0]) : 21;
var root = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "../../../updates"));

var services = new ServiceCollection();
services.AddLogging(b => b.AddConsole().SetMinimumLevel(LogLevel.Warning));
services.Configure<DotNetFileSystemOptions>(opt => opt.RootPath = root);
services.AddFtpServer(builder => builder.UseDotNetFileSystem());
services.AddSingleton<IMembershipProvider>(new UpdateLoginMembershipProvider(
    Environment.GetEnvironmentVariable("FTP_STANDIN_USER") ?? "FTP_USERNAME",
    Environment.GetEnvironmentVariable("FTP_STANDIN_PASSWORD") ?? "FTP_PASSWORD"));
services.Configure<FtpServerOptions>(opt =>
{
    opt.ServerAddress = "127.0.0.1";
    opt.Port = port;
});

using var provider = services.BuildServiceProvider();
var host = provider.GetRequiredService<IFtpServerHost>();
await host.StartAsync(CancellationToken.None);
Console.WriteLine($"FTP stand-in on 127.0.0.1:{port}, serving {root}");

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;
await host.StopAsync(CancellationToken.None);
