using FairyGUI;
using UnityEngine;

/// <summary>
/// Start is empty, so attaching this component has no effect.
/// </summary>
public class uiTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }


}
