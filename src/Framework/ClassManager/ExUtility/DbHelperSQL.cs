/*
 * Fills a DataSet from one command run on a connection created for that call.
 */
using System.Data;
using System.Data.SqlClient;

namespace BralaRia.ClassManager.ExUtility
{
    public static class DbHelperSQL
    {
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlDataAdapter da = new SqlDataAdapter(commandText, conn))
            {
                // commandType lets commandText name a stored procedure instead of SQL; Fill opens
                // the closed connection and closes it again.
                da.SelectCommand.CommandType = commandType;
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
        }
    }
}
