/*
 * Holds the built document number and the AsID of the numbering row it came from; both stay null
 * when no row was selected.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetDocumentRunningNumber
{
    public class GetDocumentRunningNumberResponse
    {
        public string documentNumber { get; set; }
        public string documetAsID { get; set; }
    }
}
