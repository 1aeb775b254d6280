using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using LordaVio;

namespace com.daltario.util
{
    /// <summary>
    /// The DAOs' row reader: runs one query and fills an entity from each row, every column into
    /// the property of its name without underscores (CHARGE_WEIGHT_INSTOCK into chargeWeightInstock).
    /// </summary>
    class EntityUtil
    {
        /// <summary>
        /// The parameters alternate name and value; a null value is sent as an empty string.
        /// </summary>
        public static List<T> selectList<T>(string sql, params string[] namesAndValues) where T : new()
        {
            DataTable dataTable = new DataTable();
            using (SqlConnection conn = new SqlConnection(AppConfig.connectionString))
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, conn))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    adapter.SelectCommand.Parameters.AddWithValue(namesAndValues[i], namesAndValues[i + 1] ?? string.Empty);
                }
                adapter.Fill(dataTable);
            }
            List<T> list = new List<T>();
            foreach (DataRow row in dataTable.Rows)
            {
                T entity = new T();
                foreach (DataColumn column in dataTable.Columns)
                {
                    PropertyInfo property = typeof(T).GetProperty(column.ColumnName.Replace("_", ""),
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    // A NULL column leaves the property at its default: null, or 0 for a number.
                    if (property != null && !row.IsNull(column))
                    {
                        property.SetValue(entity, Convert.ChangeType(row[column], property.PropertyType, CultureInfo.InvariantCulture));
                    }
                }
                list.Add(entity);
            }
            return list;
        }
    }
}
