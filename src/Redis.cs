/*
 * Wraps a ServiceStack RedisClient behind ICache and adds typed reads, writes and deletes. The
 * string-keyed Save and Delete work on single keys. The generic overloads let the client choose
 * where to store by type T and by the object's id. The untyped ICache GetBy and GetBytes throw, so
 * callers must read through GetBy<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServiceStack.Redis;

namespace EHRCache
{
    public class Redis : ICache
    {
        /// <summary>
        /// One client per instance, created by whichever constructor is used and shared by all
        /// calls.
        /// </summary>
        private ServiceStack.Redis.RedisClient Client;

        public Redis(string host, int port, string password) => Client = new ServiceStack.Redis.RedisClient(host, port, password);
        public Redis(string host, int port) => Client = new ServiceStack.Redis.RedisClient(host, port);
        public Redis(string host) => Client = new ServiceStack.Redis.RedisClient(host);


        public IList<T> GetAll<T>() where T : class, new()
        {
            return Client.GetAll<T>();
        }

        public IList<T> GetAllBy<T>(IList ids) where T : class, new()
        {
            return Client.GetByIds<T>(ids);
        }

        public object GetBy(string key)
        {
            throw new NotSupportedException();
        }

        public T GetBy<T>(string key)
        {
            return Client.Get<T>(key);
        }

        public virtual T GetBy<T>(object id) where T : class, new()
        {
            return Client.GetById<T>(id);
        }

        public void Save(string key, object obj) => Client.Set(key, obj);

        /// <summary>
        /// StoreObject takes the key from the object's id, so no key is passed here.
        /// </summary>
        public void Save<T>(T obj) => Client.StoreObject(obj);

        public void Delete(string key) => Client.Remove(key);

        /// <summary>
        /// Deletes by id, so the type T decides which stored set of objects is searched.
        /// </summary>
        public void Delete<T>(object id) => Client.DeleteById<T>(id);

        public void CleanCache() => Client.FlushAll();

        public System.Threading.Tasks.Task<byte[]> GetBytes(string key)
        {
            throw new NotSupportedException();
        }
    }
}
