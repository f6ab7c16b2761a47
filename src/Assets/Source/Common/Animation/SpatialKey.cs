/*
 * Pairs a position key with a velocity key for one SpatialTrack frame. WriteToXml writes the
 * position element and then the velocity element at the same depth, and skips whichever one is
 * null.
 */
using UnityEngine;
using System.IO;
using Common.Xml;

using EcmaScript;

namespace Common.Animation
{
	public class SpatialKey
	{
		private PositionKey _positionKey;

		[ExposedMember]
		public PositionKey positionKey { get { return _positionKey; } }
		
		private VelocityKey _velocityKey;

		[ExposedMember]
		public VelocityKey velocityKey { get { return _velocityKey; } }

		public SpatialKey(PositionKey positionKey, VelocityKey velocityKey)
		{
			_positionKey = positionKey;
			_velocityKey = velocityKey;
		}

		public void WriteToXml(StringWriter writer, int depth)
		{
			if(_positionKey != null)
				_positionKey.WriteToXml(writer, depth);

			if(_velocityKey != null)
				_velocityKey.WriteToXml(writer, depth);
		}
	}
}
