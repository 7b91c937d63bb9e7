using UnityEngine;

namespace NestedFadeGroup
{
    /// <summary>
    /// A fade group: its total alpha is its own alpha times that of the nearest group above it,
    /// and a change reaches every group inside it.
    /// </summary>
    public abstract class NestedFadeGroupBase : MonoBehaviour
    {
        [SerializeField] private float alphaSelf = 1f;

        public float AlphaSelf
        {
            get { return alphaSelf; }
            set
            {
                alphaSelf = value;
                RefreshAlpha();
            }
        }

        public float AlphaTotal
        {
            get
            {
                for (var parent = transform.parent; parent != null; parent = parent.parent)
                {
                    var group = parent.GetComponent<NestedFadeGroupBase>();
                    if (group != null) return alphaSelf * group.AlphaTotal;
                }
                return alphaSelf;
            }
        }

        /// <summary>
        /// Hands each group, this one and every one inside it, its total alpha.
        /// </summary>
        public void RefreshAlpha()
        {
            Refresh(transform);
        }

        private static void Refresh(Transform target)
        {
            foreach (var group in target.GetComponents<NestedFadeGroupBase>())
            {
                group.GetMissingReferences();
                group.OnAlphaChanged(group.AlphaTotal);
            }

            foreach (Transform child in target)
                Refresh(child);
        }

        protected virtual void OnAlphaChanged(float alpha)
        {
        }

        protected virtual void GetMissingReferences()
        {
        }

        protected virtual void OnComponentAdded()
        {
        }

        // Unity calls Reset when the component is first added.
        protected virtual void Reset()
        {
            GetMissingReferences();
            OnComponentAdded();
        }

        protected virtual void LateUpdate()
        {
            GetMissingReferences();
        }
    }
}
