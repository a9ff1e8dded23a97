/*
 * Eases a sprite's color toward a requested color by a fixed fraction each frame, or sets it at
 * once on request; without a SpriteRenderer, nothing changes.
 */
using UnityEngine;

public class ColorToAction : MonoBehaviour
{
    public Color requestedColor = Color.white;
    public float colorChangeLerp = 0.1f;

    private void Update() 
    {
        // Each frame moves colorChangeLerp of the remaining gap, so the pace follows the frame
        // rate: going from 0 to 1 at 0.1, a channel reads 0.1, then 0.19, then 0.271.
        Color newColor = Color.Lerp( GetCurrentColor(), this.requestedColor, this.colorChangeLerp);
        SetColor(newColor);
    }

    public void RequireColor(Color requestedColor, float colorChangeLerp = 0.1f, bool immediately = false)
    {
        this.requestedColor = requestedColor;    
        this.colorChangeLerp = colorChangeLerp; 

        if(immediately)
        {
            SetColor(requestedColor);
        }
    }

    protected Color GetCurrentColor()
    {
        Color newColor = requestedColor;

        SpriteRenderer renderer = GetComponent<SpriteRenderer>();
        if(renderer != null)
        {
            newColor = renderer.color;
        }

        return newColor;
    }

    protected void SetColor(Color newColor)
    {
        SpriteRenderer renderer = GetComponent<SpriteRenderer>();
        if(renderer != null)
        {
            renderer.color = newColor;
        }
    }
}
