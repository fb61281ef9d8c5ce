/*
 * Holds the text message returned after a tenant's SEP registration is cleared.
 */
namespace JalreTro.Application.Features.v1._0.SEPSetup.Commands.SyncSEPDeleteTenant;

public class SyncSEPDeleteTenantResponse
{
    public string? message { get; set; }
}
