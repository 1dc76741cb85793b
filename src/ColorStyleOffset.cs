/*
 * A named RGBA multiplier; colorOffset packs the four factors into a Vector4, which the style
 * lookup multiplies channel by channel onto a base color.
 */
using UnityEngine;

[System.Serializable]
public class ColorStyleOffset
{
    public float r;
    public float g;
    public float b;
    public float a;

    public ColorStyleOffsets colorStyleOffset;

    public Vector4 colorOffset()
    {
        return new Vector4(r, g, b, a);
    }
}
