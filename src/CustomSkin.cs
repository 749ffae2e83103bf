/*
 * Stores a named skin as Base64 image data and decodes it on demand into a point-filtered texture,
 * while SkinAction pairs pixel positions with colors, either as one pixel or as parallel arrays.
 */
using UnityEngine;
using System;

public class CustomSkin
{
    public string name;
    public string data;
    public CustomSkin(string name, string data)
    {
        this.name = name;
        this.data = data;
    }
    public Texture2D getTexture()
    {
        byte[] bytes = Convert.FromBase64String(data);
        // LoadImage replaces the starting 64x32 size with the decoded image's own dimensions.
        Texture2D tex = new Texture2D(64, 32);

        tex.LoadImage(bytes);
        tex.filterMode = FilterMode.Point;
        tex.Apply();

        return tex;
    }
};

public class SkinAction
{
    public Vector2[] pos;
    public Color[] colors;
    public SkinAction(int x, int y, Color color)
    {
        pos = new Vector2[] { new Vector2(x, y) };
        colors = new Color[] { color };
    }
    public SkinAction(Vector2[] pos, Color[] colors)
    {
        this.pos = pos;
        this.colors = colors;
    }
}
