// Stand-in for XNA 3.1 Matrix: 4x4 row-major, row vectors (v * M), right-handed; computed for real,
// with System.Numerics.Matrix4x4 (same conventions) doing the harder work.
using System;
using System.Xml.Serialization;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14,
                      float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34,
                      float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity => new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        [XmlIgnore] public Vector3 Right { get => new Vector3(M11, M12, M13); set { M11 = value.X; M12 = value.Y; M13 = value.Z; } }
        [XmlIgnore] public Vector3 Left { get => -Right; set => Right = -value; }
        [XmlIgnore] public Vector3 Up { get => new Vector3(M21, M22, M23); set { M21 = value.X; M22 = value.Y; M23 = value.Z; } }
        [XmlIgnore] public Vector3 Down { get => -Up; set => Up = -value; }
        [XmlIgnore] public Vector3 Backward { get => new Vector3(M31, M32, M33); set { M31 = value.X; M32 = value.Y; M33 = value.Z; } }
        [XmlIgnore] public Vector3 Forward { get => -Backward; set => Backward = -value; }
        [XmlIgnore] public Vector3 Translation { get => new Vector3(M41, M42, M43); set { M41 = value.X; M42 = value.Y; M43 = value.Z; } }

        internal N.Matrix4x4 ToNumerics() => new N.Matrix4x4(
            M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);

        internal static Matrix FromNumerics(N.Matrix4x4 m) => new Matrix(
            m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
            m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);

        public static Matrix CreateTranslation(float x, float y, float z) =>
            new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1);
        public static Matrix CreateTranslation(Vector3 position) => CreateTranslation(position.X, position.Y, position.Z);
        public static void CreateTranslation(ref Vector3 position, out Matrix result) { result = CreateTranslation(position); }

        public static Matrix CreateScale(float x, float y, float z) =>
            new Matrix(x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1);
        public static Matrix CreateScale(Vector3 scales) => CreateScale(scales.X, scales.Y, scales.Z);
        public static Matrix CreateScale(float scale) => CreateScale(scale, scale, scale);

        public static Matrix CreateRotationX(float radians)
        {
            float c = MathF.Cos(radians), s = MathF.Sin(radians);
            return new Matrix(1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationY(float radians)
        {
            float c = MathF.Cos(radians), s = MathF.Sin(radians);
            return new Matrix(c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float c = MathF.Cos(radians), s = MathF.Sin(radians);
            return new Matrix(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle) =>
            FromNumerics(N.Matrix4x4.CreateFromAxisAngle(new N.Vector3(axis.X, axis.Y, axis.Z), angle));

        public static Matrix CreateFromQuaternion(Quaternion q) => FromNumerics(N.Matrix4x4.CreateFromQuaternion(q.ToNumerics()));
        public static void CreateFromQuaternion(ref Quaternion q, out Matrix result) { result = CreateFromQuaternion(q); }

        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll) =>
            CreateFromQuaternion(Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = Vector3.Normalize(cameraPosition - cameraTarget);
            Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(
                x.X, y.X, z.X, 0,
                x.Y, y.Y, z.Y, 0,
                x.Z, y.Z, z.Z, 0,
                -Vector3.Dot(x, cameraPosition), -Vector3.Dot(y, cameraPosition), -Vector3.Dot(z, cameraPosition), 1);
        }

        public static Matrix CreateWorld(Vector3 position, Vector3 forward, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(-forward);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, position.X, position.Y, position.Z, 1);
        }

        public static Matrix CreateBillboard(Vector3 objectPosition, Vector3 cameraPosition, Vector3 cameraUpVector, Vector3? cameraForwardVector)
        {
            Vector3 z = objectPosition - cameraPosition;
            float lenSq = z.LengthSquared();
            z = lenSq < 1e-4f ? (cameraForwardVector.HasValue ? -cameraForwardVector.Value : Vector3.Forward) : z / MathF.Sqrt(lenSq);
            Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0,
                objectPosition.X, objectPosition.Y, objectPosition.Z, 1);
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            if (fieldOfView <= 0f || fieldOfView >= MathF.PI) throw new ArgumentOutOfRangeException(nameof(fieldOfView));
            if (nearPlaneDistance <= 0f) throw new ArgumentOutOfRangeException(nameof(nearPlaneDistance));
            if (farPlaneDistance <= 0f) throw new ArgumentOutOfRangeException(nameof(farPlaneDistance));
            if (nearPlaneDistance >= farPlaneDistance) throw new ArgumentOutOfRangeException(nameof(nearPlaneDistance));
            float yScale = 1f / MathF.Tan(fieldOfView * 0.5f);
            float xScale = yScale / aspectRatio;
            float range = nearPlaneDistance - farPlaneDistance;
            return new Matrix(
                xScale, 0, 0, 0,
                0, yScale, 0, 0,
                0, 0, farPlaneDistance / range, -1,
                0, 0, nearPlaneDistance * farPlaneDistance / range, 0);
        }

        /// <summary>
        /// Unlike XNA's CreatePerspective, which throws ArgumentOutOfRangeException when
        /// nearPlaneDistance or farPlaneDistance is zero or less, or when nearPlaneDistance is not
        /// below farPlaneDistance, this stub checks neither distance. Such input gives back a
        /// matrix instead of an exception: equal distances make range 0, so both depth terms become
        /// infinite or NaN.
        /// </summary>
        public static Matrix CreatePerspective(float width, float height, float nearPlaneDistance, float farPlaneDistance)
        {
            float range = nearPlaneDistance - farPlaneDistance;
            return new Matrix(
                2f * nearPlaneDistance / width, 0, 0, 0,
                0, 2f * nearPlaneDistance / height, 0, 0,
                0, 0, farPlaneDistance / range, -1,
                0, 0, nearPlaneDistance * farPlaneDistance / range, 0);
        }

        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
        {
            float range = zNearPlane - zFarPlane;
            return new Matrix(
                2f / width, 0, 0, 0,
                0, 2f / height, 0, 0,
                0, 0, 1f / range, 0,
                0, 0, zNearPlane / range, 1);
        }

        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            float range = zNearPlane - zFarPlane;
            return new Matrix(
                2f / (right - left), 0, 0, 0,
                0, 2f / (top - bottom), 0, 0,
                0, 0, 1f / range, 0,
                (left + right) / (left - right), (top + bottom) / (bottom - top), zNearPlane / range, 1);
        }

        /// <summary>Inverse; a singular matrix gives NaNs, as XNA's does.</summary>
        public static Matrix Invert(Matrix matrix)
        {
            N.Matrix4x4.Invert(matrix.ToNumerics(), out N.Matrix4x4 result);
            return FromNumerics(result);
        }
        public static void Invert(ref Matrix matrix, out Matrix result) { result = Invert(matrix); }

        public static Matrix Transpose(Matrix m) => new Matrix(
            m.M11, m.M21, m.M31, m.M41, m.M12, m.M22, m.M32, m.M42,
            m.M13, m.M23, m.M33, m.M43, m.M14, m.M24, m.M34, m.M44);
        public static void Transpose(ref Matrix m, out Matrix result) { result = Transpose(m); }

        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            bool ok = N.Matrix4x4.Decompose(ToNumerics(), out N.Vector3 s, out N.Quaternion r, out N.Vector3 t);
            scale = new Vector3(s.X, s.Y, s.Z);
            rotation = new Quaternion(r.X, r.Y, r.Z, r.W);
            translation = new Vector3(t.X, t.Y, t.Z);
            return ok;
        }

        public float Determinant() => ToNumerics().GetDeterminant();

        public static Matrix Lerp(Matrix a, Matrix b, float amount) => a + (b - a) * amount;

        public static Matrix Multiply(Matrix a, Matrix b) => a * b;
        public static void Multiply(ref Matrix a, ref Matrix b, out Matrix result) { result = a * b; }
        public static Matrix Multiply(Matrix a, float s) => a * s;
        public static Matrix Add(Matrix a, Matrix b) => a + b;
        public static Matrix Subtract(Matrix a, Matrix b) => a - b;
        public static Matrix Negate(Matrix m) => -m;

        /// <summary>a then b: v * (a * b) == (v * a) * b.</summary>
        public static Matrix operator *(Matrix a, Matrix b) => new Matrix(
            a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41,
            a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
            a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43,
            a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
            a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41,
            a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
            a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43,
            a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
            a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41,
            a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
            a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43,
            a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
            a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41,
            a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
            a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43,
            a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44);

        public static Matrix operator *(Matrix m, float s) => new Matrix(
            m.M11 * s, m.M12 * s, m.M13 * s, m.M14 * s, m.M21 * s, m.M22 * s, m.M23 * s, m.M24 * s,
            m.M31 * s, m.M32 * s, m.M33 * s, m.M34 * s, m.M41 * s, m.M42 * s, m.M43 * s, m.M44 * s);
        public static Matrix operator *(float s, Matrix m) => m * s;
        public static Matrix operator /(Matrix m, float d) => m * (1f / d);

        public static Matrix operator +(Matrix a, Matrix b) => new Matrix(
            a.M11 + b.M11, a.M12 + b.M12, a.M13 + b.M13, a.M14 + b.M14,
            a.M21 + b.M21, a.M22 + b.M22, a.M23 + b.M23, a.M24 + b.M24,
            a.M31 + b.M31, a.M32 + b.M32, a.M33 + b.M33, a.M34 + b.M34,
            a.M41 + b.M41, a.M42 + b.M42, a.M43 + b.M43, a.M44 + b.M44);
        public static Matrix operator -(Matrix a, Matrix b) => a + (-b);
        public static Matrix operator -(Matrix m) => m * -1f;

        public static bool operator ==(Matrix a, Matrix b) =>
            a.M11 == b.M11 && a.M12 == b.M12 && a.M13 == b.M13 && a.M14 == b.M14 &&
            a.M21 == b.M21 && a.M22 == b.M22 && a.M23 == b.M23 && a.M24 == b.M24 &&
            a.M31 == b.M31 && a.M32 == b.M32 && a.M33 == b.M33 && a.M34 == b.M34 &&
            a.M41 == b.M41 && a.M42 == b.M42 && a.M43 == b.M43 && a.M44 == b.M44;
        public static bool operator !=(Matrix a, Matrix b) => !(a == b);

        public bool Equals(Matrix other) => this == other;
        public override bool Equals(object obj) => obj is Matrix m && this == m;
        public override int GetHashCode() => ToNumerics().GetHashCode();
        public override string ToString() =>
            "{ {M11:" + M11 + " M12:" + M12 + " M13:" + M13 + " M14:" + M14 + "} " +
            "{M21:" + M21 + " M22:" + M22 + " M23:" + M23 + " M24:" + M24 + "} " +
            "{M31:" + M31 + " M32:" + M32 + " M33:" + M33 + " M34:" + M34 + "} " +
            "{M41:" + M41 + " M42:" + M42 + " M43:" + M43 + " M44:" + M44 + "} }";
    }
}
