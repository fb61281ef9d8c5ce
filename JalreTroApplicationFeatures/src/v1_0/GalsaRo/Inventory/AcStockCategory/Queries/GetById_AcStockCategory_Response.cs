/*
 * Wraps the single stock category record returned by the get-by-ID query. The data property stays
 * null when no row matched.
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Inventory;
using JalreTro.Domain.Entities;
using System.Text.Json.Serialization;
using AcStockCategoryObjects = JalreTro.Application.Common.Helpers.GalsaRo.Inventory.AcStockCategoryObjects;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Inventory.AcStockCategory.Queries;

public class GetById_AcStockCategory_Response  {
    
    public AcStockCategoryObjects.AcStockCategory data { get; set; }

}
