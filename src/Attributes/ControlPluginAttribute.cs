/*
 * Attaches a plugin name, and optionally a dictionary of named parameters, to a property.
 */
using System;
using System.Collections.Generic;

namespace MelnoLia.Controls.Attributes
{
	[AttributeUsage(AttributeTargets.Property)]
	public class ControlPluginAttribute:Attribute
	{
		public string PluginName { get; }
		/// <summary>
		/// Optional; stays null unless assigned.
		/// </summary>
		public Dictionary<string, object>? Parameters { get; set; }
		public ControlPluginAttribute(string pluginName)
		{
			PluginName = pluginName;
		}
	}
}
