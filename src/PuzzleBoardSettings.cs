/*
 * Stores a static piece count for PuzzleBoard.Setup; it stays -1 until set, which keeps the
 * inspector grid.
 */
using UnityEngine;

public class PuzzleBoardSettings : MonoBehaviour
{
    protected static int puzzlesCount = -1;

    public void SetPuzzlesCount(int puzzlesCount)
    {
        PuzzleBoardSettings.puzzlesCount = puzzlesCount;
    }

    public static int GetPuzzlesCount()
    {
        return PuzzleBoardSettings.puzzlesCount;
    }
}
