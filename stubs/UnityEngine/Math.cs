// Stand-in for the Unity engine, which is not here: vector and rotation math, done for real
// (System.Numerics does the quaternion work).
using System;
using N = System.Numerics;

namespace UnityEngine;

public struct Vector3 {
	public float x, y, z;

	public Vector3(float x, float y, float z) {
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static Vector3 zero => new Vector3(0, 0, 0);
	public static Vector3 one => new Vector3(1, 1, 1);
	public static Vector3 up => new Vector3(0, 1, 0);
	public static Vector3 right => new Vector3(1, 0, 0);
	public static Vector3 forward => new Vector3(0, 0, 1);
	public float magnitude => (float) Math.Sqrt(Dot(this, this));

	public static float Dot(Vector3 a, Vector3 b) => a.x*b.x + a.y*b.y + a.z*b.z;
	public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y*b.z - a.z*b.y, a.z*b.x - a.x*b.z, a.x*b.y - a.y*b.x);

	public static Vector3 Normalize(Vector3 v) {
		float m = v.magnitude;
		return m > 1e-5f ? v/m : zero;
	}

	public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
		Vector3 gap = target - current;
		float m = gap.magnitude;
		return m <= maxDistanceDelta ? target : current + gap/m*maxDistanceDelta;
	}

	public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
	public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x*d, a.y*d, a.z*d);
	public static Vector3 operator *(float d, Vector3 a) => a*d;
	public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x/d, a.y/d, a.z/d);

	public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
}

public struct Quaternion {
	N.Quaternion q;

	Quaternion(N.Quaternion q) {
		this.q = q;
	}

	public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

	public static Quaternion AngleAxis(float angle, Vector3 axis) {
		axis = Vector3.Normalize(axis);
		return new Quaternion(N.Quaternion.CreateFromAxisAngle(new N.Vector3(axis.x, axis.y, axis.z), angle*Mathf.Deg2Rad));
	}

	// Unity turns about z, then x, then y.
	public static Quaternion Euler(Vector3 euler) => new Quaternion(N.Quaternion.CreateFromYawPitchRoll(euler.y*Mathf.Deg2Rad, euler.x*Mathf.Deg2Rad, euler.z*Mathf.Deg2Rad));

	public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
		Vector3 f = Vector3.Normalize(forward);
		Vector3 r = Vector3.Normalize(Vector3.Cross(upwards, f));
		Vector3 u = Vector3.Cross(f, r);
		return new Quaternion(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1)));
	}

	public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new Quaternion(N.Quaternion.Slerp(a.q, b.q, Mathf.Clamp01(t)));
	public static Quaternion Inverse(Quaternion rotation) => new Quaternion(N.Quaternion.Inverse(rotation.q));
	public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q*b.q);

	public static Vector3 operator *(Quaternion rotation, Vector3 point) {
		N.Vector3 v = N.Vector3.Transform(new N.Vector3(point.x, point.y, point.z), rotation.q);
		return new Vector3(v.X, v.Y, v.Z);
	}
}

public static class Mathf {
	public const float Deg2Rad = (float) (Math.PI/180);

	public static float Abs(float f) => Math.Abs(f);
	public static float Sin(float f) => (float) Math.Sin(f);
	public static float Round(float f) => (float) Math.Round(f);
	public static int RoundToInt(float f) => (int) Math.Round(f);
	public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
	public static float Clamp01(float value) => Clamp(value, 0, 1);
	public static float MoveTowards(float current, float target, float maxDelta) => Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current)*maxDelta;
}
