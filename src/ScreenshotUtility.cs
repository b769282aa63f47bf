using UnityEngine;
using DranoNex.ScreenshotCreator;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DranoNex.ScreenshotCreator
{
    /// <summary>
    /// Keeps one render texture and its blit copy in static fields and reuses them across calls
    /// while the size and anti-aliasing stay the same.
    /// </summary>
    public static class ScreenshotUtility
    {
        public static bool busyTakingScreenshot{ get{ return _busyTakingScreenshot; }}
                
        private static RenderTexture renderTexture = null;
        private static RenderTexture renderTextureBlitDestinationTexture = null;
        private static bool _busyTakingScreenshot = false;
        private static int renderTextureAntiAliasing = -1;
        
        /// <summary>
        /// The lowest-depth camera becomes the base render and the rest are drawn over it in rising
        /// depth order. Returns null when the scene has no camera.
        /// </summary>
        public static Texture2D RenderCamera(int width, int height, int scale, bool useAntiAliasing, bool allowAlphaChannel)
        {
            List<Camera> cameras = new List<Camera>();

            foreach (var o in GameObject.FindObjectsOfType(typeof(Camera)))
            {
                cameras.Add(o as Camera);
            }

            // if there are no cameras, stop right here
            if (cameras.Count < 1)
            {
                return null;
            }

            // sort the cameras by it's rendering order
            cameras = cameras.OrderBy(o => o.depth)
                             .ToList();

            // get the main camera
            Camera mainCamera = cameras[0];

            // remove the main camera from the list
            cameras.RemoveAt(0);

            // render the main camera and any overlay cameras
            return RenderCamera(mainCamera, cameras, width, height, scale, useAntiAliasing, allowAlphaChannel);
        }

        /// <summary>
        /// Renders the camera.
        /// </summary>
        /// <param name="camera">Camera.</param>
        /// <param name="secondaryCameras">Camera render orders that are in addition to this one</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="scale">Scale.</param>
        /// <param name="useAntiAliasing">If set to <c>true</c> use the quality settings' anti-aliasing.</param>
        /// <param name="allowAlphaChannel">If set to <c>true</c> allow alpha channel.</param>
        public static Texture2D RenderCamera(Camera camera, List<Camera> secondaryCameras, int width, int height, int scale, bool useAntiAliasing, bool allowAlphaChannel)
        {
            // This flag is cleared only at the end of the method, so it stays set if anything in
            // between throws.
            _busyTakingScreenshot = true;

            // A full-viewport rect, so the base camera fills the whole texture even if it normally
            // draws to part of the screen.
            Rect fullViewportRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

            // Width 800 at scale 2 gives a 1600-pixel-wide texture.
            int texWidth = width * scale;
            int texHeight = height * scale;

            // The result is -1 with anti-aliasing off, the quality setting's sample count when
            // that is above zero, and otherwise 1.
            int renderTextureMSAA = useAntiAliasing ? QualitySettings.antiAliasing > 0 ? QualitySettings.antiAliasing : 1 : -1;

            // create a temporary render texture if needed
            if (renderTexture == null || renderTexture.width != texWidth || renderTexture.height != texHeight || renderTextureAntiAliasing != renderTextureMSAA)
            {
                // free the previous textures before replacing them
                if (renderTexture != null)
                {
                    Object.Destroy(renderTexture);
                    Object.Destroy(renderTextureBlitDestinationTexture);
                }

                // allocate the render texture and the texture
                renderTexture = new RenderTexture(texWidth, texHeight, 32, RenderTextureFormat.ARGB32);
                renderTextureBlitDestinationTexture = new RenderTexture(texWidth, texHeight, 32, RenderTextureFormat.ARGB32);
            }

            // Anti-aliasing can only be applied before the texture is created, so it is set just
            // before Create. Reflection is used, and the value is skipped if the property is not
            // found.
            if (!renderTexture.IsCreated())
            {
                if (useAntiAliasing)
                {
                    PropertyInfo prop = renderTexture.GetType().GetProperty("antiAliasing");

                    if (prop != null)
                    {
                        prop.SetValue(renderTexture, renderTextureMSAA, null);
                    }
                }

                renderTexture.Create();
                renderTextureAntiAliasing = renderTextureMSAA;
            }

            // create a new texture to store the camera's image in
            Texture2D screenShot = new Texture2D(renderTexture.width, renderTexture.height, allowAlphaChannel ? TextureFormat.ARGB32 : TextureFormat.RGB24, false);
            

            // add the target texture so it renders to my own, designated render texture
            RenderTexture oldRenderTexture = camera.targetTexture;
            // Overlay cameras render into the same texture without clearing it, which layers them
            // over the base image.
            camera.targetTexture = renderTexture;

            Rect oldCameraRect = camera.rect;
            // The base camera's viewport is forced to full size here, and the old rect is put back
            // once reading is done.
            camera.rect = fullViewportRect;
            
            // render the game camera
            camera.RenderDontRestore();

            // set the main render texture
            RenderTexture.active = renderTexture;

            // if there are secondary, overlay cameras, render them to the same texture
            if (secondaryCameras != null)
            {
                // Inactive and destroyed overlay cameras are skipped, and each one gets its own
                // target texture back after rendering.
                foreach (Camera secondaryCamera in secondaryCameras)
                {
                    // skip any that are empty or disabled
                    if (secondaryCamera == null || !secondaryCamera.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    
                    // assign the camera the same screen shot texture

                    // store the old texture
                    RenderTexture oldSecondaryRenderTexture = secondaryCamera.targetTexture;
                    
                    // assign our texture
                    secondaryCamera.targetTexture = renderTexture;
                    
                    // render the camera and dont restore the targetTexture so we save a ton of GPU time
                    secondaryCamera.RenderDontRestore();

                    // reset the secondary camera's target
                    secondaryCamera.targetTexture = oldSecondaryRenderTexture;
                }
            }

            // copy the render into the final destination texture
            Graphics.Blit(renderTexture, renderTextureBlitDestinationTexture);

            // read the final pixels from the user render texture
            screenShot.ReadPixels(new Rect(0, 0, screenShot.width, screenShot.height), 0, 0, false);
            // ReadPixels reads from the active render texture, so it must stay set until the read
            // is complete.
            RenderTexture.active = null;

            // revert back to the original texture
            camera.targetTexture = oldRenderTexture;

            camera.rect = oldCameraRect;

            _busyTakingScreenshot = false;

            return screenShot;
        }
    }
}
