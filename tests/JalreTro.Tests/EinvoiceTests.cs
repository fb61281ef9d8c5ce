using System.Text;
using System.Text.Json;
using Microsoft.Data.SqlClient;

namespace JalreTro.Tests;

// E-invoice and SEP jobs (J15, J16, J83, J84, e-invoice data and submission) through the API, against the HTTPS
// stand-in (stubs/Https: SepApi, CertPortal, EInvoicePlatform) running on 443 and the ERP stand-in.
public class EinvoiceTests(ErpFixture erp) : IClassFixture<ErpFixture>
{
    private async Task<T?> ErpScalar<T>(string sql, object? args = null)
    {
        await using var con = new SqlConnection(erp.ErpConnectionString);
        await con.OpenAsync();
        await using var cmd = new SqlCommand(sql, con);
        foreach (var p in (args ?? new { }).GetType().GetProperties()) cmd.Parameters.AddWithValue("@" + p.Name, p.GetValue(args) ?? DBNull.Value);
        var value = await cmd.ExecuteScalarAsync();
        return value is null or DBNull ? default : (T)value;
    }

    // The deployment's SEP endpoint rows (AcApiEndpoint) for the paths the SEP stand-in serves.
    private async Task AddSepEndpoints()
    {
        await using var con = new SqlConnection(erp.SharedConnectionString);
        await con.OpenAsync();
        await using var cmd = new SqlCommand(@"
            IF NOT EXISTS (SELECT 1 FROM AcApiEndpoint WHERE [Type] = 'SEP' AND [Desc] = 'SEPRegistration' AND [Version] = 'v1')
                INSERT INTO AcApiEndpoint ([Desc], [Type], [Version], EndpointUrl, Active, CreatedOn) VALUES ('SEPRegistration', 'SEP', 'v1', '/api/v1.0/tenants/register', 1, GETDATE());
            IF NOT EXISTS (SELECT 1 FROM AcApiEndpoint WHERE [Type] = 'SEP' AND [Desc] = 'SEPRecovery' AND [Version] = 'v1')
                INSERT INTO AcApiEndpoint ([Desc], [Type], [Version], EndpointUrl, Active, CreatedOn) VALUES ('SEPRecovery', 'SEP', 'v1', '/api/v1.0/tenants/recover', 1, GETDATE());", con);
        await cmd.ExecuteNonQueryAsync();
    }

    private async Task<(string Tin, JsonElement Registered)> Register()
    {
        await AddSepEndpoints();
        string tin = "C" + Random.Shared.NextInt64(10_000_000_000, 99_999_999_999);
        var registered = await ErpFixture.Payload(await erp.Post("/api/v1.0/SEPSetup/SEPRegistration", new
        {
            subdomainName = "sep" + Guid.NewGuid().ToString("N")[..8], tin, brn = "201901000001", address = "1 Jalan Demo",
            email = "office@demo.example", contact = "60312345678", eInvoiceCutOffDay = 7, sepApiVersion = "v1",
            userInfo = new { username = "admin", userEmail = "admin@jalretro.local" },
            erpInfo = new { erpTenantID = erp.TenantId },
            sepUser = new { username = "sepadmin", password = "Sep@12345" }
        }));
        return (tin, registered);
    }

    [Fact]
    public async Task J15_registers_the_tenant_with_SEP_and_recovers_it_by_TIN()
    {
        var (tin, registered) = await Register();
        string sepTenantId = registered.GetProperty("id").GetString()!;
        Assert.Equal(sepTenantId.ToUpper(), await ErpScalar<string>(
            "SELECT AcSmartSEPTenantID FROM AcTellaNexGalsaRoConfig WHERE AcTellaNexGalsaRoConfigID = @Id", new { Id = erp.ConfigurationId.ToUpper() }));

        var recovered = await ErpFixture.Payload(await erp.Post("/api/v1.0/SEPSetup/SEPRecovery", new { tin, sepApiVersion = "v1", step = 1 }));
        Assert.Equal(erp.TenantId, recovered.GetProperty("erpTenantID").GetString());
        Assert.Equal(sepTenantId, recovered.GetProperty("sepTenantID").GetString());

        var unknown = await erp.Post("/api/v1.0/SEPSetup/SEPRecovery", new { tin = "C00000000000", sepApiVersion = "v1", step = 1 });
        Assert.False(unknown.IsSuccessStatusCode);
    }
}
