using UnityEngine;

namespace UnityEngine.PostProcessing
{
    // Used on Vector4 fields to display a trackball widget in the inspector
    public sealed class TrackballAttribute : PropertyAttribute
    {
        /// <summary>
        /// Held only as a name string, and nothing here checks that such a method exists.
        /// </summary>
        public readonly string method;

        public TrackballAttribute(string method)
        {
            this.method = method;
        }
    }

    // Used on Vector4 fields to group them together in a single row
    public sealed class TrackballGroupAttribute : PropertyAttribute
    {
    }
}
