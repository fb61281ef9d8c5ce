/*
 * Four outcomes of comparing database and application versions, numbered 1 to 4.
 */
namespace JalreTro.Application.Common.Helpers
{
    public enum VersionStatus
    {
        DatabaseNotUpdate = 1,
        ApplicationNotUpdate = 2,
        DatabaseAndApplicationMatch = 3,
        VersionNotFound = 4
    }
}
