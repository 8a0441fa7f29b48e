/*
 * Builds the badge shown on a store item from a config dictionary layered over a named preset. The
 * static constructor fills the preset table and a table of colour names. MakeFlag reads each field
 * from the config, falling back to the preset's value, and parses colours by name or hex. It
 * returns null when there is no config or the resolved style is None.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

public class StoreItemFlagInfo
{
	public enum FlagStyle {
	    None = 0,
	    New = 1,
	    Short = 2,
	    Timer = 3
	}
	
	public readonly FlagStyle Style;
	public readonly Color FlagColor;
	public readonly Color TextColor;
	public readonly Color TimerColor;
	public readonly string Text;
	public readonly string Text2;

	private StoreItemFlagInfo(FlagStyle style, Color flagColor, Color textColor, Color timerColor, string text, string text2) {
		Style = style;
		FlagColor = flagColor;
		TextColor = textColor;
		TimerColor = timerColor;
		Text = text;
		Text2 = text2;
	}
	
	static Dictionary<string, Dictionary<string, object>> presets;
	static Dictionary<string, Color> colors;
	
	static StoreItemFlagInfo() {
		presets = new Dictionary<string, Dictionary<string, object>>();
		presets.Add("none",
			        new Dictionary<string, object>{
			        { "style", "none" },
			        { "text", String.Empty },
			        { "text2", String.Empty },
			        { "backgroundColor", "green" },
			        { "textColor", "white" },
			        { "timerColor", "white" },
		});
		presets.Add("new",
			        new Dictionary<string, object>{
			        { "style", "new" },
			        { "text", "NEW" },
			        { "text2", String.Empty },
			        { "backgroundColor", "yellow" },
			        { "textColor", "black" },
			        { "timerColor", "black" },
		});
		presets.Add("limitedTime",
			         new Dictionary<string, object>{
			         { "style", "timer" },
			         { "text", "LIMITED TIME" },
			         { "text2", "!@clock" },
			         { "backgroundColor", "purple" },
			         { "textColor", "pale yellow" },
			         { "timerColor", "white" },
		});
		presets.Add("25",
			        new Dictionary<string, object>{
			        { "style", "short" },
			        { "text", "25% OFF" },
			        { "text2", String.Empty },
			        { "backgroundColor", "green" },
			        { "textColor", "white" },
			        { "timerColor", "white" },
		});
		presets.Add("50",
			        new Dictionary<string, object>{
			        { "style", "short" },
			        { "text", "50% OFF" },
			        { "text2", String.Empty },
			        { "backgroundColor", "orange" },
			        { "textColor", "white" },
			        { "timerColor", "white" },
		});
		presets.Add("75",
			        new Dictionary<string, object>{
			        { "style", "short" },
			        { "text", "75% OFF" },
			        { "text2", String.Empty },
			        { "backgroundColor", "red" },
			        { "textColor", "white" },
			        { "timerColor", "white" },
		});
			
		colors = new Dictionary<string, Color>();
		colors.Add("black", Hex2Color(0x000000));
		colors.Add("green", Hex2Color(0x5FC300));
		colors.Add("orange", Hex2Color(0xEA9600));
		colors.Add("pale yellow", Hex2Color(0xFFEE63));
		colors.Add("purple", Hex2Color(0xBA3CC1));
		colors.Add("red", Hex2Color(0xDD0000));
		colors.Add("white", Hex2Color(0xFFFFFF));
		colors.Add("yellow", Hex2Color(0xFFE300));
	}
	
	
	/// <summary>
	/// Takes the low 24 bits as three byte channels scaled to 0–1; for example 0x00FF00 gives (0,
	/// 1, 0). Alpha stays at the Color default.
	/// </summary>
	static Color Hex2Color(uint value) {
		return new Color(
			((value >> 16) & 0xFF)/255.0f,
			((value >> 8) & 0xFF)/255.0f,
			(value & 0xFF)/255.0f);
	}
	/// <summary>
	/// Named colours are looked up first, then a bare hex string; anything else logs a warning and
	/// yields black.
	/// </summary>
	static Color ParseColor(string str) {
		Color ret;
		if (colors.TryGetValue(str, out ret)) {
			return ret;
		}
		
		uint num;
		if (uint.TryParse(str, System.Globalization.NumberStyles.AllowHexSpecifier, null, out num)) {
			return Hex2Color(num);
		}
		
		Debug.LogWarning("Unable to convert " + str + " to a color");
		return new Color(0, 0, 0);
	}
	
    public static StoreItemFlagInfo MakeFlag(Dictionary<string, object> dictionary) {
        if (dictionary == null) {
            return null;
        }
		
		var preset = dictionary.Get("preset", "none");
		// An unknown preset name falls back to the "none" preset.
		var base_dict = presets.Get(preset, presets["none"]);
		
		var styleName = dictionary.Get("style", (string)base_dict["style"]);
		// An unrecognized style name stays None after the warning, so MakeFlag returns null for
		// it.
		FlagStyle style = FlagStyle.None;
		if (styleName == "new") {
			style = FlagStyle.New;
		} else if (styleName == "none") {
			style = FlagStyle.None;
		} else if (styleName == "short") {
			style = FlagStyle.Short;
		} else if (styleName == "timer") {
			style = FlagStyle.Timer;
		} else {
			Debug.LogWarning("Unrecognized flag style: " + styleName);
		}
		
		if (style == FlagStyle.None) {
			return null;
		}
		
		// With {"preset":"50","textColor":"black"}, text is "50% OFF", the background comes from
		// the preset and the text colour becomes black.
		var text = dictionary.Get("text", (string)base_dict["text"]);
		var text2 = dictionary.Get("text2", (string)base_dict["text2"]);

		var backgroundColorStr = dictionary.Get("backgroundColor", (string)base_dict["backgroundColor"]);
		var backgroundColor = ParseColor(backgroundColorStr);

		var textColorStr = dictionary.Get("textColor", (string)base_dict["textColor"]);
		var textColor = ParseColor(textColorStr);

		var timerColorStr = dictionary.Get("timerColor", (string)base_dict["timerColor"]);
		var timerColor = ParseColor(timerColorStr);
		
		return new StoreItemFlagInfo(style, backgroundColor, textColor, timerColor, text, text2);
	}
}
