/*
 * Saves a PNG render of the scene under the app's persistent data folder and returns the file
 * path, or an empty string when there is no main camera. Shorter overloads default to scale 1 and
 * then screen size. The texture is destroyed once encoded.
 */
using UnityEngine;
using System.IO;

namespace DranoNex.ScreenshotCreator
{
    public class ScreenshotManager : MonoBehaviour
    {
        public string TakeScreenshot(string filename, int width, int height, int scale)
        {
            if (Camera.main == null)
            {
                Debug.LogError(string.Format("No current camera to take screenshot: {0}", filename));
                return "";
            }

            // Output is width*scale by height*scale, e.g. 800x600 at scale 2 gives 1600x1200.
            Texture2D screenshot = ScreenshotUtility.RenderCamera(width, height, scale, true, false);
            screenshot.Apply();

            string path = Path.Combine(Application.persistentDataPath, filename);

            byte[] bytes = screenshot.EncodeToPNG();
            Destroy(screenshot);

            File.WriteAllBytes(path, bytes);

            return path;
        }

        public string TakeScreenshot(string filename, int width, int height)
        {
            return TakeScreenshot(filename, width, height, 1);
        }

        public string TakeScreenshot(string filename)
        {
            return TakeScreenshot(filename, Screen.width, Screen.height);
        }
    }
}
