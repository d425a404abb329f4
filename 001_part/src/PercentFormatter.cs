/*
 * SmartFormat extension named mult that turns a percentage into a multiplier and declines anything
 * but int or float by returning false. With no options or up it yields 1 + p/100, e.g. 25 gives
 * 1.25; other options yield 1 / (1 - p/100) rounded to two decimals, e.g. 20 gives 1 / 0.8 = 1.25.
 */
using System;
using UnityEngine;
using SmartFormat;
using SmartFormat.Core.Extensions;
using SmartFormat.Extensions;

public class PercentFormatter : IFormatter {
	PluralLocalizationFormatter pluralLocalizationFormatter;
	public PercentFormatter(PluralLocalizationFormatter pluralLocalizationFormatter) {
		this.pluralLocalizationFormatter = pluralLocalizationFormatter;
	}

	public string Name { get; set; } = "mult";
	public bool CanAutoDetect { get; set; }
	
	public bool TryEvaluateFormat(IFormattingInfo formattingInfo) {
		if(!(formattingInfo.CurrentValue is float) && !(formattingInfo.CurrentValue is int)) {
			return false;
		}
		var options = formattingInfo.FormatterOptions;
		bool up = string.IsNullOrWhiteSpace(options) || options == "up";
		var val = Convert.ToSingle(formattingInfo.CurrentValue);
		var mult = up ? 1f + val / 100f : Mathf.RoundToInt((1f / (1f - val / 100f)) * 100f) / 100f;
		var format = formattingInfo.Format.Items.Count > 0 ? formattingInfo.Format.Items[0] : null;
		// No nested format, or an empty {} spanning two characters, writes the multiplier as plain
		// float text; anything else goes to the plural formatter.
		if(format == null || format.StartIndex + 2 == format.EndIndex) {
			formattingInfo.Write(mult.ToString());
		} else {
			// The plural formatter renders the nested format for the multiplier, in a child without
			// this placeholder's options (which it would read as a language).
			var child = new SmartFormat.Core.Formatting.FormattingInfo().Initialize((SmartFormat.Core.Formatting.FormattingInfo)formattingInfo, formattingInfo.FormatDetails, formattingInfo.Format, mult);
			return pluralLocalizationFormatter.TryEvaluateFormat(child);
		}
		return true;
	}
}
