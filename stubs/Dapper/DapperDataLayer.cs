// Stand-in for SST.Dapper, the maker's own data layer, which no registry serves: it opens a
// SqlConnection on the given string and hands the query on to Dapper.
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SST.Dapper
{
    public static class DapperDataLayer
    {
        public static IEnumerable<T> Query<T>(string connectionString, string sql, object parameters)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                return global::Dapper.SqlMapper.Query<T>(connection, sql, parameters);
            }
        }
    }
}
