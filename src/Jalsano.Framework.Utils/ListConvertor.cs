/*
 * Turns a list into a one-table DataSet by reflection: the table is named after the type, gets one
 * column per public instance property and one row per item.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;

namespace Jalsano.Framework.Utils
{
    public static class ListConvertor
    {
        /// <summary>
        /// A data set with one table of the list's items, a column for each public property of the type.
        /// </summary>
        public static DataSet ConvertToDataSet(Type type, IList list)
        {
            DataTable table = new DataTable(type.Name);
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
            {
                // Nullable properties get their underlying type, since DataTable columns do not
                // take Nullable<T>.
                table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            }
            foreach (object item in list)
            {
                DataRow row = table.NewRow();
                foreach (PropertyInfo property in properties)
                {
                    // Null property values are stored as DBNull.
                    row[property.Name] = property.GetValue(item, null) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }
    }
}
