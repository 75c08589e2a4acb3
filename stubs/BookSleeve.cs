// Stand-in for the BookSleeve Redis client, which no registry here serves: only the members that
// EHRCache calls, handing each command on to StackExchange.Redis.
using System;
using System.Threading.Tasks;
using StackExchange.Redis;

namespace BookSleeve
{
    public class RedisConnection : IDisposable
    {
        private readonly ConfigurationOptions _options;
        private ConnectionMultiplexer _connection;

        public RedisConnection(string host, int port = 6379, int ioTimeout = -1, string password = null,
            int maxUnsent = int.MaxValue, bool allowAdmin = false, int syncTimeout = 10000)
        {
            _options = new ConfigurationOptions { Password = password, AllowAdmin = allowAdmin, SyncTimeout = syncTimeout };
            _options.EndPoints.Add(host, port);
        }

        // The command groups are this connection itself.
        public RedisConnection Strings => this;
        public RedisConnection Keys => this;
        public RedisConnection Server => this;

        /// <summary>Connects at once; a server that can't be reached throws here.</summary>
        public Task Open()
        {
            _connection = ConnectionMultiplexer.Connect(_options);
            return Task.CompletedTask;
        }

        public async Task<byte[]> Get(int db, string key, bool queueJump = false) =>
            (byte[])await _connection.GetDatabase(db).StringGetAsync(key);

        public Task Set(int db, string key, string value) => _connection.GetDatabase(db).StringSetAsync(key, value);

        public Task Set(int db, string key, byte[] value) => _connection.GetDatabase(db).StringSetAsync(key, value);

        public Task<bool> Remove(int db, string key) => _connection.GetDatabase(db).KeyDeleteAsync(key);

        /// <summary>Needs allowAdmin, as every flush does.</summary>
        public Task FlushAll() => Task.WhenAll(Array.ConvertAll(_connection.GetServers(), s => s.FlushAllDatabasesAsync()));

        public Task FlushDb(int db) => Task.WhenAll(Array.ConvertAll(_connection.GetServers(), s => s.FlushDatabaseAsync(db)));

        /// <summary>Commands already sent are let finish before the connection closes.</summary>
        public void Dispose()
        {
            _connection?.Close(allowCommandsToComplete: true);
            _connection?.Dispose();
        }
    }
}
