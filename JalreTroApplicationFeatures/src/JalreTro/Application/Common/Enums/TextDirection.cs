/*
 * Text directions, numbered from zero, so the default value is Ltr.
 */
namespace JalreTro.Application.Common.Enums;

public enum TextDirection
{
    Ltr,
    Rtl
}
