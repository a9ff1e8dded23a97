/*
 * Exercises a jigsaw game end to end on a freshly built scene with a fixed random seed. Each test
 * drives the game through simulated frames, mouse moves, clicks and gaze points, then checks
 * events, piece positions, colours and colliders. The tests that follow check the helpers those
 * behaviours use: list shuffling, texture rotation and merging, edge matching and picture cutting.
 * Tests must run one after another because they all reset and reuse the same engine.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Gaming;
using UnityEngine;
using Xunit;

// The tests share one engine, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test for each thing the game does, on the start's scene, then the rules these rest on.
/// </summary>
public class GameTests
{
    private readonly Scene scene;

    /// <summary>
    /// Resets the engine, seeds the random generator and then builds the scene, so each test starts
    /// from the same engine state and random sequence. Tests that depend on the piece count set it
    /// themselves.
    /// </summary>
    public GameTests()
    {
        Engine.Reset();
        Random.InitState(7);
        scene = Scene.Build();
        scene.settings.SetPuzzlesCount(-1);
    }

    /// <summary>
    /// Moves the mouse to a world point through the scene camera and then runs one frame, so input
    /// handlers see the new position before the caller asserts. The cast to Vector2 drops the
    /// screen depth.
    /// </summary>
    private void MouseTo(Vector2 world)
    {
        Input.mousePosition = (Vector2) scene.camera.WorldToScreenPoint(world);
        Engine.Frame();
    }

    /// <summary>
    /// Works like MouseTo but feeds the gaze device, passing the full screen point including depth.
    /// </summary>
    private void GazeTo(Vector2 world)
    {
        TobiiAPI.SetGazePoint(scene.camera.WorldToScreenPoint(world));
        Engine.Frame();
    }

    private void Click()
    {
        Engine.PressMouse();
        Engine.Frame();
    }

    /// <summary>
    /// Selects a piece by clicking on it, moves the mouse over its base position and then runs
    /// three seconds so the piece can follow the mouse and snap into place.
    /// </summary>
    private void Place(Puzzle piece)
    {
        MouseTo(piece.transform.position);
        Click();
        MouseTo(piece.GetBasePosition());
        Engine.Run(3);
    }

    /// <summary>
    /// The tolerance is 0.01 world units, and the failure message prints the actual position.
    /// </summary>
    private static void AssertNear(Vector2 expected, Vector2 actual) => Assert.True(Vector2.Distance(expected, actual) < 0.01f, $"{actual.x},{actual.y}");

    /// <summary>
    /// The enabled box collider is the signal for whether a piece can take input; while gliding and
    /// while another piece is selected it is switched off.
    /// </summary>
    private static bool HasInput(Puzzle piece) => piece.GetComponent<BoxCollider>().enabled;

    private static Color ColorOf(Component component) => component.GetComponent<SpriteRenderer>().color;

    /// <summary>
    /// Ghosts are the grandchildren of the board that carry no Puzzle component. There are 9 after
    /// the cut and 8 once one piece is completed, so a completed piece removes its own ghost.
    /// </summary>
    private List<SpriteRenderer> Ghosts() => scene.board.transform.Cast<Transform>().SelectMany(container => container.Cast<Transform>())
        .Where(t => t.GetComponent<Puzzle>() == null).Select(t => t.GetComponent<SpriteRenderer>()).ToList();

    /// <summary>
    /// The first frame is enough to start the stage and cut the picture.
    /// </summary>
    [Fact]
    public void StageStartCutsTheFirstPictureIntoPiecesWithGhosts()
    {
        int started = 0;
        scene.game.onStageStarted.AddListener(() => started++);

        Engine.Frame();

        Assert.Equal(1, started);
        Assert.Same(scene.game.puzzleSprites[0], scene.board.GetComponent<SpriteRenderer>().sprite);
        Assert.Equal(9, scene.Pieces().Count);
        // 200 pixels a piece and a 30% margin of 60 on each side.
        Assert.All(scene.Pieces(), piece => Assert.Equal(320, piece.GetComponent<SpriteRenderer>().sprite.texture.width));
        Assert.Equal(9, Ghosts().Count);
        Assert.All(Ghosts(), ghost => Assert.Equal(0.225f, ghost.color.a));
    }

    /// <summary>
    /// After 2.5 seconds the shuffle has fired, the full picture is hidden and no piece takes
    /// input. After 7.5 seconds every piece is within 0.025 of its start position, takes input
    /// again and is dimmed to a red channel of 0.7.
    /// </summary>
    [Fact]
    public void ScatterHidesThePictureAndGlidesThePiecesDimmedToTheirStart()
    {
        int shuffled = 0;
        scene.board.onPuzzleShuffle.AddListener(() => shuffled++);

        Engine.Run(2.5f);

        Assert.Equal(1, shuffled);
        Assert.False(scene.board.GetComponent<SpriteRenderer>().enabled);
        Assert.All(scene.Pieces(), piece => Assert.False(HasInput(piece)));

        Engine.Run(5);

        Assert.All(scene.Pieces(), piece =>
        {
            Assert.True(Vector2.Distance(piece.transform.position, piece.GetStartPosition()) < 0.025f);
            Assert.True(HasInput(piece));
            Assert.Equal(0.7f, ColorOf(piece).r, 2);
        });
    }

    [Fact]
    public void HoverBrightensAReadyPieceAndLeavingDimsIt()
    {
        // Five seconds lets the scatter finish so the pieces take input.
        Engine.Run(5);
        Puzzle piece = scene.Pieces()[0];

        MouseTo(piece.transform.position);
        // After 0.9 seconds of hovering the red channel has risen from about 0.7 to above 0.95;
        // after one second away it has fallen below 0.75.
        Engine.Run(0.9f);
        Assert.True(piece.GetComponent<ObjectInputController>().HasFocus());
        Assert.True(ColorOf(piece).r > 0.95f);

        MouseTo(new Vector2(0, 0));
        Engine.Run(1);
        Assert.False(piece.GetComponent<ObjectInputController>().HasFocus());
        Assert.True(ColorOf(piece).r < 0.75f);
    }

    [Fact]
    public void ClickSelectsAPieceThatComesToTheTopAndFollowsTheMouse()
    {
        Engine.Run(5);
        Puzzle piece = scene.Pieces()[0];
        int selected = 0;
        piece.onSelected.AddListener(() => selected++);

        MouseTo(piece.transform.position);
        Click();

        // Selection disables input on every other piece, lifts the chosen piece to z = -0.1 and
        // gives it full colour.
        Assert.Equal(1, selected);
        Assert.All(scene.Pieces().Where(other => other != piece), other => Assert.False(HasInput(other)));
        Assert.Equal(-0.1f, piece.transform.position.z, 3);
        Assert.Equal(1f, ColorOf(piece).r);

        // Away from its spot, so that it does not snap on the way.
        Vector2 start = piece.transform.position, away = new Vector2(2 * start.x - piece.GetBasePosition().x, 2 * start.y - piece.GetBasePosition().y);
        // The target is the base position mirrored through the start, 2·start − base. For example,
        // start (3, 1) and base (1, 0) give (5, 2).
        MouseTo(away);
        Engine.Run(5);
        AssertNear(away, piece.transform.position);
    }

    [Fact]
    public void APieceBroughtNearItsSpotSnapsThereAndIsCompleted()
    {
        Engine.Run(5);
        Puzzle piece = scene.Pieces()[0];
        int completed = 0;
        piece.onCompleted.AddListener(() => completed++);

        // Completion raises onCompleted once, leaves the piece within 0.025 of its base position
        // and places it behind the others, which have input again.
        Place(piece);

        Assert.Equal(1, completed);
        Assert.True(Vector2.Distance(piece.transform.position, piece.GetBasePosition()) < 0.025f);
        Assert.Equal(8, Ghosts().Count);
        Assert.All(scene.Pieces().Where(other => other != piece), other =>
        {
            Assert.True(HasInput(other));
            Assert.True(piece.transform.position.z > other.transform.position.z);
        });
    }

    [Fact]
    public void TheLastPieceFadesThePictureInAndCompletesBoardThenStage()
    {
        // Four pieces keep the test short: three are placed with Place and the last one is watched
        // frame by frame.
        scene.settings.SetPuzzlesCount(4);
        List<string> events = new List<string>();
        scene.board.onBoardCompleted.AddListener(() => events.Add("board"));
        scene.game.onStageCompleted.AddListener(() => events.Add("stage"));
        Engine.Run(5);

        foreach (Puzzle piece in scene.Pieces().Take(3))
            Place(piece);

        Puzzle last = scene.Pieces()[3];
        last.onCompleted.AddListener(() => events.Add("last"));
        MouseTo(last.transform.position);
        Click();
        MouseTo(last.GetBasePosition());

        // Steps one frame at a time, for at most 600 frames, so the timing after the last piece's
        // completion is measured from the frame it happened.
        for (int frames = 0; !events.Contains("last"); frames++)
        {
            Assert.True(frames < 600);
            Engine.Frame();
        }

        // The board completes between 0.95 and 1.05 seconds after the last piece, and the picture
        // renderer comes back on at that point. The stage completes within the next three seconds,
        // by which time the picture is almost opaque.
        Engine.Run(0.95f);
        Assert.Equal(new[] { "last" }, events);
        Engine.Run(0.1f);
        Assert.Equal(new[] { "last", "board" }, events);
        Assert.True(scene.board.GetComponent<SpriteRenderer>().enabled);

        Engine.Run(3);
        Assert.Equal(new[] { "last", "board", "stage" }, events);
        Assert.True(scene.board.GetComponent<SpriteRenderer>().color.a > 0.95f);
    }

    [Fact]
    public void NextStageCutsTheNextPictureAndRemovesTheOldPieces()
    {
        Engine.Frame();
        List<Puzzle> oldPieces = scene.Pieces();

        // Moving to the next stage destroys the old pieces, which Unity's overloaded == then
        // reports as null.
        scene.game.GoToNextStage();
        Engine.Frame();

        Assert.Same(scene.game.puzzleSprites[1], scene.board.GetComponent<SpriteRenderer>().sprite);
        Assert.Equal(9, scene.Pieces().Count);
        Assert.All(oldPieces, piece => Assert.True(piece == null));
        Assert.Equal(9, Ghosts().Count);
    }

    [Fact]
    public void PieceCountMakesLaterBoardsSquare()
    {
        Engine.Frame();
        Assert.Equal(9, scene.Pieces().Count);

        // A count of 5 gives a 2 by 2 board of 4 pieces.
        scene.settings.SetPuzzlesCount(5);
        scene.game.GoToNextStage();
        Engine.Frame();

        Assert.Equal(4, scene.Pieces().Count);

        // The scatter has 25 slots, so a larger count gives 5 by 5 pieces, which scatter.
        scene.settings.SetPuzzlesCount(36);
        scene.game.GoToNextStage();
        Engine.Run(2.5f);
        Assert.Equal(25, scene.Pieces().Count);
    }

    [Fact]
    public void TheGazeMovedLastIsTheActiveDeviceAndDropsTheMouseFocus()
    {
        Engine.Run(5);
        Puzzle mousePiece = scene.Pieces()[0], gazePiece = scene.Pieces()[1];
        int changed = 0;
        // The device change event fires once, when the gaze takes over from the mouse.
        InputController.GetInstance().onDeviceChanged.AddListener(() => changed++);
        MouseTo(mousePiece.transform.position);
        Assert.True(mousePiece.GetComponent<ObjectInputController>().HasFocus());

        // Moving the gaze clears the mouse focus and places the shared cursor on the gaze point.
        GazeTo(gazePiece.transform.position);

        Assert.Equal(1, changed);
        Assert.False(mousePiece.GetComponent<ObjectInputController>().HasFocus());
        AssertNear(gazePiece.transform.position, InputController.GetInstance().GetCursorWorldPosition());

        // The gaze kept on a piece for focusKeptTime selects it.
        int selected = 0;
        gazePiece.onSelected.AddListener(() => selected++);
        Engine.Run(1.2f);
        Assert.Equal(1, selected);
    }

    [Fact]
    public void TheGazeCursorFollowsTheActiveCursorAtItsOwnDepth()
    {
        // The cursor follows whichever device moved last, in x and y, and keeps a z of -1.
        MouseTo(new Vector2(1, 2));
        Engine.Frame();
        AssertNear(new Vector2(1, 2), scene.cursor.transform.position);

        GazeTo(new Vector2(-3, 4));
        Engine.Frame();
        AssertNear(new Vector2(-3, 4), scene.cursor.transform.position);
        Assert.Equal(-1, scene.cursor.transform.position.z);
    }

    [Fact]
    public void ListHelpersShuffleSwapAndDraw()
    {
        List<int> list = Enumerable.Range(0, 20).ToList();

        // Shuffle must keep the same elements; with seed 7 the 20 numbers also leave their sorted
        // order.
        list.Shuffle();
        Assert.Equal(Enumerable.Range(0, 20), list.OrderBy(i => i));
        Assert.NotEqual(Enumerable.Range(0, 20), list);

        (int first, int last) = (list[0], list[19]);
        list.Swap(0, 19);
        Assert.Equal((last, first), (list[0], list[19]));

        Assert.Contains(list.Random(), list);
        // Fifty draws, each of which must return an even element.
        Assert.All(Enumerable.Range(0, 50), _ => Assert.Equal(0, list.FindRandom(i => i % 2 == 0) % 2));
    }

    [Fact]
    public void RotateTurnsAQuarterEachWay()
    {
        // Rows from the bottom: 0 1 / 2 3 read bottom row first.
        Texture2D texture = new Texture2D(2, 2);
        texture.SetPixels(new[] { Gray(0), Gray(1), Gray(2), Gray(3) });

        // The default call turns the picture a quarter clockwise: the left column, 0 then 2 from
        // the bottom, becomes the top row. Passing false turns it back.
        texture.Rotate();
        Assert.Equal(new[] { Gray(1), Gray(3), Gray(0), Gray(2) }, texture.GetPixels());

        texture.Rotate(false);
        Assert.Equal(new[] { Gray(0), Gray(1), Gray(2), Gray(3) }, texture.GetPixels());
    }

    [Fact]
    public void MergeCopiesOpaquePixelsAndLeavesThoseUnderClearOnes()
    {
        Texture2D under = new Texture2D(2, 1), over = new Texture2D(2, 1);
        under.SetPixels(new[] { Gray(1), Gray(2) });
        over.SetPixels(new[] { Gray(3), new Color(0.5f, 0.5f, 0.5f, 0) });

        // The opaque gray 3 replaces gray 1, while the fully clear pixel leaves gray 2 below it
        // unchanged.
        under.Merge(over);

        Assert.Equal(new[] { Gray(3), Gray(2) }, under.GetPixels());
    }

    /// <summary>
    /// Gives distinct, exactly representable gray levels in quarters, so pixel arrays compare
    /// equal.
    /// </summary>
    private static Color Gray(int i) => new Color(i / 4f, i / 4f, i / 4f, 1);

    [Fact]
    public void NeighboursEdgesMateAndBorderEdgesAreFlat()
    {
        Engine.Frame();
        // Indexes the pieces by row and column; row 0 is the top row, since its top edges are
        // flat.
        PuzzleGenerator[,] grid = new PuzzleGenerator[3, 3];
        scene.Pieces().ForEach(piece => grid[piece.GetPuzzleGenerator().rowIndex, piece.GetPuzzleGenerator().colIndex] = piece.GetPuzzleGenerator());

        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(PuzzleEdge.flat, grid[0, i].topEdge);
            Assert.Equal(PuzzleEdge.flat, grid[2, i].bottomEdge);
            Assert.Equal(PuzzleEdge.flat, grid[i, 0].leftEdge);
            Assert.Equal(PuzzleEdge.flat, grid[i, 2].rightEdge);

            for (int j = 0; j < 2; j++)
            {
                Assert.NotEqual(PuzzleEdge.flat, grid[i, j].rightEdge);
                // A tab on one side must meet a socket on its neighbour, and the reverse; inner
                // edges are never flat.
                Assert.Equal(grid[i, j].rightEdge == PuzzleEdge.outer ? PuzzleEdge.inner : PuzzleEdge.outer, grid[i, j + 1].leftEdge);
                Assert.NotEqual(PuzzleEdge.flat, grid[j, i].bottomEdge);
                Assert.Equal(grid[j, i].bottomEdge == PuzzleEdge.outer ? PuzzleEdge.inner : PuzzleEdge.outer, grid[j + 1, i].topEdge);
            }
        }
    }

    [Fact]
    public void APieceHoldsItsOwnPartOfThePicture()
    {
        // Each pixel of this picture differs: red grows to the right, green upward.
        Texture2D picture = new Texture2D(600, 600);
        for (int x = 0; x < 600; x++)
            for (int y = 0; y < 600; y++)
                picture.SetPixel(x, y, new Color(x / 600f, y / 600f, 0, 1));
        scene.game.puzzleSprites = new List<Sprite> { Sprite.Create(picture, new Rect(0, 0, 600, 600), new Vector2(0.5f, 0.5f), 100) };

        Engine.Frame();

        // Row 0, column 1: x from 200, the top 200 rows of the picture; 60 pixels of margin.
        Texture2D piece = scene.Pieces().Single(p => p.GetPuzzleGenerator().rowIndex == 0 && p.GetPuzzleGenerator().colIndex == 1)
            .GetComponent<SpriteRenderer>().sprite.texture;
        // The mapping is piece (x, y) to picture (x + 140, y + 340). For example, piece (259, 60)
        // maps to picture (399, 400). Piece (100, 300) would map to picture y 640, above the
        // 600-pixel image, so it stays clear.
        Assert.Equal(picture.GetPixel(200, 599), piece.GetPixel(60, 259));
        Assert.Equal(picture.GetPixel(399, 400), piece.GetPixel(259, 60));
        Assert.Equal(picture.GetPixel(140, 340), piece.GetPixel(0, 0));
        // Above the picture's top edge the margin is clear.
        Assert.Equal(0, piece.GetPixel(100, 300).a);
    }

    [Fact]
    public void AColliderGrowsOnItsTabSidesOnly()
    {
        Engine.Frame();

        Assert.All(scene.Pieces(), piece =>
        {
            PuzzleGenerator g = piece.GetPuzzleGenerator();
            BoxCollider collider = piece.GetComponent<BoxCollider>();
            // Each tab side adds 0.6 to the 2-unit body and moves the centre by half of that
            // towards the tab. For example, with a left tab and no right tab, size.x is 2.6 and
            // centre.x is -0.3.
            float left = g.leftEdge == PuzzleEdge.outer ? 0.6f : 0, right = g.rightEdge == PuzzleEdge.outer ? 0.6f : 0;
            float top = g.topEdge == PuzzleEdge.outer ? 0.6f : 0, bottom = g.bottomEdge == PuzzleEdge.outer ? 0.6f : 0;

            Assert.Equal(2 + left + right, collider.size.x, 3);
            Assert.Equal(2 + top + bottom, collider.size.y, 3);
            Assert.Equal((right - left) / 2, collider.center.x, 3);
            Assert.Equal((top - bottom) / 2, collider.center.y, 3);
        });
    }

    [Fact]
    public void ScatteredPlacesOverlapNeitherEachOtherNorTheRestrictedArea()
    {
        Engine.Run(2.5f);

        // Each scattered place is the piece's collider box centred on its start position plus the
        // collider offset.
        List<Bounds> places = scene.Pieces().Select(piece => new Bounds(
            (Vector3) (piece.GetStartPosition() + (Vector2) piece.GetComponent<BoxCollider>().center),
            piece.GetComponent<BoxCollider>().size)).ToList();
        BoxCollider2D restricted = scene.board.restrictedAreas[0];
        // The restricted area is given a depth of 1 so the box test works on a 2D collider.
        Bounds restrictedArea = new Bounds(restricted.offset, new Vector3(restricted.size.x, restricted.size.y, 1));

        for (int i = 0; i < places.Count; i++)
        {
            Assert.False(places[i].Intersects(restrictedArea));

            for (int j = i + 1; j < places.Count; j++)
                Assert.False(places[i].Intersects(places[j]));
        }
    }

    [Fact]
    public void AClickOnAGlidingPieceOrWhileTheGazeIsActiveDoesNothing()
    {
        int selected = 0;
        // At 2.3 seconds the pieces are still gliding, so the click on the first piece is ignored.
        Engine.Run(2.3f);
        scene.Pieces().ForEach(piece => piece.onSelected.AddListener(() => selected++));

        Puzzle gliding = scene.Pieces()[0];
        MouseTo(gliding.transform.position);
        Click();
        Assert.Equal(0, selected);

        MouseTo(new Vector2(0, 0));
        Engine.Run(5);
        MouseTo(gliding.transform.position);
        // The gaze moves last, making it the active device, so the mouse click that follows
        // selects nothing.
        GazeTo(new Vector2(0, 0));
        Click();
        Assert.Equal(0, selected);
    }

    [Fact]
    public void AShortGazeLossKeepsTheFocusAndALongerOneDropsIt()
    {
        Engine.Run(5);
        Puzzle piece = scene.Pieces()[0];
        ObjectInputController input = piece.GetComponent<ObjectInputController>();
        GazeTo(piece.transform.position);
        Engine.Frame();
        Assert.True(input.HasFocus());

        // The check drops the focus once the loss passes half of maxAllowedGazeLostTime.
        GazeTo(new Vector2(0, 0));
        // A 0.05-second loss is too short to drop the focus, but a 0.2-second loss drops it.
        Engine.Run(0.05f);
        GazeTo(piece.transform.position);
        Assert.True(input.HasFocus());

        GazeTo(new Vector2(0, 0));
        Engine.Run(0.2f);
        Assert.False(input.HasFocus());
    }

    [Fact]
    public void NextStageAfterTheLastPictureGoesBackToTheFirst()
    {
        Engine.Frame();
        // Three steps from the first picture land on it again, so the picture index wraps past the
        // end of the list.
        scene.game.GoToNextStage();
        scene.game.GoToNextStage();
        scene.game.GoToNextStage();

        Assert.Same(scene.game.puzzleSprites[0], scene.board.GetComponent<SpriteRenderer>().sprite);
    }
}
