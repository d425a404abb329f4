using System;
using UnityEngine;
using SmartFormat;
using SmartFormat.Core.Extensions;
using SmartFormat.Extensions;

/// <summary>
/// Formatter named "mult" that turns a percentage into a multiplier. With no option or "up", 20
/// gives 1.2. Any other option inverts a reduction and rounds to two decimals: 20 gives 1 / 0.8 =
/// 1.25, and 50 gives 2.
/// </summary>
public class PercentFormatter : IFormatter {
	PluralLocalizationFormatter pluralLocalizationFormatter;
	public PercentFormatter(PluralLocalizationFormatter pluralLocalizationFormatter) {
		this.pluralLocalizationFormatter = pluralLocalizationFormatter;
	}

	string[] names = new string[] { "mult" };
	public string[] Names { get { return names; } set { names = value; } }
	
	public bool TryEvaluateFormat(IFormattingInfo formattingInfo) {
		// Only float and int are handled. Returning false lets later formatters try the value.
		if(!(formattingInfo.CurrentValue is float) && !(formattingInfo.CurrentValue is int)) {
			return false;
		}
		var options = formattingInfo.FormatterOptions;
		bool up = string.IsNullOrWhiteSpace(options) || options == "up";
		var val = Convert.ToSingle(formattingInfo.CurrentValue);
		var mult = up ? 1f + val / 100f : Mathf.RoundToInt((1f / (1f - val / 100f)) * 100f) / 100f;
		var format = formattingInfo.Format.Items.Count > 0 ? formattingInfo.Format.Items[0] : null;
		// With no nested format or with "{}", the bare multiplier is written. Otherwise the plural
		// formatter renders the nested format using the multiplier.
		if(format == null || format.startIndex + 2 == format.endIndex) {
			formattingInfo.Write(mult.ToString());
		} else {
			//Hacky but works
			((SmartFormat.Core.Formatting.FormattingInfo)formattingInfo).CurrentValue = mult;
			((SmartFormat.Core.Formatting.FormattingInfo)formattingInfo).Placeholder.FormatterOptions = string.Empty;
			// The value and options were swapped in just above and are put back below, so the
			// placeholder keeps its own options afterwards. The value is put back as a float.
			var result = pluralLocalizationFormatter.TryEvaluateFormat(formattingInfo);
			((SmartFormat.Core.Formatting.FormattingInfo)formattingInfo).CurrentValue = val;
			((SmartFormat.Core.Formatting.FormattingInfo)formattingInfo).Placeholder.FormatterOptions = options;
			return result;
		}
		return true;
	}
}
