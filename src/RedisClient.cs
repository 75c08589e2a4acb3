/*
 * Stores and reads protobuf-serialized objects in Redis through BookSleeve, behind the ICache
 * interface. Each public operation opens its own connection from the stored host, port and
 * password, uses it, then disposes it, so no connection is shared between calls. Writes go through
 * Serializer and typed reads through Deserialize. Save, GetBy and Delete use the database chosen
 * at construction, while Set and CleanCacheFrom take a database number. The untyped read and the
 * byte read throw NotSupportedException.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BookSleeve;
using ProtoBuf;

namespace EHRCache
{
    public class RedisClient : ICache
    {
        private string Host { get; set; }
        private int Port { get; set; }
        private string Password { get; set; }
        private int DataBase { get; set; }

        public RedisClient(
            string host = "localhost",
            int port = 6379,
            string password = null,
            int dataBase = 1)
        {
            this.Host = host;
            this.Port = port;
            this.Password = password;
            this.DataBase = dataBase;
        }

        /// <summary>
        /// Writes to the given database, which may differ from the one GetBy reads; with the
        /// default DataBase of 1, a value stored by Set(2, ...) is never seen by GetBy.
        /// </summary>
        public void Set<T>(int db, string key, T values)
        {
            using (var conn = new RedisConnection(this.Host, this.Port, -1, this.Password, int.MaxValue, false, 10000))
            {
                conn.Open();
                conn.Strings.Set(db, key, this.Serializer(values));
            }
        }

        public T GetBy<T>(string key)
        {
            using (var conn = new RedisConnection(this.Host, this.Port, -1, this.Password, int.MaxValue, false, 10000))
            {
                conn.Open();
                // Get yields a task, and Deserialize blocks on its Result, so this call waits for
                // the server reply before the connection is disposed.
                return this.Deserialize<T>(conn.Strings.Get(this.DataBase, key));
            }
        }

        /// <summary>
        /// Writes to the constructor's default database, where GetBy and Delete look.
        /// </summary>
        public void Save(string key, object obj)
        {
            this.Set(this.DataBase, key, obj);
        }

        /// <summary>
        /// The untyped read is not supported here; callers must use GetBy&lt;T&gt;.
        /// </summary>
        public object GetBy(string key)
        {
            throw new NotSupportedException();
        }

        public Task<byte[]> GetBytes(string key)
        {
            throw new NotSupportedException();
        }

        public void Delete(string key)
        {
            using (var conn = new RedisConnection(this.Host, this.Port, -1, this.Password, int.MaxValue, false, 10000))
            {
                conn.Open();
                // In Redis, removing an absent key is not an error.
                conn.Keys.Remove(this.DataBase, key);
            }
        }

        public void CleanCache()
        {
            // The true argument allows admin commands, which FlushAll needs; it empties every
            // database on the server, not only DataBase.
            using (var conn = new RedisConnection(this.Host, this.Port, -1, this.Password, 214783647, true, 10000))
            {
                conn.Open();
                conn.Server.FlushAll();
            }
        }

        public void CleanCacheFrom(int db)
        {
            using (var conn = new RedisConnection(this.Host, this.Port, -1, this.Password, 214783647, true, 10000))
            {
                conn.Open();
                conn.Server.FlushDb(db);
            }
        }

        private byte[] Serializer(object source)
        {
            using (var stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize<object>(stream, source);
                return stream.ToArray();
            }
        }

        private T Deserialize<T>(Task<byte[]> bytes)
        {
            // A missing key reads as no bytes, which gives default, as a miss does in the other caches.
            if (bytes.Result == null) return default(T);
            using (var stream = new MemoryStream(bytes.Result))
            {
                return ProtoBuf.Serializer.Deserialize<T>(stream);
            }
        }
    }
}
