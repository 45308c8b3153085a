/*
 * Turns a Unity Color into eight uppercase hex digits and parses such text back.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Colours to and from text; HEX_ARGB is "AARRGGBB" (a 6-digit "RRGGBB" is opaque).
/// </summary>
public class ColourSerializer {
	public enum ColourFormat { HEX_ARGB }

	private readonly ColourFormat format;

	private ColourSerializer(ColourFormat format) {
		this.format = format;
	}

	public static ColourSerializer Instance(ColourFormat format) {
		return new ColourSerializer(format);
	}

	public string Serialize(Color colour) {
		Color32 c = colour;
		// The Color32 conversion brings each channel to 0–255, and alpha is written first, so
		// opaque red gives "FFFF0000".
		return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.a, c.r, c.g, c.b);
	}

	public Color Deserialize(string text) {
		string hex = (text ?? string.Empty).TrimStart('#');
		if (hex.Length == 6) {
			hex = "FF" + hex;
		}
		uint argb;
		// Null, empty or any length other than 6 or 8 hex digits after a leading '#' is removed
		// gives white.
		if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb)) {
			return Color.white;
		}
		// The shifts and byte casts take the channels back out of ARGB order: "80FF0000" gives a =
		// 0x80, r = 0xFF, g = 0, b = 0, a half-transparent red.
		return new Color32((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24));
	}
}
