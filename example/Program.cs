// Does the engine's part: makes a scene of a main camera and an overlay camera over the left half,
// adds ScreenshotManager to a GameObject and takes the screenshot that the arguments ask for.
using System;
using DranoNex.ScreenshotCreator;
using UnityEngine;

if (args.Length != 1 && args.Length != 3 && args.Length != 4)
{
    Console.Error.WriteLine("usage: filename [width height [scale]]");
    return 1;
}

Camera mainCamera = new GameObject { tag = "MainCamera" }.AddComponent<Camera>();
mainCamera.backgroundColor = new Color(0.2f, 0.4f, 0.8f);

Camera overlayCamera = new GameObject().AddComponent<Camera>();
overlayCamera.depth = 1;
overlayCamera.rect = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
overlayCamera.backgroundColor = new Color(1.0f, 0.6f, 0.0f);

ScreenshotManager manager = new GameObject().AddComponent<ScreenshotManager>();
string path = args.Length == 1 ? manager.TakeScreenshot(args[0])
    : args.Length == 3 ? manager.TakeScreenshot(args[0], int.Parse(args[1]), int.Parse(args[2]))
    : manager.TakeScreenshot(args[0], int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]));
Console.WriteLine(path);
return 0;
