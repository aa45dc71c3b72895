using Newtonsoft.Json;
using UnityEngine;

public class SaveTest : MonoBehaviour
{
    TestData sm = new TestData();

    // Start is called before the first frame update
    void Start()
    {
        // The fields serialize in declaration order: {"b":null,"a":1.0,"c":0.0}.
        var s = JsonConvert.SerializeObject(sm);
        Debug.Log(s);
        var m = JsonConvert.DeserializeObject(s) as TestData;
        Debug.Log(sm.a);
        Debug.Log(sm.b);
        Debug.Log(sm.c);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

public class TestData
{
    public float? b;
    public float? a = 1;
    public float? c = 0;
}
