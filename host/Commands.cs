// The typed commands: UI clicks and values, mouse and keys, frames, and what there is to see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace Host
{
    public static class Commands
    {
        public static void Run(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string argument = words.Length > 1 ? words[1] : "";
            try
            {
                switch (words[0])
                {
                    case "click": Element<Button>(argument).Click(); break;
                    case "set": SetValue(argument); break;
                    case "hover": Pointer(argument, () => new PointerEnterEvent()); break;
                    case "leave": Pointer(argument, () => new PointerLeaveEvent()); break;
                    case "mouse":
                        float[] xy = argument.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                        Input.mousePosition = new Vector3(xy[0], xy[1], 0);
                        break;
                    case "press": Input.SetMouseButton(int.Parse(argument), true); break;
                    case "release": Input.SetMouseButton(int.Parse(argument), false); break;
                    case "scroll": Input.mouseScrollDelta = new Vector2(0, float.Parse(argument, CultureInfo.InvariantCulture)); break;
                    case "key":
                        Input.SetKey(Input.ToKeyCode(argument), true);
                        Engine.Frame();
                        Input.SetKey(Input.ToKeyCode(argument), false);
                        break;
                    case "hold": Input.SetKey(Input.ToKeyCode(argument), true); break;
                    case "free": Input.SetKey(Input.ToKeyCode(argument), false); break;
                    case "frames": Engine.Frames(int.Parse(argument) - 1); break;
                    case "scene": PrintScene(); return;
                    case "ui": PrintUI(); return;
                    case "state": PrintState(); return;
                    default: Console.WriteLine("Unknown command: " + words[0]); return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            Engine.Frame();
        }

        private static IEnumerable<UIDocument> Documents()
        {
            return Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects())
                .SelectMany(o => o.GetComponentsInChildren<UIDocument>()).Where(d => d.enabled && d.rootVisualElement != null);
        }

        /// <summary>
        /// The named element of an active UI document.
        /// </summary>
        public static T Element<T>(string name) where T : VisualElement
        {
            return Documents().Select(d => d.rootVisualElement.Q<T>(name)).FirstOrDefault(e => e != null)
                ?? throw new ArgumentException("No element named " + name + " on screen");
        }

        /// <summary>
        /// The pointer enters or leaves the element and, with it, the elements around it.
        /// </summary>
        private static void Pointer(string name, Func<EventBase> newEvent)
        {
            for (VisualElement e = Element<VisualElement>(name); e != null; e = e.parent)
            {
                e.SendEvent(newEvent());
            }
        }

        private static void SetValue(string argument)
        {
            string[] parts = argument.Split(' ', 2);
            VisualElement element = Element<VisualElement>(parts[0]);
            if (element is Toggle toggle)
            {
                toggle.value = bool.Parse(parts[1]);
            }
            else if (element is Slider slider)
            {
                slider.value = float.Parse(parts[1], CultureInfo.InvariantCulture);
            }
            else if (element is DropdownField dropdown)
            {
                dropdown.value = parts[1];
            }
            else
            {
                throw new ArgumentException(parts[0] + " takes no value");
            }
        }

        private static void PrintScene()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                Console.WriteLine("scene " + scene.name + (SceneManager.GetActiveScene().name == scene.name ? " (active)" : ""));
                foreach (GameObject root in scene.GetRootGameObjects())
                {
                    PrintObject(root.transform, "  ");
                }
            }
        }

        private static void PrintObject(Transform t, string indent)
        {
            GameObject o = t.gameObject;
            List<string> parts = new List<string> { o.name };
            if (o.tag != "Untagged") parts.Add("tag " + o.tag);
            if (o.layer != 0) parts.Add("layer " + o.layer);
            if (!o.activeSelf) parts.Add("inactive");
            parts.Add("at " + t.position + " rot " + t.eulerAngles);
            if (t.localScale != Vector3.one) parts.Add("scale " + t.localScale);
            Mesh mesh = o.GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh != null) parts.Add($"mesh {mesh.vertexCount} vertices {mesh.triangles.Length / 3} triangles size {mesh.bounds.size}");
            foreach (Collider c in o.GetComponents<Collider>())
            {
                parts.Add(c.GetType().Name + (c.enabled ? "" : " off") + (c.isTrigger ? " trigger" : "") + (c.enabled && !(c is MeshCollider m && m.sharedMesh == null) ? " size " + c.bounds.size : ""));
            }
            Renderer renderer = o.GetComponent<MeshRenderer>();
            if (renderer != null && renderer.sharedMaterial != null) parts.Add("material " + renderer.sharedMaterial.name + " " + renderer.sharedMaterial.color + (renderer.enabled ? "" : " hidden"));
            LineRenderer line = o.GetComponent<LineRenderer>();
            if (line != null) parts.Add("line" + (line.enabled ? "" : " hidden") + (line.loop ? " loop" : "") + " " + string.Join(" ", Enumerable.Range(0, line.positionCount).Select(p => line.GetPosition(p).ToString())));
            Light light = o.GetComponent<Light>();
            if (light != null) parts.Add($"light intensity {light.intensity} shadows {light.shadows}");
            Terrain terrain = o.GetComponent<Terrain>();
            if (terrain != null)
            {
                TerrainData d = terrain.terrainData;
                float[,] h = d.GetHeights(0, 0, d.heightmapResolution, d.heightmapResolution);
                float[,,] a = d.GetAlphamaps(0, 0, d.alphamapWidth, d.alphamapHeight);
                IEnumerable<float> heights = h.Cast<float>();
                parts.Add($"terrain size {d.size} heights {heights.Min() * d.size.y:F2}..{heights.Max() * d.size.y:F2} m sum {heights.Sum():F4} alphamap "
                    + string.Join(" ", Enumerable.Range(0, d.alphamapLayers).Select(l => d.terrainLayers[l].name + " " + Enumerable.Range(0, a.GetLength(0) * a.GetLength(1)).Sum(k => a[k / a.GetLength(1), k % a.GetLength(1), l]).ToString("F1"))));
            }
            Console.WriteLine(indent + string.Join(", ", parts));
            foreach (Transform child in t)
            {
                PrintObject(child, indent + "  ");
            }
        }

        private static void PrintUI()
        {
            foreach (UIDocument document in Documents())
            {
                Console.WriteLine("document " + document.name);
                PrintElement(document.rootVisualElement, "  ");
            }
        }

        private static void PrintElement(VisualElement e, string indent)
        {
            string text = e is TextElement t ? t.text : e is Toggle toggle ? toggle.value.ToString()
                : e is Slider slider ? slider.value.ToString(CultureInfo.InvariantCulture) : e is DropdownField dropdown ? dropdown.value : null;
            Console.WriteLine(indent + e.GetType().Name + (e.name != null ? " " + e.name : "") + (text != null ? ": " + text : "") + (e.visible ? "" : " (hidden)"));
            foreach (VisualElement child in e.Children())
            {
                PrintElement(child, indent + "  ");
            }
        }

        private static void PrintState()
        {
            foreach (KeyValuePair<string, object> pref in PlayerPrefs.All)
            {
                Console.WriteLine("pref " + pref.Key + " = " + Convert.ToString(pref.Value, CultureInfo.InvariantCulture));
            }
            Console.WriteLine("quality " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
            Console.WriteLine("locale " + LocalizationSettings.SelectedLocale);
            Console.WriteLine("fullscreen " + Screen.fullScreen);
            Console.WriteLine("ambient " + RenderSettings.ambientSkyColor);
            Console.WriteLine("quit requested " + Application.quitRequested);
        }
    }
}
