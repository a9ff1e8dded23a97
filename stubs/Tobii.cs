// Stand-in for the Tobii eye tracker's Unity API (Tobii.Gaming). The device is not on this machine
// and is not rebuilt: the start puts the gaze on a screen point with TobiiAPI.SetGazePoint.
using UnityEngine;

namespace Tobii.Gaming
{
    public struct GazePoint
    {
        /// <summary>
        /// In screen pixels.
        /// </summary>
        public Vector2 Screen;
        public bool IsValid;
    }

    public static class TobiiAPI
    {
        private static GazePoint gazePoint;

        public static GazePoint GetGazePoint() => gazePoint;

        public static void SetGazePoint(Vector2 screen, bool isValid = true) => gazePoint = new GazePoint { Screen = screen, IsValid = isValid };
    }

    /// <summary>
    /// Has the gaze focus while a valid gaze point falls on its object's collider, by the same hit
    /// test as the mouse's.
    /// </summary>
    public class GazeAware : MonoBehaviour
    {
        public bool HasGazeFocus => isActiveAndEnabled && TobiiAPI.GetGazePoint().IsValid && Engine.HitTest(TobiiAPI.GetGazePoint().Screen) == gameObject;
    }
}
