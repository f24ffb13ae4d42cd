// Stands in for Couchbase Lite: the value model of the local document database (JSON values,
// MISSING, and the N1QL rules for comparing, collating and testing them).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Couchbase.Lite.Internal
{
    /// <summary>
    /// The N1QL MISSING value: what a path yields when the document has no such property.
    /// It is distinct from a stored JSON null.
    /// </summary>
    internal sealed class Missing
    {
        public static readonly Missing Value = new Missing();

        private Missing()
        {
        }

        public override string ToString() => "MISSING";
    }

    /// <summary>
    /// Values inside the store are plain JSON values: null, bool, long, double, string,
    /// List&lt;object&gt; and Dictionary&lt;string, object&gt;.
    /// </summary>
    internal static class Values
    {
        /// <summary>
        /// Dates are stored as UTC text to the second, the form the callers write themselves
        /// ("yyyy-MM-ddTHH:mm:ssZ"), so that dates compare correctly as strings.
        /// </summary>
        public static string FormatDate(DateTimeOffset value)
        {
            return value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + "Z";
        }

        /// <summary>
        /// Converts any value a caller hands over into the plain JSON model (deep copy).
        /// </summary>
        public static object Normalize(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case Missing _:
                    return null;
                case string s:
                    return s;
                case bool b:
                    return b;
                case char c:
                    return c.ToString();
                case sbyte or byte or short or ushort or int or uint or long:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case ulong ul:
                    return ul <= long.MaxValue ? (object)(long)ul : (double)ul;
                case float f:
                    return (double)f;
                case double d:
                    return d;
                case decimal m:
                    return (double)m;
                case Enum e:
                    return e.ToString();
                case DateTime dt:
                    return FormatDate(dt.Kind == DateTimeKind.Unspecified ? new DateTimeOffset(DateTime.SpecifyKind(dt, DateTimeKind.Local)) : new DateTimeOffset(dt));
                case DateTimeOffset dto:
                    return FormatDate(dto);
                case Guid g:
                    return g.ToString();
                case byte[] bytes:
                    return Convert.ToBase64String(bytes);
                case MutableDictionaryObject md:
                    return Normalize(md.Content);
                case MutableArrayObject ma:
                    return Normalize(ma.Content);
                case Document doc:
                    return Normalize(doc.Body);
                case JValue jv:
                    return Normalize(jv.Value);
                case JObject jo:
                    return jo.Properties().ToDictionary(p => p.Name, p => Normalize(p.Value));
                case JArray ja:
                    return ja.Select(Normalize).ToList();
                case IDictionary<string, object> dictionary:
                    {
                        var result = new Dictionary<string, object>(dictionary.Count);
                        foreach (var pair in dictionary)
                        {
                            result[pair.Key] = Normalize(pair.Value);
                        }
                        return result;
                    }
                case IDictionary nonGeneric:
                    {
                        var result = new Dictionary<string, object>();
                        foreach (DictionaryEntry entry in nonGeneric)
                        {
                            result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Normalize(entry.Value);
                        }
                        return result;
                    }
                case IEnumerable enumerable:
                    {
                        var result = new List<object>();
                        foreach (var item in enumerable)
                        {
                            result.Add(Normalize(item));
                        }
                        return result;
                    }
                default:
                    // Any other object (a plain class, an anonymous type) is stored as the JSON
                    // object its public properties make.
                    return Normalize(JToken.FromObject(value));
            }
        }

        /// <summary>
        /// Deep copy of a value of the plain JSON model, so that nothing handed out can change
        /// the store.
        /// </summary>
        public static object Copy(object value)
        {
            switch (value)
            {
                case Dictionary<string, object> dictionary:
                    return dictionary.ToDictionary(p => p.Key, p => Copy(p.Value));
                case List<object> list:
                    return list.Select(Copy).ToList();
                default:
                    return value;
            }
        }

        /// <summary>
        /// Rank of a value's type in N1QL collation: MISSING &lt; NULL &lt; booleans &lt; numbers
        /// &lt; strings &lt; arrays &lt; objects.
        /// </summary>
        private static int TypeRank(object value)
        {
            switch (value)
            {
                case Missing _: return 0;
                case null: return 1;
                case bool _: return 2;
                case long _:
                case double _: return 3;
                case string _: return 4;
                case List<object> _: return 5;
                case Dictionary<string, object> _: return 6;
                default: return 7;
            }
        }

        /// <summary>
        /// N1QL collation order; used by ORDER BY and by the relational operators.
        /// </summary>
        public static int Collate(object left, object right)
        {
            int leftRank = TypeRank(left);
            int rightRank = TypeRank(right);

            if (leftRank != rightRank)
            {
                return leftRank.CompareTo(rightRank);
            }

            switch (left)
            {
                case bool leftBool:
                    return leftBool.CompareTo((bool)right);
                case long leftLong when right is long rightLong:
                    return leftLong.CompareTo(rightLong);
                case long _:
                case double _:
                    return Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture));
                case string leftString:
                    return Math.Sign(string.CompareOrdinal(leftString, (string)right));
                case List<object> leftList:
                    {
                        var rightList = (List<object>)right;
                        for (int i = 0; i < Math.Min(leftList.Count, rightList.Count); i++)
                        {
                            int c = Collate(leftList[i], rightList[i]);
                            if (c != 0)
                            {
                                return c;
                            }
                        }
                        return leftList.Count.CompareTo(rightList.Count);
                    }
                case Dictionary<string, object> leftObject:
                    {
                        var rightObject = (Dictionary<string, object>)right;
                        if (leftObject.Count != rightObject.Count)
                        {
                            return leftObject.Count.CompareTo(rightObject.Count);
                        }

                        var leftKeys = leftObject.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList();
                        var rightKeys = rightObject.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList();
                        for (int i = 0; i < leftKeys.Count; i++)
                        {
                            int c = string.CompareOrdinal(leftKeys[i], rightKeys[i]);
                            if (c != 0)
                            {
                                return Math.Sign(c);
                            }
                        }
                        foreach (var key in leftKeys)
                        {
                            int c = Collate(leftObject[key], rightObject[key]);
                            if (c != 0)
                            {
                                return c;
                            }
                        }
                        return 0;
                    }
                default:
                    return 0;
            }
        }

        /// <summary>
        /// N1QL "=": MISSING if either side is MISSING, NULL if either side is NULL, false for
        /// values of different types.
        /// </summary>
        public static object EqualTo(object left, object right)
        {
            if (left is Missing || right is Missing)
            {
                return Missing.Value;
            }

            if (left == null || right == null)
            {
                return null;
            }

            if (TypeRank(left) != TypeRank(right))
            {
                return false;
            }

            return Collate(left, right) == 0;
        }

        /// <summary>
        /// N1QL relational operators; the comparison argument says which outcomes of the
        /// collation are true.
        /// </summary>
        public static object Compare(object left, object right, Func<int, bool> comparison)
        {
            if (left is Missing || right is Missing)
            {
                return Missing.Value;
            }

            if (left == null || right == null)
            {
                return null;
            }

            return comparison(Collate(left, right));
        }

        /// <summary>
        /// N1QL's reading of a value as a condition: MISSING and NULL stay as they are, false,
        /// 0, "", [] and {} are false, every other value is true.
        /// </summary>
        public static object Truth(object value)
        {
            switch (value)
            {
                case Missing _:
                    return Missing.Value;
                case null:
                    return null;
                case bool b:
                    return b;
                case long l:
                    return l != 0;
                case double d:
                    return d != 0 && !double.IsNaN(d);
                case string s:
                    return s.Length > 0;
                case List<object> list:
                    return list.Count > 0;
                case Dictionary<string, object> dictionary:
                    return dictionary.Count > 0;
                default:
                    return true;
            }
        }

        public static bool IsTrue(object value) => Truth(value) is bool b && b;

        public static bool IsFalse(object value) => Truth(value) is bool b && !b;

        /// <summary>
        /// Follows a property path ("a.b.c", "list[0].name") from a value; MISSING when any step
        /// is absent.
        /// </summary>
        public static object Walk(object value, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return value;
            }

            foreach (var part in SplitPath(path))
            {
                if (part is string key)
                {
                    if (value is Dictionary<string, object> dictionary && dictionary.TryGetValue(key, out var next))
                    {
                        value = next;
                    }
                    else
                    {
                        return Missing.Value;
                    }
                }
                else
                {
                    int index = (int)part;
                    if (value is List<object> list)
                    {
                        if (index < 0)
                        {
                            index += list.Count;
                        }
                        if (index < 0 || index >= list.Count)
                        {
                            return Missing.Value;
                        }
                        value = list[index];
                    }
                    else
                    {
                        return Missing.Value;
                    }
                }
            }

            return value;
        }

        private static IEnumerable<object> SplitPath(string path)
        {
            foreach (var segment in path.Split('.'))
            {
                var name = segment;
                int bracket = name.IndexOf('[');
                var key = bracket >= 0 ? name.Substring(0, bracket) : name;
                if (key.Length > 0)
                {
                    yield return key;
                }

                while (bracket >= 0)
                {
                    int close = name.IndexOf(']', bracket);
                    if (close < 0)
                    {
                        yield break;
                    }
                    if (int.TryParse(name.Substring(bracket + 1, close - bracket - 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var index))
                    {
                        yield return index;
                    }
                    bracket = name.IndexOf('[', close);
                }
            }
        }

        /// <summary>
        /// The last component of a property path, which Couchbase Lite uses as a column name.
        /// </summary>
        public static string LastPathComponent(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            var last = path.Split('.').Last();
            int bracket = last.IndexOf('[');
            return bracket > 0 ? last.Substring(0, bracket) : last;
        }
    }
}
