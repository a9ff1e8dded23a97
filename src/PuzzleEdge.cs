/// <summary>
/// A piece's edge: flat on the board border, outer with a tab, inner with a slot.
/// </summary>
public enum PuzzleEdge
{
    flat,
    inner,
    outer
}
