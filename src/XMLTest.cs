using UnityEngine;
using SevenZip;

public class XMLTest : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Unzip reads the file that Zip writes, so Zip must run first.
        SevenZipHelper.Zip("d:/a.txt", "d:/aa.txt", null);
        SevenZipHelper.Unzip("d:/aa.txt", "d:/aa2.txt", false);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
