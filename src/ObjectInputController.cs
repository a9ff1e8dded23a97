/*
 * Turns mouse and eye-gaze input on a collider into focus, blur and focus-kept events. Mouse
 * enter, exit and down arrive as engine callbacks. Gaze is polled each frame from a GazeAware
 * component that Awake attaches if it is absent, and a short grace period passes before lost gaze
 * counts. Both paths share hasFocus, focusTime and focusKeptEventSent: focus time grows while
 * focused, the timed focus-kept event fires once per focus, and blur clears all three. Focus, blur
 * and focus-kept all pass through IsValid, so a disabled controller sends nothing except during
 * its own OnDisable.
 */
using UnityEngine;
using UnityEngine.Events;
using Tobii.Gaming;


[RequireComponent (typeof( BoxCollider))]
public class ObjectInputController : MonoBehaviour 
{        
    /// <summary>
    /// Seconds of reported gaze loss tolerated before a blur; Update acts once the count passes
    /// half of this, which is 0.075 s at the default.
    /// </summary>
    public float maxAllowedGazeLostTime = 0.15f;
    public bool isPausable = false;
    /// <summary>
    /// Zero or less turns off the timed focus-kept event; a click on a clickable object still sends
    /// it.
    /// </summary>
    public float focusKeptTime = 0; 
    public bool blurOnDisable = true;
    public bool isClickable = false;

    /// <summary>
    /// Events
    /// </summary>
    public UnityEvent onFocus = new UnityEvent();
    public UnityEvent onBlur = new UnityEvent();
    public UnityEvent onFocusKept = new UnityEvent();

    /// <summary>
    /// State variables 
    /// </summary>
    private bool hasGaze = false;
    private bool hasFocus = false;
    private float focusTime = 0;
    private float gazeLostTime = 0;
    private bool focusKeptEventSent = false;
    private bool isDisabling = false;

    /// <summary>
    /// Components
    /// </summary>
    private GazeAware gazeAware;

    /// <summary>
    ///  private methods
    /// </summary>

    
    private void Awake() 
    {              
        gazeAware = GetComponent<GazeAware>();
        if(gazeAware == null)
            gazeAware = gameObject.AddComponent< GazeAware >();
    }

    private void Start() 
    {        
        InputController.GetInstance().onDeviceChanged.AddListener( OnInputDeviceChanged );
    }

    private void OnDisable()
    {
        // Runs after enabled turns false, so IsValid lets Blur through while this runs.
        isDisabling = true;
        if(blurOnDisable)
            Blur();
        isDisabling = false;
    }

    public void ResetAndEnable()
    {
        Reset();
        Enable();
    }

    /// <summary>
    /// With resetFocusState false, only the timers and the one-shot flag clear, and the object
    /// stays focused. Otherwise the focus flags also clear without a blur event, and GazeAware is
    /// toggled off and on; Update then re-syncs hasGaze against its HasGazeFocus.
    /// </summary>
    public void Reset(bool resetFocusState = true)
    {    
        this.focusTime = 0;
        this.gazeLostTime = 0;        
        this.focusKeptEventSent = false;      

        if (resetFocusState == false)
            return;
        
        this.hasFocus = false;
        this.hasGaze = false;
                               
        if(this.gazeAware)
        {
            this.gazeAware.enabled = false;
            this.gazeAware.enabled = true;    
        }
    }

    public void SetFocusKeptTime(float time)
    {
        focusKeptTime = time;
    }

    public void Enable()
    {
        enabled = true;
    }

    public void Disable()
    {
        enabled = false;
    }

    public bool HasFocus()
    {                                
        return hasFocus;
    }

    public float GetFocusTime()
    {
        return focusTime;
    }
    
    private void OnInputDeviceChanged()
    {
        if(HasFocus() && isActiveAndEnabled)
        {           
            hasGaze = false;            
            Blur();
        }
    }

    private void OnMouseEnter() 
    {                                
        if(InputController.GetInstance().IsMouseIgnored())
            return ;

        Focus();        
    }
    
    private void OnMouseExit() 
    {
        if(InputController.GetInstance().IsMouseIgnored())
            return ;
        
        Blur();
    }

    private void OnMouseDown()
    {
        if(InputController.GetInstance().IsMouseIgnored())
            return ;

        // A click sends focus-kept at once, with no focus time or prior focus required, and it is
        // not limited to once per focus.
        if(isClickable)        
            FocusKept();                    
    }

    private void OnGazeEnter() 
    {                   
        if(InputController.GetInstance().IsGazeIgnored())
            return ;

        hasGaze = true;
        gazeLostTime = 0;
  
        Focus();        
    }
    
    private void OnGazeExit() 
    {
        if(InputController.GetInstance().IsGazeIgnored())
            return ;

        hasGaze = false;
        Blur();
    }      

    /// <summary>
    /// Nothing checks for an existing focus, so a second enter from mouse or gaze fires onFocus
    /// again without resetting focusTime.
    /// </summary>
    private void Focus()
    {        
        if(!IsValid())        
            return;
        
        hasFocus = true;        
        OnFocus();        
    }

    private void Blur()
    {   
        if(!IsValid())        
            return;

        // Clearing the one-shot flag and the timer lets the next focus earn a new focus-kept
        // event.
        focusKeptEventSent = false;
        focusTime = 0;
        hasFocus = false;

        OnBlur();        
    }

    private void FocusKept()
    {
        if(!IsValid())        
            return;

        focusKeptEventSent = true;
        OnFocusKept();        
    }

    protected bool IsValid()
    {                
        if(enabled == false && isDisabling == false)
            return false;                                
    
        return true;
    }

    private void Update()
    {
        if(IsValid()==false)
            return;

        // Focus time counts the same whether the focus came from mouse or gaze.
        if(HasFocus())
            focusTime +=  Time.deltaTime;
                
        if(gazeAware != null)
        {
            // Acts only when GazeAware disagrees with hasGaze: gaining gaze enters at once, while
            // losing it must persist. While gaze input is ignored, the mismatch just waits and
            // nothing counts.
            if(gazeAware.HasGazeFocus != hasGaze)
            {    
                if(InputController.GetInstance().IsGazeIgnored()==false)            
                {
                    if(gazeAware.HasGazeFocus)
                    {
                        OnGazeEnter();                                        
                    }
                    else
                    if(gazeLostTime > 0.5f*maxAllowedGazeLostTime || gazeLostTime > maxAllowedGazeLostTime)
                    {
                        // The count is tested before it grows, so the exit lands a frame after the
                        // threshold: at the default 0.15 and 60 frames per second, the counter
                        // passes 0.075 after five frames and the exit fires on the sixth. If gaze
                        // returns first, the count drops back to zero.
                        OnGazeExit();                        
                    }
                    else
                        gazeLostTime = gazeLostTime + Time.deltaTime ;
                }
            }            
            else
                gazeLostTime = 0;
        }

        // Fires at most once per focus, because only Blur and Reset clear focusKeptEventSent.
        if(focusKeptTime > 0 && focusTime > focusKeptTime)
        {            
            if(focusKeptEventSent == false)                
                FocusKept();
        }       
    }

    private void OnFocus()
    {                                
        if(IsValid())
            onFocus.Invoke();
    }

    private void OnBlur()
    {                                
        if(IsValid())
            onBlur.Invoke();
    }

    private void OnFocusKept()
    {                                
        if(IsValid())
            onFocusKept.Invoke();
    }
}
