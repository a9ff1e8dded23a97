using UnityEngine;
using UnityEngine.Events;
using Tobii.Gaming;

/// <summary>
/// The device moved last, mouse or eye tracker, is the active one; the other device's input is
/// ignored. Starts with the mouse.
/// </summary>
public class InputController : MonoBehaviour
{
    /// <summary>
    /// Events
    /// </summary>
    public UnityEvent onDeviceChanged = new UnityEvent();

    /// <summary>
    /// State variables
    /// </summary>
    private static InputController instance;

    private bool isGazeActive = false;
    private Vector3 lastMousePosition;
    private Vector2 lastGazePosition;

    public static InputController GetInstance()
    {
        // Made on first use, and again once the old one is destroyed.
        if(instance == null)
            instance = new GameObject("InputController").AddComponent<InputController>();

        return instance;
    }

    private void Update()
    {
        if(Input.mousePosition != lastMousePosition)
        {
            lastMousePosition = Input.mousePosition;
            SetGazeActive(false);
        }

        GazePoint gazePoint = TobiiAPI.GetGazePoint();

        if(gazePoint.IsValid && gazePoint.Screen != lastGazePosition)
        {
            lastGazePosition = gazePoint.Screen;
            SetGazeActive(true);
        }
    }

    private void SetGazeActive(bool isGazeActive)
    {
        if(this.isGazeActive == isGazeActive)
            return;

        this.isGazeActive = isGazeActive;
        onDeviceChanged.Invoke();
    }

    public bool IsMouseIgnored()
    {
        return isGazeActive;
    }

    public bool IsGazeIgnored()
    {
        return !isGazeActive;
    }

    public Vector3 GetCursorWorldPosition()
    {
        Vector3 screenPosition = isGazeActive ? (Vector3) lastGazePosition : Input.mousePosition;

        return Camera.main.ScreenToWorldPoint(screenPosition);
    }
}
