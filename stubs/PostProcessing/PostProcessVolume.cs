// Stand-in for Unity's Post Processing (v2) package: a volume keeps its weight.
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        public float weight = 1;
    }
}
