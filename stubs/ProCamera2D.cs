// Stand-in for the camera transitions extension, which can't be had here: a transition is only
// said through Debug.Log.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2DTransitionsFX : MonoBehaviour
    {
        public static ProCamera2DTransitionsFX Instance { get; private set; }

        void Awake()
        {
            Instance = this;
        }

        public void TransitionExit() => Debug.Log("Camera: exit transition");

        public void TransitionEnter() => Debug.Log("Camera: enter transition");
    }
}
