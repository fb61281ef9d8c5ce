/*
 * File change states, numbered from 1; zero matches no member.
 */
namespace JalreTro.Application.Common.Enums;

public enum FileStatus
{
    Unchanged = 1,
    Modified = 2,
    Deleted = 3
}
