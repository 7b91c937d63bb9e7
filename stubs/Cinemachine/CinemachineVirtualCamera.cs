// Stand-in for Unity's Cinemachine package: a virtual camera keeps its priority.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int m_Priority = 10;
    }
}
