/*
 * Script run scope choices, numbered from 1; zero matches neither.
 */
namespace JalreTro.Application.Common.Helpers
{
    public enum RunScriptOption
    {
        ERPWithGalsaro = 1,
        GalsaroOnly = 2
    }
}
