using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace HighriseEntityFramework.ExtensionMethods
{
    /// <summary>
    /// Keeps a paging total beside a list, as SqlHelper reads it from a procedure's second result set.
    /// </summary>
    public static class ListExtensions
    {
        static readonly ConditionalWeakTable<object, object> totals = new ConditionalWeakTable<object, object>();

        public static void setTotalRecordCount<T>(this List<T> list, int count)
        {
            totals.AddOrUpdate(list, count);
        }
        public static int getTotalRecordCount<T>(this List<T> list)
        {
            return totals.TryGetValue(list, out object count) ? (int)count : 0;
        }
    }
}

namespace HighriseEntityFramework
{
    public class ListToDataTable
    {
        /// <summary>
        /// One column a public property of T, in declaration order, one row an item.
        /// </summary>
        public DataTable ToDataTable<T>(List<T> items)
        {
            DataTable dt = new DataTable(typeof(T).Name);
            var properties = typeof(T).GetProperties();
            foreach (var property in properties)
                dt.Columns.Add(property.Name, property.PropertyType);
            foreach (T item in items)
            {
                DataRow row = dt.NewRow();
                foreach (var property in properties)
                    row[property.Name] = property.GetValue(item, null) ?? System.DBNull.Value;
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}
