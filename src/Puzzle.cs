/*
 * Drives one puzzle piece through a state machine. The piece travels to a scattered start slot,
 * waits ready for input, follows the cursor once focus is held, slides home when it comes near its
 * base, then settles. Movement goes through a MoveToPosition component and tinting through
 * ColorToAction; both are fetched, or added, on demand. The sibling ObjectInputController's focus
 * and blur events pick the tint, and its focus-kept event selects the piece. SetStartPosition must
 * come before Setup, which records the home position and starts the first move.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent (typeof(BoxCollider))]
[RequireComponent (typeof(PuzzleGenerator))]
[RequireComponent (typeof(ObjectInputController))]
public class Puzzle : MonoBehaviour
{
    /// <summary>
    /// Events
    /// </summary>
    public UnityEvent onSelected = new UnityEvent();
    public UnityEvent onCompleted = new UnityEvent();

    /// <summary>
    /// States
    /// </summary>
    public enum PuzzleState
    {
        MovingToStartPosition,
        Ready,
        Selected,
        MovingToBasePosition,
        Completed
    }
    protected PuzzleState state = PuzzleState.MovingToStartPosition;

    /// <summary>
    /// Controller variables
    /// </summary>   
    protected Vector2 startPosition;
    protected Vector2 basePosition;

    /// <summary>
    /// Color management
    /// </summary>
    public Color inactiveColor = new Color(0.7f, 0.7f, 0.7f, 1.0f);

    private void Start() 
    {                          
        TurnOff();        

        // Shows the piece fully white at once (lerp 1, immediate) before any focus event can tint
        // it.
        GetColorToAction().RequireColor( Color.white, 1, true );
        
        GetObjectInputController().onFocusKept.AddListener(delegate 
        {        
            ChangeState(PuzzleState.Selected);
        });         
        
        GetObjectInputController().onFocus.AddListener(delegate 
        {        
            GetColorToAction().RequireColor( Color.white, 0.05f );
        });  
        
        GetObjectInputController().onBlur.AddListener(delegate 
        {        
            GetColorToAction().RequireColor( inactiveColor, 0.05f );
        });               
    }

    /// <summary>
    /// Public API
    /// </summary>
    public void Setup()
    {        
        // Takes the current local position as home, so it relies on the piece still sitting where
        // PuzzleGenerator.Setup placed it.
        this.basePosition = this.transform.localPosition;
            
        ChangeState( PuzzleState.MovingToStartPosition );
    }

    public void TurnOn()
    {        
        GetCollider().enabled = true;
        GetObjectInputController().enabled = true;        
    }

    public void TurnOff()
    {
        GetCollider().enabled = false;
        // Disabling the controller runs its OnDisable, which with blurOnDisable fires onBlur, so
        // the listener from Start requests inactiveColor.
        GetObjectInputController().enabled = false;           
    }

    public void FadeOut()
    {
        // Only re-enables ColorToAction, which then resumes easing toward whatever color was last
        // requested.
        GetColorToAction().enabled = true;
    }

    /// <summary>
    /// State machine logic
    /// </summary>
    private void Update() 
    {
        if(this.state == PuzzleState.Selected)
        {                
            // While selected, the piece chases the cursor every frame, and it switches to homing
            // as soon as it is within 0.6 units of its base.
            GetMoveToAction().UpdateTargetPosition( InputController.GetInstance().GetCursorWorldPosition() );

            if(IsNearBasePosition())
            {
                ChangeState( PuzzleState.MovingToBasePosition );
            }
        }       
    }

    public void SetStartPosition(Vector2 startPosition)
    {
        this.startPosition = startPosition;
    }

    protected void ChangeState(PuzzleState newState)
    {        
        // Drops listeners added at runtime, so a reached-target callback from an earlier state
        // cannot fire a stale transition; each moving state adds its own below.
        GetMoveToAction().onTargetPositionReached.RemoveAllListeners();

        if(newState == PuzzleState.MovingToStartPosition)
        {                               
            TurnOff();

            GetMoveToAction().SetNewTarget( GetStartPosition() , 0.04f, disableWhenPositionReached:false);
            GetColorToAction().RequireColor(inactiveColor, 0.04f);

            GetMoveToAction().onTargetPositionReached.AddListener(delegate {
                ChangeState(PuzzleState.Ready);
            });
        }
                      
        if(newState == PuzzleState.Ready)
        {            
            TurnOn();
        }
                          
        if(newState == PuzzleState.Selected)
        {
            onSelected.Invoke();

            MoveToTop();

            // Snaps to white and then freezes tinting. Disabling the controller next runs
            // OnDisable's blur, which sets requestedColor to inactiveColor, but the already
            // disabled ColorToAction never applies it, so the held piece stays white and gets no
            // further focus events.
            GetColorToAction().RequireColor( Color.white, 1, true );

            GetColorToAction().enabled = false;
            GetMoveToAction().positionLerp = 0.03f;
            GetObjectInputController().enabled = false;
        }

        if(newState == PuzzleState.MovingToBasePosition)
        {                     
            TurnOff();

            GetMoveToAction().SetNewTarget( GetBasePosition() , 0.07f, disableWhenPositionReached:false);

            GetMoveToAction().onTargetPositionReached.AddListener(delegate {
                ChangeState(PuzzleState.Completed);
            });
        }

        if(newState == PuzzleState.Completed)
        {            
            // Listeners include the board's bookkeeping and the generator's ghost cleanup.
            onCompleted.Invoke();

            GetMoveToAction().enabled = false;

            // Move away from other pieces
            transform.localPosition = new Vector3( GetBasePosition().x, GetBasePosition().y, transform.localPosition.z  + 0.8f);                
        }

        // The state is stored last, so during the events fired above it still reads the previous
        // value.
        this.state = newState;                
    }

    protected bool IsNearBasePosition()
    {
        // Compares x and y only; 0.6 units is the snap-in distance.
        return Vector2.Distance(this.transform.position, GetBasePosition()) < 0.6f;
    }

    /// <summary>
    /// Getters
    /// </summary>
    public Vector2 GetBasePosition()
    {
        return this.basePosition;
    }

    public Vector2 GetStartPosition()
    {
        return this.startPosition;
    }
    
    public PuzzleGenerator GetPuzzleGenerator()
    {
        return gameObject.GetComponent<PuzzleGenerator>();
    }

    protected ObjectInputController GetObjectInputController()
    {
        return GetComponent<ObjectInputController>();
    }

    protected BoxCollider GetCollider()
    {
        return gameObject.GetComponent<BoxCollider>();
    }
    
    protected MoveToPosition GetMoveToAction()
    {
        // Lazily adds the mover on first use; the engine's == sees a missing component, ?? would not.
        MoveToPosition moveToPosition = gameObject.GetComponent<MoveToPosition>();
        return moveToPosition != null ? moveToPosition : gameObject.AddComponent<MoveToPosition>();
    }

    protected ColorToAction GetColorToAction()
    {        
        ColorToAction colorToAction = gameObject.GetComponent<ColorToAction>();
        return colorToAction != null ? colorToAction : gameObject.AddComponent<ColorToAction>();       
    }

    /// <summary>
    /// Other
    /// </summary>
    protected void MoveToTop()
    {
        // Shifts the piece 0.1 toward negative z, setting the held piece apart in depth from the
        // rest; Completed later adds 0.8 instead.
        transform.localPosition = new Vector3( transform.localPosition.x, transform.localPosition.y, transform.localPosition.z - 0.1f);         
    }
}
