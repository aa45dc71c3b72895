using UnityEngine;

[ExecuteInEditMode]
public class TestLine : MonoBehaviour
{
    public GameObject start;
    public GameObject target;
    public GameObject next;
    public LineRenderer lr;

    private Bezier bz = new Bezier();
    // Start is called before the first frame update
    void Start()
    {
        Debug.Log(SystemInfo.maxTextureSize);

        // A 16384-square texture, to compare with the maximum logged above.
        Texture2D tex = new Texture2D(1024 * 16,1024*16);
        DestroyImmediate(tex);


    }

    // Update is called once per frame
    void Update()
    {
    }
}
