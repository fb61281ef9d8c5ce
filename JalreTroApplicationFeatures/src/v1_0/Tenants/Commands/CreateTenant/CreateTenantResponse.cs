/*
 * Reply of CreateTenant: the new tenant's Guid as text, plus its message.
 */
namespace JalreTro.Application.Features.v1_0.Tenants.Commands.CreateTenant
{
    public class CreateTenantResponse
    {
        public string Id { get; set; }
        public string SuccessMessage { get; set; }
    }
}
