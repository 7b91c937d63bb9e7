/*
 * Lets a TextMeshPro object fade as part of a nested group. The text's alpha is treated as the
 * group's own alpha, while the alpha shown is the group's total. The component is looked up
 * lazily, and LateUpdate keeps the shown alpha in line every frame, in edit mode as well.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NestedFadeGroup
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(TextMeshPro))]
    [NestedFadeGroupBridge(typeof(TextMeshPro))]
    public class NestedFadeGroupTextMeshPro : NestedFadeGroupBase
    {
        private TextMeshPro textMesh;

        /// <summary>
        /// TextMeshPro color.
        /// </summary>
        /// <remarks>
        /// Modifications of this value as well as <see cref="Text"/> are enough to update color state.
        /// </remarks>
        public Color Color
        {
            get
            {
                GetMissingReferences();

                if (!textMesh)
                    return Color.black;

                return textMesh.color;
            }

            set
            {
                GetMissingReferences();

                // The incoming alpha becomes the group's own alpha, but the color written carries
                // AlphaTotal. The getter can therefore return a different alpha from the one that
                // was set.
                AlphaSelf = value.a;

                var color = value;
                color.a = AlphaTotal;

                if (textMesh)
                    textMesh.color = color;
            }
        }

        /// <summary>
        /// TextMesh text. 
        /// </summary>
        public string Text
        {
            get
            {
                GetMissingReferences();

                if (!textMesh)
                    return string.Empty;

                return textMesh.text;
            }
            
            set
            {
                GetMissingReferences();

                if (textMesh)
                    textMesh.text = value;
            }
        }
        
        protected override void GetMissingReferences()
        {
            if (!textMesh)
                textMesh = GetComponent<TextMeshPro>();
        }
        
        protected override void OnComponentAdded()
        {
            // Seeds the group's own alpha from the text's current alpha, so adding the component
            // starts from the opacity already set.
            if (textMesh)
                AlphaSelf = textMesh.color.a;
        }

        protected override void OnAlphaChanged(float alpha)
        {
            var color = textMesh.color;
            color.a = alpha;
            textMesh.color = color;
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            var alpha = AlphaTotal;
            var color = textMesh.color;
            
            // Writes only on a mismatch, which also undoes direct changes that other code makes to
            // the text's alpha.
            if (color.a != alpha)
            {
                color.a = alpha;
                textMesh.color = color;
            }
        }
    }
}
