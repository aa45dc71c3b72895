/*
 * Each frame, renders this object's camera with the given replacement shader, using tag "111".
 */
using UnityEngine;

public class PaintShader : MonoBehaviour
{
    public Shader shader;
    public Camera camera;
    private void Start()
    {
        camera = GetComponent<Camera>();
    }
    private void Update()
    {
        camera.RenderWithShader(shader, "111");
    }
}
