using System;
using System.Collections.Generic;

namespace De.Lantavo.Common.Extensions
{
    /// <summary>
    /// Tools for dictionaries.
    /// </summary>
    public static class LantavoDictionaryExtensions
    {
        /// <summary>
        /// Takes every entry of source into target: missing keys are added, values that differ
        /// (by equals) are replaced; entries only in target stay.
        /// </summary>
        public static void MergeDictionaries<TKey, TValue>( this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source, Func<TValue, TValue, bool> equals )
        {
            foreach( KeyValuePair<TKey, TValue> pair in source )
            {
                if( !target.TryGetValue( pair.Key, out TValue value ) || !equals( value, pair.Value ) )
                {
                    target[pair.Key] = pair.Value;
                }
            }
        }
    }
}
