/*
 * Remembers the ids of recently closed orders, with their close times, so that each closed order
 * is reported only once. Init must run before any other member because it creates the dictionary;
 * it then seeds it with orders from the point-of-sale. Each public Add first removes entries older
 * than two days. It then stores the order only if the order is closed, has a close time and closed
 * less than two days ago.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
namespace Mirilor.IIKO.Plugin;

internal static class OrdersCache
{
	private static Dictionary<string, DateTime> _guids;

	public static void Init()
	{
		_guids = new Dictionary<string, DateTime>();
		try
		{
			IReadOnlyList<IOrder> orders = PluginContext.Operations.GetOrders(false, false);
			DateTime now = DateTime.Now;
			foreach (IOrder order in orders)
			{
				Add(now, order);
			}
			PluginContext.Log.Info("Cache loaded, cheques in cache: " + _guids.Count);
		}
		catch (Exception ex)
		{
			PluginContext.Log.Info("Error while loading cache: " + ex);
		}
	}

	private static void ClearExpired()
	{
		try
		{
			DateTime now = DateTime.Now;
			List<string> expired = new List<string>();
			foreach (KeyValuePair<string, DateTime> entry in _guids)
			{
				// TimeSpan.Days is truncated, so an entry 2 days and 23 hours old gives 2 and is
				// kept; it is removed once it reaches 3 days.
				if ((now - entry.Value).Days > 2)
				{
					expired.Add(entry.Key);
				}
			}
			foreach (string id in expired)
			{
				_guids.Remove(id);
			}
			PluginContext.Log.Info("Expires cheques clear: " + expired.Count);
		}
		catch (Exception ex)
		{
			PluginContext.Log.Info("Cache clear failed: " + ex);
		}
	}

	private static bool Add(DateTime now, IOrder order)
	{
		if (order.Status != OrderStatus.Closed)
		{
			return false;
		}
		if (!order.CloseTime.HasValue)
		{
			return false;
		}
		// Example: an order closed 1 day 20 hours ago gives 1 and is stored; one closed 2 days 1
		// hour ago gives 2 and is refused.
		int days = (now - order.CloseTime.Value).Days;
		if (days < 2)
		{
			// Dictionary.Add throws on a duplicate id; the public Add catches and logs it, while
			// in Init it ends the whole load.
			_guids.Add(order.Id.ToString(), order.CloseTime.Value);
			return true;
		}
		return false;
	}

	public static bool IsInCache(IOrder order)
	{
		PluginContext.Log.Info($"Checking for guid {order.Id} in cache with size {_guids.Count}");
		return _guids.ContainsKey(order.Id.ToString());
	}

	public static bool Remove(IOrder order)
	{
		string id = order.Id.ToString();
		PluginContext.Log.Info("Removing order with " + id + " in cache with size " + _guids.Count);
		// Returns false when the id is absent.
		return _guids.ContainsKey(id) && _guids.Remove(id);
	}

	public static void Add(IOrder order)
	{
		ClearExpired();
		try
		{
			bool added = Add(DateTime.Now, order);
			PluginContext.Log.Info($"Cache item added: {order.Id}, result: {added}");
		}
		catch (Exception ex)
		{
			PluginContext.Log.Info($"Cache add failed for order {order.Id}:{ex}");
		}
	}
}
