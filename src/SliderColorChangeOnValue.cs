/*
 * Switches an Image between a highlight color and its own starting color, depending on whether a
 * value passed to ValidateValue exactly equals the configured value. The starting color is
 * recorded once, in Start or on the first match, and is what gets restored whenever the value does
 * not match.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// when slider value in Slider-Component is matching
/// the given value in inspector change color for given image component
/// </summary>
public class SliderColorChangeOnValue : MonoBehaviour
{
    [SerializeField] private Image targetGraphic = null;
    [SerializeField, Tooltip("the value when the color should be changed")]
    private float value = 1;
    [SerializeField] private Color changeColor = Color.red;

    private Color defaultColor;
    private bool savedOriginalColor;

    private void Start()
    {
        SaveColor();
    }

    private void SaveColor()
    {
        // Records the color only once, so a later call after the highlight has been applied does
        // not save the highlight as the default.
        if (!savedOriginalColor && targetGraphic != null)
        {
            defaultColor = targetGraphic.color;
            savedOriginalColor = true;
        }
    }
    public void ValidateValue(float value)
    {
        // The float comparison is exact, so with the default target 1, a value of 0.999 counts as
        // a mismatch and restores the default color.
        if (value == this.value)
        {
            SaveColor();
            ChangeColor(changeColor);
        }
        else
        {
            ChangeColor(defaultColor);
        }
    }

    private void ChangeColor(Color color)
    {
        if (targetGraphic != null)
        {
            targetGraphic.color = color;
        }
    }
}
