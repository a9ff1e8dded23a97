/*
 * Eases this object toward a 2D target each frame, keeping its z, and fires
 * onTargetPositionReached once per target when within the margin, optionally disabling itself
 * afterwards.
 */
using UnityEngine;
using UnityEngine.Events;

public class MoveToPosition : MonoBehaviour
{
    public Vector2 targetPosition;

    public bool disableWhenPositionReached;
    protected bool wasPositionReached;

    public float positionLerp = 0.05f;
    public float onPositionMargin = 0.025f;

    public UnityEvent onTargetPositionReached = new UnityEvent();

    public void SetNewTarget(Vector2 targetPosition, float positionLerp = 0.05f, bool enableIfDisabled = true, bool disableWhenPositionReached = false)
    {
        this.targetPosition = targetPosition;
        this.positionLerp = positionLerp;
        this.disableWhenPositionReached = disableWhenPositionReached;

        // Clearing the flag lets the reached event fire again for the new target.
        wasPositionReached = false;

        if (enableIfDisabled)
            enabled = true;
    }

    /// <summary>
    /// Unlike SetNewTarget, this keeps wasPositionReached, so an already reached target fires no
    /// new event.
    /// </summary>
    public void UpdateTargetPosition(Vector2 targetPosition)
    {
        this.targetPosition = targetPosition;
    }

    private void Update()
    {
        // Moves a fixed fraction of the remaining distance per frame: with 0.05, a gap of 1
        // becomes 0.95.
        var lerpedPosition = Vector2.Lerp(transform.position, targetPosition, positionLerp);
        transform.position = new Vector3(lerpedPosition.x, lerpedPosition.y, transform.position.z);

        if (!wasPositionReached && IsPositionReached())
        {
            wasPositionReached = true;
            onTargetPositionReached.Invoke();

            if (disableWhenPositionReached)
                enabled = false;
        }
    }

    public bool IsPositionReached()
    {
        // The distance must be strictly below the margin.
        return Vector2.Distance(transform.position, targetPosition) < onPositionMargin;
    }
}
