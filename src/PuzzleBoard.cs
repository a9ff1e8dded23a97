/*
 * Cuts a sprite into a grid of puzzle pieces, scatters them around the board and tracks them until
 * every piece is home. Setup hides the full image and clears earlier pieces. It then clones
 * puzzleTemplate for each cell, gives neighbors matching tab edges, builds each piece's texture
 * and shuffles two seconds later. Selecting a piece turns the others off, and finishing one turns
 * all remaining pieces back on. When the remaining list empties, the full image fades back in
 * after boardCompletedEventDelay; the board needs its own SpriteRenderer and ColorToAction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PuzzleBoard : MonoBehaviour
{
    public int cols;
    public int rows;
    public GameObject puzzleTemplate;
    
    /// Event system
    public UnityEvent onPuzzleShuffle = new UnityEvent();    
    public UnityEvent onBoardCompleted = new UnityEvent();

    protected Texture2D imageTexture;
    /// <summary>
    /// Indexed [row, col]; foreach walks it row by row.
    /// </summary>
    protected Puzzle[,] puzzles;
    protected GameObject puzzleContainer;
    
    /// <summary>
    /// Pieces not yet home; the board completes when this list empties.
    /// </summary>
    protected List<Puzzle> remainedPuzzles = new List<Puzzle>();
    
    /// Board settinggs
    public List<BoxCollider2D> restrictedAreas = new List<BoxCollider2D>();

    public float boardCompletedEventDelay = 1.0f;

    private void Awake() 
    {                  
        // Parent for all pieces, so ResetBoard can clear a previous board by destroying this
        // object's children.
        this.puzzleContainer = new GameObject("PuzzleContainer");          
        this.puzzleContainer.transform.parent = gameObject.transform;
    }

    /// <summary>
    /// Public API
    /// </summary>
    public void Setup(Sprite puzzleSprite) 
    {                     
        gameObject.GetComponent<SpriteRenderer>().sprite = puzzleSprite;      
        this.imageTexture = puzzleSprite.texture;

        // A positive count overrides inspector sizes with a square grid; 10 gives floor(sqrt 10) =
        // 3, so 3 by 3 pieces. Capped at 25, the slots ShufflePuzzles scatters the pieces to.
        if(PuzzleBoardSettings.GetPuzzlesCount() > 0)
        {
            this.cols = (int) Mathf.Sqrt(Mathf.Min(PuzzleBoardSettings.GetPuzzlesCount(), 25));
            this.rows = this.cols;                 
        }                        
        
        ResetBoard();
        CreatePuzzles();        

        // Invoked by name, so renaming ShufflePuzzles breaks this without a compile error; until
        // then, pieces sit at their grid places.
        Invoke("ShufflePuzzles",2.0f);
    }

    public Texture2D GetImageTexture()
    {
        return imageTexture;
    }
    
    /// <summary>
    /// Puzzle's events
    /// </summary>
    private void OnPuzzleSelected(Puzzle selectedPuzzle)
    {            
        foreach (Puzzle puzzle in puzzles)
        {
            if(puzzle != selectedPuzzle)
            {
                // TurnOff also disables each other piece's input controller, whose OnDisable may
                // blur it.
                puzzle.TurnOff();
            }
        }
    }

    private void OnPuzzleCompleted(Puzzle completedPuzzle)
    {                     
        remainedPuzzles.Remove ( completedPuzzle );

        foreach (Puzzle remainedPuzzle in remainedPuzzles)
        {
            // Re-enables input on every remaining piece, undoing OnPuzzleSelected.
            remainedPuzzle.TurnOn();
        }

        if(remainedPuzzles.Count == 0)
        {
            Invoke("OnBoardCompleted", boardCompletedEventDelay);    
        }
    }

    private void OnBoardCompleted()
    {            
        gameObject.GetComponent<SpriteRenderer>().enabled = true;
        // Starts fully transparent white, so ColorToAction raises alpha from 0 by 3% of the
        // remaining gap each frame.
        GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);

        GetComponent<ColorToAction>().RequireColor ( Color.white, 0.03f, false);        
        GetComponent<ColorToAction>().enabled = true;

        onBoardCompleted.Invoke();
    }

    /// <summary>
    /// Others
    /// </summary>
    protected void ResetBoard()
    {        
        remainedPuzzles.Clear();

        GetComponent<SpriteRenderer>().enabled = false;
        GetComponent<ColorToAction>().enabled = false;

        foreach (Transform child in this.puzzleContainer.transform) 
        {
            Destroy(child.gameObject);
        }
    }
    
    protected void CreatePuzzles()
    {       
        this.puzzles = new Puzzle[this.rows, this.cols];
        
        for(int row = 0; row < rows; row++) 
        {
            for(int col = 0; col < cols; col++) 
            {
                GameObject newPuzzleObject = Instantiate( this.puzzleTemplate, this.puzzleContainer.transform);
                newPuzzleObject.SetActive(true);

                // Declared inside the loop, so each delegate below captures its own piece.
                Puzzle puzzle = newPuzzleObject.GetComponent<Puzzle>();
                PuzzleGenerator puzzleGenerator = puzzle.GetPuzzleGenerator();

                // Puzzle events
                puzzle.onSelected .AddListener(delegate {
                    OnPuzzleSelected(puzzle);
                });

                puzzle.onCompleted .AddListener(delegate {
                    OnPuzzleCompleted(puzzle);
                });
                                
                // Puzzles relations between each others
                puzzleGenerator.puzzleBoard = this;
                puzzleGenerator.colIndex = col;
                puzzleGenerator.rowIndex = row;

                puzzles[row,col] = puzzle;
            }            
        }

        // Prepare horizontal edges
        PuzzleEdge edgeType = PuzzleEdge.flat;
        
        for(int row = 0; row < rows; row++) 
        {
            for(int col = 0; col < cols; col++) 
            {                                                              
                // A non-flat edgeType here is the previous piece's right edge; the left edge takes
                // the opposite tab so neighbors interlock, and each row's first piece gets flat.
                if(edgeType != PuzzleEdge.flat)
                    edgeType = edgeType == PuzzleEdge.inner ? PuzzleEdge.outer : PuzzleEdge.inner;   
                
                this.puzzles[row,col].GetPuzzleGenerator().leftEdge = edgeType;                    
                
                // The random side falls about half each way, and the last column stays flat. For
                // example, a row of three could read flat|outer, inner|inner, outer|flat.
                if(col < (cols-1))
                    edgeType = Random.Range(-1.0f, 1.0f) < 0 ? PuzzleEdge.outer : PuzzleEdge.inner;
                else
                    edgeType = PuzzleEdge.flat;

                this.puzzles[row,col].GetPuzzleGenerator().rightEdge = edgeType;                                                                                       
                
            }
            
            edgeType = PuzzleEdge.flat;
        }

        // Prepare vertical edges       
        edgeType = PuzzleEdge.flat;

        for(int col = 0; col < cols; col++) 
        {                        
            for(int row = 0; row < rows; row++) 
            {                                                  
                // The same scheme runs down each column: a top edge mirrors the bottom edge of the
                // piece above, and the first and last rows get flat outer edges.
                if(edgeType != PuzzleEdge.flat)
                    edgeType = edgeType == PuzzleEdge.inner ? PuzzleEdge.outer : PuzzleEdge.inner;   
                
                this.puzzles[row,col].GetPuzzleGenerator().topEdge = edgeType;
                
                if(row < (rows-1))
                    edgeType = Random.Range(-1.0f, 1.0f) < 0 ? PuzzleEdge.outer : PuzzleEdge.inner;
                else
                    edgeType = PuzzleEdge.flat;

                this.puzzles[row,col].GetPuzzleGenerator().bottomEdge = edgeType;                                                
            }
            
            edgeType = PuzzleEdge.flat;
        }

        // Setup each puzzle        
        foreach (Puzzle puzzle in puzzles)
        {
            remainedPuzzles.Add( puzzle );

            // Generator setup needs every edge assigned, so it runs only after both passes.
            puzzle.GetPuzzleGenerator().Setup();
        }        
    }

    protected void ShufflePuzzles()
    {                  
        GetComponent<SpriteRenderer>().enabled = false;
        
        List<Vector2> positions = new List<Vector2>();
        
        // x runs from -7.5 to 7.5 in steps of 2.5 and y from -4 to 4 in steps of 2, giving 35
        // points. The central 3 by 3 block and the top-right corner are skipped.
        for(float i = -7.5f; i <= 7.5f; i+= 2.5f)
        {
            for(float j = -4.0f; j <= 4.0f; j+= 2.0f)
            {
                if( Mathf.Abs(i) <= 3 && Mathf.Abs(j) <= 3 )
                    continue;

                if(i > 7 && j > 3)
                        continue;

                positions.Add(new Vector2(i, j));
            }
        }

        // Reshuffles the whole layout until ValidatePuzzlesPositions passes, with no limit on
        // attempts.
        do
        {            
            int index = 0;     
            
            // Shuffle (ListExtensions) reorders positions in place.
            positions.Shuffle();

            // Needs at least as many slots as pieces or indexing throws; the grid yields 25 slots.
            foreach (Puzzle puzzle in puzzles)
            {                       
                Vector3 offset = new Vector3();
                // Adds jitter of up to 0.75 horizontally and 0.25 vertically.
                offset.x = positions[index].x + Random.Range(-0.75f, 0.75f);
                offset.y = positions[index].y + Random.Range(-0.25f, 0.25f);                                           

                puzzle.SetStartPosition(offset);                                   
                // Each attempt calls Puzzle.Setup again, restarting the piece's trip toward its
                // new start slot.
                puzzle.Setup();

                index++;
            }            
        }
        while (ValidatePuzzlesPositions() == false) ;
        
        // Events
        this.onPuzzleShuffle.Invoke();
    }

    /// <summary>
    /// Treats pieces and restricted areas as boxes, placing each piece at its start slot with its
    /// BoxCollider center and size. Returns false if any piece touches a restricted area or another
    /// piece.
    /// </summary>
    bool ValidatePuzzlesPositions()
    {        
        List<Bounds> restricted = new List<Bounds>();

        foreach (BoxCollider2D collider2d in restrictedAreas)
        {         
            // Each area's offset and size are used as board coordinates with no transform applied.
            // All boxes are 0.5 deep at z 0, so depth always overlaps and the test is in effect
            // 2D.
            Bounds myBounds = new Bounds(collider2d.offset, new Vector3(collider2d.size.x , collider2d.size.y , 0.5f));
            restricted.Add(myBounds);
        }


        List<Bounds> tests  = new List<Bounds>();

        foreach (Puzzle puzzle in puzzles)
        {         
            BoxCollider collider =  puzzle.GetComponent<BoxCollider>();
            Bounds colliderBounds = new Bounds( puzzle.GetStartPosition() + (Vector2) collider.center , new Vector3(collider.size.x, collider.size.y, 0.5f) );

            colliderBounds.size = new Vector3(colliderBounds.size.x , colliderBounds.size.y  , 0.5f);

            tests.Add( colliderBounds );
        }
                
        foreach ( Bounds test in tests)
        {           
            foreach (Bounds restrictedArea in restricted)
            {                
                if( test.Intersects( restrictedArea))
                {                    
                    return false;        
                }                
            } 

            foreach (Bounds collider in tests)
            {                    
                // == compares values, so this skips the piece itself and would also skip any piece
                // with identical bounds.
                if(test == collider)
                    continue;

                if( test.Intersects(collider))
                {                    
                    return false;        
                }                
            }            
        }

        return true;        
    }
}
