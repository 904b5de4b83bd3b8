using drarenix.PCList.Database;

namespace drarenix.PCList.Classes
{
	/// <summary>
	/// Host-owned registry of plugin setting definitions, persisted as plain key/value pairs so no plugin
	/// has to open its own database connection. A registered definition starts with its persisted value,
	/// if any, else its default.
	/// </summary>
	public static class PluginSettingsManager
	{
		public static System.Collections.ObjectModel.ObservableCollection<PluginSettingDefinition> Definitions { get; } = new();

		/// <summary>
		/// For example plugin "x" and setting "y" are stored under "pluginsetting:x:y"; a colon
		/// inside either part can make two different pairs map to the same key.
		/// </summary>
		private static string Key(string pluginId, string name) => "pluginsetting:" + pluginId + ":" + name;

		/// <summary>
		/// Reads the persisted value of a setting, if the database is initialized and holds one.
		/// </summary>
		private static bool TryReadPersisted(string pluginId, string name, out string value)
		{
			value = string.Empty;
			// Before the database is initialized, every read falls back to the default.
			if (!DBConn.Initialized) return false;
			using var conn = DBConn.CreateNew();
			if (!SQLBasedSettings.TryGetSetting(conn, Key(pluginId, name), out object? persisted) || persisted == null)
				return false;
			value = persisted.ToString() ?? string.Empty;
			return true;
		}

		public static void Register(string pluginId, string name, string displayName, CustomPropertyDataType dataType, string defaultValue, IEnumerable<string>? selectOptions)
		{
			// Registering the same plugin and name again is ignored, so the first definition and
			// its value stay in place.
			if (Definitions.Any(d => d.PluginId == pluginId && d.Name == name))
				return;

			string effectiveValue = TryReadPersisted(pluginId, name, out string persisted) ? persisted : defaultValue;

			Definitions.Add(new PluginSettingDefinition
			{
				PluginId = pluginId,
				Name = name,
				DisplayName = displayName,
				DataType = dataType,
				SelectOptions = selectOptions?.ToList() ?? new List<string>(),
				DefaultValue = defaultValue,
				Value = effectiveValue,
			});
		}

		public static string GetValue(string pluginId, string name, string defaultValue = "")
		{
			var def = Definitions.FirstOrDefault(d => d.PluginId == pluginId && d.Name == name);
			if (def != null) return def.Value;
			return TryReadPersisted(pluginId, name, out string persisted) ? persisted : defaultValue;
		}

		/// <summary>
		/// This changes only the in-memory value; it reaches storage only through SaveAllAsync, and
		/// names never registered are silently dropped.
		/// </summary>
		public static void SetValue(string pluginId, string name, string value)
		{
			var def = Definitions.FirstOrDefault(d => d.PluginId == pluginId && d.Name == name);
			if (def != null)
				def.Value = value;
		}

		public static async Task SetValueImmediateAsync(string pluginId, string name, string value)
		{
			SetValue(pluginId, name, value);
			using var conn = DBConn.CreateNew();
			// The value is stored even when no definition is registered, so a later Register or
			// GetValue will read it back.
			await SQLBasedSettings.StoreSetting(conn, Key(pluginId, name), value);
			await conn.SaveChangesAsync();
		}

		public static async Task SaveAllAsync()
		{
			if (Definitions.Count == 0)
				return;

			using var conn = DBConn.CreateNew();
			foreach (var def in Definitions)
				await SQLBasedSettings.StoreSetting(conn, Key(def.PluginId, def.Name), def.Value);
			await conn.SaveChangesAsync();
		}
	}
}
