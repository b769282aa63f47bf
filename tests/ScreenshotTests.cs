/*
 * Checks ScreenshotManager and ScreenshotUtility against the stub engine by building scenes of
 * solid-colour cameras, rendering them and reading the result back as a PNG through BigGustave.
 * Each test gets a fresh temporary directory as Application.persistentDataPath, and the cameras it
 * makes are kept in made so that Dispose can remove them. PNG rows run top-down while the stub
 * stores them bottom-up, so y = 0 in an assertion is the top of the picture and the last row is
 * the bottom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BigGustave;
using DranoNex.ScreenshotCreator;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time and destroy every camera they make.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScreenshotTests : IDisposable
{
    static readonly Color Red = new Color(1, 0, 0), Green = new Color(0, 1, 0), Blue = new Color(0, 0, 1);

    readonly List<GameObject> made = new List<GameObject>();

    public ScreenshotTests()
    {
        // xUnit builds a new instance for each test, so each test writes into its own empty
        // directory, which the no-main-camera test relies on when it expects no files at all.
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
    }

    public void Dispose()
    {
        made.ForEach(UnityEngine.Object.Destroy);
    }

    Camera MakeCamera(float depth, Color color, Rect rect, string tag = "Untagged")
    {
        GameObject gameObject = new GameObject { tag = tag };
        made.Add(gameObject);
        Camera camera = gameObject.AddComponent<Camera>();
        camera.depth = depth;
        camera.backgroundColor = color;
        camera.rect = rect;
        return camera;
    }

    static Rect Full => new Rect(0, 0, 1, 1);
    static Rect LeftHalf => new Rect(0, 0, 0.5f, 1);

    /// <summary>
    /// Expected channels are truncated rather than rounded, which is exact only for 0 and 1, the
    /// only values the colours here use; alpha is not compared.
    /// </summary>
    static void AssertColor(Color expected, Pixel pixel)
    {
        Assert.Equal(((byte)(expected.r * 255), (byte)(expected.g * 255), (byte)(expected.b * 255)), (pixel.R, pixel.G, pixel.B));
    }

    [Fact]
    public void TakeScreenshotSavesScaledPngWithOverlayOverMainCamera()
    {
        MakeCamera(0, Red, Full, "MainCamera");
        MakeCamera(1, Green, new Rect(0, 0, 0.5f, 0.5f));
        ScreenshotManager manager = new GameObject().AddComponent<ScreenshotManager>();

        // Size 4 by 3 at scale 2 gives an 8 by 6 PNG; the green overlay covers the bottom-left
        // quarter, so bottom-left pixel (0, 5) is green while top-left (0, 0) and bottom-right (7,
        // 5) stay red.
        string path = manager.TakeScreenshot("shot.png", 4, 3, 2);

        Assert.Equal(Path.Combine(Application.persistentDataPath, "shot.png"), path);
        Png png = Png.Open(path);
        Assert.Equal((8, 6), (png.Width, png.Height));
        AssertColor(Green, png.GetPixel(0, 5));
        AssertColor(Red, png.GetPixel(0, 0));
        AssertColor(Red, png.GetPixel(7, 5));
    }

    [Fact]
    public void TakeScreenshotWithFilenameAloneTakesScreenSize()
    {
        MakeCamera(0, Red, Full, "MainCamera");
        // With no size passed, the output takes this 6 by 4 screen size.
        Screen.width = 6;
        Screen.height = 4;

        Png png = Png.Open(new GameObject().AddComponent<ScreenshotManager>().TakeScreenshot("screen.png"));

        Assert.Equal((6, 4), (png.Width, png.Height));
    }

    [Fact]
    public void TakeScreenshotWithoutMainCameraReturnsEmptyAndWritesNothing()
    {
        MakeCamera(0, Red, Full);

        Assert.Equal("", new GameObject().AddComponent<ScreenshotManager>().TakeScreenshot("none.png", 4, 4));
        Assert.Empty(Directory.GetFiles(Application.persistentDataPath));
    }

    [Fact]
    public void RenderCameraLayersSceneCamerasByRisingDepthWhateverTheOrderMade()
    {
        // Made out of depth order: drawn by rising depth, red (-1) is covered by full-frame blue
        // (1) and green (2) then covers the left half, so pixel 0 is green and pixel 3 blue;
        // drawing in creation order would leave red on the left.
        MakeCamera(2, Green, LeftHalf);
        MakeCamera(1, Blue, Full);
        MakeCamera(-1, Red, LeftHalf);

        Png png = Png.Open(ScreenshotUtility.RenderCamera(4, 2, 1, false, false).EncodeToPNG());

        AssertColor(Green, png.GetPixel(0, 0));
        AssertColor(Blue, png.GetPixel(3, 0));
    }

    [Fact]
    public void RenderCameraWithoutActiveCameraReturnsNull()
    {
        // FindObjectsOfType skips inactive GameObjects, so the scene has no camera to render.
        MakeCamera(0, Red, Full).gameObject.SetActive(false);

        Assert.Null(ScreenshotUtility.RenderCamera(4, 2, 1, false, false));
    }

    [Fact]
    public void RenderCameraSkipsMissingOverlaysAndRestoresEveryCamera()
    {
        Rect baseRect = new Rect(0.5f, 0, 0.5f, 1);
        Camera baseCamera = MakeCamera(0, Red, baseRect);
        Camera overlay = MakeCamera(1, Blue, new Rect(0, 0, 0.5f, 0.5f));
        Camera destroyed = MakeCamera(1, Green, Full);
        Camera inactive = MakeCamera(1, Green, Full);
        RenderTexture baseTexture = new RenderTexture(1, 1, 0, RenderTextureFormat.ARGB32);
        RenderTexture overlayTexture = new RenderTexture(1, 1, 0, RenderTextureFormat.ARGB32);
        baseCamera.targetTexture = baseTexture;
        overlay.targetTexture = overlayTexture;
        UnityEngine.Object.Destroy(destroyed.gameObject);
        inactive.gameObject.SetActive(false);

        // The list mixes a null entry, a destroyed camera and an inactive one with the real
        // overlay; no green in the output shows that all three were skipped.
        Texture2D texture = ScreenshotUtility.RenderCamera(baseCamera, new List<Camera> { null, destroyed, inactive, overlay }, 4, 2, 1, false, false);

        Png png = Png.Open(texture.EncodeToPNG());
        AssertColor(Blue, png.GetPixel(0, 1));
        // Red at the left edge, outside the base camera's right-half rect, expects the base camera
        // to fill the whole image during the render, while the asserts below expect its rect and
        // both target textures to be back as they were.
        AssertColor(Red, png.GetPixel(0, 0));
        Assert.Same(baseTexture, baseCamera.targetTexture);
        Assert.Same(overlayTexture, overlay.targetTexture);
        Assert.Equal(baseRect, baseCamera.rect);
        Assert.False(ScreenshotUtility.busyTakingScreenshot);
    }

    [Theory]
    [InlineData(true, 128)]
    [InlineData(false, 255)]
    public void RenderCameraKeepsAlphaOnlyWhenAllowed(bool allowAlphaChannel, byte alpha)
    {
        // Alpha 0.5 becomes 127.5, which Math.Round takes to the even 128; without an alpha
        // channel the stub encodes RGB24 and writes 255.
        Camera camera = MakeCamera(0, new Color(1, 0, 0, 0.5f), Full);

        Png png = Png.Open(ScreenshotUtility.RenderCamera(camera, null, 2, 2, 1, false, allowAlphaChannel).EncodeToPNG());

        Assert.Equal(allowAlphaChannel, png.HasAlphaChannel);
        Assert.Equal(alpha, png.GetPixel(0, 0).A);
    }

    [Fact]
    public void RenderCameraDestroysItsOldTexturesWhenTheSizeChanges()
    {
        Camera camera = MakeCamera(0, Red, Full);
        ScreenshotUtility.RenderCamera(camera, null, 2, 2, 1, false, false);
        // Reads the private static textures by reflection before a render at a new size, which
        // should leave both destroyed.
        object[] old = Array.ConvertAll(new[] { "renderTexture", "renderTextureBlitDestinationTexture" },
                                        name => typeof(ScreenshotUtility).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

        ScreenshotUtility.RenderCamera(camera, null, 3, 2, 1, false, false);

        // The cast makes the comparison use the engine's == operator, under which a destroyed
        // texture equals null; on object it would compare references only.
        Assert.All(old, texture => Assert.True((RenderTexture)texture == null));
    }
}
