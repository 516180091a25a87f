using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Small general helpers for collections and vectors.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// The value stored under key, or defaultValue when the key is missing.
    /// </summary>
    public static TValue GetValue<TKey, TValue>( this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue )
    {
        TValue value;
        return dictionary.TryGetValue( key, out value ) ? value : defaultValue;
    }

    /// <summary>
    /// The first element with the largest key, or the default for an empty source (callers test
    /// the result for that). Deliberately not an extension method, so that x.MaxBy(...) keeps
    /// binding to System.Linq without ambiguity.
    /// </summary>
    public static TSource MaxBy<TSource, TKey>( IEnumerable<TSource> source, Func<TSource, TKey> selector )
    {
        return source.Any() ? Enumerable.MaxBy( source, selector ) : default;
    }

    public static float DistanceSquared( Vector3 a, Vector3 b )
    {
        return ( a - b ).sqrMagnitude;
    }
}
