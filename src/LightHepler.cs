/*
 * Drives this 2D light sprite's colour each frame. It first applies an optional cosine flash
 * between two colours, then, while the game runs, sets the colour from the sunlight at the light's
 * grid cell. That colour is mirrored onto an optional global sprite, which is hidden when the
 * linked thing is in a room.
 */
using Light2D;
using UnityEngine;
using ObnoVo;

public class LightHepler : LightSprite
{
    public float Flash;
    float flashvalue;
    public Thing thing;
    public Color Color1 = Color.white;
    public Color Color2 = Color.white;
    public SpriteRenderer Globle;

    void Update()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (Flash > 0)
        {
            // Cos swings between -1 and 1 and Lerp clamps t, so for half of each period the colour
            // sits on Color1.
            Color = Color.Lerp(Color1, Color2, Mathf.Cos(Time.realtimeSinceStartup * Flash));
        }

        if (World.Instance != null && MainManager.Instance != null && MainManager.Instance.Runing)
        {
            float Sunlight = World.Instance.map.GetSunLight(World.Instance.Position2GridKey(transform.position));
            Color = Color1;
            // Alpha falls as sunlight rises. Sunlight 0 gives alpha 1, sunlight 22.5 gives 0.5,
            // and sunlight of 45 or more gives 0.
            Color.a = Mathf.Lerp(1, 0, Sunlight / 45);
            if (Globle != null)
            {
                {
                    if (thing != null && thing.AtRoom != null)
                    {
                        Globle.enabled = false;
                    }
                    else
                    {
                        Globle.enabled = true;
                        Globle.color = Color;
                    }
                }
            }
        }
    }

    private void OnDisable()
    {
        Color.a = 0;
        if (Globle != null)
        {
            Globle.enabled = false;
        }
    }
}
