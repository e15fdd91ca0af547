/*
 * Keeps this Image's alpha equal to Parameter.frameLineTransparency, applying it at Start and
 * again whenever the value changes, while leaving the red, green and blue untouched.
 */
using UnityEngine;
using UnityEngine.UI;

public class SystemFrameLineTransparencyManager : MonoBehaviour
{
    private Image image;
    private float transparency;

    void Start()
    {
        image = GetComponent<Image>();
        transparency = Parameter.frameLineTransparency;
        Transparent(transparency);
    }

    void Update()
    {
        if(transparency != Parameter.frameLineTransparency)
        {
            transparency = Parameter.frameLineTransparency;
            Transparent(transparency);
        }
    }

    void Transparent(float value)
    {
        // Color is a struct, so the copy must be changed and then assigned back for the Image to
        // update.
        var col = image.color;
        col.a = value;
        image.color = col;
    }
}
