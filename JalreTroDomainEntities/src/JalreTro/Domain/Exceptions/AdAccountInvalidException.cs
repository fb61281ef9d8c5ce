/*
 * Exception for an unparsable account string; it quotes the string and keeps the cause.
 */
using System;

namespace JalreTro.Domain.Exceptions
{
    public class AdAccountInvalidException : Exception
    {
        public AdAccountInvalidException(string adAccount, Exception ex) : base($"AD Account \"{adAccount}\" is invalid.", ex)
        {
        }
    }
}
