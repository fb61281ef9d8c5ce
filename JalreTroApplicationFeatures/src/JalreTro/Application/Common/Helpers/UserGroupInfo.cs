/*
 * Carries a user group's ID, description and department as plain strings.
 */
namespace JalreTro.Application.Common.Helpers
{
    public class UserGroupInfo
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Department { get; set; }
    }
}
