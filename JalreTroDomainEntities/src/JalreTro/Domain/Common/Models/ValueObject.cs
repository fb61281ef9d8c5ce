/*
 * Value equality: two objects are equal when their types match and GetAtomicValues yields equal
 * sequences in order. The hash folds from 17 as hash*23+item, with nulls as 0, so ints 1 and 2
 * give 9018.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalreTro.Domain.Common.Models
{
    public abstract class ValueObject
    {
        protected abstract IEnumerable<object> GetAtomicValues();

        public override bool Equals(object? obj)
        {
            if (obj is null || obj.GetType() != GetType())
                return false;
            return GetAtomicValues().SequenceEqual(((ValueObject)obj).GetAtomicValues());
        }

        public override int GetHashCode()
        {
            return GetAtomicValues().Aggregate(17, (hash, value) => hash * 23 + (value?.GetHashCode() ?? 0));
        }
    }
}
