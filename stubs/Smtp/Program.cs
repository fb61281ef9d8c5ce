// Stand-in for the mail server the SMTP settings (AppMailSenderOptions) name: the SmtpServer package
// accepts each message and writes it as one .eml file (headers and body as received) to a folder.
// Usage: dotnet SmtpStandIn.dll <port> <folder>
using System.Buffers;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

var port = args.Length > 0 ? int.Parse(args[0]) : 2525;
var folder = Path.GetFullPath(args.Length > 1 ? args[1] : "maildata");
Directory.CreateDirectory(folder);

var options = new SmtpServerOptionsBuilder().ServerName("localhost").Endpoint(e => e.Endpoint(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port))).Build();
var services = new SmtpServer.ComponentModel.ServiceProvider();
services.Add(new FolderMessageStore(folder));

Console.WriteLine($"SMTP stand-in listening on 127.0.0.1:{port}, messages in {folder}");
await new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);

/// <summary>Writes each received message to its own file, named by arrival time, so they sort in order.</summary>
class FolderMessageStore(string folder) : MessageStore
{
    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
                                                       ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        var name = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml";
        var temp = Path.Combine(folder, name + ".part");
        await using (var stream = File.Create(temp))
            foreach (var segment in buffer)
                await stream.WriteAsync(segment, cancellationToken);
        File.Move(temp, Path.Combine(folder, name));
        return SmtpResponse.Ok;
    }
}
