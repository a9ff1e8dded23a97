/*
 * Pixel-level helpers for the puzzle shape masks: an in-place quarter turn and an overlay of
 * non-transparent pixels.
 */
using UnityEngine;

public static class Texture2DExtension
{
    public static void Rotate(this Texture2D texture, bool clockwise = true)
    { 
        Color[] original = texture.GetPixels();
        Color[] rotated = new Color[original.Length];
        
        int w = texture.width;
        int h = texture.height;

        int iRotated, iOriginal;

        for (int j = 0; j < h; ++j)
        {
            for (int i = 0; i < w; ++i)
            {
                // The size is unchanged, so a true quarter turn needs a square texture. On a 2 by
                // 2 texture, pixels 0 to 3 in row order become 1, 3, 0, 2 when clockwise.
                iRotated = (i + 1) * h - j - 1;
                iOriginal = clockwise ? original.Length - 1 - (j * w + i) : j * w + i;
                rotated[iRotated] = original[iOriginal];
            }
        }
 
        texture.SetPixels(rotated);
        texture.Apply();
    }    

    public static void Merge( this Texture2D texture1, Texture2D texture2)
    {
        Color[] originalOne = texture1.GetPixels();
        Color[] originalTwo = texture2.GetPixels();             

        int w = texture1.width;
        int h = texture1.height; 

        for (int j = 0; j < h; ++j)
        {
            for (int i = 0; i < w; ++i)
            {
                // Indexes both textures by texture1's width, so texture2 needs at least as many
                // pixels, laid out the same way.
                int index = j * w + i;
                
                if(originalTwo[index].a == 0 ) // Transparent pixel do not change value of existing one
                    continue;

                originalOne[index] = originalTwo[index];               
            }
        }

        texture1.SetPixels(originalOne);
        texture1.Apply();
    }    
}
