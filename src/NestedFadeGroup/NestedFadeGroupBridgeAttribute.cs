/*
 * Marks a fade-group class with the component types it drives. With no arguments, TargetTypes is
 * an empty array.
 */
using System;

namespace NestedFadeGroup
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NestedFadeGroupBridgeAttribute : System.Attribute
    {
        public Type[] TargetTypes { get; private set; }
        
        
        public NestedFadeGroupBridgeAttribute(params Type[] targetTypes)
        {
            TargetTypes = targetTypes;
        }
    }
}
