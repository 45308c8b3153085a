/*
 * Opens the palette popup through the menu controller, fills its table with one swatch per palette
 * colour, and hides it on request.
 */
using UnityEngine;

using System;

public class ColorPalettePanelBehaviour : MonoBehaviour 
{	
	public UITable PaletteItems;
	
	public static ColorPalettePanelBehaviour Show(ColorPalette palette, ColorPaletteBehaviour.DealWithColour colourDealer)
	{
		MenuControllerBehaviour menuController						= PerpetuousObjectBehaviour.Instance.MenuController;
		ColorPalettePanelBehaviour result							= menuController.GoToPopup("color/ColorPalettePanel").GetComponent<ColorPalettePanelBehaviour>();
		foreach (Color colour in palette.Colours)
		{
			ColorPaletteItemBehaviour.InstanceNew(result.PaletteItems.transform, result, colour, colourDealer);
		}
		// The new swatches sit at zero local position until the table lays them out.
		result.PaletteItems.repositionNow							= true;
		return result;
	}
	
	public void Hide()
	{
		PerpetuousObjectBehaviour.Instance.MenuController.Hide(gameObject, MenuShownAs.Popup);
	}

	private void Awake()
	{
		if (null == PaletteItems)
		{
			throw new ArgumentNullException("PaletteItems");
		}
		// Detaching each child first makes childCount drop at once, because Destroy only takes
		// effect at frame end, so this loop ends.
		while (0 < PaletteItems.transform.childCount)
		{
			Transform child = PaletteItems.transform.GetChild(0);
			child.parent = null;
			Destroy(child.gameObject);
		}
	}
}
