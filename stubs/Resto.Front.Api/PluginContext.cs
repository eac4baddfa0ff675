/*
 * Stands in for the point-of-sale host's plugin API: only the members the plugin calls. The host
 * sets PluginContext before it creates the plugin.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api;

public interface IFrontPlugin : IDisposable
{
}

public static class PluginContext
{
	public static ILog Log { get; set; }

	public static IIntegrationService Integration { get; set; }

	public static IOperationService Operations { get; set; }

	public static INotificationService Notifications { get; set; }
}

public interface ILog
{
	void Info(string message);

	void InfoFormat(string format, params object[] args);

	void WarnFormat(string format, params object[] args);

	void Error(string message, Exception exception);
}

public interface IIntegrationService
{
	string GetConfigsDirectoryPath();

	string GetDataStorageDirectoryPath();
}

public interface IOperationService
{
	IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeArchived);

	IOrder TryGetOrderById(Guid orderId);

	ITerminalsGroup GetHostTerminalsGroup();

	IClient TryGetClientById(Guid clientId);
}

public interface INotificationService
{
	IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
}
