/*
 * SmartFormat extension named loc: it joins the literal items and rendered placeholders of its
 * nested format into a key, in a static builder shared by all calls, and writes that key's
 * translation, lowercased for the lower option.
 */
using System;
using System.Text;
using SmartFormat;
using SmartFormat.Core.Extensions;
using SmartFormat.Core.Output;
using SmartFormat.Core.Settings;

public class LocalizationFormatter : IFormatter {
	static StringBuilder builder = new StringBuilder(64);
	static StringBuilder tmpBuilder = new StringBuilder(32);
	static StringOutput tmpOutput = new StringOutput(tmpBuilder);

	public string Name { get; set; } = "loc";
	public bool CanAutoDetect { get; set; }

	public bool TryEvaluateFormat(IFormattingInfo formattingInfo) {
		builder.Clear();
		for(int i = 0; i < formattingInfo.Format.Items.Count; i++) {
			var item = formattingInfo.Format.Items[i];
			if(formattingInfo.Format.Items[i] is SmartFormat.Core.Parsing.LiteralText) {
				// A bar splits a literal: the text so far plus the part before the bar is tried as
				// a key and written at once if found; otherwise the key restarts from the part
				// after the bar.
				if(item.RawText.Contains("|")) {
					string[] split = item.RawText.Split('|');
					builder.Append(split[0]);
					string txt;
					if(BaseServices.Language.TryGet(builder.ToString(), out txt)) {
						append(txt);
						return true;
					} else {
						builder.Clear();
						builder.Append(split[1]);
					}
				} else {
					builder.Append(item);
				}
			} else {
				// An empty {} spans two characters and appends the current value; other
				// placeholders render through TextUtils.Format with the original arguments.
				if(item.StartIndex + 2 == item.EndIndex) {
					builder.Append(formattingInfo.CurrentValue);
				} else {
					tmpBuilder.Clear();
					bool success;
					var result = TextUtils.Format(item.RawText, tmpBuilder, tmpOutput, TextUtils.formatCache, out success, System.Linq.Enumerable.ToArray(formattingInfo.FormatDetails.OriginalArgs));
					builder.Append(result);
				}
			}
		}
		append(BaseServices.Language.Get(builder.ToString()));
		return true;

		void append(string value) {
			if(formattingInfo.FormatterOptions == "lower") {
				formattingInfo.Write(value.ToLowerInvariant());
			} else {
				formattingInfo.Write(value);
			}
		}
	}
}
