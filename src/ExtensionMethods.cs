/*
 * Adds a Transform extension that collects every descendant named exactly as given, the root
 * included, skipping inactive objects.
 */
using System.Linq;
using UnityEngine;

namespace VirtualGreenPlanner
{
    public static class ExtensionMethods
    {
        public static Transform[] FindChildren(this Transform transform, string name)
        {
            return transform.GetComponentsInChildren<Transform>().Where(t => t.name == name).ToArray();
        }
    }
}
