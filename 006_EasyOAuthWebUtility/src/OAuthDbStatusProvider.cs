/*
 * Stores OAuth context state in the SQL Server table OAuthSessionStates for the Database
 * persistence type. Each method opens its own connection from the oauth.statuspersist connection
 * string, runs one parameterised statement and closes the connection again. Rows are matched on
 * the IPAddress column, which receives the StatusKey value from OAuthClientContext. A row is
 * inserted with the version and configuration name, updated with the access token after sign-in,
 * read back by GetContext to rebuild a context, and can be deleted by key.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

using EasyOAuth.Core;

using EasyOAuth.WebUtility.Configuration;

namespace EasyOAuth.WebUtility
{
    public class OAuthDbStatusProvider
    {
        /// <summary>
        /// Throws NullReferenceException when the oauth.statuspersist section is missing, because
        /// the as-cast then yields null.
        /// </summary>
        private static string GetOAuthStatusConnectionString()
        {
            //ConnectionString을 가져옵니다.
            OAuthStatusPersistConfigurationSection oOauthPConfiguration;
            oOauthPConfiguration = ConfigurationManager.GetSection(@"oauth.statuspersist") as OAuthStatusPersistConfigurationSection;

            return oOauthPConfiguration.ConnectionString;
        }

        /// <summary>
        /// Adds a row without checking for an existing one with the same key; GetContext reads only
        /// the first match.
        /// </summary>
        public static void CreateOAuthStatusSession(string IPAddress, string OAuthVersion, string OAuthConfigurationName)
        {
            #region OAuthSession DBStatus 테이블을 사용할 경우

            SqlConnection oCon = new SqlConnection(GetOAuthStatusConnectionString());
            SqlCommand commd = new SqlCommand("INSERT INTO OAuthSessionStates (IPAddress, Version, ConfigurationName) VALUES (@ipaddr, @ver, @configname)", oCon);
            commd.Parameters.AddWithValue("@ipaddr", IPAddress);
            commd.Parameters.AddWithValue("@ver", OAuthVersion);
            commd.Parameters.AddWithValue("@configname", OAuthConfigurationName);

            // The connection is closed in finally, so a failing insert still releases it.
            oCon.Open();
            try
            {
                commd.ExecuteNonQuery();
            }
            finally
            {
                oCon.Close();
            }

            //destroy
            oCon = null;
            commd = null;

            #endregion
        }

        /// <summary>
        /// Sets AccessToken on every row with the key; matching zero rows is not an error.
        /// </summary>
        public static void UpdateOAuthStatusSession(string IPAddress, string AccessToken)
        {
            #region OAuthSession DBStatus 테이블을 사용할 경우

            SqlConnection oCon = new SqlConnection(GetOAuthStatusConnectionString());
            SqlCommand commd = new SqlCommand("UPDATE OAuthSessionStates SET AccessToken = @token WHERE IPAddress = @ipaddr", oCon);
            commd.Parameters.AddWithValue("@ipaddr", IPAddress);
            commd.Parameters.AddWithValue("@token", AccessToken);

            oCon.Open();
            try
            {
                commd.ExecuteNonQuery();
            }
            finally
            {
                oCon.Close();
            }

            //destroy
            oCon = null;
            commd = null;

            #endregion
        }

        /// <summary>
        /// Deletes every row with the key.
        /// </summary>
        public static void RemoveOAuthStatusSession(string IPAddress)
        {
            #region OAuthSession DBStatus 테이블을 사용할 경우

            SqlConnection oCon = new SqlConnection(GetOAuthStatusConnectionString());
            SqlCommand commd = new SqlCommand("DELETE FROM OAuthSessionStates WHERE IPAddress = @ipaddr", oCon);
            commd.Parameters.AddWithValue("@ipaddr", IPAddress);

            oCon.Open();
            try
            {
                commd.ExecuteNonQuery();
            }
            finally
            {
                oCon.Close();
            }

            //destroy
            oCon = null;
            commd = null;

            #endregion
        }
        
        /// <summary>
        /// Returns null when no row matches. SingleRow limits the loop to at most one row, and
        /// CloseConnection makes closing the reader also close the connection.
        /// </summary>
        public static OAuthClientContext GetContext(string IPAddress)
        {
            OAuthClientContext oClient = null;

            SqlConnection oCon = new SqlConnection(GetOAuthStatusConnectionString());
            SqlCommand commd = new SqlCommand("SELECT Version, ConfigurationName, AccessToken FROM OAuthSessionStates WHERE IPAddress = @ipaddr", oCon);
            oCon.Open();

            commd.Parameters.AddWithValue("@ipaddr", IPAddress);
            IDataReader oDr = commd.ExecuteReader(CommandBehavior.SingleRow | CommandBehavior.CloseConnection);

            while (oDr.Read())
            {
                if (oDr.GetValue(0).ToString() == "v1")
                {
                    // A null AccessToken means sign-in has not finished. The client is then built
                    // without a token through the configuration-aware Create, which in Database
                    // mode inserts a new row and writes the cookie again. A stored token instead
                    // gives an authorised context through CreateWithAccessToken, with no token
                    // secret.
                    if (oDr.IsDBNull(2))
                        oClient = OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV1(oDr.GetValue(1).ToString()), oDr.GetValue(1).ToString());
                    else
                        oClient = OAuthClientContext.CreateWithAccessToken(OAuthWebFactory.CreateProviderForOAuthV1(oDr.GetValue(1).ToString()), oDr.GetValue(2).ToString(), null);

                }
                else if (oDr.GetValue(0).ToString() == "v2")
                {
                    // The version 2 branch without a token uses the session-only Create, unlike
                    // the version 1 branch.
                    if (oDr.IsDBNull(2))
                        oClient = OAuthClientContext.Create(OAuthWebFactory.CreateProviderForOAuthV2(oDr.GetValue(1).ToString()));
                    else
                        oClient = OAuthClientContext.CreateWithAccessToken(OAuthWebFactory.CreateProviderForOAuthV2(oDr.GetValue(1).ToString()), oDr.GetValue(2).ToString());
                }
                else
                {
                    // Closes the reader, and with it the connection, before throwing for a version
                    // string other than v1 or v2.
                    oDr.Close();
                    throw new NotSupportedException("ERROR_OAUTH_VERSION_IS_NOT_SUPPORTED");
                }
            }
            oDr.Close();

            oDr = null;
            commd = null;
            oCon = null;

            return oClient;
        }
    }
}
