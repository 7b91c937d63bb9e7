using UnityEngine;

namespace UnityEngine.PostProcessing
{
    // Micro-attribute used with the get-set pattern to trigger an isDirty flag down the references hierarchy when a
    // property is changed in the inspector
    public sealed class GetSetAttribute : PropertyAttribute
    {
        public readonly string name;
        /// <summary>
        /// This is writable, unlike name, so it can be changed after construction.
        /// </summary>
        public bool dirty;

        public GetSetAttribute(string name)
        {
            this.name = name;
        }
    }
}
