/*
 * Reads a cached patient list from Memcached, stored under the enum name of the key, and also
 * keeps the result in Patients. On first use, MemCachedClient builds a client for a local server
 * with fixed timeouts, unless a client was assigned first.
 */
using Enyim.Caching;
using Enyim.Caching.Configuration;
using Enyim.Caching.Memcached;
using EHR.CoreShared;
using System;
using System.Collections.Generic;

namespace EHRCache.Service
{
    public class GetPatientService
    {
        private MemcachedClient memCachedClient;

        public virtual MemcachedClient MemCachedClient
        {
            get
            {
                // The first get builds and stores the client, and later gets return the same one.
                return memCachedClient ?? (memCachedClient = MemcachedClientHelper());
            }
            set
            {
                memCachedClient = value;
            }
        }

        public virtual List<PatientDTO> Patients { get; set; }

        public virtual List<PatientDTO> GetPatientByKey(DbEnum key)
        {
            try
            {
                Patients = MemCachedClient.Get<List<PatientDTO>>(key.ToString());
            }
            catch (Exception)
            {
                // Rethrows the same exception unchanged, keeping its stack trace.
                throw;
            }
            return Patients;
        }

        private MemcachedClient MemcachedClientHelper()
        {
            // Memcached Config Set zone 
            var memcachedClientConfig = new MemcachedClientConfiguration();
            memcachedClientConfig.AddServer("127.0.0.1:11211");

            // Ten seconds each to receive and to connect; a server that fails is skipped for
            // twenty seconds.
            memcachedClientConfig.SocketPool.ReceiveTimeout = new TimeSpan(0, 0, 10);
            memcachedClientConfig.SocketPool.ConnectionTimeout = new TimeSpan(0, 0, 10);
            memcachedClientConfig.SocketPool.DeadTimeout = new TimeSpan(0, 0, 20);
            memcachedClientConfig.Protocol = MemcachedProtocol.Text;

            return new MemcachedClient(memcachedClientConfig);
        }
    }
}
