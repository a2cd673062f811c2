/*
 * Holds two float constants and two static members that other code in the rendering namespace can
 * reach: a string and a list of ObjectRect that starts empty.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Rendering
{
    internal static class Licensing
    {
        internal const float Tolerance = 0.1f;

        internal const float Epsilon = 0.010000001f;

        internal static readonly string licenseKey = "<license-key>";

        internal static readonly List<ObjectRect> objectRects = new List<ObjectRect>();
    }
}
