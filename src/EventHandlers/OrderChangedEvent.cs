/*
 * Subscribes to order-change notifications for as long as the object lives and turns each change
 * into a loyalty action. A deleted order is dropped from the cache and refunded. A closed order is
 * cached and then reported as a purchase, but only if it is not already cached, so repeated Closed
 * notifications send one purchase.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
namespace Mirilor.IIKO.Plugin.EventHandlers;

internal sealed class OrderChangedEvent : IDisposable
{
	private readonly IDisposable _subscription;

	internal OrderChangedEvent()
	{
		_subscription = PluginContext.Notifications.OrderChanged.Subscribe(OrderChangedEvt);
	}

	private void OrderChangedEvt(EntityChangedEventArgs<IOrder> data)
	{
		IOrder entity = data.Entity;
		if (entity == null)
		{
			PluginContext.Log.Info("Order Changed event: null");
			return;
		}
		try
		{
			PluginContext.Log.Info(string.Concat("Order Changed event: ", entity.Id, ", status: ", entity.Status, ", items: ", entity.Items.Count, ", amount: ", entity.ResultSum, ", close time: ", entity.CloseTime, ", fiscal number ", entity.FiscalChequeNumbers));
			if (entity.Status == OrderStatus.Deleted)
			{
				// A refund is sent whether or not the order was in the cache.
				if (OrdersCache.IsInCache(entity))
				{
					OrdersCache.Remove(entity);
				}
				ComEvents.RefundPurchase(entity);
			}
			else if (entity.Status == OrderStatus.Closed && !OrdersCache.IsInCache(entity))
			{
				// The order is cached before the purchase is sent, so a later Closed notification
				// for the same order is skipped.
				OrdersCache.Add(entity);
				ComEvents.RegisterPurchase(entity);
			}
		}
		catch (Exception ex)
		{
			// Any failure is logged and kept inside the handler.
			PluginContext.Log.Info($"Exception in OrderChangedEvt: {ex.Message} for order {entity.Id} with status {entity.Status}");
		}
	}

	public void Dispose()
	{
		_subscription.Dispose();
	}
}
