/*
 * Converts a gesture's screen-space movement into viewport units through the EasyTouch camera,
 * returning zero when no camera is available.
 */
using UnityEngine;

public class GestureHandler {
    public static Vector3 GestureDeltaPosition(Gesture gesture)
    {
        Vector3 ret;
        Camera g_cam = EasyTouch.GetCamera();
        if (g_cam == null)
        {
            return Vector3.zero;
        }
        ret = g_cam.ScreenToViewportPoint(gesture.deltaPosition);
        // For a full-screen camera, a 100-pixel move on a 2000-pixel-wide screen becomes 0.05,
        // then 50.
        ret.x *= 1000;
        ret.y *= 1000;
        return ret;
    }

    public static Vector3 GestureDeltaVelocity(Gesture gesture)
    {
        Vector3 velocity = Vector3.zero;
        Camera g_cam = EasyTouch.GetCamera();
        if (g_cam == null)
        {
            return Vector3.zero;
        }
        Vector3 difference = g_cam.ScreenToViewportPoint(gesture.deltaPosition);
        velocity = difference / gesture.deltaTime;

        return velocity;
    }
}
