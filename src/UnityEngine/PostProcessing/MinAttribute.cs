using System;
using UnityEngine;

namespace UnityEngine.PostProcessing
{
    // For some settings that require range limtations that differ from the default [Range()] attribute
    public sealed class MinAttribute : PropertyAttribute
    {
        public readonly float min;

        public MinAttribute(float min)
        {
            // Only a lower bound is stored; there is no upper limit.
            this.min = min;
        }
    }
}
