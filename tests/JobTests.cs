/*
 * One test for each job of the plugin, and the rules each job rests on, through the plugin as the
 * stand-in host joins it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using FrontHost;
using Mirilor.IIKO.Plugin;
using Mirilor.IIKO.Plugin.Config;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace Plugin.Tests;

public class JobTests
{
	[Fact]
	public void StartReportsAClosedOrderAsAPurchase()
	{
		// Each item's ResultSum is amount times price, so Tea is 2 × 100 = 200. FullSum and
		// ResultSum are both 350 here, and the discount attribute reads 0; the next test's 250 and
		// 200 give 50.
		Order order = Pos.Order(OrderStatus.Closed, 350, Pos.Item("Borscht", 1, 150), Pos.Item("Tea", 2, 100));
		List<string> cheque = Assert.Single(Pos.Run(new Host { TerminalsGroup = "Hall" }, null, null, order));
		// Anna is the cashier Pos.Order sets, and Hall is the host's terminals group. The item sum
		// is the line's ResultSum, not its price, and a null category or seller prints as an empty
		// argument.
		Assert.Equal(new[]
		{
			"PurchaseOpen(350, Anna)",
			"PurchaseAddAttr(terminal, Hall)",
			"PurchaseAddItem(Borscht, 1, 150, , )",
			"PurchaseAddItem(Tea, 2, 200, , )",
			"PurchaseAddAttr(discount, 0)",
			$"PurchaseClose({order.Id})"
		}, cheque);
	}

	[Fact]
	public void StartObeysASettingsFileThatDisablesThePlugin()
	{
		string folder = Pos.NewFolder();
		File.WriteAllText(Path.Combine(folder, "MirilorPlugin.front.config.xml"), "<Config><Enabled>false</Enabled></Config>");
		// RunHost starts the host as a separate process, which loads this settings file afresh. In
		// this test process the settings were loaded once already.
		string output = Pos.RunHost(new Host { Changes = { Pos.Order(OrderStatus.Closed, 10, Pos.Item("Tea", 1, 10)) } }, folder);
		Assert.Contains("It is disabled by settings", output);
		Assert.DoesNotContain("PurchaseOpen", output);
	}

	[Theory]
	[InlineData(null)]
	[InlineData("<Config><Enabled>")]
	public void SettingsMissingOrBrokenGiveTheDefaultsWrittenBack(string content)
	{
		string folder = Pos.NewFolder();
		string file = Path.Combine(folder, "MirilorPlugin.front.config.xml");
		// With null, no settings file exists at all; the other case is XML cut off midway.
		if (content != null)
		{
			File.WriteAllText(file, content);
		}
		string output = Pos.RunHost(new Host { Changes = { Pos.Order(OrderStatus.Closed, 10, Pos.Item("Tea", 1, 10)) } }, folder);
		Assert.Contains("MirilorPlugin started", output);
		Assert.Contains("PurchaseAddItem(Tea, 1, 10, , )", output);
		using FileStream stream = File.OpenRead(file);
		// The file is read back after the run, so the plugin must have written the defaults over
		// the missing or broken file.
		MirilorPluginConfig written = (MirilorPluginConfig)new XmlSerializer(typeof(MirilorPluginConfig)).Deserialize(stream);
		Assert.True(written.Enabled);
		Assert.Empty(written.DiscountPaymentNames);
		Assert.Empty(written.DeliveryTypeNames);
	}

	[Fact]
	public void PurchaseAppliesDiscountsModifiersSellersDeliveryAndCards()
	{
		Guid card = Guid.NewGuid();
		Item soup = Pos.Item("Soup", 1, 80, "Kitchen");
		soup.Guest = "Guest 1";
		soup.Modifiers.Add(new Modifier { Product = "Cream", Amount = 1, ResultSum = 20 });
		soup.Modifiers.Add(new Modifier { Product = "Bread", Amount = 1, ResultSum = 5, Deleted = true });
		Item wine = Pos.Item("Wine", 1, 300);
		wine.Deleted = true;
		wine.Modifiers.Add(new Modifier { Product = "Ice", Amount = 1 });
		// Soup's 80 plus its standing Cream 20 makes 100, and Tea makes 100, so 200 in all, equal
		// to ResultSum. Wine and Bread are deleted and count for nothing.
		Order order = Pos.Order(OrderStatus.Closed, 200, soup, Pos.Item("Tea", 2, 50, "Bar"), wine);
		order.FullSum = 250;
		order.Waiter = "Boris";
		order.OrderType = "Courier";
		order.CustomerIds.Add(card);
		// A preset name, a configured name and the default filter, matched in any case.
		order.Payments.AddRange(new[]
		{
			new Payment { Type = "Дегустация", Sum = 25 },
			new Payment { Type = "Bonus", Sum = 25 },
			new Payment { Type = "Карта ОПБВ", Sum = 50 },
			new Payment { Type = "Cash", Sum = 100 },
			new Payment { Sum = 0 }
		});
		// A discount of no type is passed over, and an order with no waiter has no seller.
		order.Discounts.Add(null);
		Order unassigned = Pos.Order(OrderStatus.Closed, 10, Pos.Item("Tea", 1, 10));
		// unassigned, which has no waiter, is published second and so gives cheques[1].
		List<List<string>> cheques = Pos.Run(new Host { TerminalsGroup = "Hall", Clients = { new Client { Id = card, CardNumber = "777" } } }, null, config =>
		{
			config.DiscountPaymentNames.Add("Bonus");
			config.DeliveryTypeNames.Add("Courier");
			config.WaitersAreSellers = 1;
			config.IncludeModifiers = 1;
		}, order, unassigned);
		Assert.Equal(2, cheques.Count);
		Assert.Contains("PurchaseAddItem(Tea, 1, 10, , )", cheques[1]);
		List<string> cheque = cheques[0];
		// Trace: 200 less the Дегустация 25, Bonus 25 and Карта ОПБВ 50 payments leaves 100, half
		// of 200. So Soup with Cream's 20 gives 50 and Tea gives 50, while Cream is listed at 0.
		// Cash and the untyped payment are not taken off. Category and guest are joined by "&&",
		// and the trailing withcard appears only in this run, where the client's card is 777.
		Assert.Equal(new[]
		{
			"PurchaseOpen(100, Anna)",
			"PurchaseAddAttr(terminal, Hall)",
			"PurchaseAddAttr(withcard, 1)",
			"PurchaseAddAttr(Карта ОПБВ, 50)",
			"PurchaseAddItem(Cream, 1, 0, Kitchen&&Guest 1, Boris)",
			"PurchaseAddItem(Soup, 1, 50, Kitchen&&Guest 1, Boris)",
			"PurchaseAddItem(Tea, 2, 50, Bar, Boris)",
			"PurchaseAddAttr(discount, 50)",
			"PurchaseAddAttr(delivery, 1)",
			"PurchaseAddAttr(withcard, 1)",
			$"PurchaseClose({order.Id})"
		}, cheque);
		// The same order under the default settings, for a client with no card.
		cheque = Assert.Single(Pos.Run(new Host { TerminalsGroup = "Hall", Clients = { new Client { Id = card, CardNumber = "" } } }, null, null, order));
		// Without Bonus configured, only 25 and 50 are taken off, leaving 125 = 0.625 × 200. So
		// Soup (80 + 20) and Tea (100) each give 62.5. The Cream line, sellers, delivery and the
		// trailing withcard are absent.
		Assert.Equal(new[]
		{
			"PurchaseOpen(125, Anna)",
			"PurchaseAddAttr(terminal, Hall)",
			"PurchaseAddAttr(withcard, 1)",
			"PurchaseAddAttr(Карта ОПБВ, 50)",
			"PurchaseAddItem(Soup, 1, 62.5, Kitchen&&Guest 1, )",
			"PurchaseAddItem(Tea, 2, 62.5, Bar, )",
			"PurchaseAddAttr(discount, 50)",
			$"PurchaseClose({order.Id})"
		}, cheque);
	}

	[Fact]
	public void OnceOnlyReportsEachRecentlyClosedOrderOnce()
	{
		Order held = Pos.Order(OrderStatus.Closed, 10, Pos.Item("Tea", 1, 10));
		Order fresh = Pos.Order(OrderStatus.Closed, 10, Pos.Item("Tea", 1, 10));
		Order old = Pos.Order(OrderStatus.Closed, 10, Pos.Item("Tea", 1, 10));
		// Closed two days and a minute ago. The test expects a cheque on each of its two
		// publishes, while fresh, closed now, gives one.
		old.CloseTime = DateTime.Now.AddDays(-2).AddMinutes(-1);
		Order open = Pos.Order(OrderStatus.New, 10, Pos.Item("Tea", 1, 10));
		// held is among the host's orders at start, so neither starting nor publishing it gives a
		// cheque. open, still New, gives none either.
		List<List<string>> cheques = Pos.Run(new Host { Orders = { held } }, null, null, held, fresh, fresh, old, old, open);
		Assert.Equal(new[] { fresh.Id, old.Id, old.Id }.Select(id => $"PurchaseClose({id})"), cheques.Select(cheque => cheque.Last()));
	}

	[Fact]
	public void RefundIsSentForADeletedOrderAndDropsItFromTheCache()
	{
		Order closed = Pos.Order(OrderStatus.Closed, 10, Pos.Item("Tea", 1, 10));
		Order deleted = Pos.Order(OrderStatus.Deleted, 10, Pos.Item("Tea", 1, 10));
		// Same Id as closed, so the refund follows the purchase just sent, and the third publish
		// of closed is reported anew as a purchase.
		deleted.Id = closed.Id;
		Item wine = Pos.Item("Wine", 1, 300);
		wine.Deleted = true;
		// An item is refunded at its result sum with its modifiers that stand.
		Item soup = Pos.Item("Soup", 2, 60, "Kitchen");
		soup.ResultSum = 90;
		soup.Modifiers.Add(new Modifier { Product = "Cream", Amount = 1, ResultSum = 20 });
		soup.Modifiers.Add(new Modifier { Product = "Bread", Amount = 1, ResultSum = 5, Deleted = true });
		// This order was never reported as a purchase. Soup's ResultSum 90 plus standing Cream 20
		// gives 110, deleted Wine and Bread are left out, and RefundOpen carries the order's own
		// 110.
		Order neverCached = Pos.Order(OrderStatus.Deleted, 110, soup, wine);
		List<List<string>> cheques = Pos.Run(new Host(), null, null, closed, deleted, closed, neverCached);
		// Only the first call of each of the first three cheques is checked: purchase, refund of
		// the same Id, then purchase again.
		Assert.Equal(new[] { "PurchaseOpen(10, Anna)", $"RefundOpen(10, {closed.Id})", "PurchaseOpen(10, Anna)" }, cheques.Take(3).Select(cheque => cheque[0]));
		Assert.Equal(new[]
		{
			$"RefundOpen(110, {neverCached.Id})",
			"SetCashier(Anna)",
			"RefundAddItem(Soup, 2, 110, Kitchen)",
			"RefundClose()"
		}, cheques[3]);
	}

	[Fact]
	public void ReplaySendsTheOperationsOfMarkersLeftAtTheLastStop()
	{
		string folder = Pos.NewFolder();
		Order unfinished = Pos.Order(OrderStatus.Closed, 10, Pos.Item("Tea", 1, 10));
		// Under a host that gives no terminals group, a purchase fails after its marker is written.
		Assert.Empty(Pos.Run(new Host { TerminalsGroup = null }, folder, null, unfinished));
		unfinished.Waiter = "Boris";
		Order purchase = Pos.Order(OrderStatus.Closed, 20, Pos.Item("Tea", 2, 10));
		purchase.Waiter = "Boris";
		Order refund = Pos.Order(OrderStatus.Deleted, 30, Pos.Item("Tea", 3, 10));
		// The prefix names the operation, 1 a purchase and 0 a refund, followed by the order Id in
		// N format. One marker names an order the host lacks, and one has no readable Id.
		foreach (string marker in new[] { $"1_{purchase.Id:N}", $"0_{refund.Id:N}", $"1_{Guid.NewGuid():N}", "1_unreadable" })
		{
			File.Create(Path.Combine(folder, "gmcheque_" + marker)).Dispose();
		}
		// No changes are published, so every cheque of this run comes from a marker. Waiter Boris,
		// set after the first run, shows in unfinished's cheque, so the order is read from the
		// host at replay.
		List<List<string>> cheques = Pos.Run(new Host { Orders = { unfinished, purchase, refund } }, folder, config => config.WaitersAreSellers = 1);
		// Both sides are sorted, so the order in which markers are replayed does not matter here.
		Assert.Equal(new[] { $"PurchaseClose({purchase.Id})", $"PurchaseClose({unfinished.Id})", "RefundClose()" }.OrderBy(call => call), cheques.Select(cheque => cheque.Last()).OrderBy(call => call));
		Assert.Contains("PurchaseAddItem(Tea, 1, 10, , Boris)", cheques.SelectMany(cheque => cheque));
		Assert.Contains($"RefundOpen(30, {refund.Id})", cheques.SelectMany(cheque => cheque));
		// Every marker with a readable Id is removed, including the one whose order the host
		// lacks; only the unreadable one stays.
		Assert.Equal(new[] { "gmcheque_1_unreadable" }, Directory.GetFiles(folder, "gmcheque_*").Select(Path.GetFileName));
	}

	[Fact]
	public void StopReleasesTheSubscription()
	{
		Host host = new Host();
		using (MirilorPlugin plugin = Pos.Start(host))
		{
			// A null change during the plugin's lifetime gives no cheque.
			host.Publish(null);
		}
		// Published after Dispose. The journal, cleared by Pos.Start, stays empty only if the
		// plugin no longer listens.
		host.Publish(Pos.Order(OrderStatus.Closed, 10, Pos.Item("Tea", 1, 10)));
		Assert.Empty(ChequeApi.Journal);
	}
}
