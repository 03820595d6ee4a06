// Stand-in for the standard image effects, which can't be had here: there is no renderer, so they
// only hold whether they are on and their settings.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Vortex : MonoBehaviour
    {
    }

    public class Grayscale : MonoBehaviour
    {
        public Texture textureRamp;
        public float rampOffset;
    }

    public class EdgeDetection : MonoBehaviour
    {
    }
}
