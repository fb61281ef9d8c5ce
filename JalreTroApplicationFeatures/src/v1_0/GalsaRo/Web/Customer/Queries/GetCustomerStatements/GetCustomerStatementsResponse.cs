/*
 * Declares the response shape that carries a list of customers, each as a CustomerInfo, under the
 * customerList property.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Helpers;

using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Helpers;
using Dapper;
using Microsoft.Extensions.Options;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Primitives;
using FluentValidation;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Helpers.GalsaRo;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerStatements
{
    public class GetCustomerStatementsResponse
    {
        /// <summary>
        /// Has no initializer, so it stays null until a list is assigned.
        /// </summary>
        public List<CustomerInfo> customerList { get; set; }
    }
}
