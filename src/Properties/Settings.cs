using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace Mirilor.IIKO.Plugin.Properties;

[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
internal sealed class Settings : ApplicationSettingsBase
{
	private static Settings defaultInstance = (Settings)Synchronized(new Settings());

	public static Settings Default => defaultInstance;

	[DefaultSettingValue("True")]
	[DebuggerNonUserCode]
	[ApplicationScopedSetting]
	public bool ExtendBillCheque => (bool)this["ExtendBillCheque"];
}
