/*
 * Describes one rectangle of the skin sheet by its size and top-left offsets, and holds a white
 * editable texture of that size. SkinCreator fills that texture from the full skin and writes it
 * back.
 */
using System.Linq;
using UnityEngine;

public class SkinPart
{
    public string name;
    public Texture2D texture;
    public int width;
    public int height;
    public int offSetX;
    public int offSetY;

    public SkinPart(string name, int width, int height, int offSetX, int offSetY)
    {
        this.name = name;
        this.width = width;
        this.height = height;
        this.offSetX = offSetX;
        this.offSetY = offSetY;

        texture = generateBlankTexture();
    }

    /// <summary>
    /// Converts the top-based offSetY into Unity's bottom-up rows on a 32-row sheet: height 4 with
    /// offSetY 16 gives 32 − 20 = 12.
    /// </summary>
    public int getY()
    {
        return 32 - (height + offSetY);
    }

    public Texture2D generateBlankTexture()
    {
        Texture2D skin = new Texture2D(width, height, TextureFormat.ARGB32, false);
        for (var x = 0; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                skin.SetPixel(x, y, Color.white);
            }
        }
        return skin;
    }

    public Texture2D getScaled(int width, int height)
    {
        Texture2D textureScaled = new Texture2D(width, height, TextureFormat.ARGB32, false);
        // The scale factor comes from the width alone and is used for both axes, so an 8-wide part
        // scaled to 64 paints 8×8 blocks. The result is not applied.
        int num = width / this.width;
        for (int i = 0; i < this.width; i++)
        {
            for (int j = 0; j < this.height; j++)
            {
                textureScaled.SetPixels(i * num, j * num, num, num, Enumerable.Repeat(texture.GetPixel(i, j), num * num).ToArray());
            }
        }
        return textureScaled;
    }
}
