// The start: does Unity's part. It builds the scene, runs the frames and feeds the stand-in mouse
// and eye tracker from the commands read on standard input, one a line.
using System;
using System.Globalization;
using Tobii.Gaming;
using UnityEngine;

Scene scene = Scene.Build();

scene.game.onStageStarted.AddListener(() => Console.WriteLine("stage started"));
scene.game.onStageCompleted.AddListener(() => Console.WriteLine("stage completed"));
scene.board.onBoardCompleted.AddListener(() => Console.WriteLine("board completed"));
InputController.GetInstance().onDeviceChanged.AddListener(() => Console.WriteLine("device changed"));

// Piece listeners are attached on each shuffle announcement, to the pieces the board holds at that
// moment.
scene.board.onPuzzleShuffle.AddListener(() =>
{
    Console.WriteLine("pieces shuffled");

    foreach (Puzzle piece in scene.Pieces())
    {
        PuzzleGenerator generator = piece.GetPuzzleGenerator();
        // Row and column are read when the event fires.
        piece.onSelected.AddListener(() => Console.WriteLine($"piece {generator.rowIndex},{generator.colIndex} selected"));
        piece.onCompleted.AddListener(() => Console.WriteLine($"piece {generator.rowIndex},{generator.colIndex} completed"));
    }
});

// A first frame runs Start on the behaviours Build created, before any command is read.
Engine.Frame();

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    // Commas count as spaces, so "mouse 1.5,2" and "mouse 1.5 2" both give three words.
    string[] words = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
    float[] numbers = new float[words.Length];
    bool readable = words.Length > 0;

    // Word 0 is the command name; one unparsable number sends the line to the default case.
    for (int i = 1; i < words.Length; i++)
        readable &= float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]);

    // The two numbers are world units; with orthographic size 5.4 one unit is 100 pixels, so world
    // 1,0 becomes screen 1060,540.
    Vector2 screenPoint = words.Length == 3 ? scene.camera.WorldToScreenPoint(new Vector3(numbers[1], numbers[2])) : new Vector2();

    // The key is the name and the argument count: "click 5" gives "click 1", which no case
    // matches.
    switch (readable ? words[0] + " " + (words.Length - 1) : "")
    {
        case "mouse 2": Input.mousePosition = screenPoint; Engine.Frame(); break;
        // PressMouse only sets a flag; this Frame delivers OnMouseDown to the object under the
        // mouse.
        case "click 0": Engine.PressMouse(); Engine.Frame(); break;
        case "gaze 2": TobiiAPI.SetGazePoint(screenPoint); Engine.Frame(); break;
        // Seconds are rounded to whole frames of 1/60 s: 0.5 runs 30 frames, 0.005 runs none.
        case "wait 1": Engine.Run(numbers[1]); break;
        // The cast drops the fraction: 4.9 asks for 4 pieces.
        case "pieces 1": scene.settings.SetPuzzlesCount((int) numbers[1]); Engine.Frame(); break;
        case "next 0": scene.game.GoToNextStage(); Engine.Frame(); break;
        // Runs no frame, so it prints the state left by the last one.
        case "show 0": Show(); break;
        default: Console.WriteLine($"cannot read: {line.Trim()}"); break;
    }
}

void Show()
{
    foreach (Puzzle piece in scene.Pieces())
    {
        PuzzleGenerator generator = piece.GetPuzzleGenerator();
        Color color = piece.GetComponent<SpriteRenderer>().color;
        string input = piece.GetComponent<BoxCollider>().enabled ? "on" : "off";
        string focus = piece.GetComponent<ObjectInputController>().HasFocus() ? "yes" : "no";

        Console.WriteLine($"piece {generator.rowIndex},{generator.colIndex} at {Pair(piece.transform.position)} base {Pair(generator.ComputeBasePosition())} color {Number(color.r)},{Number(color.g)},{Number(color.b)},{Number(color.a)} input {input} focus {focus}");
    }

    Console.WriteLine($"cursor {Pair(scene.cursor.transform.position)}");
}

string Pair(Vector2 v) => $"{Number(v.x)},{Number(v.y)}";

// Rounded first, so that no -0.00 is printed.
string Number(float f) => (MathF.Round(f, 2) + 0f).ToString("0.00", CultureInfo.InvariantCulture);
