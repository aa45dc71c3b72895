using UnityEngine;

/// <summary>
/// Base of the components of the legacy uGUI windows.
/// </summary>
public class UIComponent : MonoBehaviour
{
}
