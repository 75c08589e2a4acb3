using System;
using System.IO;
using System.Threading.Tasks;
using BookSleeve;
using ProtoBuf;

namespace EHRCache
{
    /// <summary>
    /// BookSleeve-based cache storing protobuf bytes; each call opens and disposes its own
    /// connection, so no connection outlives a call.
    /// </summary>
    public class RedisHighPerformance : ICache
    {
        /// <summary>
        /// Every connection is opened with Host, Port and Password.
        /// </summary>
        private string Host { get; set; }
        private int Port { get; set; }
        private string Password { get; set; }

        public RedisHighPerformance(string connectionString, int port, string password)
        {
            Host = connectionString;
            Port = port;
            Password = password;
        }

        public RedisHighPerformance(string connectionString)
        {
            Host = connectionString;
            Port = 6379;
        }

        public object GetBy(string key)
        {
            using (var connection = new RedisConnection(Host, Port, password: Password))
            {
                connection.Open();
                // Database 1 is fixed here and in GetBytes; the patient services also write to
                // database 1. The value is taken before the connection is disposed.
                return connection.Get(1, key, false).Result;
            }
        }

        public virtual void Set(int db, string key, string values)
        {
            using (var connection = new RedisConnection(Host, Port, password: Password))
            {
                connection.Open();
                connection.Set(db, key, values);
            }
        }

        public virtual void Set<T>(int db, string key, T values)
        {
            using (var connection = new RedisConnection(Host, Port, password: Password))
            {
                connection.Open();
                // Values are protobuf-serialized first, so T must be a protobuf-serializable type.
                connection.Set(db, key, Serializer(values));
            }
        }

        public byte[] Serializer<T>(T source)
        {
            using (var stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(stream, source);
                return stream.ToArray();
            }
        }

        public virtual void Set(int db, string key, byte[] values)
        {
            using (var connection = new RedisConnection(Host, Port, password: Password))
            {
                connection.Open();
                connection.Set(db, key, values);
            }
        }

        public void Save(string key, object obj)
        {
            throw new NotSupportedException();
        }

        public void Delete(string key)
        {
            throw new NotSupportedException();
        }

        public void CleanCache()
        {
            throw new NotSupportedException();
        }

        object ICache.GetBy(string key)
        {
            throw new NotSupportedException();
        }

        public async Task<byte[]> GetBytes(string key)
        {
            using (var connection = new RedisConnection(Host, Port, password: Password))
            {
                connection.Open();
                // The read is awaited inside the using block, so it completes before the
                // connection is disposed.
                return await connection.Get(1, key);
            }
        }

        public T Get<T>(string key, int db)
        {
            using (var connection = new RedisConnection(Host, Port, password: Password))
            {
                connection.Open();
                return Deserialize<T>(connection.Get(db, key));
            }
        }

        private T Deserialize<T>(Task<byte[]> bytes)
        {
            // Result blocks until the read finishes; an exception in the read surfaces as
            // AggregateException.
            // A missing key reads as no bytes, which gives default, as a miss does in the other caches.
            if (bytes.Result == null) return default(T);
            using (MemoryStream stream = new MemoryStream(bytes.Result))
            {
                return ProtoBuf.Serializer.Deserialize<T>(stream);
            }
        }
        public Task<T> GetTask<T>(int db, string key)
        {
            // Runs the read on a pool thread and returns at once; callers wait on the task to get
            // the value.
            return Task<T>.Factory.StartNew(() => GetPatient<T>(db, key));
        }

        private T GetPatient<T>(int db, string key)
        {
            return Get<T>(key, db);
        }
    }
}
