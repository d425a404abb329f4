/*
 * Contract for a localization source offering key lookups, language selection and switching,
 * change subscriptions and a map of language names.
 */
using System;
using System.Collections.Generic;

public interface ILocalizationProvider {
	bool initialized { get; }
	string Get(string key);
	bool TryGet(string key, out string value);
	bool HasKey(string key);
	void SetLanguage(string iso = null);
	void Switch();
	void Subscribe(Action<string> action);
	void Unsubscribe(Action<string> action);
	Dictionary<string, string> GetLanguageNames();
}
