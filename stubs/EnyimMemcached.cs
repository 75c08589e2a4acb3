// Stand-in for the EnyimMemcached client library, which no registry here serves: only the members
// that EHRCache calls. It speaks memcached's text protocol over TCP to the configured server, with
// each value stored as its type's name on one line and the value as JSON after it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Enyim.Caching.Configuration;
using Enyim.Caching.Memcached;

namespace Enyim.Caching.Memcached
{
    public enum StoreMode { Set }

    public enum MemcachedProtocol { Text }
}

namespace Enyim.Caching.Configuration
{
    public class SocketPoolConfiguration
    {
        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan ConnectionTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan DeadTimeout { get; set; } = TimeSpan.FromSeconds(10);
    }

    public class MemcachedClientConfiguration
    {
        public List<string> Servers { get; } = new List<string>();
        public SocketPoolConfiguration SocketPool { get; } = new SocketPoolConfiguration();

        /// <summary>The text protocol, the only one spoken.</summary>
        public MemcachedProtocol Protocol { get; set; }

        public void AddServer(string address) => Servers.Add(address);
    }
}

namespace Enyim.Caching
{
    /// <summary>
    /// Talks to the first configured server, one connection a call. When the server can't be
    /// reached, reads give default, writes give false, and it is not tried again until
    /// DeadTimeout has passed.
    /// </summary>
    public class MemcachedClient
    {
        private readonly MemcachedClientConfiguration _configuration;
        private DateTime _deadUntil = DateTime.MinValue;

        public MemcachedClient(MemcachedClientConfiguration configuration) => _configuration = configuration;

        public T Get<T>(string key) => GetValues(new[] { key }, typeof(T)).TryGetValue(key, out var value) ? (T)value : default;

        /// <summary>Gives the keys that were found, each with the value stored under its own type.</summary>
        public IDictionary<string, object> ExecuteGet(IEnumerable<string> keys) => GetValues(keys, typeof(object));

        public bool Store(StoreMode mode, string key, object value)
        {
            var data = Encoding.UTF8.GetBytes(value.GetType().AssemblyQualifiedName + "\n" + JsonSerializer.Serialize(value, value.GetType()));
            var command = "set " + key + " 0 0 " + data.Length;
            return Execute(command, data, ReadLine, null) == "STORED";
        }

        public bool Remove(string key) => Execute("delete " + key, null, ReadLine, null) == "DELETED";

        public void FlushAll() => Execute("flush_all", null, ReadLine, null);

        private T Execute<T>(string command, byte[] data, Func<Stream, T> readReply, T failed)
        {
            if (DateTime.UtcNow < _deadUntil) return failed;
            var pool = _configuration.SocketPool;
            var address = _configuration.Servers[0].Split(':');
            try
            {
                using (var client = new TcpClient())
                using (var connecting = new CancellationTokenSource(pool.ConnectionTimeout))
                {
                    client.ConnectAsync(address[0], address.Length > 1 ? int.Parse(address[1]) : 11211, connecting.Token)
                        .AsTask().GetAwaiter().GetResult();
                    client.ReceiveTimeout = (int)pool.ReceiveTimeout.TotalMilliseconds;
                    var stream = client.GetStream();
                    var request = Encoding.UTF8.GetBytes(command + "\r\n");
                    if (data != null) request = request.Concat(data).Concat(Encoding.UTF8.GetBytes("\r\n")).ToArray();
                    stream.Write(request);
                    return readReply(stream);
                }
            }
            catch (Exception e) when (e is SocketException || e is IOException || e is OperationCanceledException)
            {
                _deadUntil = DateTime.UtcNow + pool.DeadTimeout;
                return failed;
            }
        }

        private Dictionary<string, object> GetValues(IEnumerable<string> keys, Type type) =>
            Execute("get " + string.Join(" ", keys), null, stream => ReadValues(stream, type), new Dictionary<string, object>());

        private static Dictionary<string, object> ReadValues(Stream stream, Type type)
        {
            var values = new Dictionary<string, object>();
            // Each hit is "VALUE key flags bytes", then the data block; END closes the reply.
            for (var line = ReadLine(stream); line.StartsWith("VALUE "); line = ReadLine(stream))
            {
                var header = line.Split(' ');
                var block = new byte[int.Parse(header[3]) + 2];
                stream.ReadExactly(block);
                var text = Encoding.UTF8.GetString(block, 0, block.Length - 2);
                var newline = text.IndexOf('\n');
                var valueType = type == typeof(object) ? Type.GetType(text.Substring(0, newline)) : type;
                values[header[1]] = JsonSerializer.Deserialize(text.Substring(newline + 1), valueType);
            }
            return values;
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (var b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0) throw new IOException("memcached closed the connection");
                line.Append((char)b);
            }
            return line.ToString().TrimEnd('\r');
        }
    }
}
