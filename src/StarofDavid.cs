/*
 * Builds a flat filled polygon mesh from a list of values, with one spoke per value, evenly
 * spaced, and each spoke's length equal to its value divided by fullStrength. NewView creates the
 * GameObject with a MeshFilter, a MeshRenderer using the shared material and this component, and
 * stores the colour and full strength. UpdateData then rebuilds the vertices, colours and triangle
 * indices on every call.
 */
using System.Collections.Generic;
using UnityEngine;

public class StarofDavid : MonoBehaviour
{
    private Mesh mesh;

    /// <summary>
    /// One material for all instances; the tint comes from the mesh's vertex colours.
    /// </summary>
    private static Material mat = new Material(Shader.Find("Sprites/Default"));

    private Color color;
    private float fullStrength = 1;

    
    public void UpdateData(float[] vs, List<Color> colors = null)
    {
        if (mesh == null)
        {
            mesh = new Mesh();
            this.gameObject.GetComponent<MeshFilter>().mesh = mesh;
            
        }

        Vector3 cur = new Vector3(0, 1, 0);
        int count = vs.Length;
        List<Vector3> basedir = new List<Vector3>(count);
        // Example: 6 values give 60° steps, so the spokes sit at -30, 30, 90 and so on degrees,
        // each one the up vector (0,1,0) rotated clockwise.
        float angle = 360f / count;
        for (int i = 0;i< vs.Length;i++)
        {
            var curangle = i*angle-30;
            float theta = Mathf.Deg2Rad * curangle;
            float sinTheta = Mathf.Sin(theta);
            float cosTheta = Mathf.Cos(theta);

            basedir.Add(new Vector3(
                        cur.x * cosTheta + cur.y * sinTheta,
                        -cur.x * sinTheta + cur.y * cosTheta,
                        0));//从顶上开始顺时针
        }

        // Vertex 0 is the centre; vertex i (1..count) is the tip of spoke i-1.
        int vc = count + 1;
        List<Vector3> vers = new List<Vector3>(vc);
        vers.Add(Vector3.zero);
        for (int i = 1; i < vc;i++)
        {
            var qd = i - 1;
            vers.Add(basedir[qd] * (vs[qd]/ fullStrength*1f));
        }
        mesh.SetVertices(vers);

        // Without caller colours every vertex, the centre included, gets the stored colour;
        // colours passed in must match the count+1 vertices.
        if (colors == null)
        {
            colors = new List<Color>();
            colors.Add(color);
            for (int i = 0; i < count; i++)
            {
                colors.Add(color);
            }
        }
        mesh.SetColors(colors);

        int[] triangles = new int[3 * count];
        for (var i = 0;i<count;i++)
        {
            int index = 3 * i ;
            triangles[index] = 0;

            triangles[index + 1] = i + 1;

            // Each triangle fans from the centre to tips i+1 and i+2, with the last one wrapping
            // back to tip 1; with 6 values, i=5 gives (0,6,1).
            triangles[index + 2] = i + 2 <= count ?i + 2: i + 2 - count;
        }
        mesh.SetIndices(triangles, MeshTopology.Triangles, 0);

    }

    public static StarofDavid NewView(Color c,float f=1)
    {
        GameObject go = new GameObject("_StarofDavid");
        var mf = go.AddComponent<MeshFilter>();
        var mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        StarofDavid sod = go.AddComponent<StarofDavid>();
        sod.color = c;
        sod.fullStrength = f;
        return sod;
    }
}
