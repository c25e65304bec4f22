using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Core.Services.Cache
{
	/// <summary>
	/// A key/value cache of JSON-serialized objects.
	/// </summary>
	public interface ICache
	{
		Task<T> Get<T>(string key);
		Task Set(string key, object value, DateTime expiration);
		Task Set(string key, object value, TimeSpan slidingExpiration);
		Task Clear(string key);
		Task Clear(IEnumerable<string> keys);
	}
}
