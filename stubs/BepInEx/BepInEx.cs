// Stand-in for BepInEx, the mod loader that hosts the plug-in in the game: the plug-in's attribute, its base class and its log.
using System;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		/// <summary>
		/// This stub drops the guid and the version, while BepInEx keeps both on the attribute.
		/// </summary>
		public BepInPlugin(string guid, string name, string version)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin()
		{
			var plugin = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
			Logger = new ManualLogSource(plugin.Name);
		}

		protected ManualLogSource Logger { get; }
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly string sourceName;

		public ManualLogSource(string sourceName)
		{
			this.sourceName = sourceName;
		}

		public void LogInfo(object data)
		{
			Console.WriteLine($"[Info   :{sourceName}] {data}");
		}

		public void LogError(object data)
		{
			Console.WriteLine($"[Error  :{sourceName}] {data}");
		}
	}
}
