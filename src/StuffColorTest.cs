/*
 * While AutoApply is set, pushes the chosen color each frame to several places: the building
 * material's "_MaskColor", the item sprite tint, the tilemap's 5×5 corner tiles and every cloned
 * building. The tilemap is refreshed every frame. The GUI button clones the building one unit
 * along x and tracks the clone.
 */
using CreativeSpore.SuperTilemapEditor;
using System.Collections.Generic;
using UnityEngine;

public class StuffColorTest : MonoBehaviour
{
    [Tooltip("颜色")]
    public Color color;
    [Space]
    public SpriteRenderer building;
    public SpriteRenderer item;
    public Tilemap map;
    [Tooltip("是否自动颜色作用到图片")]
    public bool AutoApply = true;

    List<SpriteRenderer> lisSpr = new List<SpriteRenderer>();
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (AutoApply)
        {
            // Renderer.material gives each renderer its own material instance, so each clone in
            // lisSpr is colored separately.
            building.material.SetColor("_MaskColor", color);
            item.color = color;
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    map.SetTileColor(i,j, color);
                }
            }
            foreach (var item in lisSpr)
            {
                item.material.SetColor("_MaskColor", color);
            }
        }
        // These run every frame, even when AutoApply is off.
        map.Refresh();
        map.UpdateMesh();
    }

    private void OnGUI()
    {
        if (GUILayout.Button("New"))
        {
            var go =  Instantiate(building.gameObject);
            go.transform.Translate(1f, 0,0);
            lisSpr.Add(go.GetComponent<SpriteRenderer>());
        }
    }
}
