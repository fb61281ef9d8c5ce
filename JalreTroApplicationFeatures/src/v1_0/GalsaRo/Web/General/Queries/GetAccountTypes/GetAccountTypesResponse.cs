/*
 * Account list of ItemInfo ID and description pairs, empty when nothing matched.
 */
using JalreTro.Application.Common.Helpers;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetAccountTypes;
public class GetAccountTypesResponse {
    public List<ItemInfo>? accountTypeList { get; set; }
}
