/*
 * Common contract for the cache backends: read by key, read raw bytes, save, delete and flush.
 */
using ServiceStack.Redis;

namespace EHRCache
{
    public interface ICache
    {
        object GetBy(string key);
        System.Threading.Tasks.Task<byte[]> GetBytes(string key);
        void Save(string key, object obj);
        void Delete(string key);
        void CleanCache();
    }
}
