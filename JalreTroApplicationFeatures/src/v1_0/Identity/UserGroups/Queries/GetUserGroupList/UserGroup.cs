namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupList
{
    /// <summary>
    /// One user group of the pick list.
    /// </summary>
    public class UserGroup
    {
        public string ID { get; set; }
        public string? Name { get; set; }
    }
}
