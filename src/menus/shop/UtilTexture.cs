using UnityEngine;

/// <summary>
/// Texture helpers of the avatar shop: scale a texture, and combine layers into one image.
/// </summary>
public static class UtilTexture {
    /// <summary>A new texture of the size given, each pixel sampled bilinearly from the source.</summary>
    public static Texture2D BilinearScale(Texture2D source, int width, int height) {
        // At least 1 pixel each way, so a zero or negative size still gives a valid texture.
        width = Mathf.Max(1, width);
        height = Mathf.Max(1, height);
        Texture2D result = new Texture2D(width, height);
        // Maps the first and last target pixels onto the first and last source pixels: scaling 5
        // wide to 3 gives a ratio of 4 / 2 = 2, which samples source x 0, 2 and 4.
        float ratioX = (float) (source.width - 1) / Mathf.Max(1, width - 1);
        float ratioY = (float) (source.height - 1) / Mathf.Max(1, height - 1);
        for (int y = 0; y < height; y++) {
            float sourceY = y * ratioY;
            int y0 = (int) sourceY;
            float fy = sourceY - y0;
            for (int x = 0; x < width; x++) {
                float sourceX = x * ratioX;
                int x0 = (int) sourceX;
                float fx = sourceX - x0;
                Color bottom = Color.Lerp(source.GetPixel(x0, y0), source.GetPixel(x0 + 1, y0), fx);
                Color top = Color.Lerp(source.GetPixel(x0, y0 + 1), source.GetPixel(x0 + 1, y0 + 1), fx);
                result.SetPixel(x, y, Color.Lerp(bottom, top, fy));
            }
        }
        result.Apply();
        return result;
    }

    /// <summary>
    /// One texture holding all layers, each tinted at its offset: the first layer is on top, the last at the
    /// bottom. The size is the box around all of them.
    /// </summary>
    public static Texture2D Combine(Texture2DOffset[] layers) {
        // An empty layer list gives a 1x1 texture.
        if (0 == layers.Length) {
            return new Texture2D(1, 1);
        }
        int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
        foreach (Texture2DOffset layer in layers) {
            minX = Mathf.Min(minX, layer.X);
            minY = Mathf.Min(minY, layer.Y);
            maxX = Mathf.Max(maxX, layer.X + layer.Texture.width);
            maxY = Mathf.Max(maxY, layer.Y + layer.Texture.height);
        }
        // The output origin is the lowest offset. A layer at x -3 with minX -3 lands in column 0.
        int width = maxX - minX, height = maxY - minY;
        Color[] pixels = new Color[width * height];
        // Drawn from the last layer to the first, so each earlier layer is composited over the
        // ones already drawn. The pixels start as the default colour with zero alpha.
        for (int index = layers.Length - 1; 0 <= index; index--) {
            Texture2DOffset layer = layers[index];
            Color[] source = layer.Texture.GetPixels();
            int w = layer.Texture.width, h = layer.Texture.height;
            for (int y = 0; y < h; y++) {
                for (int x = 0; x < w; x++) {
                    Color over = source[y * w + x] * layer.Tint;
                    int target = (layer.Y - minY + y) * width + (layer.X - minX + x);
                    Color under = pixels[target];
                    // The "over" operator with straight alpha. Colour is divided back by the
                    // result alpha, and a result with zero alpha becomes clear black so nothing is
                    // divided by zero.
                    float alpha = over.a + under.a * (1 - over.a);
                    pixels[target] = (0 >= alpha) ? new Color(0, 0, 0, 0) :
                        new Color((over.r * over.a + under.r * under.a * (1 - over.a)) / alpha,
                                  (over.g * over.a + under.g * under.a * (1 - over.a)) / alpha,
                                  (over.b * over.a + under.b * under.a * (1 - over.a)) / alpha, alpha);
                }
            }
        }
        Texture2D result = new Texture2D(width, height);
        result.SetPixels(pixels);
        result.Apply();
        return result;
    }
}
