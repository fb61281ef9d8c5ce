/*
 * Plain holder pairing one sales order header with its detail lines; neither property is
 * initialized, so both start null.
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.SalesOrder;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Commands.CreateSalesOrder
{
    public class CreateSalesOrder
    {

        public SalesOrderHeader DocumentHeader { get; set; }
        public List<SalesOrderDetail> DocumentDetails { get; set; }


    }

}
