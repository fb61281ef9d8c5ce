/*
 * Each constant's value is spelled exactly like its own name. The constants are grouped by
 * company, user, user group and stock take.
 */
namespace JalreTro.Application.Common.Models;

/// <summary>
/// Names of the authorization policies that Program.cs registers, for use in attributes.
/// </summary>
public static class Policies
{
    public const string CanViewCompany = "CanViewCompany";
    public const string CanAddCompany = "CanAddCompany";
    public const string CanEditCompany = "CanEditCompany";
    public const string CanDeleteCompany = "CanDeleteCompany";

    /// <summary>
    /// Users have view, edit and delete policies but no add policy, unlike companies and user
    /// groups.
    /// </summary>
    public const string CanViewUser = "CanViewUser";
    public const string CanEditUser = "CanEditUser";
    public const string CanDeleteUser = "CanDeleteUser";

    public const string CanViewUserGroup = "CanViewUserGroup";
    public const string CanAddUserGroup = "CanAddUserGroup";
    public const string CanEditUserGroup = "CanEditUserGroup";
    public const string CanDeleteUserGroup = "CanDeleteUserGroup";

    /// <summary>
    /// Stock takes can be viewed, edited and completed, and their details assigned or deleted;
    /// there is no policy to add or delete a whole stock take.
    /// </summary>
    public const string CanViewStockTake = "CanViewStockTake";
    public const string CanEditStockTake = "CanEditStockTake";
    public const string CanCompleteStockTake = "CanCompleteStockTake";
    public const string CanAssignStockTakeDetails = "CanAssignStockTakeDetails";
    public const string CanDeleteStockTakeDetails = "CanDeleteStockTakeDetails";
}
