/*
 * Cheap ground-plane geometry: vector length estimates that avoid square roots, and a
 * point-to-line gap measured along the X and Z axes.
 */
using UnityEngine;

/// <summary>
/// 计算几何工具
/// </summary>
public static class CMath
{
    public static float FarDisFormPointToLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
    {
        // Finds the line's X at the point's Z and the line's Z at the point's X, then returns the
        // smaller gap; for line (0,0,0)-(2,0,2) and point (1,0,0), x=0 and z=1, so the result is
        // 1.
        float x = (lineStart.x - lineEnd.x) * (point.z - lineEnd.z) / (lineStart.z - lineEnd.z) + lineEnd.x;

        float z = (lineStart.z - lineEnd.z) * (point.x - lineEnd.x) / (lineStart.x - lineEnd.x) + lineEnd.z;

        float dis1 = Mathf.Abs(point.x - x);
        float dis2 = Mathf.Abs(point.z - z);
        return Mathf.Min(dis1, dis2);

    }

    public static float FastMagnitude(this Vector2 vec)
    {
        return FastMagnitude(Mathf.Abs(vec.x), Mathf.Abs(vec.y));
    }

    public static float FastMagnitude(this Vector3 vec)
    {
        return FastMagnitude(Mathf.Abs(vec.x), Mathf.Abs(vec.y), Mathf.Abs(vec.z));
    }

    public static float FastMagnitudeInPlan(this Vector3 vec)
    {
        return FastMagnitude(Mathf.Abs(vec.x), Mathf.Abs(vec.z));
    }

    public static float FastMagnitude(float x, float y)
    {
        // Weights the larger component by one factor and the smaller by another instead of taking
        // a root; (3,4) gives 3.790+1.177≈4.968, against the exact 5.
        return Mathf.Max(x, y) * 0.947543f + Mathf.Min(x, y) * 0.392485f;
    }

    public static float FastMagnitude(float x, float y, float z)
    {
        return FastMagnitude(FastMagnitude(x, y), z);
    }


}
