/*
 * Places a mark horizontally relative to the camera's view while keeping its local y and z. It
 * repositions in Start, in edit mode too, and again whenever GAPStageArea switches arrangements or
 * reads the mark's position.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GAPStageMark : MonoBehaviour
{
    public float RelXOffset;
    public Camera Camera;
    public int SortOrder = 1;

    private void Start()
    {
        if(Camera == null)
        {
            Debug.LogError("Camera not setup.");
        }

        SetPositionRelativeToScreen();
    }

    public void SetPositionRelativeToScreen()
    {
        if(Camera == null)
            return;

        // The clip-space corner (1,1,1,1) goes through the inverse projection and its x is scaled
        // by RelXOffset; with x 8 and offset 0.5 the mark sits at 4.
        Matrix4x4 inv = Camera.projectionMatrix.inverse;
        Vector4 clipPos0 = inv * new Vector4(1, 1, 1, 1);
        Vector3 fudgePos0 = new Vector3(clipPos0.x * RelXOffset, 0, 0);

        // The Vector3 converts to a Vector4 with w zero, so only the parent's rotation and scale
        // apply, not its translation.
        Vector4 localPos = transform.parent.worldToLocalMatrix * fudgePos0;
        transform.localPosition = new Vector3(localPos.x, transform.localPosition.y, transform.localPosition.z);
    }

    public Vector3 GetMarkAsLocalPosition()
    {
        SetPositionRelativeToScreen();
        return transform.localPosition;
    }

    void Update()
    {

    }
}
