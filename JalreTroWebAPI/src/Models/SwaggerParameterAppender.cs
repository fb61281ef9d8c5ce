/*
 * A Swashbuckle operation filter that adds two optional string headers, "BP-Tenant" and
 * "Accept-Language", to every operation in the generated OpenAPI document. It changes only the
 * documentation and does not check or require these headers on real requests.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace JalreTro.WebAPI.Models
{
    public class SwaggerParameterAppender : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // An operation with no declared parameters can have a null list, so one is created
            // before adding.
            if (operation.Parameters == null)
                operation.Parameters = new List<OpenApiParameter>();

            operation.Parameters.Add(new OpenApiParameter
            {
                Name = "BP-Tenant",
                In = ParameterLocation.Header,
                Schema = new OpenApiSchema { Type = "String" },
                Required = false
            });

            operation.Parameters.Add(new OpenApiParameter
            {
                Name = "Accept-Language",
                In = ParameterLocation.Header,
                Schema = new OpenApiSchema { Type = "String" },
                Required = false
            });
        }
    }
}
