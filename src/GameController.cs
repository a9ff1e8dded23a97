/*
 * Runs puzzle stages: on start it shuffles the sprite list, sets the board up with the first
 * sprite, and raises onStageCompleted a set delay after the board's completion event;
 * GoToNextStage then moves through the list cyclically.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class GameController : MonoBehaviour
{
    public PuzzleBoard puzzleBoard;
    protected Sprite currentSprite;

    public List<Sprite> puzzleSprites = new List<Sprite>();
    public float stageCompletedEventDelay = 3;
    public UnityEvent onStageStarted = new UnityEvent();
    public UnityEvent onStageCompleted = new UnityEvent();

    private void Start()
    {
        puzzleSprites.Shuffle();
        // The sprite list must hold at least one sprite here.
        StartStage(puzzleSprites[0]);

        // Invoke looks the method up by its name string, so renaming OnStageCompleted needs this
        // string changed too.
        puzzleBoard.onBoardCompleted.AddListener(() => 
        { Invoke("OnStageCompleted", stageCompletedEventDelay); });
    }

    public void GoToNextStage()
    {
        int currentIndex = puzzleSprites.IndexOf(currentSprite);
        // Wraps to the start: with three sprites, index 2 becomes 3 % 3 = 0.
        var nextSprite = puzzleSprites[++currentIndex % puzzleSprites.Count];

        StartStage(nextSprite);
    }

    protected void StartStage(Sprite puzzleSprite)
    {
        currentSprite = puzzleSprite;

        puzzleBoard.Setup(puzzleSprite);
        onStageStarted.Invoke();
    }

    protected void OnStageCompleted()
    {
        onStageCompleted.Invoke();
    }
}
