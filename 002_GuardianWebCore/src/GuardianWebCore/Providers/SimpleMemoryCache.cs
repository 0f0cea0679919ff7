/*
 * Caches one item per key, running the factory only on a miss; an entry expires after five idle
 * minutes or thirty minutes in total.
 */
using Microsoft.Extensions.Caching.Memory;

namespace GuardianWebCore.Providers;

public class SimpleMemoryCache<TItem>
{
	private readonly MemoryCache _cache = new MemoryCache(new MemoryCacheOptions
	{
	});

	public async Task<TItem> GetOrCreate(object key, Func<Task<TItem>> createItem)
	{
		TItem cacheEntry = await _cache.GetOrCreateAsync(key, async (entry) => 
		{
			entry.SetSlidingExpiration(TimeSpan.FromMinutes(5));
			entry.SetAbsoluteExpiration(TimeSpan.FromMinutes(30));
			return await createItem();
		});
		return cacheEntry;
	}
}
