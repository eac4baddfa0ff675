/*
 * Stands in for the point-of-sale host's plugin API: names the module whose licence the host checks
 * before it loads the plugin. Only the host reads it, and that check is not rebuilt here.
 */
using System;

namespace Resto.Front.Api.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public sealed class PluginLicenseModuleIdAttribute : Attribute
{
	public PluginLicenseModuleIdAttribute(int moduleId)
	{
	}
}
