using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mirilor.IIKO.Plugin.Config;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Mirilor.IIKO.Plugin
{
	internal static  class ComEvents
	{
		public static void RegisterPurchase(IOrder order)
		{
			dynamic obj = Activator.CreateInstance(Type.GetTypeFromProgID("Mirilor.ChequeApi", true));
			try
			{
				OrdersTransactionManager.StartTransaction(order, OrdersTransactionManager.OperationTypes.Purchase);
				double num = Convert.ToDouble(order.ResultSum);
				var payments = order.Payments;
				double num2 = 0.0;
				var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
				bool hasDiscounts = false;
				bool flag2 = false;
				string text = "";
				string text2 = "";
				string name = order.Cashier?.Name;
				double num3 = Convert.ToDouble(order.FullSum - order.ResultSum);
				PluginContext.Log.Info("RegisterPurchase Amount: " + num + ", discount: " + num3 + ", cashierName: " + name + ", strange discount: " + num2);
				List<string> discountPaymentNames = MirilorPluginConfig.Instance.DiscountPaymentNames;
				if (Convert.ToDouble(order.ResultSum) > 0.0)
				{
					foreach (var paymentItem in payments)
					{
						PluginContext.Log.Info("Found payment: " + ((paymentItem.Type != null) ? paymentItem.Type.Name : "null") + ", amount: " + Convert.ToDouble(paymentItem.Sum));
						if (paymentItem.Type != null)
						{
							string text3 = MirilorPluginConfig.Instance.DiscountPaymentFilter;
							if (string.IsNullOrEmpty(text3))
							{
								text3 = "опбв";
							}
							string name2 = paymentItem.Type.Name;
							if (ComEvents.PreInitedDiscounts.Contains(name2) || (discountPaymentNames != null && discountPaymentNames.Contains(name2)) || (name2 != null && name2.ToLower().Contains(text3.ToLower())))
							{
								num2 += Convert.ToDouble(paymentItem.Sum / order.ResultSum);
								num -= Convert.ToDouble(paymentItem.Sum);
								hasDiscounts = true;
								flag2 = true;
								text = name2;
								text2 = Convert.ToString(paymentItem.Sum, CultureInfo.InvariantCulture);
							}
						}
					}
					foreach (var discountItem in order.Discounts)
					{
						PluginContext.Log.Info("Found discount: " + ((discountItem.DiscountType != null) ? discountItem.DiscountType.Name : "n/a"));
						if (discountPaymentNames != null && discountItem.DiscountType != null && discountPaymentNames.Contains(discountItem.DiscountType.Name))
						{
							hasDiscounts = true;
						}
					}
				}
				obj.PurchaseOpen(num, name);
				obj.PurchaseAddAttr("terminal", terminalsGroup.Name);
				if (hasDiscounts)
				{
					obj.PurchaseAddAttr("withcard", "1");
					if (flag2)
					{
						obj.PurchaseAddAttr(text, text2);
					}
				}
				foreach (var orderProductItem in order.Items.OfType<IOrderProductItem>())
				{
					var enumerable2 = orderProductItem.AssignedModifiers;
					string name3 = orderProductItem.Product.Name;
					double num4 = Convert.ToDouble(orderProductItem.Amount);
					double num5 = Convert.ToDouble(orderProductItem.ResultSum);
					string text4 = GenerateCategory(orderProductItem);
					string name4 = (MirilorPluginConfig.Instance.WaitersAreSellers == 1) ? order.Waiter?.Name : "";
					if (enumerable2.Count > 0)
					{
						PluginContext.Log.Info("Total before modifiers: " + num5);
						foreach (var orderModifierItem in enumerable2)
						{
							double num6 = Convert.ToDouble(orderModifierItem.Cost);
							double num7 = Convert.ToDouble(orderModifierItem.Amount);
							double num8 = Convert.ToDouble(orderModifierItem.ResultSum);
							bool deleted = orderModifierItem.Deleted;
							if (!deleted)
							{
								num5 += num8;
								if (!orderProductItem.Deleted && MirilorPluginConfig.Instance.IncludeModifiers == 1)
								{
									obj.PurchaseAddItem(orderModifierItem.Product.Name, num7, 0, text4, name4);
								}
							}
							PluginContext.Log.Info(string.Concat(new object[]
							{
								"Found modifier with id ",
								orderModifierItem.Id,
								", cost: ",
								num6,
								", amount: ",
								num7,
								", deleted: ",
								deleted,
								", resultsum: ",
								num8,
								", new total: ",
								num5
							}));
						}
					}
					if (Math.Abs(num2) > 0.001)
					{
						num5 -= num5 * num2;
					}
					PluginContext.Log.Info(string.Concat(new object[]
					{
						"RegisterPurchase Name: ",
						name3,
						", count: ",
						num4,
						", ",
						num5,
						", category: ",
						text4,
						", deleted: ",
						orderProductItem.Deleted
					}));
					if (!orderProductItem.Deleted)
					{
						obj.PurchaseAddItem(name3, num4, num5, text4, name4);
					}
				}
				obj.PurchaseAddAttr("discount", num3.ToString(CultureInfo.InvariantCulture));
				var orderTypes = MirilorPluginConfig.Instance.DeliveryTypeNames;
				if (orderTypes != null)
				{
					PluginContext.Log.Info("Checking for order.Type: " + ((order.OrderType != null) ? order.OrderType.Name : "null"));
					if (order.OrderType != null && order.OrderType.Name != null && orderTypes.Contains(order.OrderType.Name))
					{
						obj.PurchaseAddAttr("delivery", "1");
					}
				}
				PluginContext.Log.Info("Customers count: " + order.CustomerIds.Count);
				foreach (var id in order.CustomerIds)
				{
					var client = PluginContext.Operations.TryGetClientById(id);
					if (client != null && client.CardNumber != null && client.CardNumber.Length > 0)
					{
						PluginContext.Log.Info("iikoCard client found:" + id);
						obj.PurchaseAddAttr("withcard", "1");
						break;
					}
				}
				obj.PurchaseClose(order.Id.ToString());
				OrdersTransactionManager.FinishTransaction(order, OrdersTransactionManager.OperationTypes.Purchase);
			}
			catch (Exception e)
			{
				PluginContext.Log.WarnFormat("RegisterPurchase exception: {0}", new object[]
				{
					e
				});
			}
		}

		public static void RefundPurchase(IOrder order)
		{
			try
			{
				OrdersTransactionManager.StartTransaction(order, OrdersTransactionManager.OperationTypes.Return);
				var items = order.Items;
				double num = Convert.ToDouble(order.ResultSum);
				string name = order.Cashier?.Name;
				PluginContext.Log.Info("RefundPurchase Amount: " + num + ", cashierName: " + name);
				dynamic obj = Activator.CreateInstance(Type.GetTypeFromProgID("Mirilor.ChequeApi", true));
				obj.RefundOpen(num, order.Id.ToString());
				obj.SetCashier(name);
				foreach (var orderProductItem in items.OfType<IOrderProductItem>())
				{
					string name2 = orderProductItem.Product.Name;
					double num2 = Convert.ToDouble(orderProductItem.Amount);
					double num3 = Convert.ToDouble(orderProductItem.ResultSum + orderProductItem.AssignedModifiers.Where(modifier => !modifier.Deleted).Sum(modifier => modifier.ResultSum));
					string text = GenerateCategory(orderProductItem);
					PluginContext.Log.Info(string.Concat(new object[]
					{
						"RefundPurchase Name: ",
						name2,
						", count: ",
						num2,
						", ",
						num3,
						", category: ",
						text,
						",deleted: ",
						orderProductItem.Deleted
					}));
					if (!orderProductItem.Deleted)
					{
						obj.RefundAddItem(name2, num2, num3, text);
					}
				}
				obj.RefundClose();
				OrdersTransactionManager.FinishTransaction(order, OrdersTransactionManager.OperationTypes.Return);
			}
			catch (Exception e)
			{
				PluginContext.Log.WarnFormat("RefundPurchase exception: {0}", new object[]
				{
					e
				});
			}
		}

		private static string GenerateCategory(IOrderProductItem item)
		{
			string name = item.Product.Category?.Name;
			string text = item.Guest?.Name;
			if (name != null && text != null)
			{
				return name + "&&" + text;
			}
			if (name != null && text == null)
			{
				return name;
			}
			if (name == null && text != null)
			{
				return text;
			}
			if (name == null && text == null)
			{
				return null;
			}
			return null;
		}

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
