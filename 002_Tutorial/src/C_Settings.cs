/*
 * Settings are built from built-in defaults with the saved JSON file laid over them, then written
 * back at once. The file sits under the persistent data path in a folder named by the Steam id.
 * Set ignores unchanged values; otherwise it updates the model and requests a save. Saves are
 * coalesced: one write after the frame's PostLateUpdate, with requests made while one is pending
 * dropped. A write happens only if the export contains alwaysTrue and the model's flag is true.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zenject;

public class C_Settings
{
	private static string _FILEPATH;
	private static string FILEPATH
	{
		get
		{
			// Computed on first use and cached, so the Steam user must be known before the first
			// load or save.
			_FILEPATH = _FILEPATH ?? Path.Combine(Application.persistentDataPath, Global.Root.steamUser.steamIDAsString, "settings.json");
			return _FILEPATH;
		}
	}
	// === Model ===
	private M_Settings model;
	private static JObject defaultSettings;
	private bool saving;

	public C_Settings()
	{
		if (defaultSettings == null)
			InitDefaultSettings();
		Global.Root.settings = model = Load();
		Services.Settings = model.controller = this;
	}

	public T Get<T>(BaseReactiveProperty<T> prop)
	{
		return prop.Get(model);
	}

	public void Set<T>(BaseReactiveProperty<T> prop, T value)
	{
		if (EqualityComparer<T>.Default.Equals(value, prop.Get(model)))
			return;
		model.Set(prop, value);
		Save();
	}

	public void Save()
	{
		// A change made while a save is pending is still written, because the export runs after
		// the yield.
		if (saving)
			return;
		saving = true;
		_Save().Forget();
	}

	private async UniTaskVoid _Save()
	{
		await UniTask.Yield(PlayerLoopTiming.PostLateUpdate);
		var serialized = model.Export(serializerSettings);
		// If alwaysTrue is false or missing from the output, the file is not overwritten and an
		// error is logged instead.
		if (model.alwaysTrue && serialized.Contains(nameof(M_Settings.alwaysTrue)))
		{
			FS.Save(FILEPATH, serialized);
		}
		else
		{
			Debug.LogError($"Error when serializing settings: AlwaysTrue = {model.alwaysTrue}");
		}
		saving = false;
	}

	private M_Settings Load()
	{
		var savedSettings = FS.Load(FILEPATH);
		// The defaults are imported first and the saved values overwrite them, so any key missing
		// from the file keeps its default.
		M_Settings deserializedSettings = Model.Import<M_Settings>(defaultSettings.ToString(), serializerSettings);
		if (savedSettings != null)
			Model.Populate(deserializedSettings, savedSettings, serializerSettings);
		Save();
		return deserializedSettings;
	}

	static JsonSerializerSettings serializerSettings = CreateSerializerSettings();

	/// <summary>
	/// Auto type names allow derived types to round-trip, and Include writes every field, even ones
	/// that equal their defaults.
	/// </summary>
	static JsonSerializerSettings CreateSerializerSettings()
	{
		return new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			ObjectCreationHandling = ObjectCreationHandling.Auto,
			Formatting = Formatting.Indented,
			DefaultValueHandling = DefaultValueHandling.Include,
		};
	}

	static void InitDefaultSettings()
    {
		defaultSettings = new JObject();
		defaultSettings[nameof(M_Settings.alwaysTrue)] = true;
		defaultSettings[nameof(M_Settings.firstLaunch)] = true;
		defaultSettings[nameof(M_Settings.twoLetterISOLanguageName)] = "en";
		defaultSettings[nameof(M_Settings.steamLanguageName)] = "english";
		defaultSettings[nameof(M_Settings.musicVolume)] = 0.2f;
		defaultSettings[nameof(M_Settings.fxVolume)] = 0.2f;
		defaultSettings[nameof(M_Settings.fullScreen)] = true;
		defaultSettings[nameof(M_Settings.windowSize)] = JToken.Parse("{width: 1280, height: 720}");
		defaultSettings[nameof(M_Settings.tutorial)] = false;
		defaultSettings[nameof(M_Settings.hpBars)] = false;
		defaultSettings[nameof(M_Settings.showLevels)] = true;
	}
}
