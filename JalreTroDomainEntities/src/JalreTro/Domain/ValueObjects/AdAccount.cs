/*
 * Parses a "domain\name" string into an immutable value object and can turn it back into a string.
 * For splits at the first backslash and wraps any failure in AdAccountInvalidException.
 */
using System;
using System.Collections.Generic;
using JalreTro.Domain.Common.Models;
using JalreTro.Domain.Exceptions;

namespace JalreTro.Domain.ValueObjects
{
    public class AdAccount : ValueObject
    {
        public string Domain { get; private set; }
        public string Name { get; private set; }

        private AdAccount() { }

        public static AdAccount For(string accountString)
        {
            var account = new AdAccount();

            try
            {
                // For "CORP\app" this gives Domain "CORP" and Name "app", and "A\B\C" gives "A"
                // and "B\C". With no backslash the index is -1 and Substring throws. The catch
                // rewraps that, as it does the NullReferenceException for null input.
                var index = accountString.IndexOf("\\", StringComparison.Ordinal);

                account.Domain = accountString.Substring(0, index);
                account.Name = accountString.Substring(index + 1);
            }
            catch (Exception e)
            {
                throw new AdAccountInvalidException(accountString, e);
            }

            return account;
        }

        /// <summary>
        /// Rebuilds "Domain\Name" through ToString, so a round trip returns the parsed text.
        /// </summary>
        public static implicit operator string(AdAccount account)
        {
            return account.ToString();
        }

        public static explicit operator AdAccount(string accountString)
        {
            return For(accountString);
        }

        public override string ToString()
        {
            return $"{Domain}\\{Name}";
        }

        protected override IEnumerable<object> GetAtomicValues()
        {
            yield return Domain;
            yield return Name;
        }
    }
}
