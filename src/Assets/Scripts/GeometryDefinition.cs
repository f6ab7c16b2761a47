/*
 * Parses definitions from XML elements and evaluates them over time into two process-wide tables:
 * FrameDB, holding one matrix per frame name relative to the head frame "j2000", and PoseDB,
 * holding one vector per pose name relative to the head pose "ssb", tagged with the frame it is
 * expressed in. ParseConstruct builds a FrameDefinition or PoseDefinition from an element's
 * attributes and its first child node. Each Evaluate call asks that node for a value at the given
 * time and writes it into the matching table. PoseDB.Get reads FrameDB when a pose is looked up,
 * so a pose reflects whatever frame matrix is stored at read time, not at Set time.
 */
using System;
using System.Collections;
using Common.Xml;
using Precise.DefinitionNodes;
using Ranger;

namespace Precise {
	public class FrameDefinition : IDefinition {
		public string s;
		public string r;
		public BaseNode evaluativeNode;

		public FrameDefinition(string s, string r, BaseNode evaluativeNode) {
			this.s = s;
			this.r = r;
			this.evaluativeNode = evaluativeNode;
		}
		
		public bool isPurelyStatic {
			get {
				return evaluativeNode.isPurelyStatic;
			}
		}

		public override string ToString() {
			return String.Format("FrameDefinition, s = '{0:s}', r = '{1:s}', evaluativeNode = '{2:s}'", s, r, evaluativeNode.ToString());
		}
		
		/// <summary>
		/// Returns null when the element is null, either attribute is missing or empty, s equals r,
		/// or there are no child elements; only the first child is parsed and any further children
		/// are ignored.
		/// </summary>
		public static FrameDefinition ParseConstruct(XmlElement rootElem) {
			if (rootElem != null) {
				string s = XmlParser.ParseStringAttribute("s", rootElem, String.Empty);
				string r = XmlParser.ParseStringAttribute("r", rootElem, String.Empty);
				if (s != String.Empty && r != String.Empty && s != r && rootElem.children.Count > 0) {
					BaseNode bn = BaseNode.ParseConstruct(rootElem.children[0]);
					FrameDefinition fd = new FrameDefinition(s, r, bn);
					return fd;
				}
			}
			return null;
		}
		
		/// <summary>
		/// A null node result returns false and leaves FrameDB untouched. Any other result must be
		/// a Matrix3x3 or the cast throws InvalidCastException, and FrameDB.Set throws
		/// ArgumentException unless s is the head frame and r is not.
		/// </summary>
		public bool Evaluate(double time) {
			object result = evaluativeNode.Evaluate(time);
			if (result != null) {
				Matrix3x3 mx_s_r = (Matrix3x3) result;
				FrameDB.Get().Set(s, r, mx_s_r);

				return true;
			} else {
				return false;
			}
		}
	}

	public class PoseDefinition : IDefinition {
		public string x;
		public string s;
		public string y;
		public BaseNode evaluativeNode;

		public PoseDefinition(string x, string s, string y, BaseNode evaluativeNode) {
			this.x = x;
			this.s = s;
			this.y = y;
			this.evaluativeNode = evaluativeNode;
		}
		
		public bool isPurelyStatic {
			get {
				return evaluativeNode.isPurelyStatic;
			}
		}

		public override string ToString() {
			return String.Format("PoseDefinition, x = '{0:s}', s = '{1:s}', y = '{2:s}', evaluativeNode = '{3:s}'", x, s, y, evaluativeNode.ToString());
		}
		
		/// <summary>
		/// Requires x, s and y to be non-empty and x to differ from y; s, the frame the vector is
		/// expressed in, is not compared with the others.
		/// </summary>
		public static PoseDefinition ParseConstruct(XmlElement rootElem) {
			if (rootElem != null) {
				string x = XmlParser.ParseStringAttribute("x", rootElem, String.Empty);
				string s = XmlParser.ParseStringAttribute("s", rootElem, String.Empty);
				string y = XmlParser.ParseStringAttribute("y", rootElem, String.Empty);
				if (x != String.Empty && s != String.Empty && y != String.Empty && x != y && rootElem.children.Count > 0) {
					BaseNode bn = BaseNode.ParseConstruct(rootElem.children[0]);
					PoseDefinition pd = new PoseDefinition(x, s, y, bn);
					return pd;
				}
			}
			return null;
		}
		
		/// <summary>
		/// A non-null result must be a Vector3, and PoseDB.Set accepts it only when y is the head
		/// pose and x is not.
		/// </summary>
		public bool Evaluate(double time) {
			object result = evaluativeNode.Evaluate(time);
			if (result != null) {
				Vector3 x_sy = (Vector3) result;
				PoseDB.Get().Set(x, s, y, x_sy);
				return true;
			} else {
				return false;
			}
		}
	}

	/// <summary>
	/// Frame table with a single root: every stored matrix relates a frame to the head frame, which
	/// is never stored itself.
	/// </summary>
	public class FrameDB {
		static private FrameDB _instance;

		private string _headFrame;
		private Hashtable _frameDB;

		private FrameDB(string headFrame = "j2000") {
			_headFrame = headFrame;
			_frameDB = new Hashtable();
		}

		/// <summary>
		/// Created on the first call and shared afterwards; there is no reset, so entries live as
		/// long as the process.
		/// </summary>
		static public FrameDB Get() {
			if (_instance == null) {
				_instance = new FrameDB("j2000");
			}

			return _instance;
		}
		
		public string headFrame {
			get {
				return _headFrame;
			}
		}
		
		/// <summary>
		/// Entries are keyed by r alone, so a later Set for the same r overwrites the earlier
		/// matrix.
		/// </summary>
		public void Set(string s, string r, Matrix3x3 mx_s_r) {
			if (s != _headFrame) {
				throw new ArgumentException(String.Format("This implementation of the frame database only support frames defined to the head frame ('{0:s}')", _headFrame));
			}
			if (r == _headFrame) {
				throw new ArgumentException(String.Format("Head frame cannot be set ('{0:s}')", _headFrame));
			}

			_frameDB[r] = mx_s_r;
		}
		
		public bool Has(string r) {
			return _frameDB.ContainsKey(r);
		}
		
		/// <summary>
		/// The head frame and unknown names both give identity, so a name that was never set
		/// behaves exactly like the head frame.
		/// </summary>
		public Matrix3x3 Get(string r) {
			if (r == _headFrame) {
				return Matrix3x3.identity;
			} else {
				if (_frameDB.ContainsKey(r)) {
					return (Matrix3x3) _frameDB[r];
				} else {
					return Matrix3x3.identity;
				}
			}
		}
		
		/// <summary>
		/// Computes transpose(Get(r)) * Get(s), using the transpose in place of the inverse, which
		/// is exact only for orthonormal matrices; for r equal to s with a rotation stored, the
		/// result is identity.
		/// </summary>
		public Matrix3x3 GetFrameChangeMatrix(string r, string s) {
			Matrix3x3 mx_j2000_s = Get(s);
			Matrix3x3 mx_j2000_r = Get(r);
			Matrix3x3 mx_r_j2000 = mx_j2000_r.transpose;
			Matrix3x3 mx_r_s = mx_r_j2000 * mx_j2000_s;
			return mx_r_s;
		}
	}

	public class PoseDB {
		static private PoseDB _instance;

		private string _headPose;
		private Hashtable _poseDB;

		private PoseDB(string headPose = "ssb") {
			_headPose = headPose;
			_poseDB = new Hashtable();
		}
		
		static public PoseDB Get() {
			if (_instance == null) {
				_instance = new PoseDB("ssb");
			}

			return _instance;
		}
		
		public string headPose {
			get {
				return _headPose;
			}
		}
		
		/// <summary>
		/// Stores the vector together with its frame s, keyed by x alone, so re-setting x replaces
		/// both.
		/// </summary>
		public void Set(string x, string s, string y, Vector3 x_sy) {
			if (y != _headPose) {
				throw new ArgumentException(String.Format("This implementation of the pose database only support poses defined to the head pose ('{0:s}')", _headPose));
			}
			if (x == _headPose) {
				throw new ArgumentException(String.Format("Head pose cannot be set ('{0:s}')", _headPose));
			}
			
			_poseDB[x] = new Pose(s, x_sy);
		}
		
		public bool Has(string r) {
			return _poseDB.ContainsKey(r);
		}
		/// <summary>
		/// The head pose and unknown names give a zero vector; otherwise the stored vector is
		/// multiplied by the current FrameDB matrix of its parent frame.
		/// </summary>
		public Vector3 Get(string r) {
			if (r == _headPose) {
				return Vector3.zero;
			} else {
				if (_poseDB.ContainsKey(r)) {
					Pose poseStruct = (Pose) _poseDB[r];
					Vector3 x_xs = poseStruct.vector;
					Matrix3x3 mx_s_j2000 = FrameDB.Get().Get(poseStruct.parentFrame);
					Vector3 x_xj2000 = mx_s_j2000 * x_xs;
					return x_xj2000;
				} else {
					return Vector3.zero;
				}
			}
		}
		
		/// <summary>
		/// The rotation part is the FrameDB change matrix from s to r. The translation is Get(y) −
		/// Get(x), multiplied by the transpose of r's matrix. With all frames at identity, x at
		/// (2,0,0) and y at (5,0,0), the translation is (3,0,0).
		/// </summary>
		public Matrix4x4 GetChangeTransform(string r, string x, string s, string y) {
			Matrix3x3 mx_r_s = FrameDB.Get().GetFrameChangeMatrix(r, s);
			Matrix3x3 mx_j2000_r = FrameDB.Get().Get(r);
			Matrix3x3 mx_r_j2000 = mx_j2000_r.transpose;
			Vector3 x_ys = Get(y);
			Vector3 x_xs = Get(x);
			Vector3 x_xy = x_ys - x_xs;
			Vector3 x_xr = mx_r_j2000 * x_xy;
			
			Matrix4x4 result = Matrix4x4.AffineFromMatrix3x3AndVector3(mx_r_s, x_xr);
			return result;
		}

		/// <summary>
		/// Value stored per pose name: the frame the vector is expressed in, and the vector itself.
		/// </summary>
		public struct Pose {
			public string parentFrame;
			public Vector3 vector;

			public Pose(string parentFrame, Vector3 vector) {
				this.parentFrame = parentFrame;
				this.vector = vector;
			}
		}
	}
}
