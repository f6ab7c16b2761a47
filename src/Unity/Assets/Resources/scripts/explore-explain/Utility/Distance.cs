/*
 * Gives the straight-line distance between the world positions of two SystemObjects.
 */
using Explorer.Objects;
using UnityEngine;

namespace Explorer.Utility
{
	public static class Distance
	{
		public static double BetweenTwoObjectCenters(SystemObject a, SystemObject b)
		{
			return ( a.worldPosition - b.worldPosition).magnitude;
		}
	}
}
