/*
 * Stores one cubic Hermite curve segment as two endpoints with their tangents, and evaluates
 * position or velocity along it for a parameter t. At t = 0 the curve sits at pointA, and at t = 1
 * it sits at pointB. CatmullRomSpline builds such a segment from four consecutive points, so a
 * chain of points can be joined smoothly.
 */
using System;
using UnityEngine;

[Serializable()]
public class CubicHermiteSpline {
	public Vector3d pointA;
	public Vector3d tangentA;
	public Vector3d pointB;
	public Vector3d tangentB;

	public CubicHermiteSpline() {
		pointA = Vector3d.zero;
		tangentA = Vector3d.zero;
		pointB = Vector3d.zero;
		tangentB = Vector3d.zero;
	}

	public CubicHermiteSpline(Vector3d pointA, Vector3d tangentA, Vector3d pointB, Vector3d tangentB) {
		this.pointA = pointA;
		this.tangentA = tangentA;
		this.pointB = pointB;
		this.tangentB = tangentB;
	}

	public static CubicHermiteSpline CatmullRomSpline(Vector3d pointZ, Vector3d pointA, Vector3d pointB, Vector3d pointC) {
		// Each tangent is half the gap between a point's two neighbours; with pointZ at (0,0,0)
		// and pointB at (2,0,0), tangentA becomes (1,0,0).
		return new CubicHermiteSpline(pointA, (pointB - pointZ) * 0.5f, pointB, (pointC - pointA) * 0.5f);
	}

	// Hermite spline formula c(t) = (2t^3 - 3t^2 + 1)p0 + (t^3 - 2t^2 + t)m0 + (-2t^3 + 3t^2)p1 + (t^3 - t^2)m1
	public Vector3d Interpolate(double t) {
		// The basis polynomials are written in factored form using 1 - t; at t = 0.5 this gives
		// h00 = h01 = 0.5, h10 = 0.125 and h11 = -0.125.
		double t2 = 1 - t;
		double t2Squared = t2*t2;
		double tSquared = t*t;
		double h00 = (1+2*t)*t2Squared;
		double h10 = t*t2Squared;
		double h01 = tSquared * (3-2*t);
		double h11 = tSquared * -t2;
		return pointA*h00 + tangentA*h10 + pointB*h01 + tangentB*h11;
	}
	
	// Hermite spline's derivative formula c'(t) = (6t^2 - 6t)p0 + (3t^2 - 4t + 1)m0 + (-6t^2 + 6t)p1 + (3t^2 - 2t)m1
	public Vector3d InterpolateVelocity(double t) {
		double t2 = t* t;
		// At t = 0 only h10 is nonzero (1), so the velocity equals tangentA; at t = 1 only h11 is
		// (1), giving tangentB.
		double h00 = 6*(t2 - t);
		double h10 = 3*t2 - 4*t + 1;
		double h01 = -6*(t2 - t);
		double h11 = 3*t2 - 2*t;
		return pointA*h00 + tangentA*h10 + pointB*h01 + tangentB*h11;
	}
}
