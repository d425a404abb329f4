/*
 * Asset holding bubble look-up tables: a sprite and a text alignment for each text anchor, and a
 * set of colours for each bubble type. V_Bubble reads these in Awake and ApplyStyle.
 */
using System;
using SPSTools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestSettings : ScriptableObject
{
	/// <summary>
	/// The generic dictionary is wrapped in concrete non-generic subclasses because Unity
	/// serializes those and not open generic types.
	/// </summary>
	[Serializable]
	public class TextAnchorSpriteDictionary : SerializableDictionary<TextAnchor, Sprite> { }
	[Serializable]
	public class TextAnchorTextAlignmentOptionsDictionary : SerializableDictionary<TextAnchor, TextAlignmentOptions> { }
	[Serializable]
	public class BubbleTypeStyleDictionary : SerializableDictionary<BubbleType, Style> { }

	[Serializable]
	public struct Style
	{
		/// <summary>
		/// Given whole to a button, or just its normal colour to a plain image.
		/// </summary>
		public ColorBlock spriteColors;
		public Color defaultTextColor;
		public Color disabledTextColor;
		public Color hoverTextColor;
		public Color pressedTextColor;
	}

	public TextAnchorSpriteDictionary spritesByAnchor;
	public TextAnchorTextAlignmentOptionsDictionary alignmentByAnchor;
	public BubbleTypeStyleDictionary styles;
}
