/*
 * Stands in for the point-of-sale host's plugin API: the module whose licence the host checks
 * before it loads the plugin.
 */
using System;

namespace Resto.Front.Api.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public sealed class PluginLicenseModuleIdAttribute : Attribute
{
	public PluginLicenseModuleIdAttribute(int moduleId)
	{
		ModuleId = moduleId;
	}

	public int ModuleId { get; }
}
