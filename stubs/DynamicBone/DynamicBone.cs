// Stand-in for the DynamicBone asset: the component and its root, no bone physics.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    public Transform m_Root;
}
