/*
 * Moves this object to the input cursor's world position every frame, keeping its z.
 */
using UnityEngine;

public class ScreenGazeCursor : MonoBehaviour
{
    private void Update() 
    {
        Vector2 position = InputController.GetInstance().GetCursorWorldPosition();
        this.transform.position = new Vector3(position.x, position.y, transform.position.z);
    }
}
