using System;
using System.Xml.Serialization;

namespace UndertakerService
{
	internal class ConfigurationHandling
	{
		private readonly string _fullPath;

		internal ConfigurationHandling()
		{
			// Fixed path. ReadConfig loads it on every call, so edits take effect on the next
			// hotkey press.
			_fullPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GTA IV\ModSettings\UndertakerServiceConfig.xml";
		}

		/// <summary>
		/// UNIT TEST ONLY - WARNING: This method does NOT INCREMENT the version number since YAGNI is great.
		/// </summary>
		/// <param name="config">
		/// The configuration to save.
		/// </param>
		[Obsolete("For tests only!")]
		internal void SaveConfig(ConfigurationContainer config)
		{
			var xmlIo = new XmlIo(@"a:\UndertakerServiceConfig.xml");
			xmlIo.Save(config);
		}

		/// <summary>
		/// Load the configuration to a XmlSerialized ConfigurationContainer.
		/// </summary>
		/// <returns>
		/// ConfigurationContainer.
		/// </returns>
		internal ConfigurationContainer ReadConfig()
		{
			// Any exception from loading passes straight to the caller.
			var xmlIo = new XmlIo(_fullPath);
			return xmlIo.Load<ConfigurationContainer>();
		}
	}
}
