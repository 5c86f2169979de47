/*
 * Turns a value read back from modded save data into T. Null yields a new instance, a T passes
 * through unchanged, a JSON token is deserialized (with a new instance if that gives null), and
 * any other type throws InvalidCastException.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Obmevik.ExpandedPostgame
{
    internal static class SavedValueReader
    {
        internal static T Read<T>(object value) where T : class, new()
        {
            if (value == null) return new T();
            if (value is T typed) return typed;
            if (value is JToken token) return token.ToObject<T>() ?? new T();
            throw new InvalidCastException("Unexpected saved value type: " + value.GetType().FullName);
        }
    }
}
