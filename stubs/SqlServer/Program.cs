// Part of the SQL Server stand-in (stand-in for Microsoft SQL Server, which cannot be had here).
// Usage: SqlServerStandIn [port] [data folder]; or SQLSTANDIN_PORT and SQLSTANDIN_DATA. Defaults: 14330, ./sqldata.
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;

int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSTANDIN_PORT") ?? "14330");
string data = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SQLSTANDIN_DATA") ?? "./sqldata";
var engine = new Engine(data);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, databases in {engine.Dir}");
while (true)
{
    var socket = listener.AcceptSocket();
    socket.NoDelay = true;
    new Thread(() => new TdsConnection(socket, engine).Run()) { IsBackground = true }.Start();
}
