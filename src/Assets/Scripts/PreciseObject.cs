/*
 * Base class for named objects that, when constructed, make sure the object has a frame in FrameDB
 * and a pose in PoseDB.
 */
using System;
using Common.Xml;
using Explorer;
using Precise.DefinitionNodes;
using Ranger;
using UnityEngine;

namespace Precise {
	public abstract class Object {
		public string name;
		public string frameName;
		public string poseName;

		public Object(string name, string frameName = "", string poseName = "") {
			this.name = name;
			
			// An empty frame or pose name falls back to one built from the object name; for
			// example, name "Probe" gives "Probe frame" and "Probe origin".
			if (frameName == String.Empty) {
				frameName = this.name + " frame";
			}
			
			if (poseName == String.Empty) {
				poseName = this.name + " origin";
			}
			
			this.frameName = frameName;
			this.poseName = poseName;
			
			
			
			// Existing entries are kept. The head names are skipped because Has returns false for
			// them while Set throws for them. New entries start as an identity frame and a zero
			// vector in the head frame.
			if (!FrameDB.Get().Has(this.frameName) && this.frameName != FrameDB.Get().headFrame) {
				FrameDB.Get().Set(FrameDB.Get().headFrame, this.frameName, Ranger.Matrix3x3.identity);
			}
			if (!PoseDB.Get().Has(this.poseName) && this.poseName != PoseDB.Get().headPose) {
				PoseDB.Get().Set(this.poseName, FrameDB.Get().headFrame, PoseDB.Get().headPose, Ranger.Vector3.zero);
			}
		}
	}
}
