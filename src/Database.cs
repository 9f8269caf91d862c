/*
 * Runs the two account stored procedures against the database named by the ChatDb connection
 * string and returns each one's single scalar result as text. Every call opens its own connection,
 * and the using blocks dispose the connection and command even when the call throws. The login
 * page branches on the returned strings "0" and "1".
 */
using System.Web;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

public static class Database
{
    /// <summary>
    /// Read once, when the class is first used; if no ChatDb entry exists, the indexer yields null
    /// and the type fails to initialize.
    /// </summary>
    private static string ConnectionString = ConfigurationManager.ConnectionStrings["ChatDb"].ConnectionString;

    public static string RegisterUser(string Username, string Password)
    {
        using (SqlConnection connection = new SqlConnection(ConnectionString))
        {
            using (SqlCommand RegisterUser = new SqlCommand("RegisterUser", connection))
            {
                RegisterUser.CommandType = CommandType.StoredProcedure;
                RegisterUser.Parameters.Add("@Username", SqlDbType.VarChar).Value = Username;
                RegisterUser.Parameters.Add("@Password", SqlDbType.VarChar).Value = Password;
                
                connection.Open();
                // ExecuteScalar gives the first column of the first row; with no rows it is null
                // and ToString throws.
                return RegisterUser.ExecuteScalar().ToString();
            }
        }
    }

    public static string LoginUser(string Username, string Password)
    {
        using (SqlConnection connection = new SqlConnection(ConnectionString))
        {
            using (SqlCommand LoginUser = new SqlCommand("LoginUser", connection))
            {
                LoginUser.CommandType = CommandType.StoredProcedure;
                LoginUser.Parameters.Add("@Username", SqlDbType.VarChar).Value = Username;
                LoginUser.Parameters.Add("@Password", SqlDbType.VarChar).Value = Password;

                connection.Open();
                // Same result contract as RegisterUser: the procedure's first value, as a string.
                return LoginUser.ExecuteScalar().ToString();
            }
        }
    }
}
