using UnityEngine;
using System.Collections;

// Narrows the camera viewport horizontally so that screens wider than the target
// aspect ratio (0.57333) are clipped evenly on both sides. Narrower screens are left as they are.
[RequireComponent(typeof(Camera))]
public class CameraViewportSizer : MonoBehaviour
{
    [SerializeField]
    private Camera m_camera;

    void Start()
    {
        // Workaround because, for some reason, Screen.width is not yet calculated by Start()
        StartCoroutine(AdjustRoutine());
    }
    IEnumerator AdjustRoutine()
    {
        // Wait 1 frame for the screen size to settle
        yield return null;
        // Cause aspect ratio to recalculate
        m_camera.ResetAspect();
        // Wait 1 frame for size to be 100% updated
        yield return null;
        AdjustCameraViewportWidth();
    }
    void AdjustCameraViewportWidth()
    {
        if (null == m_camera)
        {
            LogIt.Error("CameraViewportSizer", "null camera");
            return;
        }
        float camAspect = m_camera.aspect;
        float unityRatio = (float)Screen.width / Screen.height;
        // Cap check, chop if account for little difference
        if (Mathf.Abs(camAspect - unityRatio) > 0.0001)
        {
            LogIt.Warn("CameraViewportSizer", "Camera aspect is not as expected! camera: " + camAspect + ", screen: " + unityRatio);
        }
        // The formula calculates a value greater than 1 if the camera aspect is narrower than our chosen ratio
        float viewportWidthScale = 0.57333333333333332f / camAspect;
        // If it is greater than 1, do not enlargen the view.
        // If it is smaller than 1, we need to chop off the horizontal sides of the camera viewport.
        viewportWidthScale = Mathf.Clamp(viewportWidthScale, 0, 1);
        // Keep the full height and center the clipped width.
        Rect cameraRect = m_camera.rect;
        cameraRect.width = viewportWidthScale;
        cameraRect.x = (1 - viewportWidthScale) / 2;
        m_camera.rect = cameraRect;
    }
}
