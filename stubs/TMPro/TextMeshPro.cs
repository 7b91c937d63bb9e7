// Stand-in for Unity's TextMeshPro package: a text keeps its colour and text.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public string text { get; set; }
    }
}
