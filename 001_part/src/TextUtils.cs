/*
 * Formats game text through one shared SmartFormat formatter and turns named color tags such as
 * <rare> into rich-text color tags. OnRuntimeMethodLoad builds the formatter, the shared builder
 * with its output and the tag tables once after assemblies load, and HandleText relies on them.
 * HandleText fills the builder via Format when variables are given, adds prefix and suffix, then
 * applies tags. Format caches parsed templates and repeats up to four rounds until no brace
 * remains.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SmartFormat;
using SmartFormat.Core.Extensions;
using SmartFormat.Core.Output;
using SmartFormat.Core.Parsing;
using SmartFormat.Core.Settings;
using UnityEngine;

public static class TextUtils {
	public static SmartFormat.SmartFormatter formatter;

	/// <summary>
	/// Shared with LocalizationFormatter; a null value marks a string that parses to plain literal
	/// text, so Format returns it without reparsing.
	/// </summary>
	public static Dictionary<string, Format> formatCache = new Dictionary<string, Format>();
	static StringOutput output = null;
	static StringBuilder builder = null;

	static List<KeyValuePair<string, string>> colors = new List<KeyValuePair<string, string>> {
		new KeyValuePair<string, string>("muted", "#4a3c59"),
		new KeyValuePair<string, string>("accent", "#d99e6a"),

		new KeyValuePair<string, string>("common", "#6f7685"),
		new KeyValuePair<string, string>("uncommon", "#538fa3"),
		new KeyValuePair<string, string>("rare", "#4277a9"),
		new KeyValuePair<string, string>("mythical", "#6550af"),
		new KeyValuePair<string, string>("legendary", "#b38a66"),

		new KeyValuePair<string, string>("item-stat", "#3b5c7d"),
		new KeyValuePair<string, string>("item-bonus", "#32735d"),
		new KeyValuePair<string, string>("item-n-bonus", "#8f285f"),
		new KeyValuePair<string, string>("item-gain", "#3c375c"),
	};

	static List<KeyValuePair<string, string>> colorOpeningTags;
	static List<string> colorClosingTags;

	static TextUtils() {
		colorOpeningTags = new List<KeyValuePair<string, string>>(colors.Count);
		colorClosingTags = new List<string>(colors.Count);
	}

	/// <summary>
	/// Builds one tag pair per color, e.g. the rare entry yields &lt;rare&gt;, replaced by a color
	/// tag carrying its hex value, and &lt;/rare&gt;.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
	static void OnRuntimeMethodLoad() {
		for(int i = 0; i < colors.Count; i++) {
			colorOpeningTags.Add(new KeyValuePair<string, string>("<" + colors[i].Key + ">", "<color=" + colors[i].Value + ">"));
			colorClosingTags.Add("</" + colors[i].Key + ">");
		}
		formatter = CreateDefaultSmartFormat();
		builder = new StringBuilder(1000);
		output = new StringOutput(builder);
	}

	/// <summary>
	/// The builder stays empty unless Format rendered a template or prepend or append was added,
	/// and an empty builder means the text comes back unchanged; success is false only when Format
	/// got stuck.
	/// </summary>
	public static string HandleText(string text, out bool success, object vars = null, string prepend = null, string append = null) {
		success = true;
		builder.Clear();
		if(vars != null) {
			text = text.Format(builder, output, formatCache, out success, vars);
		}
		if(!string.IsNullOrEmpty(prepend)) {
			bool empty = builder.Length == 0;
			builder.Insert(0, prepend);
			if(empty) builder.Append(text);
		}
		if(!string.IsNullOrEmpty(append)) {
			if(builder.Length == 0) builder.Append(text);
			builder.Append(append);
		}
		// The check looks at the formatted text, so a tag produced by a placeholder counts, but
		// one present only in prepend or append is left unconverted.
		if(text.IndexOf('<') != -1) {
			if(builder.Length == 0) builder.Append(text);
			return ApplyTags(builder);
		}
		return builder.Length > 0 ? builder.ToString() : text;
	}

	/// <summary>
	/// Rewrites the builder in place, e.g. &lt;rare&gt;x&lt;/rare&gt; becomes a color tag around x
	/// closed by &lt;/color&gt;; tag names not listed stay as typed.
	/// </summary>
	public static string ApplyTags(StringBuilder builder) {
		for(int i = 0; i < colorClosingTags.Count; i++) {
			builder.Replace(colorOpeningTags[i].Key, colorOpeningTags[i].Value).Replace(colorClosingTags[i], "</color>");
		}
		return builder.ToString();
	}

	/// <summary>
	/// Callers clear builder first and output must write into it, since Format clears it only
	/// between rounds; null args become one null argument, and the first argument is the current
	/// value.
	/// </summary>
	public static string Format(this string format, StringBuilder builder, StringOutput output, Dictionary<string, Format> cache, out bool success, params object[] args) {
		success = true;
		args = args ?? new object[1];
		int iterations = 0;
		while(++iterations < 5) {
			var formatTmp = format;
			Format tmpl;
			if(!cache.TryGetValue(format, out tmpl)) {
				tmpl = formatter.Parser.ParseFormat(format);
				if(tmpl.Items.Count == 1 && tmpl.Items[0] is LiteralText) tmpl = null;
				cache[format] = tmpl;
			}
			if(tmpl == null) {
				return format;
			}
			object current = args.Length > 0 ? args[0] : args;
			var formattingInfo = new SmartFormat.Core.Formatting.FormattingInfo().Initialize(new SmartFormat.Core.Formatting.FormatDetails().Initialize(formatter, tmpl, args, null, output), tmpl, current);
			formatter.Format(formattingInfo);
			format = output.ToString();
			//SmartFormat can only fully parse a format after several parse rounds since nested named format outputs can produce new format
			//If an error occurs the string remains unchanged, giving us the chance to stop the parsing
			if(!format.Contains("{")) break;
			// E.g. an unknown {name} kept by MaintainTokens reproduces the input, so success turns
			// false; if four rounds still change the text, the loop ends with success true.
			if(format == formatTmp) {
				success = false;
				break;
			};
			// Clearing only here leaves the final round's text in the builder for HandleText.
			builder.Clear();
		}
		return format;
	}

	static SmartFormat.SmartFormatter CreateDefaultSmartFormat() {
		var settings = new SmartSettings();
		// The extra selector character lets placeholder selectors contain hyphens.
		settings.Parser.AddCustomSelectorChars(new[] { '-' });
		var formatter = new SmartFormat.SmartFormatter(settings);
		var listFormatter = new SmartFormat.Extensions.ListFormatter();
		formatter.AddExtensions(listFormatter, new SmartFormat.Extensions.DictionarySource(), new SmartFormat.Extensions.ReflectionSource());
		var pluralLocalizationFormatter = new SmartFormat.Extensions.PluralLocalizationFormatter();
		// PercentFormatter gets the same plural formatter that is registered here, so both use the
		// same plural rules.
		formatter.AddExtensions(listFormatter, new LocalizationFormatter(), new PercentFormatter(pluralLocalizationFormatter), pluralLocalizationFormatter, new SmartFormat.Extensions.ConditionalFormatter(), new SmartFormat.Extensions.DefaultFormatter());
		// '\\' escapes braces: SmartFormat's default.
		// MaintainTokens keeps unresolved placeholders in the output, which Format needs to detect
		// a round that changed nothing. Parse errors throw.
		formatter.Settings.Formatter.ErrorAction = FormatErrorAction.MaintainTokens;
		formatter.Settings.Parser.ErrorAction = ParseErrorAction.ThrowError;
		return formatter;
	}
}
