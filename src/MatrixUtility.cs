/*
 * Builds Unity 4x4 translation and single-axis rotation matrices and chains them onto an existing
 * matrix by pre-multiplying, so each chained step applies after the transforms already in m.
 */
using UnityEngine;

public static class MatrixUtility {

    /// <summary>
    /// Fills the last column, which moves a column vector with w = 1.
    /// </summary>
    public static Matrix4x4 Translation(Vector3 t)
    {
        Matrix4x4 matrix = Matrix4x4.identity;
        matrix.m03 = t.x;
        matrix.m13 = t.y;
        matrix.m23 = t.z;
        return matrix;
    }

    /// <summary>
    /// Angles are in radians, because Mathf.Sin and Mathf.Cos take radians; pi/2 turns the Y axis
    /// onto Z.
    /// </summary>
    public static Matrix4x4 RotationX(float angle)
    {
        float Sin = Mathf.Sin(angle);
        float Cos = Mathf.Cos(angle);

        Matrix4x4 matrix = Matrix4x4.identity;
        matrix.m11 = Cos;
        matrix.m12 = -Sin;

        matrix.m21 = Sin;
        matrix.m22 = Cos;

        return matrix;
    }

    public static Matrix4x4 RotationY(float angle)
    {
        float Sin = Mathf.Sin(angle);
        float Cos = Mathf.Cos(angle);

        Matrix4x4 matrix = Matrix4x4.identity;
        matrix.m00 = Cos;
        matrix.m02 = Sin;

        matrix.m20 = -Sin;
        matrix.m22 = Cos;

        return matrix;
    }

    public static Matrix4x4 RotationZ(float angle)
    {
        float Sin = Mathf.Sin(angle);
        float Cos = Mathf.Cos(angle);

        Matrix4x4 matrix = Matrix4x4.identity;
        matrix.m00 = Cos;
        matrix.m01 = -Sin;

        matrix.m10 = Sin;
        matrix.m11 = Cos;

        return matrix;
    }

    /// <summary>
    /// The new rotation is on the left, so m.Translated(t).RotatedY(a) translates first and then
    /// rotates the result.
    /// </summary>
    public static Matrix4x4 RotatedX(this Matrix4x4 m, float angle)
    {
        return RotationX(angle) * m;
    }

    public static Matrix4x4 RotatedY(this Matrix4x4 m, float angle)
    {
        return RotationY(angle) * m;
    }

    public static Matrix4x4 RotatedZ(this Matrix4x4 m, float angle)
    {
        return RotationZ(angle) * m;
    }

    public static Matrix4x4 Scaled(this Matrix4x4 m, Vector3 s)
    {
        return Matrix4x4.Scale(s) * m;
    }

    public static Matrix4x4 Scaled(this Matrix4x4 m, float s)
    {
        return Scaled(m, new Vector3(s,s,s));
    }

    public static Matrix4x4 Translated(this Matrix4x4 m, Vector3 t)
    {
        return Translation(t) * m;
    }
}
