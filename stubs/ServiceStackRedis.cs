// Stand-in for the ServiceStack.Redis client, which no registry here serves: only the members that
// EHRCache calls, handing each command on to StackExchange.Redis. Values are stored as JSON; an
// object stored by id sits under "TypeName:id", and the ids of each type in the set "TypeName:ids".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using StackExchange.Redis;

namespace ServiceStack.Redis
{
    public class RedisClient
    {
        private readonly ConnectionMultiplexer _connection;
        private readonly IDatabase _db;

        public RedisClient(string host, int port = 6379, string password = null)
        {
            var options = new ConfigurationOptions { Password = password, AllowAdmin = true };
            options.EndPoints.Add(host, port);
            _connection = ConnectionMultiplexer.Connect(options);
            _db = _connection.GetDatabase(0);
        }

        public T Get<T>(string key)
        {
            var value = _db.StringGet(key);
            return value.IsNull ? default : JsonSerializer.Deserialize<T>(value.ToString());
        }

        public bool Set<T>(string key, T value) => _db.StringSet(key, JsonSerializer.Serialize<object>(value));

        /// <summary>Stores the entity under its runtime type and its Id property.</summary>
        public object StoreObject(object entity)
        {
            var type = entity.GetType();
            var id = type.GetProperty("Id").GetValue(entity);
            Set(Key(type, id), entity);
            _db.SetAdd(IdsKey(type), id.ToString());
            return entity;
        }

        public T GetById<T>(object id) => Get<T>(Key(typeof(T), id));

        /// <summary>Gives the objects found, skipping ids with nothing stored.</summary>
        public IList<T> GetByIds<T>(ICollection ids) =>
            ids.Cast<object>().Select(GetById<T>).Where(entity => entity != null).ToList();

        public IList<T> GetAll<T>() => GetByIds<T>(_db.SetMembers(IdsKey(typeof(T))).Select(id => id.ToString()).ToList());

        public void DeleteById<T>(object id)
        {
            _db.KeyDelete(Key(typeof(T), id));
            _db.SetRemove(IdsKey(typeof(T)), id.ToString());
        }

        public bool Remove(string key) => _db.KeyDelete(key);

        public void FlushAll()
        {
            foreach (var server in _connection.GetServers()) server.FlushAllDatabases();
        }

        private static string Key(Type type, object id) => type.Name + ":" + id;

        private static string IdsKey(Type type) => type.Name + ":ids";
    }
}
