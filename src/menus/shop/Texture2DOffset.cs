using UnityEngine;

/// <summary>
/// A texture placed at a pixel offset (its bottom left corner) and tinted, a layer for UtilTexture.Combine.
/// </summary>
public class Texture2DOffset {
    public Texture2D Texture { get; private set; }
    public int X { get; private set; }
    public int Y { get; private set; }
    /// <summary>
    /// Combine multiplies each pixel by this tint channel by channel, so white leaves the texture
    /// unchanged.
    /// </summary>
    public Color Tint { get; private set; }

    public Texture2DOffset(Texture2D texture, int x, int y, Color tint) {
        Texture = texture;
        X = x;
        Y = y;
        Tint = tint;
    }
}
