/*
 * Insert, update or delete choice, numbered from 1; zero matches none.
 */
namespace JalreTro.Application.Common.Helpers
{
    public enum UpdateGalsaroDatabaseOption
    {
        Insert = 1,
        Update = 2,
        Delete = 3
    }
}
