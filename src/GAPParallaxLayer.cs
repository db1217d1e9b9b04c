/*
 * Moves its object every frame, in edit mode too, to the parallax system's camera offset scaled by
 * Speed, on the enabled axes only.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GAPParallaxLayer : MonoBehaviour
{
    public float Speed;
    public bool xAxis = true;
    public bool yAxis = false;
    public GAPParallaxSystem GAPParallaxSource;

    void Start()
    {
        if (GAPParallaxSource == null)
        {
            Debug.LogError("GAPParallaxSource not setup.");
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (GAPParallaxSource == null)
            return;

        var offset = GAPParallaxSource.LastOffset;
        var x = xAxis ? offset.x * Speed : 0;
        var y = yAxis ? offset.y * Speed : 0;
        // With an offset of (10, 4), a Speed of 0.5 and only x enabled, the local position becomes
        // (5, 0, 0); z is always 0.
        transform.localPosition = new Vector3(x, y, 0);
    }
}
