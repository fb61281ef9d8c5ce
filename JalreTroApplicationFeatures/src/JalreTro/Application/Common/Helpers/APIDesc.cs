/*
 * Holds two string constants, each set to the same text as its own name.
 */
namespace JalreTro.Application.Common.Helpers
{
    public class APIDesc
    {
        public const string SEPRecovery = "SEPRecovery";
        public const string SEPRegistration = "SEPRegistration";
    }
}
