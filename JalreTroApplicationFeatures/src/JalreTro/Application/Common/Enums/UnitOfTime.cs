/*
 * Time units, numbered from zero, so the default value is Minutes.
 */
namespace JalreTro.Application.Common.Enums;

public enum UnitOfTime
{
    Minutes,
    Hours,
    Days,
    Month
}
