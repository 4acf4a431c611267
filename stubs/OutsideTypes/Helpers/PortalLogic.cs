// Stand-in for the portal's CysaRio.Helpers.PortalLogic library: the service request/response
// envelopes and the cached persistence base that the back end builds on.
using Microsoft.Extensions.Caching.Memory;

namespace CysaRio.Helpers.PortalLogic.Services
{
    public class ServiceRequest<T>
    {
        public ServiceRequest() { }
        public ServiceRequest(T requestData) { RequestData = requestData; }
        public T RequestData { get; set; }
    }

    /// <summary>The outcome of a service call: it succeeded when no error was added.</summary>
    public class ServiceResponse
    {
        public List<string> Errors { get; } = [];
        public bool Success => Errors.Count == 0;

        public ServiceResponse AddError(string error)
        {
            Errors.Add(error);
            return this;
        }
    }

    public class ServiceResponse<T> : ServiceResponse
    {
        public ServiceResponse() { }
        public ServiceResponse(T responseData) { ResponseData = responseData; }
        public T ResponseData { get; set; }
    }
}

namespace CysaRio.Helpers.PortalLogic.Persistence
{
    public interface ICacheProvider
    {
        T Get<T>(string key);
        void Set<T>(string key, T value, TimeSpan duration);
        void ClearItem(string key);
    }

    /// <summary>The cache provider a host registers, kept in process memory.</summary>
    public class MemoryCacheProvider : ICacheProvider
    {
        private readonly MemoryCache cache = new(new MemoryCacheOptions());

        public T Get<T>(string key) => cache.TryGetValue(key, out T value) ? value : default;

        public void Set<T>(string key, T value, TimeSpan duration) => cache.Set(key, value, duration);

        public void ClearItem(string key) => cache.Remove(key);
    }

    /// <summary>
    /// Base of the persistence classes: keys are prefixed with the class's cache region, and
    /// entries live for its DefaultCacheDuration in minutes.
    /// </summary>
    public abstract class AbstractPersistence(ICacheProvider cache)
    {
        protected readonly ICacheProvider _cache = cache;

        protected abstract string CacheRegion { get; }

        protected virtual int DefaultCacheDuration => 20;

        protected string WrapKey(string key) => $"{CacheRegion}:{key}";

        protected T FromCache<T>(string key) => _cache.Get<T>(key);

        protected void ToCache<T>(string key, T value) => _cache.Set(key, value, TimeSpan.FromMinutes(DefaultCacheDuration));
    }
}
