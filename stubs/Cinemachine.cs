// Stand-in for Cinemachine: a virtual camera with lens settings and its POV and noise components. The POV turns with
// the mouse, and the brain on the main camera takes the live virtual camera's place and the POV's view.
using System.Collections.Generic;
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
        float speed;

        // Turns at m_MaxSpeed degrees a second for each unit of input. The speed eases toward that over m_AccelTime
        // while it rises and m_DecelTime while it falls, or follows at once when the time is 0.
        internal void Turn(float input, float deltaTime)
        {
            float target = (m_InvertInput ? -input : input) * m_MaxSpeed;
            float time = Mathf.Abs(target) > Mathf.Abs(speed) ? m_AccelTime : m_DecelTime;
            speed = time > 0f ? Mathf.Lerp(speed, target, deltaTime / time) : target;
            Value += speed * deltaTime;
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        // The enabled virtual cameras of active objects; the last one enabled is live.
        internal static readonly List<CinemachineVirtualCamera> active = new List<CinemachineVirtualCamera>();

        public LensSettings m_Lens = new LensSettings { FarClipPlane = 5000f };

        // The component on this GameObject or its children.
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>();

        void OnEnable() => active.Add(this);
        void OnDisable() => active.Remove(this);
    }

    public class CinemachinePOV : CinemachineComponentBase
    {
        public AxisState m_HorizontalAxis;
        public AxisState m_VerticalAxis;

        // While enabled, the axes turn with the mouse: yaw wraps around 360, pitch stays short of straight up or down.
        internal void UpdateAxes(float deltaTime)
        {
            if (!enabled) return;
            m_HorizontalAxis.Turn(Input.GetAxis("Mouse X"), deltaTime);
            m_VerticalAxis.Turn(Input.GetAxis("Mouse Y"), deltaTime);
            m_HorizontalAxis.Value = Mathf.Repeat(m_HorizontalAxis.Value, 360f);
            m_VerticalAxis.Value = Mathf.Clamp(m_VerticalAxis.Value, -80f, 80f);
        }
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain;
    }

    // On the main camera. After the scripts' LateUpdates each frame, the camera takes the live virtual camera's
    // place, looking along its POV's angles (pitch from the vertical axis, yaw from the horizontal one).
    public class CinemachineBrain : MonoBehaviour
    {
        static readonly List<CinemachineBrain> brains = new List<CinemachineBrain>();

        void OnEnable() => brains.Add(this);
        void OnDisable() => brains.Remove(this);

        internal static void UpdateAll()
        {
            if (brains.Count == 0 || CinemachineVirtualCamera.active.Count == 0) return;
            CinemachineVirtualCamera vcam = CinemachineVirtualCamera.active[^1];
            CinemachinePOV pov = vcam.GetCinemachineComponent<CinemachinePOV>();
            if (pov != null) pov.UpdateAxes(Time.deltaTime);
            foreach (CinemachineBrain brain in brains)
            {
                brain.transform.position = vcam.transform.position;
                brain.transform.rotation = pov != null ? Quaternion.Euler(pov.m_VerticalAxis.Value, pov.m_HorizontalAxis.Value, 0f) : vcam.transform.rotation;
            }
        }
    }
}
