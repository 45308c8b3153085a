using UnityEngine;

/// <summary>
/// Helpers for the NGUI sprites of the menus.
/// </summary>
public static class UISpriteUtil
{
	/// <summary>
	/// Sets the sprite to its pixel size and shrinks it (keeping its proportions) to fit the size it had,
	/// so that an icon of any size fits the box the prefab gives it. A smaller icon is not enlarged.
	/// </summary>
	public static void ShrinkSprite(UISprite sprite)
	{
		if (sprite == null) return;
		Vector3 box = sprite.transform.localScale;
		sprite.MakePixelPerfect();
		Vector3 size = sprite.transform.localScale;
		float scale = Mathf.Min(size.x > box.x ? box.x / size.x : 1f, size.y > box.y ? box.y / size.y : 1f);
		sprite.transform.localScale = new Vector3(size.x * scale, size.y * scale, box.z);
	}
}
