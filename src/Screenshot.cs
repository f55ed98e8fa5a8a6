/*
 * When Print is pressed, renders each listed camera once and saves its image as a JPG in a
 * Screenshots folder under the working directory; each camera is switched on only during its own
 * capture.
 */
using UnityEngine;
using System;
using System.IO;

namespace VirtualGreenPlanner
{
    public class Screenshot : MonoBehaviour
    {
        [SerializeField]
        float screenshotInterval = 300f;
        [SerializeField]
        Camera[] screenshotCameras;
        int i;

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Print))
            {
                TakeScreenshot();
            }
           
        }

        void TakeScreenshot()
        {
            if (!Directory.Exists("Screenshots"))
            {
                Directory.CreateDirectory("Screenshots");
            }

            // The index restarts at zero for every press, so two cameras give Screenshot0 and
            // Screenshot1, and separate presses differ only by their timestamp.
            i = 0;

            foreach(Camera camera in screenshotCameras)
            {
                camera.gameObject.SetActive(true);
                int w = 1920, h = 1080;
                Texture2D texture = new Texture2D(w, h, TextureFormat.RGB24, false);
                camera.Render();
                // ReadPixels copies from the active render texture, so making the camera's target
                // active is what points the read at this camera's image.
                RenderTexture.active = camera.targetTexture;
                texture.ReadPixels(new Rect(0, 0, w, h), 0, 0);

                byte[] dataToSave = texture.EncodeToJPG();
                Destroy(texture);

                File.WriteAllBytes("Screenshots/Screenshot" + i.ToString() + " " + DateTime.Now.ToString("HH.mm.ss ddMyyyy") + ".jpg", dataToSave);
                i++;

                camera.gameObject.SetActive(false);
            }
        }
    }
}
