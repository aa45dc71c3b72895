// Stand-in for the Lutify colour-grading asset: keeps the lookup texture, grades nothing.
using UnityEngine;

public class Lutify : MonoBehaviour
{
    public Texture2D LookupTexture;
}
