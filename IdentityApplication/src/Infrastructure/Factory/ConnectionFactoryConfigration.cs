/*
 * Supplies new, unopened MySQL connections from one fixed connection string. Each call returns a
 * separate connection that the caller opens and disposes, as ConfigrationProviderSettingRepository
 * does with await using.
 */
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace Identity.Infrastructure.Factory
{
    /// <summary>
    /// Opens connections to the configuration database.
    /// </summary>
    public interface IConnectionFactoryConfigration
    {
        DbConnection CreateConnection();
    }

    public class ConnectionFactoryConfigration : IConnectionFactoryConfigration
    {
        private readonly string _connectionString;

        public ConnectionFactoryConfigration(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbConnection CreateConnection() => new MySqlConnection(_connectionString);
    }
}
