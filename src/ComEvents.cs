/*
 * Reports each closed or refunded order to a COM object created from the ProgID
 * "Mirilor.ChequeApi" and called late-bound through dynamic. RegisterPurchase opens a purchase
 * cheque, adds attributes and one item per product line, then closes it. RefundPurchase does the
 * same with the refund calls. Each method brackets its COM calls with
 * OrdersTransactionManager.StartTransaction and FinishTransaction for its operation type. An
 * exception inside the try is logged as a warning and swallowed, so FinishTransaction is skipped
 * when any step fails. GenerateCategory builds the category string sent with each item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mirilor.IIKO.Plugin.Config;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Mirilor.IIKO.Plugin
{
	internal static class ComEvents
	{
		public static void RegisterPurchase(IOrder order)
		{
			// Created before the try, so if the ProgID is not registered, GetTypeFromProgID(...,
			// true) throws to the caller instead of being logged.
			dynamic chequeApi = Activator.CreateInstance(Type.GetTypeFromProgID("Mirilor.ChequeApi", true));
			try
			{
				OrdersTransactionManager.StartTransaction(order, OrdersTransactionManager.OperationTypes.Purchase);
				double amount = Convert.ToDouble(order.ResultSum);
				// Fraction of ResultSum paid with discount-like payment types, used later to scale
				// every item sum. Example: ResultSum 1000 with a 250 discount payment gives a
				// share of 0.25 and an amount of 750, and a 400 item is then sent as 300.
				double discountPaymentShare = 0.0;
				var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
				bool hasDiscounts = false;
				bool hasDiscountPayment = false;
				string discountPaymentName = "";
				string discountPaymentSum = "";
				string cashierName = order.Cashier?.Name;
				// Difference between the full and final order sums, sent at the end as the
				// "discount" attribute in invariant culture.
				double discount = Convert.ToDouble(order.FullSum - order.ResultSum);
				PluginContext.Log.Info("RegisterPurchase Amount: " + amount + ", discount: " + discount + ", cashierName: " + cashierName + ", strange discount: " + discountPaymentShare);
				List<string> discountPaymentNames = MirilorPluginConfig.Instance.DiscountPaymentNames;
				// Payments and discounts are examined only for a positive ResultSum, which also
				// keeps the division by ResultSum below from dividing by zero.
				if (Convert.ToDouble(order.ResultSum) > 0.0)
				{
					foreach (var paymentItem in order.Payments)
					{
						PluginContext.Log.Info("Found payment: " + ((paymentItem.Type != null) ? paymentItem.Type.Name : "null") + ", amount: " + Convert.ToDouble(paymentItem.Sum));
						if (paymentItem.Type != null)
						{
							string discountPaymentFilter = MirilorPluginConfig.Instance.DiscountPaymentFilter;
							if (string.IsNullOrEmpty(discountPaymentFilter))
							{
								discountPaymentFilter = "опбв";
							}
							string paymentTypeName = paymentItem.Type.Name;
							// A payment counts as a discount if its type name is in the built-in
							// list or the configured names, or contains the filter ignoring case.
							// Share and amount accumulate over every match, but the name and sum
							// are overwritten, so only the last match becomes an attribute.
							if (PreInitedDiscounts.Contains(paymentTypeName) || (discountPaymentNames != null && discountPaymentNames.Contains(paymentTypeName)) || (paymentTypeName != null && paymentTypeName.ToLower().Contains(discountPaymentFilter.ToLower())))
							{
								discountPaymentShare += Convert.ToDouble(paymentItem.Sum / order.ResultSum);
								amount -= Convert.ToDouble(paymentItem.Sum);
								hasDiscounts = true;
								hasDiscountPayment = true;
								discountPaymentName = paymentTypeName;
								discountPaymentSum = Convert.ToString(paymentItem.Sum, CultureInfo.InvariantCulture);
							}
						}
					}
					foreach (var discountItem in order.Discounts)
					{
						PluginContext.Log.Info("Found discount: " + ((discountItem.DiscountType != null) ? discountItem.DiscountType.Name : "n/a"));
						// Order discounts only raise the card flag when their type is configured;
						// they never change amount or item sums.
						if (discountPaymentNames != null && discountItem.DiscountType != null && discountPaymentNames.Contains(discountItem.DiscountType.Name))
						{
							hasDiscounts = true;
						}
					}
				}
				// PurchaseOpen receives the amount net of discount payments and must come before
				// the PurchaseAddAttr and PurchaseAddItem calls, which PurchaseClose ends.
				chequeApi.PurchaseOpen(amount, cashierName);
				chequeApi.PurchaseAddAttr("terminal", terminalsGroup.Name);
				if (hasDiscounts)
				{
					chequeApi.PurchaseAddAttr("withcard", "1");
					if (hasDiscountPayment)
					{
						chequeApi.PurchaseAddAttr(discountPaymentName, discountPaymentSum);
					}
				}
				foreach (var orderProductItem in order.Items.OfType<IOrderProductItem>())
				{
					var modifiers = orderProductItem.AssignedModifiers;
					string productName = orderProductItem.Product.Name;
					double count = Convert.ToDouble(orderProductItem.Amount);
					double sum = Convert.ToDouble(orderProductItem.ResultSum);
					string category = GenerateCategory(orderProductItem);
					// The seller is the waiter only when WaitersAreSellers is 1; it is null if the
					// order has no waiter.
					string sellerName = (MirilorPluginConfig.Instance.WaitersAreSellers == 1) ? order.Waiter?.Name : "";
					if (modifiers.Count > 0)
					{
						PluginContext.Log.Info("Total before modifiers: " + sum);
						foreach (var orderModifierItem in modifiers)
						{
							double cost = Convert.ToDouble(orderModifierItem.Cost);
							double modifierAmount = Convert.ToDouble(orderModifierItem.Amount);
							double modifierSum = Convert.ToDouble(orderModifierItem.ResultSum);
							bool deleted = orderModifierItem.Deleted;
							if (!deleted)
							{
								// The ResultSum of each non-deleted modifier is folded into its
								// product's sum. When modifiers are also sent as their own items,
								// they carry a zero sum, so their money is counted once, on the
								// parent line.
								sum += modifierSum;
								if (!orderProductItem.Deleted && MirilorPluginConfig.Instance.IncludeModifiers == 1)
								{
									chequeApi.PurchaseAddItem(orderModifierItem.Product.Name, modifierAmount, 0, category, sellerName);
								}
							}
							PluginContext.Log.Info(string.Concat(
								"Found modifier with id ",
								orderModifierItem.Id,
								", cost: ",
								cost,
								", amount: ",
								modifierAmount,
								", deleted: ",
								deleted,
								", resultsum: ",
								modifierSum,
								", new total: ",
								sum));
						}
					}
					// The threshold skips the scaling when no discount payment matched.
					if (Math.Abs(discountPaymentShare) > 0.001)
					{
						sum -= sum * discountPaymentShare;
					}
					PluginContext.Log.Info(string.Concat(
						"RegisterPurchase Name: ",
						productName,
						", count: ",
						count,
						", ",
						sum,
						", category: ",
						category,
						", deleted: ",
						orderProductItem.Deleted));
					// Deleted product lines are logged but not sent.
					if (!orderProductItem.Deleted)
					{
						chequeApi.PurchaseAddItem(productName, count, sum, category, sellerName);
					}
				}
				chequeApi.PurchaseAddAttr("discount", discount.ToString(CultureInfo.InvariantCulture));
				var orderTypes = MirilorPluginConfig.Instance.DeliveryTypeNames;
				if (orderTypes != null)
				{
					PluginContext.Log.Info("Checking for order.Type: " + ((order.OrderType != null) ? order.OrderType.Name : "null"));
					if (order.OrderType != null && order.OrderType.Name != null && orderTypes.Contains(order.OrderType.Name))
					{
						chequeApi.PurchaseAddAttr("delivery", "1");
					}
				}
				PluginContext.Log.Info("Customers count: " + order.CustomerIds.Count);
				// The first customer with a non-empty card number adds "withcard"; this can repeat
				// the attribute already added for discounts.
				foreach (var id in order.CustomerIds)
				{
					var client = PluginContext.Operations.TryGetClientById(id);
					if (client != null && client.CardNumber != null && client.CardNumber.Length > 0)
					{
						PluginContext.Log.Info("iikoCard client found:" + id);
						chequeApi.PurchaseAddAttr("withcard", "1");
						break;
					}
				}
				chequeApi.PurchaseClose(order.Id.ToString());
				OrdersTransactionManager.FinishTransaction(order, OrdersTransactionManager.OperationTypes.Purchase);
			}
			catch (Exception e)
			{
				PluginContext.Log.WarnFormat("RegisterPurchase exception: {0}", e);
			}
		}

		public static void RefundPurchase(IOrder order)
		{
			try
			{
				OrdersTransactionManager.StartTransaction(order, OrdersTransactionManager.OperationTypes.Return);
				double amount = Convert.ToDouble(order.ResultSum);
				string cashierName = order.Cashier?.Name;
				PluginContext.Log.Info("RefundPurchase Amount: " + amount + ", cashierName: " + cashierName);
				// Created inside the try here, so a failure to create the instance is logged
				// rather than thrown.
				dynamic chequeApi = Activator.CreateInstance(Type.GetTypeFromProgID("Mirilor.ChequeApi", true));
				// Refunds send the full ResultSum with no discount-payment adjustment and no
				// attributes, and the cashier is set by a separate call.
				chequeApi.RefundOpen(amount, order.Id.ToString());
				chequeApi.SetCashier(cashierName);
				foreach (var orderProductItem in order.Items.OfType<IOrderProductItem>())
				{
					string productName = orderProductItem.Product.Name;
					double count = Convert.ToDouble(orderProductItem.Amount);
					// The line sum is the product's ResultSum plus its non-deleted modifiers,
					// added in decimal before converting to double.
					double sum = Convert.ToDouble(orderProductItem.ResultSum + orderProductItem.AssignedModifiers.Where(modifier => !modifier.Deleted).Sum(modifier => modifier.ResultSum));
					string category = GenerateCategory(orderProductItem);
					PluginContext.Log.Info(string.Concat(
						"RefundPurchase Name: ",
						productName,
						", count: ",
						count,
						", ",
						sum,
						", category: ",
						category,
						",deleted: ",
						orderProductItem.Deleted));
					if (!orderProductItem.Deleted)
					{
						chequeApi.RefundAddItem(productName, count, sum, category);
					}
				}
				chequeApi.RefundClose();
				OrdersTransactionManager.FinishTransaction(order, OrdersTransactionManager.OperationTypes.Return);
			}
			catch (Exception e)
			{
				PluginContext.Log.WarnFormat("RefundPurchase exception: {0}", e);
			}
		}

		/// <summary>
		/// Joins the product category and guest names as "category&amp;&amp;guest", returns
		/// whichever one exists, or null if neither does. Example: category "Bar" with guest "Guest
		/// 1" gives "Bar&amp;&amp;Guest 1".
		/// </summary>
		private static string GenerateCategory(IOrderProductItem item)
		{
			string categoryName = item.Product.Category?.Name;
			string guestName = item.Guest?.Name;
			if (categoryName != null && guestName != null)
			{
				return categoryName + "&&" + guestName;
			}
			if (categoryName != null && guestName == null)
			{
				return categoryName;
			}
			if (categoryName == null && guestName != null)
			{
				return guestName;
			}
			return null;
		}

		/// <summary>
		/// Payment type names always treated as discount payments, whatever the configuration
		/// holds.
		/// </summary>
		private static readonly List<string> PreInitedDiscounts = new List<string>
		{
			"iiko.NET",
			"Бесплатная еда сотрудников",
			"Дегустация",
			"Без выручки",
			"За счет заведения"
		};
	}
}
