using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EHR.CoreShared;
using Xunit;

// The tests share the Redis and memcached that .ci/run starts, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EHRCache.Tests
{
    public class CacheTests
    {
        [Fact]
        public void MemcachedSavesReadsDeletesAndCleans()
        {
            var cache = new Memcached("127.0.0.1:11211", TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
            cache.Save("memcached-a", "first");
            cache.Save("memcached-b", 42);
            Assert.Equal("first", cache.GetBy("memcached-a"));
            // Three keys are requested but memcached-none was never saved, so only the two stored
            // pairs come back; Order sorts the keys so the assertion doesn't depend on the
            // returned order.
            var pairs = cache.GetBy(new[] { "memcached-a", "memcached-b", "memcached-none" }).Cast<KeyValuePair<string, object>>();
            Assert.Equal(new[] { "memcached-a", "memcached-b" }, pairs.Select(pair => pair.Key).Order());
            // The value must equal the int 42, so the read has to restore the stored type rather
            // than hand back raw JSON.
            Assert.Equal(42, pairs.Single(pair => pair.Key == "memcached-b").Value);
            cache.Delete("memcached-a");
            Assert.Null(cache.GetBy("memcached-a"));
            cache.CleanCache();
            // memcached-b was never deleted, so this null shows that CleanCache emptied the
            // server.
            Assert.Null(cache.GetBy("memcached-b"));
        }

        [Fact]
        public void RedisSavesReadsDeletesAndCleansByKey()
        {
            var redis = new Redis("localhost");
            redis.Save("redis-a", new PatientDTO { Id = 7 });
            redis.Save("redis-b", "text");
            Assert.Equal(7, redis.GetBy<PatientDTO>("redis-a").Id);
            Assert.Equal("text", redis.GetBy<string>("redis-b"));
            redis.Delete("redis-a");
            Assert.Null(redis.GetBy<PatientDTO>("redis-a"));
            redis.CleanCache();
            Assert.Null(redis.GetBy<string>("redis-b"));
        }

        [Fact]
        public void RedisKeepsObjectsByTheirId()
        {
            var redis = new Redis("localhost", 6379);
            // Clears first so GetAll sees only the two patients this test saves.
            redis.CleanCache();
            redis.Save(new PatientDTO { Id = 1 });
            redis.Save(new PatientDTO { Id = 2 });
            Assert.Equal(2, redis.GetBy<PatientDTO>(2).Id);
            Assert.Equal(new[] { 1, 2 }, redis.GetAll<PatientDTO>().Select(patient => patient.Id).Order());
            // Id 3 was never saved, so only patient 2 comes back, with no null in its place.
            Assert.Equal(new[] { 2 }, redis.GetAllBy<PatientDTO>(new List<int> { 2, 3 }).Select(patient => patient.Id));
            redis.Delete<PatientDTO>(1);
            Assert.Null(redis.GetBy<PatientDTO>(1));
            // After the delete GetAll lists only 2, so deleting by id must also drop the id from
            // whatever GetAll enumerates.
            Assert.Equal(new[] { 2 }, redis.GetAll<PatientDTO>().Select(patient => patient.Id));
        }

        [Fact]
        public void RedisClientKeepsProtobufValues()
        {
            var client = new RedisClient();
            client.Set(1, "client-a", new PatientDTO { Id = 3 });
            client.Save("client-b", new PatientDTO { Id = 4 });
            Assert.Equal(3, client.GetBy<PatientDTO>("client-a").Id);
            Assert.Equal(4, client.GetBy<PatientDTO>("client-b").Id);
            client.Delete("client-a");
            Assert.Null(client.GetBy<PatientDTO>("client-a"));
            client.CleanCache();
            Assert.Null(client.GetBy<PatientDTO>("client-b"));
        }

        [Fact]
        public void RedisClientReadsOnlyItsDefaultDatabaseAndCleansOneDatabase()
        {
            var client = new RedisClient();
            var second = new RedisClient(dataBase: 2);
            client.Set(1, "client-db", new PatientDTO { Id = 1 });
            client.Set(2, "client-db", new PatientDTO { Id = 2 });
            // The same key holds different patients in databases 1 and 2; the default client reads
            // Id 1 and the one built for database 2 reads Id 2.
            Assert.Equal(1, client.GetBy<PatientDTO>("client-db").Id);
            Assert.Equal(2, second.GetBy<PatientDTO>("client-db").Id);
            // Cleaning database 2 leaves database 1 intact, as the last assertion checks.
            client.CleanCacheFrom(2);
            Assert.Null(second.GetBy<PatientDTO>("client-db"));
            Assert.Equal(1, client.GetBy<PatientDTO>("client-db").Id);
        }

        [Fact]
        public async Task RedisHighPerformanceKeepsStringsBytesAndProtobufValues()
        {
            var redis = new RedisHighPerformance("localhost");
            redis.Set(1, "fast-string", "text");
            redis.Set(1, "fast-bytes", new byte[] { 1, 2, 3 });
            redis.Set(2, "fast-list", new List<PatientDTO> { new PatientDTO { Id = 5 }, new PatientDTO { Id = 6 } });
            // The string comes back as raw bytes, which decode as UTF-8 to the same text.
            Assert.Equal("text", Encoding.UTF8.GetString(await redis.GetBytes("fast-string")));
            // GetBy takes no database yet finds the bytes written to database 1.
            Assert.Equal(new byte[] { 1, 2, 3 }, redis.GetBy("fast-bytes"));
            Assert.Equal(new[] { 5, 6 }, redis.Get<List<PatientDTO>>("fast-list", 2).Select(patient => patient.Id));
            // GetTask takes the database before the key, the reverse of Get.
            Assert.Equal(new[] { 5, 6 }, (await redis.GetTask<List<PatientDTO>>(2, "fast-list")).Select(patient => patient.Id));
        }

        [Fact]
        public async Task RedisHighPerformanceReadsAndWritesThroughItsOwnPort()
        {
            // Writes the key through the default port first, so the later failures come from the
            // connection and not from a missing key.
            new RedisHighPerformance("localhost").Set(1, "fast-port", new List<PatientDTO> { new PatientDTO { Id = 8 } });
            var nothingListens = new RedisHighPerformance("localhost", 6390, null);
            // Nothing listens on 6390, so both the write and the async read are expected to throw
            // rather than return a default.
            Assert.ThrowsAny<Exception>(() => nothingListens.Set(1, "fast-port", "text"));
            await Assert.ThrowsAnyAsync<Exception>(() => nothingListens.GetTask<List<PatientDTO>>(1, "fast-port"));
        }
    }
}
