/*
 * Starts the plugin as the stand-in host joins it, and builds the orders the tests send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using FrontHost;
using Mirilor.IIKO.Plugin;
using Mirilor.IIKO.Plugin.Config;
using Resto.Front.Api.Data.Orders;
using Xunit;

// PluginContext, the settings and the journal are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests;

internal static class Pos
{
	public static Order Order(OrderStatus status, decimal sum, params Item[] items) => new Order
	{
		Id = Guid.NewGuid(),
		Status = status,
		ResultSum = sum,
		FullSum = sum,
		CloseTime = DateTime.Now,
		Cashier = "Anna",
		Items = items.ToList()
	};

	public static Item Item(string product, decimal amount, decimal price, string category = null) => new Item
	{
		Product = product,
		Category = category,
		Amount = amount,
		ResultSum = amount * price
	};

	public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

	/// <summary>
	/// Creates the plugin under host, with the settings as configure leaves the defaults; the settings
	/// are loaded once per process, so they are set on the loaded object.
	/// </summary>
	public static MirilorPlugin Start(Host host, string folder = null, Action<MirilorPluginConfig> configure = null)
	{
		ChequeApi.Journal.Clear();
		host.Start(folder ?? NewFolder());
		MirilorPluginConfig.Init(host.GetConfigsDirectoryPath());
		MirilorPluginConfig config = MirilorPluginConfig.Instance;
		config.Enabled = true;
		config.DiscountPaymentNames = new List<string>();
		config.DiscountPaymentFilter = null;
		config.WaitersAreSellers = 0;
		config.IncludeModifiers = 0;
		config.DeliveryTypeNames = new List<string>();
		configure?.Invoke(config);
		return new MirilorPlugin();
	}

	/// <summary>
	/// Publishes the changes to a plugin started as Start does, disposes it and gives the cheques.
	/// </summary>
	public static List<List<string>> Run(Host host, string folder, Action<MirilorPluginConfig> configure, params Order[] changes)
	{
		using (Start(host, folder, configure))
		{
			Array.ForEach(changes, host.Publish);
		}
		return ChequeApi.Journal.ToList();
	}

	/// <summary>
	/// Runs the stand-in host as a process of its own, which loads the settings afresh, and gives
	/// what it prints.
	/// </summary>
	public static string RunHost(Host host, string folder)
	{
		string file = Path.Combine(folder, "orders.xml");
		using (FileStream stream = File.Create(file))
		{
			new XmlSerializer(typeof(Host)).Serialize(stream, host);
		}
		ProcessStartInfo start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FrontHost.exe")}\" \"{file}\" \"{folder}\"")
		{
			RedirectStandardOutput = true,
			UseShellExecute = false
		};
		using Process process = Process.Start(start);
		string output = process.StandardOutput.ReadToEnd();
		process.WaitForExit();
		return output;
	}
}
