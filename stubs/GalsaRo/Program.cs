// Loader for the stand-in of the tenant's ERP database (GalsaRo), which can't be had here.
// Usage: GalsaRoLoader <port | connection string> — runs the *.sql scripts beside it in name order, each split
// into batches at lines holding only GO, on one connection to the master database. 00_database.sql drops and
// creates the database GalsaRoDemo, so each load starts from the seed.
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;

var target = args.Length > 0 ? args[0] : "14330";
var connectionString = target.Contains('=')
    ? target
    : $"Server=127.0.0.1,{target};Database=master;User Id=sa;Password=x;Encrypt=False;TrustServerCertificate=True";

using var connection = new SqlConnection(connectionString);
connection.Open();
foreach (var script in Directory.GetFiles(AppContext.BaseDirectory, "*.sql").OrderBy(Path.GetFileName, StringComparer.Ordinal))
{
    var batches = Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    foreach (var batch in batches.Where(b => !string.IsNullOrWhiteSpace(b)))
    {
        using var command = new SqlCommand(batch, connection) { CommandTimeout = 300 };
        try
        {
            command.ExecuteNonQuery();
        }
        catch (SqlException ex)
        {
            Console.Error.WriteLine($"{Path.GetFileName(script)}: {ex.Message}\n{batch.Trim()[..Math.Min(300, batch.Trim().Length)]}");
            return 1;
        }
    }
    Console.WriteLine($"Loaded {Path.GetFileName(script)}");
}
return 0;
