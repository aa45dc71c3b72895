// Stand-in for the Light2D asset's light sprite: keeps its colour, lights nothing.
using UnityEngine;

namespace Light2D
{
    public class CustomSprite : MonoBehaviour
    {
        public Color Color = Color.white;
    }

    public class LightSprite : CustomSprite
    {
    }
}
