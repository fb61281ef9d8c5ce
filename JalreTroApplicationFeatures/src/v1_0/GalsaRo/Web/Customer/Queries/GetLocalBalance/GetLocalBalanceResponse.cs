/*
 * Response holding one decimal balance, which is 0 when the handler finds no amount.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetLocalBalance
{
   public class GetLocalBalanceResponse
    {
        public decimal balanceAmount { get; set; }
    }
}
