/*
 * A pixel buffer of Color32 held in memory, loaded from a Texture2D or created blank, for copying
 * rectangular blocks between images. GetPixel and SetPixel count y from the top, flipping it
 * against the bottom-up row order of Texture2D.GetPixels32. Coordinates are not checked against
 * the bounds.
 */
using UnityEngine;

public class TextureWorkspace
{
    public Color32[] pixels;
    public int width, height;

    public TextureWorkspace(Texture2D tex)
    {
        pixels = tex.GetPixels32();
        width = tex.width;
        height = tex.height;
    }

    public TextureWorkspace(int in_width, int in_height)
    {
        this.width = in_width;
        this.height = in_height;
        pixels = new Color32[width * height];
    }

    public void Fill(byte r, byte g, byte b, byte a)
    {
        for(int i=0; i<pixels.Length; i++)
        {
            pixels[i].r = r;
            pixels[i].g = g;
            pixels[i].b = b;
            pixels[i].a = a;
        }
    }

    /// <summary>
    /// Returns the array itself rather than a copy, so writes through it change this workspace.
    /// </summary>
    public Color32[] GetPixels32()
    {
        return pixels;
    }
    

    public TextureWorkspace GetBlock(int x, int y, int in_width, int in_height)
    {
        TextureWorkspace block = new TextureWorkspace(in_width, in_height);
        for(int j=0; j<in_width; j++)
        {
            for(int i=0; i<in_height; i++)
            {
                Color32 col = GetPixel(x + j, y + i);
                block.SetPixel(j, i, col);
            }
        }
        return block;

    }

    public void PutBlock(TextureWorkspace source, int x, int y, int in_width, int in_height)
    {
        for (int j = 0; j < in_width; j++)
        {
            for (int i = 0; i < in_height; i++)
            {
                Color32 col = source.GetPixel(j, i);
                SetPixel(x + j, y + i, col);
            }
        }
    }

    /// <summary>
    /// Example: in a 4 by 3 image, pixel (1, 0) is in array row 2, at index 2 * 4 + 1 = 9.
    /// </summary>
    public Color32 GetPixel(int x, int y)
    {
        y = (height - 1) - y;
        return pixels[y * width + x];

    }

    public void SetPixel(int x, int y, Color32 pixel)
    {
        y = (height - 1) - y;
        pixels[y * width + x] = pixel;
    }

}
