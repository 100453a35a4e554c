/*
 * Holds one SqlConnection built from the configured "SqlCon" string; SqlCon stays null until
 * CreateConnection runs.
 */
using System.Configuration;
using System.Data.SqlClient;

namespace SoltaNex
{
    public class DataLAccess
    {
        public SqlConnection SqlCon;

        public void CreateConnection()
        {
            SqlCon = new SqlConnection(ConfigurationManager.ConnectionStrings["SqlCon"].ConnectionString);
        }
    }
}
