using GALBERIX.ISQM.Core.Exceptions;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace GALBERIX.ISQM.Core.Extensions
{
    public static class GenericExtensions
    {
        #region Enum

        public static string EnumToString<T>(this T _enum)
        {
            return Enum.GetName(typeof(T), _enum);
        }
        public static T ToEnum<T>(this object _enum) where T : struct 
        {
            // Parsing uses the string form, so both names and numeric strings are accepted;
            // anything else becomes a BadRequestException.
            var result = Enum.TryParse(_enum.ToString(), out T outputEnum);
            if (result) return outputEnum;
            else throw new BadRequestException();
        }

        #endregion Enum

        #region Null or Given Defaults

        public static bool IsNull<T>(this T t) => t == null;

        public static bool IsNotNull<T>(this T t) => t != null;

        public static bool IsNullOrWhiteSpace<T>(this T t) => string.IsNullOrWhiteSpace(t?.ToString());

        public static bool IsNullOrDefault<T>(this T t)
        {
            var defaultT = default(T);
            // Whitespace-only strings also count as default, since they go through the
            // IsNullOrWhiteSpace check.
            var result = (t.IsNullOrWhiteSpace() || t.Equals(defaultT)) ? true : false;
            return result;
        }

        public static bool IsZero<T>(this T t) => t.ToInt32() == 0;

        public static bool IsWithinRange<T>(this T t, int lowerBounds, int upperBounds)
            => t.ToInt32() >= lowerBounds && t.ToInt32() <= upperBounds;

        public static bool IsWithinRange(this DateTime dateTime, DateTime lowerBounds, DateTime upperBounds)
            => dateTime >= lowerBounds && dateTime <= upperBounds;

        #endregion Null or Given Defaults

        #region Type Conversions

        public static Guid ToGuid<T>(this T t)
        {
            var result = t?.ToString();
            // A 36-character string is parsed as a standard hyphenated GUID; anything else has its
            // hyphens removed and is read as an Int32 placed in the first four bytes, e.g. "5"
            // gives 00000005-0000-0000-0000-000000000000 on little-endian hardware.
            if (result.IfNullOrWhitespaceFallbackTo(string.Empty).Length.Equals(36))
            {
                return Guid.Parse(result.IfNullOrWhitespaceFallbackTo(string.Empty));
            }
            else
            {
                var bytes = new byte[16];
                BitConverter.GetBytes(result.IfNullOrWhitespaceFallbackTo(string.Empty).Replace("-", string.Empty).ToInt32()).CopyTo(bytes, 0);
                return new Guid(bytes);
            }
        }

        public static List<string> ParseSeparatedValuesToList<T>(this T value, string splitBy = ",")
        {
            var returnval = new List<string>();
            var values = value.ToString()?.Split(splitBy).ToList();

            // Falls back to ';' when splitBy found no separator, so "a;b" gives ["a","b"] with the
            // default comma.
            if (values?.Count == 1) values = value.ToString()?.Split(";").ToList();

            values?.ToList().ForEach(val => { returnval.Add(val.Trim()); });
            // Entries are trimmed, then duplicates are dropped, keeping the first-seen order.
            return returnval.Distinct().ToList();
        }

        public static bool ToBoolean<T>(this T t)
        {
            if (t.IsNull()) return false;
            // Unparsable input yields false; no exception is thrown.
            Boolean.TryParse(t.ToString(), out bool results);
            return results;
        }

        public static DateTime ToDateTime<T>(this T t)
        {
            if (t.IsNull()) return default(DateTime);
            DateTime.TryParse(t.ToString(), out DateTime results);
            return results;
        }

        public static int ToInt32<T>(this T t)
        {
            if (t.IsNull()) return 0;
            // Text that does not parse, or overflows Int32, becomes 0, so IsZero and IsWithinRange
            // treat such input as 0.
            Int32.TryParse(t.ToString().IfNullOrWhitespaceFallbackTo("0"), out int results);
            return results;
        }

        public static uint ToUInt32<T>(this T t) => Convert.ToUInt32(t);

        /// <summary>
        /// Returns the determined object if it isn't Null. Otherwise it returns the given fallback.
        /// </summary>
        public static T IfNullFallbackTo<T>(this T original, T fallback) => original.IsNull() ? fallback : original;

        #region DataTable Creation

        /// <summary>
        /// This method can be used to convert a List of data into a C# DataTable for export to Excel, therein for import and database storage
        /// </summary>
        /// <param name="data">List<typeparamref name="T"/></param>
        public static DataTable ToDataTable<T>(this List<T> data, string tableName, string columnToSkip)
        {
            return ToDataTable(data, tableName, new List<string>() { columnToSkip });
        }

        /// <summary>
        /// This method can be used to convert a List of data into a C# DataTable for export to Excel, therein for import and database storage
        /// </summary>
        public static DataTable ToDataTable<T>(this List<T> data, string tableName, List<string> columnsToSkip = null)
        {
            try
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
                //This block basically just sets up our data types for every row in the DataTable
                object[] values = new object[properties.Count];
                DataTable dataTable = new DataTable
                {
                    TableName = tableName
                };
                foreach (PropertyDescriptor prop in properties)
                {
                    dataTable.Columns.Add(prop.Name.RemoveAllWhitespace().ToSentence(),
                        data.Count.IsZero() ? string.Empty.GetType() : Nullable.GetUnderlyingType(prop.PropertyType).IfNullFallbackTo(prop.PropertyType));
                }

                //This block fills our Data Table with our List given data
                data.ForEach(item =>
                {
                    for (var i = 0; i < values.Length; i++)
                        values[i] = properties[i].GetValue(item).IfNullFallbackTo(DBNull.Value);
                    dataTable.Rows.Add(values);
                });

                //This block removes columns that we want to flat out ignore like id from the Export
                if (!columnsToSkip.IsNull()) columnsToSkip.ForEach(column => { dataTable.Columns.Remove(column); });
                return dataTable;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                throw;
            }
        }

        #endregion DataTable Creation

        #region Json Conversions

        public static string ToJson<T>(this T t, ReferenceLoopHandling referenceLoopHandling = ReferenceLoopHandling.Error)
        {
            // The default ReferenceLoopHandling.Error makes a self-referencing object throw
            // instead of recursing.
            return JsonConvert.SerializeObject(t, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = referenceLoopHandling });
        }

        public static T MapFromJson<T>(this string json, T expectedType) where T : new()
        {
            // Deserializes to the runtime type of the sample instance, which may be a subtype of
            // T.
            return (T)JsonConvert.DeserializeObject(json, expectedType.GetType());
        }

        #endregion Json Conversions

        #endregion Type Conversions

        #region Text

        /// <summary>
        /// Removes all spaces from the string form of a given object.
        /// </summary>
        public static string RemoveAllWhitespace<T>(this T t) => t?.ToString()?.Trim().Replace(" ", string.Empty);

        /// <summary>
        /// Returns the determined object if it isn't Null, WhiteSpace, etc. Otherwise it returns the given defaultValue or fallback.
        /// </summary>
        public static T IfNullOrWhitespaceFallbackTo<T>(this T original, T fallback) => original.IsNullOrWhiteSpace() ? fallback : original;

        #endregion Text

        #region Collections

        /// <summary>
        /// This method is given a list of objects as its collection, plus a different list of object adds the second given list to the given collection
        /// then it runs an LINQ Distinct query to ensure that only unique values are aggregated.
        /// </summary>
        public static List<T> AddRangeDistinct<T>(this List<T> collection, List<T> rangeToAdd)
        {
            collection.AddRange(rangeToAdd);
            // Returns a new list; the original collection keeps any duplicates that AddRange put
            // in it.
            return collection.Distinct().ToList();
        }

        /// <summary>
        /// This method is given a list of objects as its collection, plus an object adds the second as a single element to the given collection
        /// then it runs an LINQ Distinct query to ensure that only unique values are aggregated.
        /// </summary>
        public static List<T> AddDistinct<T>(this List<T> collection, T toAdd)
        {
            collection.Add(toAdd);
            return collection.Distinct().ToList();
        }

        /// <summary>
        /// Converts a given object collection to a separated values string with commas as the default.
        /// </summary>
        public static string ToSeparatedValues<T>(this IEnumerable<T> collection, string separator = ", ") => string.Join(separator, collection);

        #endregion Collections

        #region Util

        /// <summary>
        /// Returns the class name as a string.
        /// </summary>
        public static string GetClassName<T>(this T obj) => obj.GetType().ToString().Split('.').Last();

        /// <summary>
        /// Returns the string form of the named public property's value, or null when the object has no such
        /// property or it holds null. The name is matched exactly first, then ignoring case ("ID" finds "Id").
        /// </summary>
        public static string GetPropertyValueByName(this object obj, string propertyName) => obj.GetPropertyValueByName<object>(propertyName)?.ToString();

        /// <summary>
        /// Returns the named public property's value as T, or T's default when the object is null, there is no such
        /// property or its value is not a T.
        /// </summary>
        public static T GetPropertyValueByName<T>(this object obj, string propertyName)
        {
            if (obj == null)
                return default(T);
            var property = obj.GetType().GetProperty(propertyName) ?? obj.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property?.GetValue(obj) is T value ? value : default(T);
        }

        /// <summary>
        /// True when any public property, other than those named in propertiesToSkip, is null or whitespace.
        /// </summary>
        public static bool IsAnyPropertyNullOrWhitespace(this object obj, List<string> propertiesToSkip)
            => obj.GetType().GetProperties()
                  .Where(property => propertiesToSkip.IsNull() || !propertiesToSkip.Contains(property.Name))
                  .Any(property => property.GetValue(obj).IsNullOrWhiteSpace());

        /// <summary>
        /// True when every public property of T, other than those named in propertiesToSkip, holds equal values
        /// in both objects.
        /// </summary>
        public static bool IsIdenticalTo<T>(this T obj, T other, List<string> propertiesToSkip)
            => typeof(T).GetProperties()
                  .Where(property => propertiesToSkip.IsNull() || !propertiesToSkip.Contains(property.Name))
                  .All(property => Equals(property.GetValue(obj), property.GetValue(other)));

        #endregion Util
    }
}
