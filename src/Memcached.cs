/*
 * Wraps an Enyim MemcachedClient for one server behind ICache. The constructor fills the
 * configuration object first and only then builds the client from it, so the timeouts and text
 * protocol are fixed for the client's lifetime. Reads, saves, deletes and flushes pass straight to
 * the client, and GetBytes throws NotSupportedException.
 */
using Enyim.Caching;
using Enyim.Caching.Configuration;
using Enyim.Caching.Memcached;
using System;
using System.Linq;

namespace EHRCache
{
    public class Memcached : ICache
    {
        private MemcachedClient _memcachedClient;
        private MemcachedClientConfiguration _configuration = new MemcachedClientConfiguration();

        public Memcached(string server, TimeSpan receivetimeout, TimeSpan connectionTimeout, TimeSpan deadTimeout)
        {
            // Must run before the client is created, since the client reads these settings when it
            // is built.
            SetMemcachedClientConfigurationSettings(server, receivetimeout, connectionTimeout, deadTimeout);
            _memcachedClient = new MemcachedClient(_configuration);
        }

        public object GetBy(string key)
        {
            return _memcachedClient.Get<object>(key);
        }

        public System.Collections.IList GetBy(System.Collections.Generic.IEnumerable<string> keys)
        {
            return _memcachedClient.ExecuteGet(keys).ToList();
        }

        public void Save(string key, object obj)
        {
            // Set mode writes whether or not the key exists, replacing any earlier value.
            _memcachedClient.Store(StoreMode.Set, key, obj);
        }

        public void Delete(string key)
        {
            _memcachedClient.Remove(key);
        }

        public void CleanCache()
        {
            // Removes every item on the configured server, not just the items this program stored.
            _memcachedClient.FlushAll();
        }

        private void SetMemcachedClientConfigurationSettings(string server, TimeSpan receivetimeout, TimeSpan connectionTimeout,
            TimeSpan deadTimeout)
        {
            _configuration.AddServer(server);
            _configuration.SocketPool.ReceiveTimeout = receivetimeout;
            _configuration.SocketPool.ConnectionTimeout = connectionTimeout;
            _configuration.SocketPool.DeadTimeout = deadTimeout;
            _configuration.Protocol = MemcachedProtocol.Text;
        }

        public System.Threading.Tasks.Task<byte[]> GetBytes(string key)
        {
            throw new NotSupportedException();
        }
    }
}
