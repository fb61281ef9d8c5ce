/*
 * Carries the fields for creating a tenant as a MediatR request answered with an Envelope of
 * CreateTenantResponse, and maps itself into the entities to store: one Tenant, and one
 * AcGalsaroConfigurations per posted configuration, each linked by the tenant ID the caller passes
 * in.
 */
using MediatR;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.Tenants.Commands.CreateTenant
{
    public class CreateTenantCommand : IRequest<Envelope<CreateTenantResponse>>
    {
        public Guid Id { get; set; }
        public string SubdomainName { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Starts as an empty list, so reading it gives an empty list rather than null unless a
        /// caller assigns null.
        /// </summary>
        public List<GalsaroConfigForPost> GalsaroConfigs { get; set; } = new List<GalsaroConfigForPost>();

        /// <summary>
        /// The parameter shadows the Id property, so the entity gets the caller's value, not the
        /// command's. Every tenant built here starts with IsSEPRegistered false.
        /// </summary>
        public Tenant MapToTenantEntity(Guid Id)
        {
            return new Tenant
            {
                Id = Id,
                SubdomainName = SubdomainName,
                Enabled = Enabled,
                IsSEPRegistered = false
            };
        }

        /// <summary>
        /// DBServerFullName is stored as GalsaroServer. TenantId links the configuration to its
        /// company. New configurations are always marked IsUpdatedLatestVersion.
        /// </summary>
        public AcGalsaroConfigurations MapToAcGalsaroConfigurationEntity(GalsaroConfigForPost GalsaroConfig, Guid TenantId)
        {
            return new AcGalsaroConfigurations
            {
                ID = GalsaroConfig.ID,
                TenantID = TenantId,
                GalsaroDesc = GalsaroConfig.GalsaroDesc,
                GalsaroServer = GalsaroConfig.DBServerFullName,
                GalsaroConStr = GalsaroConfig.GalsaroConStr,
                GalsaroUsername = GalsaroConfig.GalsaroUsername,
                GalsaroPwd = GalsaroConfig.GalsaroPwd,
                DatabaseName = GalsaroConfig.DatabaseName,
                IsUpdatedLatestVersion = true
            };
        }
    }
}
