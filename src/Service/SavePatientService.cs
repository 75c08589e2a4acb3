/*
 * Stores a whole patient list in Memcached under the enum name of the key, so a later read by the
 * same key gets the list back as one item. On first use, MemCachedClient creates a client for a
 * local server, unless the setter supplied one.
 */
using Enyim.Caching;
using Enyim.Caching.Configuration;
using Enyim.Caching.Memcached;
using EHR.CoreShared;
using System;
using System.Collections.Generic;

namespace EHRCache.Service
{
    public class SavePatientService
    {
        private MemcachedClient memCachedClient;

        public virtual MemcachedClient MemCachedClient
        {
            get
            {
                // Created once; a client assigned through the setter before first use is kept
                // instead.
                return memCachedClient ?? (memCachedClient = MemcachedClientHelper());
            }
            set
            {
                memCachedClient = value;
            }
        }

        public virtual void SavePatient(DbEnum key, List<IPatientDTO> patients)
        {
            try
            {
                // Set mode stores the list whether or not the key exists, replacing an earlier one.
                MemCachedClient.Store(StoreMode.Set, key.ToString(), patients);
            }
            catch (Exception)
            {
                throw;
            }

        }

        private MemcachedClient MemcachedClientHelper()
        {
            // Memcached Config Set zone 
            var memcachedClientConfig = new MemcachedClientConfiguration();
            // One local server on the default Memcached port 11211.
            memcachedClientConfig.AddServer("127.0.0.1:11211");

            memcachedClientConfig.SocketPool.ReceiveTimeout = new TimeSpan(0, 0, 10);
            memcachedClientConfig.SocketPool.ConnectionTimeout = new TimeSpan(0, 0, 10);
            memcachedClientConfig.SocketPool.DeadTimeout = new TimeSpan(0, 0, 20);
            memcachedClientConfig.Protocol = MemcachedProtocol.Text;

            return new MemcachedClient(memcachedClientConfig);
        }
    }
}
