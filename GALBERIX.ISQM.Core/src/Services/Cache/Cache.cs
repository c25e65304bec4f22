using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Core.Services.Cache
{
	/// <summary>
	/// Stores values in IDistributedCache as UTF-8 JSON, so only state that Newtonsoft.Json can
	/// round-trip survives a Get.
	/// </summary>
	public class Cache : ICache
	{
		private IDistributedCache _distributedCache;
		private IConfiguration _config;

		/// <summary>
		/// Constructor
		/// </summary>
		public Cache(IDistributedCache distributedCache, IConfiguration config)
		{
			_distributedCache = distributedCache;
			_config = config;
		}

		/// <summary>
		/// Get a value out of the cache by providing its key. This method will automatically deserialize the result from being encoded in Redis.
		/// </summary>
		/// <typeparam name="T">The type of object being encoded.</typeparam>
		/// <param name="key">The item's key that was provided when Set() was called to save the object in the cache.</param>
		/// <returns>The item from Redis if it was found.</returns>
		public async Task<T> Get<T>(string key)
		{
			byte[] bytes = await _distributedCache.GetAsync(key);

			// A missing or empty entry returns default(T), which is null for reference types and
			// zero for value types, so callers cannot tell a stored default from a miss.
			if (bytes == null || bytes.Length == 0)
				return default(T);

			string json = Encoding.UTF8.GetString(bytes);
			var result = JsonConvert.DeserializeObject<T>(json);

			return result;
		}

		/// <summary>
		/// Store an item in redis.
		/// </summary>
		/// <param name="key">The key by which to save the item in cache.</param>
		/// <param name="value">The value of the item to be saved in cache.</param>
		/// <param name="expiration">The time that the item in cache should automatically expire.</param>
		public async Task Set(string key, object value, DateTime expiration)
		{
			var options = new DistributedCacheEntryOptions();
			// The DateTime is converted implicitly to DateTimeOffset, so a local DateTime.Now
			// value is read in the server's local offset.
			options.AbsoluteExpiration = expiration;

			string json = JsonConvert.SerializeObject(value);
			byte[] bytes = Encoding.UTF8.GetBytes(json);
			await _distributedCache.SetAsync(key, bytes, options);
		}

		/// <summary>
		/// Store an item in redis.
		/// </summary>
		/// <param name="key">The key by which to save the item in cache.</param>
		/// <param name="value">The value of the item to be saved in cache.</param>
		/// <param name="slidingExpiration">The time that the item in cache should automatically expire.</param>
		public async Task Set(string key, object value, TimeSpan slidingExpiration)
		{
			var options = new DistributedCacheEntryOptions();
			// Sliding expiration renews on every access, so an entry read at least once per
			// interval never expires.
			options.SlidingExpiration = slidingExpiration;

			string json = JsonConvert.SerializeObject(value);
			byte[] bytes = Encoding.UTF8.GetBytes(json);
			await _distributedCache.SetAsync(key, bytes, options);
		}

		/// <summary>
		/// Clears a single object from cache with the specified key.
		/// </summary>
		public async Task Clear(string key)
		{
			await _distributedCache.RemoveAsync(key);
		}

		/// <summary>
		/// Clears multiple objects from cache by using multiple keys at once.
		/// </summary>
		public async Task Clear(IEnumerable<string> keys)
		{
			// Keys are removed one at a time in order; a failure stops the loop and leaves later
			// keys in place.
			foreach (var key in keys)
			{
				await _distributedCache.RemoveAsync(key);
			}
		}
	}
}
