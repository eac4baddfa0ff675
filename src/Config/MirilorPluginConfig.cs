/*
 * Holds the plugin settings, read from an XML file in the configs directory. The file is loaded
 * once, on the first access to Instance, and the result is kept for the rest of the run. Init must
 * set the directory first because FilePath depends on it. If reading or parsing fails, the plugin
 * uses defaults, with the plugin enabled and empty lists, and writes them back to the file,
 * replacing its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Resto.Front.Api;
namespace Mirilor.IIKO.Plugin.Config;

/// <summary>
/// Конфигурация плагина
/// </summary>
[XmlRoot("Config")]
public class MirilorPluginConfig
{
	private const string ConfigFileName = "MirilorPlugin.front.config.xml";

	private static string _pathToConfigDir;

	private static MirilorPluginConfig _instance;

	/// <summary>
	/// Путь к файлу конфигурации
	/// </summary>
	private static string FilePath => Path.GetFullPath(Path.Combine(_pathToConfigDir, ConfigFileName));

	/// <summary>
	/// Включен ли плагин
	/// </summary>
	[XmlElement("Enabled")]
	public bool Enabled { get; set; }

	/// <summary>
	/// Типы оплат, которые считаются скидками (для поля Discount)
	/// </summary>
	[XmlArray("DiscountPaymentNames")]
	[XmlArrayItem("DiscountPaymentName")]
	public List<string> DiscountPaymentNames { get; set; }

	/// <summary>
	/// Filter for DiscountPaymentNames
	/// </summary>
	[XmlElement("DiscountPaymentFilter")]
	public string DiscountPaymentFilter { get; set; }

	/// <summary>
	/// Рассматривать ли официанта в качестве продавца
	/// </summary>
	[XmlElement("WaitersAreSellers")]
	public int WaitersAreSellers { get; set; }

	/// <summary>
	/// Включать ли модификаторы
	/// </summary>
	[XmlElement("IncludeModifiers")]
	public int IncludeModifiers { get; set; }

	/// <summary>
	/// Типы доставки заказа, которые нужно считать доставкой
	/// </summary>
	[XmlArray("DeliveryTypeNames")]
	[XmlArrayItem("DeliveryTypeName")]
	public List<string> DeliveryTypeNames { get; set; }

	/// <summary>
	/// The first call loads the settings; every later call returns the same object.
	/// </summary>
	public static MirilorPluginConfig Instance => _instance ?? (_instance = Load());

	private static MirilorPluginConfig Load()
	{
		try
		{
			// FileMode.Open throws when the file is missing, and that leads to the defaults below.
			PluginContext.Log.InfoFormat("Loading Mirilor config from {0}", FilePath);
			using FileStream stream = new FileStream(FilePath, FileMode.Open);
			using StreamReader reader = new StreamReader(stream);
			return (MirilorPluginConfig)new XmlSerializer(typeof(MirilorPluginConfig)).Deserialize(reader);
		}
		catch (Exception ex)
		{
			PluginContext.Log.WarnFormat("Failed to load Mirilor config ({0}); using default settings.", ex.Message);
		}
		// The fields left unset in the defaults get their type defaults: DiscountPaymentFilter is
		// null, and WaitersAreSellers and IncludeModifiers are 0.
		MirilorPluginConfig config = new MirilorPluginConfig
		{
			Enabled = true,
			DiscountPaymentNames = new List<string>(),
			DeliveryTypeNames = new List<string>()
		};
		// If saving fails, the error is only logged and the defaults are still returned.
		config.Save();
		return config;
	}

	private void Save()
	{
		try
		{
			PluginContext.Log.InfoFormat("Saving Mirilor Config to {0}", FilePath);
			using Stream stream = new FileStream(FilePath, FileMode.Create);
			new XmlSerializer(typeof(MirilorPluginConfig)).Serialize(stream, this);
		}
		catch (Exception ex)
		{
			PluginContext.Log.Error("Failed to save Customer Screen config.", ex);
		}
	}

	/// <summary>
	/// Stores only the directory; nothing is read until Instance is first accessed.
	/// </summary>
	public static void Init(string pathToConfigDir)
	{
		_pathToConfigDir = pathToConfigDir;
	}
}
