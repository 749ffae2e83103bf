/*
 * Groups a section name with its parts. getPart returns the first part whose name matches exactly,
 * or null.
 */
using UnityEngine;

public class SkinSection
{
    public string name;
    public SkinPart[] parts;

    public SkinSection(string name, params SkinPart[] parts)
    {
        this.name = name;
        this.parts = parts;
    }

    public SkinPart getPart(string name)
    {
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i].name.Equals(name))
            {
                return parts[i];
            }
        }
        return null;
    }
}
