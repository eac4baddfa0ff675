/*
 * Plugin entry point. Construction loads the settings and, if the plugin is enabled, fills the
 * order cache, replays unfinished markers and then subscribes to order changes. Dispose releases
 * the subscriptions in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using Mirilor.IIKO.Plugin.Config;
using Mirilor.IIKO.Plugin.EventHandlers;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;

namespace Mirilor.IIKO.Plugin;

[PluginLicenseModuleId(41013608)]
public sealed class MirilorPlugin : MarshalByRefObject, IFrontPlugin, IDisposable
{
	private const int MODULE_ID_MIRILOR = 41013608;

	private const int ModuleId = 41013608;

	private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

	public MirilorPlugin()
	{
		Init();
	}

	private void Init()
	{
		PluginContext.Log.Info("Initializing MirilorPlugin");
		// The config directory must be set before Instance is first read, because the file path is
		// built from it.
		MirilorPluginConfig.Init(PluginContext.Integration.GetConfigsDirectoryPath());
		if (!MirilorPluginConfig.Instance.Enabled)
		{
			PluginContext.Log.Info("Plugin Mirilor wasn't initialized. It is disabled by settings");
			return;
		}
		// The cache is filled before subscribing, so orders already closed at startup are not
		// reported again when a Closed notification arrives.
		OrdersCache.Init();
		OrdersTransactionManager.Init(PluginContext.Integration.GetDataStorageDirectoryPath());
		_subscriptions.Push(new OrderChangedEvent());
		PluginContext.Log.Info("MirilorPlugin started");
	}

	public void Dispose()
	{
		// A RemotingException from one subscription is ignored, so the remaining subscriptions are
		// still released.
		while (_subscriptions.Any())
		{
			IDisposable disposable = _subscriptions.Pop();
			try
			{
				disposable.Dispose();
			}
			catch (RemotingException)
			{
			}
		}
		PluginContext.Log.Info("MirilorPlugin stopped");
	}
}
