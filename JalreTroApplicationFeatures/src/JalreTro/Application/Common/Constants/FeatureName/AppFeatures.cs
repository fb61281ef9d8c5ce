namespace JalreTro.Application.Common.Constants.FeatureName;

/// <summary>
/// Feature names under which errors are logged.
/// </summary>
public static class AppFeatures
{
    public const string CreateStockAdjustment = "Create Stock Adjustment";
}
