// Stand-in for an outside texture-resizing helper that can't be had here: resizes a texture's
// pixels in place with bilinear filtering.
using UnityEngine;

public class TextureScale
{
    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        int width = texture.width;
        int height = texture.height;
        Color[] source = texture.GetPixels();
        Color[] result = new Color[newWidth * newHeight];
        float ratioX = newWidth > 1 ? (width - 1f) / (newWidth - 1f) : 0f;
        float ratioY = newHeight > 1 ? (height - 1f) / (newHeight - 1f) : 0f;

        for (int y = 0; y < newHeight; y++)
        {
            float sy = y * ratioY;
            int y0 = (int)sy;
            int y1 = Mathf.Min(y0 + 1, height - 1);
            float fy = sy - y0;
            for (int x = 0; x < newWidth; x++)
            {
                float sx = x * ratioX;
                int x0 = (int)sx;
                int x1 = Mathf.Min(x0 + 1, width - 1);
                float fx = sx - x0;
                Color bottom = Lerp(source[y0 * width + x0], source[y0 * width + x1], fx);
                Color top = Lerp(source[y1 * width + x0], source[y1 * width + x1], fx);
                result[y * newWidth + x] = Lerp(bottom, top, fy);
            }
        }

        texture.Resize(newWidth, newHeight);
        texture.SetPixels(result);
        texture.Apply();
    }

    private static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
