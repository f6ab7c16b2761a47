/*
 * Defines the value nodes that XML definitions are parsed into; each can be evaluated at a time to
 * give a vector, a matrix or an animated value. BaseNode.ParseConstruct picks a node type by
 * element tag and hands the element to that type's own ParseConstruct, which returns null when the
 * content does not parse. Static nodes return the same stored value at any time. The animation
 * node starts a download on first use and returns null until the downloaded bytes have been turned
 * into an animation blob.
 */
using System;
using System.Globalization;
using Common.Xml;
using Ranger;

namespace Precise.DefinitionNodes
{
	/// <summary>
	/// Base for evaluable definition values. isPurelyStatic tells callers whether the subclass is a
	/// static or a dynamic node.
	/// </summary>
	public abstract class BaseNode
	{
		/// <summary>
		/// Only the vector3, matrix3x3 and animBlob tags build a node. Every other tag, listed or
		/// not, falls through to return null, so callers must check the result.
		/// </summary>
		public static BaseNode ParseConstruct(XmlElement rootElem)
		{
			switch (rootElem.tag)
			{
				case "true":
					break;
				case "false":
					break;
				case "scalar":
					break;
				case "vector3":
					return Vector3Item.ParseConstruct(rootElem);
				case "vector4":
					break;
				case "matrix3x3":
					return Matrix3x3Item.ParseConstruct(rootElem);
				case "matrix4x4":
					break;
				case "frameQuery":
					break;
				case "poseQuery":
					break;
				case "animBlob":
					return AnimationBlobItem.ParseConstruct(rootElem);
				case "if":
					break;
				case "add":
					break;
				case "subtract":
					break;
				case "multiply":
					break;
				case "divide":
					break;
				case "dot":
					break;
				case "cross":
					break;
			}
			return null;
		}
		
		public abstract bool isPurelyStatic{ get; }
		public abstract object Evaluate(double time);
	}
	
    public abstract class StaticNode: BaseNode
    {
		public override bool isPurelyStatic
		{
			get
			{
				return true;
			}
		}
    }
	
    public abstract class DynamicNode: BaseNode
    {
		public override bool isPurelyStatic
		{
			get
			{
				return false;
			}
		}
    }
	
	/// <summary>
	/// Holds a fixed vector; Evaluate ignores the time and returns the stored value boxed as
	/// object.
	/// </summary>
	public class Vector3Item : StaticNode
	{
		public Vector3 vector;

		public Vector3Item(Ranger.Vector3 vector)
		{
			this.vector = vector;
		}

		public override string ToString()
		{
			return string.Format("Vector3Item: {0:s}", vector.ToString());
		}

		public static Vector3Item ParseConstruct(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				// The keywords zero and one are matched exactly, before any number parsing.
				string vector3String = rootElem.content;
				if (vector3String == "zero")
				{
					Vector3Item output = new Vector3Item(Ranger.Vector3.zero);
					return output;
				}
				else if (vector3String == "one")
				{
					Vector3Item output = new Vector3Item(Ranger.Vector3.one);
					return output;
				}
				// Otherwise the content must be exactly three comma-separated numbers parsed with
				// the invariant culture: "1.5,-2,3e4" gives (1.5, -2, 30000), while any other
				// count or an unparseable part returns null. The split runs first, so commas never
				// reach the parser as thousands separators. Parsing through float keeps only about
				// seven significant digits.
				string[] elems = rootElem.content.Split(new char[] {','});
				float fx;
				float fy;
				float fz;
				if (elems.Length == 3 && float.TryParse(elems[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fx) && float.TryParse(elems[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fy) && float.TryParse(elems[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fz))
				{
					Vector3Item output = new Vector3Item(new Ranger.Vector3(fx, fy, fz));
					return output;					
				}
			}
			return null;
		}

		public override object Evaluate(double time)
		{
			return vector;
		}
	}

    public class Matrix3x3Item : StaticNode
    {
		public Matrix3x3 matrix;

		public Matrix3x3Item(Matrix3x3 matrix)
		{
			this.matrix = matrix;
		}

		public override string ToString()
		{
			return string.Format("Matrix3x3Item: {0:s}", matrix.ToString());
		}

		public static Matrix3x3Item ParseConstruct(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				string matrixTypeString = rootElem.content;
				// identity and zero are exact keywords; any other content needs nine
				// comma-separated numbers and an order attribute.
				if (matrixTypeString == "identity")
				{
					Matrix3x3Item output = new Matrix3x3Item(Matrix3x3.identity);
					return output;				
				}
				else if (matrixTypeString == "zero")
				{
					Matrix3x3Item output = new Matrix3x3Item(Matrix3x3.zero);
					return output;				
				}
				string[] elems = rootElem.content.Split(new char[] {','});
				if (elems.Length == 9)
				{
					// Without an order attribute, or with a value not listed below, the switch
					// matches nothing and null is returned.
					string order = XmlParser.ParseStringAttribute("order", rootElem, string.Empty);
					switch (order)
					{
						case "col":
						case "colmajor":
						case "column":
						case "columnmajor":
						{
							float fm00;
							float fm10;
							float fm20;
							float fm01;
							float fm11;
							float fm21;
							float fm02;
							float fm12;
							float fm22;
							if (float.TryParse(elems[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm00) && float.TryParse(elems[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm10) && float.TryParse(elems[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm20)
							 && float.TryParse(elems[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm01) && float.TryParse(elems[4], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm11) && float.TryParse(elems[5], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm21)
							 && float.TryParse(elems[6], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm02) && float.TryParse(elems[7], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm12) && float.TryParse(elems[8], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm22))
							{
								Matrix3x3Item output = new Matrix3x3Item(new Matrix3x3(fm00, fm01, fm02, fm10, fm11, fm12, fm20, fm21, fm22));
								return output;					
							}
						}
						// A failed parse breaks out to the final return null.
						break;
						case "row":
						case "rowmajor":
						{
							float fm00;
							float fm01;
							float fm02;
							float fm10;
							float fm11;
							float fm12;
							float fm20;
							float fm21;
							float fm22;
							if (float.TryParse(elems[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm00) && float.TryParse(elems[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm01) && float.TryParse(elems[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm02)
							 && float.TryParse(elems[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm10) && float.TryParse(elems[4], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm11) && float.TryParse(elems[5], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm12)
							 && float.TryParse(elems[6], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm20) && float.TryParse(elems[7], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm21) && float.TryParse(elems[8], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fm22))
							{
								Matrix3x3Item output = new Matrix3x3Item(new Matrix3x3(fm00, fm01, fm02, fm10, fm11, fm12, fm20, fm21, fm22));
								return output;					
							}
						}
						break;
					}
				}
			}
			return null;
		}

		public override object Evaluate(double time)
		{
			return matrix;
		}
    }
	
	/// <summary>
	/// Animated value backed by a downloaded blob loaded on demand. dataPointType decides both
	/// which blob class is built and what Evaluate returns.
	/// </summary>
	public class AnimationBlobItem: DynamicNode
	{
		public string dataPointType = string.Empty;
		public string uri = string.Empty;
		public Precise.Animation.AnimationBlob animationBlob;
		/// <summary>
		/// Set when the download is requested, so repeated Prepare calls, including the one in
		/// every Evaluate, start at most one download.
		/// </summary>
		private bool prepared = false;
		
		public AnimationBlobItem(string dataPointType, string uri)
		{
			this.dataPointType = dataPointType;
			this.uri = uri;
		}
		
		public override string ToString()
		{
			return string.Format("AnimationBlobItem: {0:s}, {1:s}", dataPointType, uri);
		}
		
		public void Prepare()
		{
			if (animationBlob == null && !prepared)
			{
				prepared = true;
				// The result arrives later through OnAnimationBlobDownloadDone; until then
				// animationBlob stays null.
				DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, uri, null, OnAnimationBlobDownloadDone, null, 3, false);
			}
		}

		public void OnAnimationBlobDownloadDone(Download download, UnityEngine.WWW webObject)
		{
			byte[] bytes = webObject.bytes;
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(bytes);
			// A dataPointType other than these two leaves animationBlob null, so Evaluate keeps
			// returning null.
			switch (dataPointType)
			{
				case "positionvelocity":
					animationBlob = new Precise.Animation.PositionVelocityAnimationBlob(memoryStream);
					break;
				case "quaternion":
					animationBlob = new Precise.Animation.QuaternionAnimationBlob(memoryStream);
					break;
			}
		}	
		
		public static AnimationBlobItem ParseConstruct(XmlElement rootElem)
		{
			if (rootElem != null)
			{
				string dataPointType = XmlParser.ParseStringAttribute("dataPointType", rootElem, string.Empty);
				// Tokens in the uri attribute are replaced through UriReplace, such as the server
				// URL token that ExplorerApplication sets before scene parsing.
				string uri = UriReplace.Apply(XmlParser.ParseStringAttribute("uri", rootElem, string.Empty));
				bool prepareImmediately = XmlParser.ParseBoolAttribute("prepareImmediately", rootElem, false);
				
				// Both attributes are required. With prepareImmediately, the download starts at
				// parse time instead of at the first Evaluate.
				if (dataPointType != string.Empty && uri != string.Empty)
				{
					AnimationBlobItem output = new AnimationBlobItem(dataPointType, uri);
					if (prepareImmediately == true)
					{
						output.Prepare();
					}
					return output;
				}
			}
			return null;
		}
		
		public override object Evaluate(double time)
		{
			// Callers get null until the download finishes, so every evaluation before then must
			// tolerate a missing value.
			Prepare();
			if (animationBlob != null)
			{
				switch(dataPointType)
				{
				case "positionvelocity":
					// Position-velocity blobs yield the position cast to Ranger.Vector3;
					// quaternion blobs yield a rotation matrix.
					return (Ranger.Vector3)((animationBlob as Precise.Animation.PositionVelocityAnimationBlob).GetPosition(time));
				case "quaternion":
					return (animationBlob as Precise.Animation.QuaternionAnimationBlob).GetRotationMatrix(time);
				}
			}
			return null;
		}
	}
	
}
