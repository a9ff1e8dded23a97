using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's scene, built in code as Unity's scene would hold it, with placeholder art made here:
/// blank pictures of one colour each, an opaque base shape mask and clear edge masks.
/// </summary>
public class Scene
{
    public Camera camera;
    public PuzzleBoard board;
    public GameController game;
    public PuzzleBoardSettings settings;
    public ScreenGazeCursor cursor;

    public static Scene Build()
    {
        Scene scene = new Scene();

        // 5.4 units over half of 1080 pixels: one unit is 100 pixels, as the pieces' sprites.
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.transform.position = new Vector3(0, 0, -10);
        scene.camera = cameraObject.AddComponent<Camera>();
        scene.camera.orthographicSize = 5.4f;

        GameObject template = new GameObject("Puzzle");
        template.SetActive(false);
        template.AddComponent<Puzzle>();
        PuzzleGenerator generator = template.GetComponent<PuzzleGenerator>();
        generator.puzzleShapeBaseTexture = Blank(16, Color.white);
        generator.puzzleShapeEdgeFlatTexture = Blank(16, new Color(0, 0, 0, 0));
        generator.puzzleShapeEdgeOuterTexture = Blank(16, new Color(0, 0, 0, 0));
        ObjectInputController inputController = template.GetComponent<ObjectInputController>();
        inputController.isClickable = true;
        inputController.SetFocusKeptTime(1);

        GameObject boardObject = new GameObject("PuzzleBoard");
        boardObject.AddComponent<SpriteRenderer>();
        boardObject.AddComponent<ColorToAction>();
        scene.board = boardObject.AddComponent<PuzzleBoard>();
        scene.board.rows = 3;
        scene.board.cols = 3;
        scene.board.puzzleTemplate = template;

        // Where a menu button would sit, in the top-right corner.
        BoxCollider2D menuButtonArea = new GameObject("MenuButton").AddComponent<BoxCollider2D>();
        menuButtonArea.offset = new Vector2(8.5f, 4.8f);
        menuButtonArea.size = new Vector2(1, 0.6f);
        scene.board.restrictedAreas.Add(menuButtonArea);

        GameObject gameObject = new GameObject("GameController");
        scene.game = gameObject.AddComponent<GameController>();
        scene.game.puzzleBoard = scene.board;
        scene.settings = gameObject.AddComponent<PuzzleBoardSettings>();

        foreach (Color color in new List<Color> { new Color(0.8f, 0.2f, 0.2f), new Color(0.2f, 0.7f, 0.3f), new Color(0.2f, 0.3f, 0.8f) })
            scene.game.puzzleSprites.Add(Sprite.Create(Blank(600, color), new Rect(0, 0, 600, 600), new Vector2(0.5f, 0.5f), 100));

        GameObject cursorObject = new GameObject("GazeCursor");
        cursorObject.transform.position = new Vector3(0, 0, -1);
        cursorObject.AddComponent<SpriteRenderer>();
        scene.cursor = cursorObject.AddComponent<ScreenGazeCursor>();

        return scene;
    }

    /// <summary>
    /// The pieces on the board, row by row.
    /// </summary>
    public List<Puzzle> Pieces()
    {
        List<Puzzle> pieces = new List<Puzzle>();

        foreach (Transform container in board.transform)
            foreach (Transform child in container)
                if (child.GetComponent<Puzzle>() != null)
                    pieces.Add(child.GetComponent<Puzzle>());

        return pieces;
    }

    public static Texture2D Blank(int size, Color color)
    {
        Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);

        for (int x = 0; x < size; x++)
            for (int y = 0; y < size; y++)
                texture.SetPixel(x, y, color);

        return texture;
    }
}
