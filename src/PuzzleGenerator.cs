/*
 * Builds one puzzle piece's sprite, ghost, position and collider from its grid cell. Setup slices
 * the board image into the cell plus a 30% border on each side. It multiplies that by a shape mask
 * assembled from a base texture and per-side edge overlays, then places the piece at its grid spot
 * at 100 pixels per unit. PuzzleBoard must assign puzzleBoard, the row and column, and all four
 * edges before calling Setup. The rotated edge overlays are built once into static arrays and
 * shared by every generator.
 */
using System.Collections.Generic;
using UnityEngine;

public class PuzzleGenerator : MonoBehaviour 
{      
    public Texture2D puzzleShapeBaseTexture;
    public Texture2D puzzleShapeEdgeFlatTexture;
    public Texture2D puzzleShapeEdgeOuterTexture;
    
    public PuzzleBoard puzzleBoard;   
    
    public int rowIndex = 0;
    public int colIndex = 0;   
    
    public PuzzleEdge topEdge;
    public PuzzleEdge rightEdge;
    public PuzzleEdge bottomEdge;
    public PuzzleEdge leftEdge;

    protected int innerWidth;
    protected int innerHeight;    
    
    protected int borderWidth;
    protected int borderHeight;

    protected int outerWidth;
    protected int outerHeight;

    /// <summary>
    /// Slots 0 to 3 hold the overlay turned 0 to 3 quarter turns clockwise, matching the top,
    /// right, bottom, left order that PreparePuzzleShapeTexture uses.
    /// </summary>
    protected static Texture2D[] flatEdgeTextures;
    protected static Texture2D[] outerEdgeTextures;    

    public void Setup()
    {     
        InitializeEdgesTextures();
        
        Texture2D texture = puzzleBoard.GetImageTexture();

        // Integer division: a 900 by 600 image on a 3 by 3 board gives 300 by 200 cells, 90 by 60
        // borders and 480 by 320 piece textures.
        innerWidth = texture.width / puzzleBoard.cols;
        innerHeight = texture.height / puzzleBoard.rows;
        
        borderWidth = (int) (innerWidth * 0.3f); 
        borderHeight = (int) (innerHeight * 0.3f);

        outerWidth = innerWidth + 2 * borderWidth;
        outerHeight = innerHeight + 2 * borderHeight;            
        
        // Calculate offset in image 
        int startOffsetX = colIndex * innerWidth - borderWidth;
        int startOffsetY = rowIndex * innerHeight - borderHeight;
                
        // Create new texture for puzzle
        Texture2D newPuzzleTexture = new Texture2D(this.outerWidth, this.outerHeight, TextureFormat.RGBA32, false);                                        
        Texture2D newPuzzleShapeMask = PreparePuzzleShapeTexture( topEdge, rightEdge, bottomEdge, leftEdge);      
        
        for(int x = 0; x < outerWidth; x++)
        {
            for(int y = 0; y < outerHeight; y++) 
            {                
                // In that example, column 1 reads from x 300 - 90 = 210. Edge pieces reach
                // negative or past-the-end coordinates, which come out transparent.
                int originalX = x + startOffsetX;
                int originalY = y + startOffsetY;

                // Loop y runs top-down, and both the source row and the written row are flipped to
                // match, since texture rows count from the bottom.
                Color textureColor = originalX < 0 || originalY < 0 || originalX >= texture.width || originalY >= texture.height ? 
                                                new Color(0,0,0,0) : texture.GetPixel(originalX, texture.height - originalY - 1);
                
                // The mask is sampled by fraction, so its own size need not match the piece;
                // multiplying applies its alpha and tint.
                Color shapeMaskColor = newPuzzleShapeMask.GetPixelBilinear( 1f * x / outerWidth, 1f - 1f * y / outerHeight);               

                newPuzzleTexture.SetPixel(x, outerHeight - 1 - y ,  textureColor * shapeMaskColor );
            }
        }

        newPuzzleTexture.Apply();         
        Destroy(newPuzzleShapeMask);

        // Set initial position of puzzle strictly according to its place
        Vector3 basePosition =  new Vector3(ComputeBasePosition().x, ComputeBasePosition().y, transform.localPosition.z);
        transform.localPosition = basePosition;                                

        Sprite newPuzzleSprite = Sprite.Create( newPuzzleTexture , new Rect(0, 0, outerWidth,  outerHeight), new Vector2(0.5f, 0.5f), 100);
        SpriteRenderer spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = newPuzzleSprite;    
 
        // A faint copy placed at the piece's home, 0.25 further along z, marks where the piece
        // belongs until it completes.
        GameObject ghost = new GameObject("PuzzleGhost");
        ghost.transform.parent = this.gameObject.transform.parent;  
        ghost.transform.localPosition = new Vector3(basePosition.x, basePosition.y, basePosition.z + 0.25f);
        
        ghost.AddComponent<SpriteRenderer>();
        ghost.GetComponent<SpriteRenderer>().sprite = newPuzzleSprite;
        ghost.GetComponent<SpriteRenderer>().color = new Color(1,1,1, 0.225f);

        gameObject.GetComponent<Puzzle>().onCompleted.AddListener( delegate {

            Destroy(ghost);
        });
        
        // Setup collider
        BoxCollider boxCollider = GetComponent<BoxCollider>();

        // The collider starts at the cell size and grows by one border on each outer-tab side,
        // moving its center half a border that way. For a 300-pixel cell with a 90 border, an
        // outer left edge gives width 3.9 and center x -0.45 units.
        if(boxCollider != null)
        {
            Vector2 size = new Vector2(innerWidth, innerHeight);
            Vector2 center = new Vector2(0, 0);            
            
            if(leftEdge == PuzzleEdge.outer) 
            {
                size.x += borderWidth;
                center.x -= borderWidth / 2f;
            }

            if(rightEdge == PuzzleEdge.outer) 
            {
                size.x += borderWidth;
                center.x += borderWidth / 2f;
            }
            
            if(topEdge == PuzzleEdge.outer) 
            {
                size.y += borderHeight;
                center.y += borderHeight / 2f;
            }
            
            if(bottomEdge == PuzzleEdge.outer) 
            {
                size.y += borderHeight;
                center.y -= borderHeight / 2f;
            }

            boxCollider.size = new Vector3(size.x / 100, size.y / 100, 1);
            boxCollider.center = new Vector2(center.x / 100, center.y / 100);            
        }       
    }      

    public Vector2 ComputeBasePosition()
    {
        // Centers the grid on the parent, with rows growing downward: with 300 by 200 cells on a 3
        // by 3 board, cell (0, 0) sits at x -3, y 2. It reads innerWidth and innerHeight, so it
        // returns zero before Setup has run.
        return new Vector3((colIndex - (puzzleBoard.cols - 1) / 2f) * innerWidth  / 100 , -1 * (rowIndex -(puzzleBoard.rows-1) / 2f) * innerHeight / 100 );
    }

    protected Texture2D PreparePuzzleShapeTexture(PuzzleEdge topEdge, PuzzleEdge rightEdge, PuzzleEdge bottomEdge, PuzzleEdge leftEdge)
    {                    
        // Works on a copy so the base asset stays untouched; inner edges add nothing, leaving the
        // base shape on that side.
        Texture2D newTexture = Object.Instantiate( puzzleShapeBaseTexture ); 
        List<PuzzleEdge> edges = new List<PuzzleEdge>() { topEdge, rightEdge, bottomEdge, leftEdge };        

        int index = 0;

        foreach (PuzzleEdge edge in edges)
        {            
            if(edge == PuzzleEdge.flat)
            {
               newTexture.Merge( flatEdgeTextures[index]);
            }

            if(edge == PuzzleEdge.outer)
            {
                newTexture.Merge( outerEdgeTextures[index]);
            }            

            index++;
        }

        return newTexture;
    }   

    protected void InitializeEdgesTextures()
    {                               
        // Only the first generator's edge textures are ever used; later calls return here even if
        // their fields differ.
        if(flatEdgeTextures != null)
            return;
        
        flatEdgeTextures = new Texture2D[4];
        outerEdgeTextures = new Texture2D[4];

        Texture2D baseTextureFlat = this.puzzleShapeEdgeFlatTexture;
        Texture2D baseTextureOuter = this.puzzleShapeEdgeOuterTexture;

        for(int i = 0; i < 4; i++)
        {            
            flatEdgeTextures[i] = Object.Instantiate( baseTextureFlat );
            outerEdgeTextures[i] = Object.Instantiate( baseTextureOuter ); 

            // Rotates the source assets in place; after four quarter turns, they are back in their
            // first orientation.
            baseTextureFlat.Rotate();
            baseTextureOuter.Rotate();
        }        
    }    
}
