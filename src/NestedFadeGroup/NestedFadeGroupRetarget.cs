/*
 * Passes this group's alpha to another fade group as that group's own alpha, so one fade chain can
 * drive an object elsewhere in the hierarchy.
 */
using UnityEngine;

namespace NestedFadeGroup
{
    [ExecuteInEditMode]
    public class NestedFadeGroupRetarget : NestedFadeGroupBase
    {
        [SerializeField] private NestedFadeGroupBase target;

        public NestedFadeGroupBase Target
        {
            get { return target; }
            set
            {
                // RefreshAlpha runs after the field is stored, so whatever it triggers already
                // sees the new target.
                target = value;
                RefreshAlpha();
            }
        }

        protected override void OnAlphaChanged(float alpha)
        {
            if (!target) return;
            target.AlphaSelf = alpha;
        }
    }
}
