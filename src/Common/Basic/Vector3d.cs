/*
 * Stores a 3-D vector in double precision and gives it component-wise arithmetic, dot and cross
 * products, normalisation, clamped linear and spherical interpolation, and rotation by a Unity
 * Quaternion computed in doubles. The x, y and z fields, magnitude, normalized and the +, - and *
 * operators carry the interpreter's exposure attributes, so scripts can use them. Converting to
 * Vector3 narrows each component to float.
 */
using System;
using UnityEngine;
using EcmaScript;

// A double-precision 3-D vector; converts implicitly both ways with UnityEngine.Vector3.
public struct Vector3d : IEquatable<Vector3d>
{
	[ExposedMember]
	public double x;
	[ExposedMember]
	public double y;
	[ExposedMember]
	public double z;

	public Vector3d(double x, double y, double z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static Vector3d zero { get { return new Vector3d(0, 0, 0); } }
	public static Vector3d one { get { return new Vector3d(1, 1, 1); } }
	public static Vector3d up { get { return new Vector3d(0, 1, 0); } }
	public static Vector3d forward { get { return new Vector3d(0, 0, 1); } }
	public static Vector3d right { get { return new Vector3d(1, 0, 0); } }

	public double this[int index]
	{
		get
		{
			// Indexes 0, 1 and 2 map to x, y and z; any other index throws
			// IndexOutOfRangeException.
			switch (index)
			{
				case 0: return x;
				case 1: return y;
				case 2: return z;
				default: throw new IndexOutOfRangeException("Invalid Vector3d index " + index);
			}
		}
		set
		{
			switch (index)
			{
				case 0:
					x = value;
					break;
				case 1:
					y = value;
					break;
				case 2:
					z = value;
					break;
				default: throw new IndexOutOfRangeException("Invalid Vector3d index " + index);
			}
		}
	}

	public double sqrMagnitude { get { return x * x + y * y + z * z; } }

	[ExposedMember]
	public double magnitude { get { return Math.Sqrt(x * x + y * y + z * z); } }

	[ExposedMember]
	public Vector3d normalized
	{
		get
		{
			double length = magnitude;
			// A length at or below 1e-300 gives the zero vector instead of a division by an
			// almost-zero length.
			return length > 1e-300 ? this / length : zero;
		}
	}

	public double average { get { return (x + y + z) / 3; } }

	public Vector3 ToVector3()
	{
		// Goes through the implicit conversion, so each component is narrowed to float.
		return this;
	}

	public void Normalize()
	{
		// Assigning to this replaces all three components of the variable the method is called on.
		this = normalized;
	}

	public static double Dot(Vector3d a, Vector3d b)
	{
		return a.x * b.x + a.y * b.y + a.z * b.z;
	}

	public static Vector3d Cross(Vector3d a, Vector3d b)
	{
		return new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	}

	public static Vector3d Lerp(Vector3d a, Vector3d b, double t)
	{
		// t is clamped to 0..1, so t = 1.5 gives b and t = -1 gives a.
		t = Math.Max(0, Math.Min(1, t));
		return a + (b - a) * t;
	}

	// Spherical interpolation of direction and linear interpolation of length, as Unity's Vector3.Slerp.
	public static Vector3d Slerp(Vector3d a, Vector3d b, double t)
	{
		t = Math.Max(0, Math.Min(1, t));
		double lengthA = a.magnitude;
		double lengthB = b.magnitude;
		// A zero-length input has no direction to turn, so plain Lerp is used.
		if (lengthA < 1e-300 || lengthB < 1e-300)
		{
			return Lerp(a, b, t);
		}
		Vector3d unitA = a / lengthA;
		Vector3d unitB = b / lengthB;
		double angle = Math.Acos(Math.Max(-1, Math.Min(1, Dot(unitA, unitB))));
		// Length moves linearly: going from length 2 to length 4 at t = 0.5 gives 3.
		double length = lengthA + (lengthB - lengthA) * t;
		// Nearly parallel directions make sin(angle) too small to divide by, so the unit vectors
		// are lerped and renormalised.
		if (angle < 1e-9)
		{
			return Lerp(unitA, unitB, t).normalized * length;
		}
		if (Math.PI - angle < 1e-9)
		{
			// opposite directions: turn about any axis perpendicular to a
			Vector3d axis = Cross(unitA, Math.Abs(unitA.x) < 0.9 ? right : up).normalized;
			// side is perpendicular to unitA in the turning plane; at t = 1 the result is -unitA
			// times the length.
			Vector3d side = Cross(axis, unitA);
			return (unitA * Math.Cos(angle * t) + side * Math.Sin(angle * t)) * length;
		}
		double sinAngle = Math.Sin(angle);
		// Example: a = (2,0,0), b = (0,4,0), t = 0.5 gives an angle of π/2 and both weights
		// sin(π/4) ≈ 0.707, so the direction is (0.707, 0.707, 0) and the result at length 3 is
		// about (2.12, 2.12, 0).
		Vector3d direction = unitA * (Math.Sin((1 - t) * angle) / sinAngle) + unitB * (Math.Sin(t * angle) / sinAngle);
		return direction * length;
	}

	// Rotates a direction from the transform's local space to world space, in double precision.
	public static Vector3d TransformAsDirection(Transform transform, Vector3d direction)
	{
		return TransformAsDirection(transform.rotation, direction);
	}

	// Rotates a direction from world space to the transform's local space, in double precision.
	public static Vector3d InverseTransformAsDirection(Transform transform, Vector3d direction)
	{
		return TransformAsDirection(Quaternion.Inverse(transform.rotation), direction);
	}

	public static Vector3d InverseTransformAsDirection(Quaternion rotation, Vector3d direction)
	{
		return TransformAsDirection(Quaternion.Inverse(rotation), direction);
	}

	public static Vector3d TransformAsDirection(Quaternion rotation, Vector3d v)
	{
		double qx = rotation.x, qy = rotation.y, qz = rotation.z, qw = rotation.w;
		// Normalising first keeps a non-unit quaternion from scaling the result.
		double norm = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
		qx /= norm;
		qy /= norm;
		qz /= norm;
		qw /= norm;
		// v' = v + 2w(q x v) + 2 q x (q x v)
		Vector3d q = new Vector3d(qx, qy, qz);
		Vector3d t = Cross(q, v) * 2.0;
		// Example: 90° about y is q = (0, 0.707, 0) with w = 0.707; for v = (1,0,0), t =
		// (0,0,-1.414), t·w = (0,0,-1) and q × t = (-1,0,0), giving (0,0,-1).
		return v + t * qw + Cross(q, t);
	}

	// the operators scripts use (ExecutionHelper finds them by the left value's type)
	[ExposedFunction]
	public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z); }
	[ExposedFunction]
	public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z); }
	/// <summary>
	/// Unary minus and division carry no exposure attribute, unlike +, - and *.
	/// </summary>
	public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.x, -a.y, -a.z); }
	[ExposedFunction]
	public static Vector3d operator *(Vector3d a, double d) { return new Vector3d(a.x * d, a.y * d, a.z * d); }
	public static Vector3d operator /(Vector3d a, double d) { return new Vector3d(a.x / d, a.y / d, a.z / d); }
	/// <summary>
	/// Equality is exact per component, with no tolerance.
	/// </summary>
	public static bool operator ==(Vector3d a, Vector3d b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
	public static bool operator !=(Vector3d a, Vector3d b) { return !(a == b); }

	/// <summary>
	/// Narrowing to float keeps only about seven significant digits of each component.
	/// </summary>
	public static implicit operator Vector3(Vector3d v) { return new Vector3((float)v.x, (float)v.y, (float)v.z); }
	public static implicit operator Vector3d(Vector3 v) { return new Vector3d(v.x, v.y, v.z); }

	public bool Equals(Vector3d other) { return this == other; }
	public override bool Equals(object other) { return other is Vector3d && this == (Vector3d)other; }
	public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }

	public override string ToString()
	{
		return "(" + x + ", " + y + ", " + z + ")";
	}
}
