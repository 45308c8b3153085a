/*
 * One swatch in the colour palette popup, built from a prefab with its colour, callback and owning
 * panel. Hovering over it sends its colour to the callback, and clicking sends the colour and then
 * closes the panel.
 */
using UnityEngine;

public class ColorPaletteItemBehaviour : MonoBehaviour
{
	public Color Color
	{
		get;
		private set;
	}
	
	public UISprite ColorSprite;
	
	public ColorPaletteBehaviour.DealWithColour ColorDealer
	{
		get;
		private set;
	}
	
	public ColorPalettePanelBehaviour PaletteBehaviour
	{
		get;
		private set;
	}
	
	public static GameObject InstanceNew(Transform parent, ColorPalettePanelBehaviour paletteBehaviour, Color colour, ColorPaletteBehaviour.DealWithColour colourDealer)
	{
		// Each call loads the prefab from Resources again, and the prefab must carry this
		// component with ColorSprite set.
		GameObject result					= GameObject.Instantiate(Resources.Load("color/ColourPaletteItem") ) as GameObject;
		result.name						= string.Format("ColourPaletteItem_{0}", ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Serialize(colour));
		result.transform.parent			= parent;
		result.transform.localScale		= Vector3.one;
		result.transform.localPosition	= Vector3.zero;
		result.transform.localRotation	= Quaternion.identity;
		ColorPaletteItemBehaviour colourBehaviour = result.GetComponent<ColorPaletteItemBehaviour>();
		colourBehaviour.Color			= colour;
		colourBehaviour.ColorDealer		= colourDealer;
		colourBehaviour.ColorSprite.color	= colour;
		colourBehaviour.PaletteBehaviour	= paletteBehaviour;
		return result;
	}
	
	private void OnClick()
	{
		ColorDealer(Color);
		PaletteBehaviour.Hide();
	}
	
	/// <summary>
	/// Only the hover start sends the colour, so leaving a swatch leaves the last hovered colour in
	/// place.
	/// </summary>
	private void OnHover(bool over)
	{
		if (over)
		{
			ColorDealer(Color);
		}
	}
}
