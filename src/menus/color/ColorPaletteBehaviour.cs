/*
 * Maps named colour slots to palettes and remembers the colour chosen for each slot. Awake splits
 * each palette's comma-separated Slots string and indexes every slot name, then registers itself
 * as the static Instance that the static Show and Hide use. Show closes any popup already open,
 * finds the palette for the slot and opens a panel through ColorPalettePanelBehaviour; Hide closes
 * that popup through the menu controller.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class ColorPaletteBehaviour : MonoBehaviour
{
	public delegate void DealWithColour(Color colour);
	public delegate void OnColorChanged(ColorPaletteBehaviour paletteBehaviour, string palette, Color colorBefore);
	
	public OnColorChanged onColorChanged;
	
	/// <summary>
	/// Unknown slots read as white. Setting a slot notifies onColorChanged with the previous
	/// colour, which is white for a slot set for the first time.
	/// </summary>
	public Color this[string palette]
	{
		get
		{
			return (this.slotToColor.ContainsKey(palette) ? this.slotToColor[palette] : Color.white);
		}
		set
		{
			Color beforeColor = this[palette];
			this.slotToColor[palette] = value;
			if (null != onColorChanged)
			{
				onColorChanged(this, palette, beforeColor);
			}
		}
	}
	
	public List<ColorPalette> Palettes;	
	
	private Dictionary<string, ColorPalette> slotToPalette;
	private Dictionary<string, Color> slotToColor;
	private bool shouldShow;
	private GameObject paletteShown;
	private static ColorPaletteBehaviour Instance;
	/// <summary>
	/// Splits on commas together with any whitespace around them, so "hair , skin" yields "hair"
	/// and "skin".
	/// </summary>
	private Regex PALETTE_SPLITTER = new Regex(@"\s*,\s*");
	private object locker = new object();
	
	private void Awake()
	{
		this.slotToPalette	= new Dictionary<string, ColorPalette>();
		this.slotToColor	= new Dictionary<string, Color>();
		foreach (ColorPalette palette in Palettes)
		{
			foreach (String slot in PALETTE_SPLITTER.Split(palette.Slots))
			{
				// A slot listed in several palettes ends up pointing at the last one in Palettes.
				slotToPalette[slot] = palette;
			}
		}
		// The last instance to wake becomes the one the static methods use.
		Instance	= this;
	}
	
	public static void Hide()
	{
		if (null == Instance)
		{
			return;
		}
		lock(Instance.locker)
		{
			if (null != Instance.paletteShown)
			{
				MenuControllerBehaviour menuController = PerpetuousObjectBehaviour.Instance.MenuController;
				menuController.Hide(Instance.paletteShown, MenuShownAs.Popup);
				Instance.paletteShown	= null;
			}
		}
	}
	
	public static bool Show(string paletteId, DealWithColour colourDealer)
	{
		if (null == Instance)
		{
			return false;
		}
		lock(Instance.locker)
		{
			MenuControllerBehaviour menuController = PerpetuousObjectBehaviour.Instance.MenuController;
			
			if (null != Instance.paletteShown)
			{
				menuController.Hide(Instance.paletteShown, MenuShownAs.Popup);
				Instance.paletteShown	= null;
			}
			// An unknown slot leaves nothing shown, because any previous popup was already hidden
			// above.
			ColorPalette palette = Instance.LookForPallete(paletteId);
			if (null != palette)
			{
				Instance.paletteShown = ColorPalettePanelBehaviour.Show(palette, colourDealer).gameObject;
			}
			return false;
		}
	}
	
	private ColorPalette LookForPallete(string paletteId)
	{
		return slotToPalette.ContainsKey(paletteId) ? slotToPalette[paletteId] : null;
	}
}
