using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace BralaRia.ClassManager.BLL
{
    /// <summary>
    /// The SQL plumbing shared by the BLLs: parameterised commands, the paging query, and rows read into models.
    /// A model property reads and writes the column of the same name (case does not matter).
    /// </summary>
    internal static class DbAccess
    {
        private const BindingFlags Props = BindingFlags.Public | BindingFlags.Instance;

        /// <summary>nameValues: "@name", value, "@name", value, ...</summary>
        private static SqlCommand Command(SqlConnection conn, string sql, object[] nameValues)
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            for (int i = 0; i < nameValues.Length; i += 2)
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            return cmd;
        }

        internal static int Execute(string connStr, string sql, params object[] nameValues)
        {
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();
                return Command(conn, sql, nameValues).ExecuteNonQuery();
            }
        }

        internal static object Scalar(string connStr, string sql, params object[] nameValues)
        {
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();
                return Command(conn, sql, nameValues).ExecuteScalar();
            }
        }

        internal static DataSet Query(string connStr, string sql, params object[] nameValues)
        {
            using (SqlConnection conn = new SqlConnection(connStr))
            using (SqlDataAdapter da = new SqlDataAdapter(Command(conn, sql, nameValues)))
            {
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
        }

        /// <summary>The first row as a model, or null when there is none.</summary>
        internal static T First<T>(string connStr, string sql, params object[] nameValues) where T : new()
        {
            List<T> list = List<T>(connStr, sql, nameValues);
            return list.Count > 0 ? list[0] : default(T);
        }

        internal static List<T> List<T>(string connStr, string sql, params object[] nameValues) where T : new()
        {
            List<T> list = new List<T>();
            DataTable table = Query(connStr, sql, nameValues).Tables[0];
            foreach (DataRow row in table.Rows)
            {
                T model = new T();
                foreach (PropertyInfo p in typeof(T).GetProperties(Props))
                {
                    if (!table.Columns.Contains(p.Name)) continue;
                    object v = row[p.Name];
                    if (p.PropertyType == typeof(long)) p.SetValue(model, v == DBNull.Value ? 0L : Convert.ToInt64(v));
                    else if (p.PropertyType == typeof(DateTime)) p.SetValue(model, v == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(v));
                    else p.SetValue(model, v == DBNull.Value ? "" : v.ToString());
                }
                list.Add(model);
            }
            return list;
        }

        /// <summary>The column values of the model other than its key, as "@name", value pairs.</summary>
        private static List<object> Values(object model, string key, List<string> columns, bool insert)
        {
            List<object> nameValues = new List<object>();
            foreach (PropertyInfo p in model.GetType().GetProperties(Props))
            {
                if (p.Name.Equals(key, StringComparison.OrdinalIgnoreCase)) continue;
                object v = p.GetValue(model);
                // a time never set is "now" in a new row; SQL Server datetime cannot hold DateTime.MinValue
                if (v is DateTime && (DateTime)v < new DateTime(1753, 1, 1))
                    v = insert ? (object)DateTime.Now : DBNull.Value;
                columns.Add(p.Name);
                nameValues.Add("@" + p.Name);
                nameValues.Add(v ?? "");
            }
            return nameValues;
        }

        /// <summary>Inserts the model (all properties but the key) and returns the new id.</summary>
        internal static long Insert(string connStr, string table, string key, object model)
        {
            List<string> columns = new List<string>();
            object[] nameValues = Values(model, key, columns, true).ToArray();
            string sql = "insert into " + table + " (" + string.Join(",", columns) + ") values (@" + string.Join(",@", columns) + ");select SCOPE_IDENTITY()";
            return Convert.ToInt64(Scalar(connStr, sql, nameValues));
        }

        /// <summary>Saves all properties of the model into the row of its key.</summary>
        internal static void Update(string connStr, string table, string key, object model)
        {
            List<string> columns = new List<string>();
            List<object> nameValues = Values(model, key, columns, false);
            nameValues.Add("@" + key);
            nameValues.Add(model.GetType().GetProperty(key, Props | BindingFlags.IgnoreCase).GetValue(model));
            Execute(connStr, "update " + table + " set " + string.Join(",", columns.ConvertAll(c => c + "=@" + c)) + " where " + key + "=@" + key, nameValues.ToArray());
        }

        private static string Where(string where)
        {
            return string.IsNullOrWhiteSpace(where) ? "1=1" : where;
        }

        internal static long Count(string connStr, string table, string where)
        {
            return Convert.ToInt64(Scalar(connStr, "select count(*) from " + table + " where " + Where(where)));
        }

        /// <summary>
        /// One page (1-based) of the rows matching the WHERE fragment, ordered by orderField (orderType 1 = desc, else asc;
        /// the key breaks ties so that pages do not overlap), skipping the earlier pages with "key not in (select top ...)".
        /// </summary>
        internal static string PageSql(string table, string key, long pageSize, long page, string where, string fields, string orderField, int orderType)
        {
            string w = "(" + Where(where) + ")";
            string dir = orderType == 1 ? " desc" : " asc";
            string field = string.IsNullOrWhiteSpace(orderField) ? key : orderField.Trim();
            string order = field + dir;
            if (!field.Equals(key, StringComparison.OrdinalIgnoreCase)) order += "," + key + dir;
            if (string.IsNullOrWhiteSpace(fields)) fields = "*";
            if (pageSize < 0) pageSize = 0;
            string sql = "select top " + pageSize + " " + fields + " from " + table + " where " + w;
            if (page > 1)
                sql += " and " + key + " not in (select top " + (page - 1) * pageSize + " " + key + " from " + table + " where " + w + " order by " + order + ")";
            return sql + " order by " + order;
        }
    }
}
