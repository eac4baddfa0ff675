/*
 * Stands in for the point-of-sale host: it holds the terminals group, clients and orders read from
 * ORDERS.xml, serves them to the plugin through PluginContext, and publishes the file's changes as
 * order-changed notifications. The real host loads the plugin only while the licence for its
 * module is in force; that check is the host's own and is not rebuilt here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using HarmonyLib;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

namespace FrontHost;

[XmlRoot("Host")]
public class Host : IIntegrationService, IOperationService, INotificationService
{
	/// <summary>
	/// The name of this host's terminals group; a host always has one.
	/// </summary>
	[XmlAttribute]
	public string TerminalsGroup = "";

	[XmlElement("Client")]
	public List<Client> Clients = new List<Client>();

	/// <summary>
	/// The orders the host holds when the plugin starts.
	/// </summary>
	[XmlElement("Order")]
	public List<Order> Orders = new List<Order>();

	/// <summary>
	/// Whole snapshots of orders, published in turn once the plugin has started.
	/// </summary>
	[XmlElement("Change")]
	public List<Order> Changes = new List<Order>();

	[XmlIgnore]
	public readonly Subject<EntityChangedEventArgs<IOrder>> OrderChanged = new Subject<EntityChangedEventArgs<IOrder>>();

	private string _folder;

	static Host()
	{
		// Neither Mono nor .NET activates COM on Linux: as the COM registry does for a registered
		// class, Type.GetTypeFromProgID gives the class of this program whose [ProgId] matches.
		new Harmony("FrontHost").Patch(typeof(Type).GetMethod(nameof(Type.GetTypeFromProgID), new[] { typeof(string), typeof(bool) }), new HarmonyMethod(typeof(Host), nameof(FindByProgId)));
	}

	private static bool FindByProgId(string progID, ref Type __result)
	{
		__result = typeof(Host).Assembly.GetTypes().FirstOrDefault(type => Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute)) is ProgIdAttribute attribute && attribute.Value == progID);
		return false;
	}

	/// <summary>
	/// Sets PluginContext to this host; folder, created if missing, is both the configs and the data
	/// storage directory.
	/// </summary>
	public void Start(string folder)
	{
		_folder = Directory.CreateDirectory(folder).FullName;
		PluginContext.Log = new ConsoleLog();
		PluginContext.Integration = this;
		PluginContext.Operations = this;
		PluginContext.Notifications = this;
	}

	public void Publish(IOrder order) => OrderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));

	IObservable<EntityChangedEventArgs<IOrder>> INotificationService.OrderChanged => OrderChanged;

	public string GetConfigsDirectoryPath() => _folder;

	public string GetDataStorageDirectoryPath() => _folder;

	/// <summary>
	/// Every order held at the start, whatever the flags.
	/// </summary>
	public IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeArchived) => Orders;

	public IOrder TryGetOrderById(Guid orderId) => Orders.Find(order => order.Id == orderId);

	public ITerminalsGroup GetHostTerminalsGroup() => Named.Of(TerminalsGroup);

	public IClient TryGetClientById(Guid clientId) => Clients.Find(client => client.Id == clientId);
}

public class ConsoleLog : ILog
{
	public void Info(string message) => Console.WriteLine("INFO  " + message);

	public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));

	public void WarnFormat(string format, params object[] args) => Console.WriteLine("WARN  " + string.Format(format, args));

	public void Error(string message, Exception exception) => Console.WriteLine("ERROR " + message + " " + exception);
}
