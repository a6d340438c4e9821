/*
 * Stores a color as hue, saturation and value in a three-element array. Each property setter
 * passes its component through ColorWheelUtils.EnsureWithinRange with bounds 0–360 for hue and 0–1
 * for the other two. Rgb converts to and from an Android color through Android's HSV helpers.
 */
using Android.Graphics;

namespace MeltaRo;

sealed class HsvColor
{
    float[] hsv = new float[3];

    public HsvColor(float hue, float saturation, float value)
    {
        this.Set(hue, saturation, value);
    }

    public float Hue
    {
        get
        {
            return this.hsv[0];
        }
        set
        {
            this.hsv[0] = ColorWheelUtils.EnsureWithinRange(value, 0, 360);
        }
    }

    public float Saturation
    {
        get
        {
            return this.hsv[1];
        }
        set
        {
            this.hsv[1] = ColorWheelUtils.EnsureWithinRange(value, 0, 1);
        }
    }

    public float Value
    {
        get
        {
            return this.hsv[2];
        }
        set
        {
            this.hsv[2] = ColorWheelUtils.EnsureWithinRange(value, 0, 1);
        }
    }

    public Color Rgb
    {
        get
        {
            // HSVToColor with only the array gives a fully opaque color.
            return Color.HSVToColor(this.hsv);
        }
        set
        {
            // This writes the array directly, without the range checks in the component setters,
            // and any alpha in the color is dropped.
            Color.ColorToHSV(value, this.hsv);
        }
    }

    public void Set(float hue, float saturation, float value)
    {
        this.Hue = hue;
        this.Saturation = saturation;
        this.Value = value;
    }
}
