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
		Order order = Pos.Order(OrderStatus.Closed, 350, Pos.Item("Borscht", 1, 150), Pos.Item("Tea", 2, 100));
		List<string> cheque = Assert.Single(Pos.Run(new Host { TerminalsGroup = "Hall" }, null, null, order));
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
		string output = Pos.RunHost(new Host { Changes = { Pos.Order(OrderStatus.Closed, 10, Pos.Item("Tea", 1, 10)) } }, folder);
		Assert.Contains("It is disabled by settings", output);
		Assert.DoesNotContain("PurchaseOpen", output);
	}
}
