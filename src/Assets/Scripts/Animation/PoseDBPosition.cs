/*
 * Sets the parent object's local position from a pose database held by the precise application.
 * Each Update transfers the database frame and finds the named object by name, caching it once
 * found. It then asks that object for its pose for the r and x strings and converts the
 * translation of the resulting matrix into explorer coordinates.
 */
using System;
using UnityEngine;
using EcmaScript;
using Explorer;
using Explorer.Objects;
using Common.Xml;
using Ranger;
using Precise;

namespace Explorer.Animation
{
    public class PoseDBPosition : AnimationSource
    {

		[ExposedMember]public string r;
		[ExposedMember]public string x;
        [ExposedMember]public string unityObjectName;

        private Precise.UnityObject unityObject;

		public PoseDBPosition(SystemObject parentBody) : base(parentBody)
        {
			
        }


        [ExposedMember]
        public override bool updateEvenWhileSuppressed
        { get { return true; } }


        public static PoseDBPosition Parse(XmlElement rootElem, SystemObject parentSystemObject)
        {
            if (parentSystemObject != null)
            {
                PoseDBPosition o = new PoseDBPosition(parentSystemObject);
                o.Parse(rootElem);
                return o;
            }

            return null;
        }


        public override void Parse(XmlElement rootElem)
        {
            if (rootElem != null)
            {
				r = XmlParser.ParseStringAttribute("r", rootElem, r);
                x = XmlParser.ParseStringAttribute("x", rootElem, x);
                unityObjectName = XmlParser.ParseStringAttribute("unityObjectName", rootElem, unityObjectName);

                base.Parse(rootElem);
            }
        }


        public override void Update()
        {
			if (parent == null)
                throw new System.ApplicationException("Animation source lost parent!");

            Application.Get().preciseApplication.TransferExplorerAnimationFramePoseDatabase();
            
            // The search repeats each frame until a name matches, and the cached object is reused
            // after that. If several objects share the name, the last match wins.
            if (unityObject == null)
            {
                foreach (Precise.UnityObject uo in Application.Get().preciseApplication.world.unityObjects)
                {
                    if (uo.name == unityObjectName)
                        unityObject = uo;
                }
            }

            // If no object ever matches, the parent's position is left untouched.
            if (unityObject != null)
            {
                unityObject.UpdateTransformToFramePoseMatrix(r, x);
                // Column 3 of the matrix holds its translation, which becomes the offset.
                Ranger.Vector3 offset = (Ranger.Vector3)unityObject.mx_cc_oo.GetColumn(3);

                parent.localPosition = Precise.ExplorerApplication.PrecisePositionToExplorerPosition(offset);
            }
        }


        public override void LateUpdate()
        {
            
        }
    }
}
