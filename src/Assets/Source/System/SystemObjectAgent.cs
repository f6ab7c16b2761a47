/*
 * Serializable MonoBehaviour that holds a system object's parent id, child count, layers, mass and
 * radii, spline distance, position, velocity and visibility flags as public fields, with no
 * behaviour of its own.
 */
using UnityEngine;
using System;
using EcmaScript;
using Explorer;
using Explorer.Document;
using Common;
using Common.Xml;

[Serializable]
public class SystemObjectAgent : MonoBehaviour
{
	public string parentId;
	public int    childCount;
	
	public string[] layers;
	
	public float  objectMass;
	public float  objectRadius;	
	public double systemRadius;
	public double flyToRadius;
	public double currentSplineDistance;
	
	public Vector3  position;
	public Vector3  velocity;
	
	public bool     isDownloadable;
	public bool     isSuppressedAtAll;
	public bool     isSuppressingChildrenAtAll;
	public bool     isVisibleAtAll;
}
