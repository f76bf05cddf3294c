// Stand-in for Cinemachine: a virtual camera with lens settings and its POV and noise components, holding values only.
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float FarClipPlane;
    }

    public struct AxisState
    {
        public float Value;
        public float m_MaxSpeed;
        public float m_AccelTime;
        public float m_DecelTime;
        public bool m_InvertInput;
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = new LensSettings { FarClipPlane = 5000f };

        // The component on this GameObject or its children.
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>();
    }

    public class CinemachinePOV : CinemachineComponentBase
    {
        public AxisState m_HorizontalAxis;
        public AxisState m_VerticalAxis;
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain;
    }
}
