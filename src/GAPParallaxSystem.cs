/*
 * Records every frame, in edit mode too, the camera's position relative to this object.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GAPParallaxSystem : MonoBehaviour
{
    public Vector3 LastOffset;

    private Camera _cam;
    public Fungus.View LeftLimit;
    public Fungus.View RightLimit;

    void Update()
    {
        if (_cam == null)
        {
            // Caches the first Camera found and searches again only while none has been found.
            _cam = FindObjectOfType<Camera>();
        }

        if (_cam == null)
        {
            return;
        }

        LastOffset = _cam.transform.position - this.transform.position;
    }
}
