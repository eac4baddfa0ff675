/*
 * Keeps an empty marker file in the storage directory for each loyalty operation in progress, so
 * an operation cut off by a restart can be repeated. Marker names have the form gmcheque_<type
 * code>_<order id>, with the id in 32-digit "N" form. Init scans for these markers, resends the
 * matching purchase or refund and deletes each marker it handles. StartTransaction and
 * FinishTransaction do nothing until Init has finished, and every file error is logged rather than
 * thrown.
 */
using System;
using System.IO;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Mirilor.IIKO.Plugin;

internal static class OrdersTransactionManager
{
	public enum OperationTypes
	{
		Purchase,
		Return,
		Unknown
	}

	private static readonly string FILE_NAME_BEGINNING = "gmcheque_";

	/// <summary>
	/// {0} is the type code from OperationTypeToName and {1} is the order id; the "N" id has no
	/// underscores, so the name splits into exactly three parts.
	/// </summary>
	private static readonly string FILE_NAME_PATTERN = FILE_NAME_BEGINNING + "{0}_{1}";

	private static string _pathToStorageDir;

	private static bool _inited;

	public static void Init(string pathToStorageDir)
	{
		_pathToStorageDir = pathToStorageDir;
		string[] files = null;
		try
		{
			files = Directory.GetFiles(_pathToStorageDir, FILE_NAME_BEGINNING + "*", SearchOption.TopDirectoryOnly);
		}
		catch (Exception ex)
		{
			PluginContext.Log.Info("Init getFiles exception: " + ex);
		}
		// A failed directory listing counts as no markers, and later markers are still written.
		if (files == null)
		{
			_inited = true;
			return;
		}
		foreach (string path in files)
		{
			ProcessFileOnInit(path);
		}
		if (files.Length != 0)
		{
			PluginContext.Log.Info("Init transactions processed: " + files.Length);
		}
		_inited = true;
	}

	private static void ProcessFileOnInit(string filePath)
	{
		try
		{
			string fileName = Path.GetFileName(filePath);
			string[] parts = fileName.Split('_');
			// Expected parts: prefix, type code, order id.
			if (parts.Length != 3)
			{
				PluginContext.Log.Info("Skipped file: " + fileName + ", wrong splitted size");
				return;
			}
			string typeCode = parts[1];
			string id = parts[2];
			PluginContext.Log.Info("Found incomplete transaction: " + typeCode + " - " + id);
			OperationTypes operationType = NameToOperationType(typeCode);
			// A malformed id throws here; the error is logged and the marker is left in place for
			// the next start.
			Guid orderId = new Guid(id);
			IOrder orderOrNull = PluginContext.Operations.TryGetOrderById(orderId);
			// When the order is not found, or the type is Unknown, the marker is still deleted
			// without any action.
			if (orderOrNull == null)
			{
				PluginContext.Log.Info("Order not found: " + orderId);
			}
			else if (operationType == OperationTypes.Purchase)
			{
				ComEvents.RegisterPurchase(orderOrNull);
				PluginContext.Log.Info("Incomplete purchase transaction completed: " + orderId);
			}
			else if (operationType == OperationTypes.Return)
			{
				ComEvents.RefundPurchase(orderOrNull);
				PluginContext.Log.Info("Incomplete refund transaction completed: " + orderId);
			}
			File.Delete(filePath);
		}
		catch (Exception ex)
		{
			PluginContext.Log.Info("ProcessFileOnInit exception: " + ex);
		}
	}

	public static void StartTransaction(IOrder order, OperationTypes type)
	{
		if (!_inited)
		{
			return;
		}
		try
		{
			string filePath = GetFilePath(order, type);
			// An existing marker is left as it is, so starting the same operation twice is
			// harmless.
			if (!File.Exists(filePath))
			{
				File.Create(filePath).Dispose();
			}
		}
		catch (Exception ex)
		{
			PluginContext.Log.Info("StartTransaction exception: " + ex);
		}
	}

	public static void FinishTransaction(IOrder order, OperationTypes type)
	{
		if (!_inited)
		{
			return;
		}
		try
		{
			string filePath = GetFilePath(order, type);
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
		}
		catch (Exception ex)
		{
			PluginContext.Log.Info("FinishTransaction exception: " + ex);
		}
	}

	private static string GetFilePath(IOrder order, OperationTypes type)
	{
		string orderId = order.Id.ToString("N");
		string fileName = string.Format(FILE_NAME_PATTERN, OperationTypeToName(type), orderId);
		return Path.Combine(_pathToStorageDir, fileName);
	}

	/// <summary>
	/// Purchase maps to "1" and Return to "0"; NameToOperationType reverses this, and any other
	/// code, including "-1", comes back as Unknown.
	/// </summary>
	private static string OperationTypeToName(OperationTypes type)
	{
		return type switch
		{
			OperationTypes.Purchase => "1", 
			OperationTypes.Return => "0", 
			_ => "-1", 
		};
	}

	private static OperationTypes NameToOperationType(string name)
	{
		if ("1".Equals(name))
		{
			return OperationTypes.Purchase;
		}
		if ("0".Equals(name))
		{
			return OperationTypes.Return;
		}
		return OperationTypes.Unknown;
	}
}
