// Stand-in for Cinemachine.CinemachineVirtualCamera (Cinemachine package, not rebuilt): the look-at target is kept; no camera is driven.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform LookAt { get; set; }
    }
}
