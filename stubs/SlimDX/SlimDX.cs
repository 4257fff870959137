// Plain stand-in for the SlimDX DirectX renderer, which can't be had on this machine.
// It draws nothing on a GPU; it only offers the types and members the project calls.
// This file holds the SlimDX namespace: the call result and the maths types.

using System;

namespace SlimDX
{
    /// <summary>
    /// Outcome of a device call. A negative code is a failure, anything else a success.
    /// </summary>
    public struct Result
    {
        private readonly int code;

        internal Result(int code)
        {
            this.code = code;
        }

        /// <summary>
        /// The result every call of the stand-in returns, since nothing can fail here.
        /// </summary>
        internal static Result Ok
        {
            get { return new Result(0); }
        }

        public bool IsFailure
        {
            get { return code < 0; }
        }

        public static bool operator ==(Result left, Result right)
        {
            return left.code == right.code;
        }

        public static bool operator !=(Result left, Result right)
        {
            return left.code != right.code;
        }

        public override bool Equals(object obj)
        {
            return obj is Result && ((Result)obj).code == code;
        }

        public override int GetHashCode()
        {
            return code;
        }
    }

    /// <summary>
    /// A two dimensional vector.
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero
        {
            get { return new Vector2(0.0f, 0.0f); }
        }
    }

    /// <summary>
    /// A colour with red, green, blue and alpha parts between 0 and 1.
    /// </summary>
    public struct Color4
    {
        private readonly float red;
        private readonly float green;
        private readonly float blue;
        private readonly float alpha;

        private Color4(float alpha, float red, float green, float blue)
        {
            this.alpha = alpha;
            this.red = red;
            this.green = green;
            this.blue = blue;
        }

        public static explicit operator Color4(System.Drawing.Color color)
        {
            return new Color4(color.A / 255.0f, color.R / 255.0f, color.G / 255.0f, color.B / 255.0f);
        }
    }

    /// <summary>
    /// A 4 x 4 transformation matrix used with row vectors (a point p maps to p * M), so the
    /// translation sits in the fourth row.
    /// </summary>
    public struct Matrix
    {
        private float m11, m12, m13, m14;
        private float m21, m22, m23, m24;
        private float m31, m32, m33, m34;
        private float m41, m42, m43, m44;

        public static Matrix Identity
        {
            get
            {
                Matrix result = new Matrix();
                result.m11 = 1.0f;
                result.m22 = 1.0f;
                result.m33 = 1.0f;
                result.m44 = 1.0f;
                return result;
            }
        }

        /// <summary>
        /// Builds a 2D transformation in the XY plane. In order it: scales by scaling along axes
        /// turned by scalingRotation around scalingCenter, then rotates by rotation (radians)
        /// around rotationCenter, then moves by translation.
        /// </summary>
        public static Matrix Transformation2D(Vector2 scalingCenter, float scalingRotation, Vector2 scaling,
                                              Vector2 rotationCenter, float rotation, Vector2 translation)
        {
            Matrix result = Translation(-scalingCenter.X, -scalingCenter.Y);
            result = Multiply(result, RotationZ(-scalingRotation));
            result = Multiply(result, Scaling(scaling.X, scaling.Y));
            result = Multiply(result, RotationZ(scalingRotation));
            result = Multiply(result, Translation(scalingCenter.X, scalingCenter.Y));

            result = Multiply(result, Translation(-rotationCenter.X, -rotationCenter.Y));
            result = Multiply(result, RotationZ(rotation));
            result = Multiply(result, Translation(rotationCenter.X, rotationCenter.Y));

            result = Multiply(result, Translation(translation.X, translation.Y));
            return result;
        }

        private static Matrix Translation(float x, float y)
        {
            Matrix result = Identity;
            result.m41 = x;
            result.m42 = y;
            return result;
        }

        private static Matrix Scaling(float x, float y)
        {
            Matrix result = Identity;
            result.m11 = x;
            result.m22 = y;
            return result;
        }

        /// <summary>
        /// Rotation around the Z axis; a positive angle turns the X axis towards the Y axis.
        /// </summary>
        private static Matrix RotationZ(float angle)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);

            Matrix result = Identity;
            result.m11 = cos;
            result.m12 = sin;
            result.m21 = -sin;
            result.m22 = cos;
            return result;
        }

        private static Matrix Multiply(Matrix a, Matrix b)
        {
            Matrix r = new Matrix();

            r.m11 = a.m11 * b.m11 + a.m12 * b.m21 + a.m13 * b.m31 + a.m14 * b.m41;
            r.m12 = a.m11 * b.m12 + a.m12 * b.m22 + a.m13 * b.m32 + a.m14 * b.m42;
            r.m13 = a.m11 * b.m13 + a.m12 * b.m23 + a.m13 * b.m33 + a.m14 * b.m43;
            r.m14 = a.m11 * b.m14 + a.m12 * b.m24 + a.m13 * b.m34 + a.m14 * b.m44;

            r.m21 = a.m21 * b.m11 + a.m22 * b.m21 + a.m23 * b.m31 + a.m24 * b.m41;
            r.m22 = a.m21 * b.m12 + a.m22 * b.m22 + a.m23 * b.m32 + a.m24 * b.m42;
            r.m23 = a.m21 * b.m13 + a.m22 * b.m23 + a.m23 * b.m33 + a.m24 * b.m43;
            r.m24 = a.m21 * b.m14 + a.m22 * b.m24 + a.m23 * b.m34 + a.m24 * b.m44;

            r.m31 = a.m31 * b.m11 + a.m32 * b.m21 + a.m33 * b.m31 + a.m34 * b.m41;
            r.m32 = a.m31 * b.m12 + a.m32 * b.m22 + a.m33 * b.m32 + a.m34 * b.m42;
            r.m33 = a.m31 * b.m13 + a.m32 * b.m23 + a.m33 * b.m33 + a.m34 * b.m43;
            r.m34 = a.m31 * b.m14 + a.m32 * b.m24 + a.m33 * b.m34 + a.m34 * b.m44;

            r.m41 = a.m41 * b.m11 + a.m42 * b.m21 + a.m43 * b.m31 + a.m44 * b.m41;
            r.m42 = a.m41 * b.m12 + a.m42 * b.m22 + a.m43 * b.m32 + a.m44 * b.m42;
            r.m43 = a.m41 * b.m13 + a.m42 * b.m23 + a.m43 * b.m33 + a.m44 * b.m43;
            r.m44 = a.m41 * b.m14 + a.m42 * b.m24 + a.m43 * b.m34 + a.m44 * b.m44;

            return r;
        }
    }
}
