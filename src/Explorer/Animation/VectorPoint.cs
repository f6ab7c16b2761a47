/*
 * Two animation sources that turn their parent object every late update so it faces a target
 * object found by id. Each keeps alignRotation, the inverse of a look rotation built from
 * nadirVector and forwardVector, and recomputes it whenever either vector is set. Multiplying that
 * rotation onto a world look rotation makes the body's own nadir axis point at the target, with
 * its forward axis leaning toward the parent's velocity. The static Parse reads target ids from
 * XML and creates the source; the instance Parse then reads the vectors before handing over to the
 * base class. VectorTwoPoint also rolls the body about the look direction so its pointVector aims
 * at a second target.
 */
using System;
using Object = UnityEngine.Object;

using Common.Xml;
using Explorer.Objects;

namespace Explorer.Animation
{
    public class VectorPoint : AnimationSource
    {
        /// <summary>
        /// Weak reference that starts null and is filled in from lookTargetId on a later
        /// LateUpdate.
        /// </summary>
        private WeakSystemObject    _lookTarget = null;
        private string lookTargetId     = string.Empty;
        private UnityEngine.Vector3 _nadirVector    = UnityEngine.Vector3.down;
        private UnityEngine.Vector3 _forwardVector  = UnityEngine.Vector3.forward;
        /// <summary>
        /// With the defaults, LookRotation(down, forward) turns local +Z onto down, and its inverse
        /// turns down back onto +Z. The later look rotation then sends +Z, and therefore the nadir
        /// axis, along the look direction.
        /// </summary>
        private UnityEngine.Quaternion alignRotation = UnityEngine.Quaternion.identity;

        public VectorPoint( SystemObject parentBody, string lookTargetName ) : base( parentBody )
        {
            lookTargetId    = lookTargetName;
            nadirVector     = UnityEngine.Vector3.down;
            forwardVector   = UnityEngine.Vector3.forward;
            alignRotation   = UnityEngine.Quaternion.Inverse( UnityEngine.Quaternion.LookRotation( nadirVector, forwardVector ) );
        }

        // default is null
        [EcmaScript.ExposedMember] public Explorer.Objects.SystemObject lookTarget
        {
            get { return (SystemObject)_lookTarget; }
        }

        // default is (0, -1, 0)
        [EcmaScript.ExposedMember] public UnityEngine.Vector3 nadirVector
        {
            get { return _nadirVector; }
            set
            {
                _nadirVector = value;
                alignRotation = UnityEngine.Quaternion.Inverse( UnityEngine.Quaternion.LookRotation( _nadirVector, _forwardVector ) );
            }
        }

        // default is (0, 0, 1)
        [EcmaScript.ExposedMember] public UnityEngine.Vector3 forwardVector
        {
            get { return _forwardVector; }
            set
            {
                _forwardVector = value;
                alignRotation = UnityEngine.Quaternion.Inverse( UnityEngine.Quaternion.LookRotation( _nadirVector, _forwardVector ) );
            }
        }

        public static new VectorPoint Parse( XmlElement rootElem, SystemObject parentSystemObject )
        {
            string lookTargetName = XmlParser.ParseStringAttribute( "target", rootElem, string.Empty );
            // No object is created without a parent or a non-empty "target" attribute, so callers
            // must handle a null result.
            if (parentSystemObject != null && lookTargetName != string.Empty)
            {
                VectorPoint source = new VectorPoint( parentSystemObject, lookTargetName );
                source.Parse( rootElem );

                return source;
            }
            return null;
        }

        public override void Parse( XmlElement rootElem )
        {
            if (rootElem != null)
            {
                // The attributes fall back to the current values, and each setter rebuilds
                // alignRotation, so both vectors are final before base.Parse runs.
                nadirVector = XmlParser.ParseVector3Attribute( "nadirVector", rootElem, nadirVector );
                forwardVector = XmlParser.ParseVector3Attribute( "forwardVector", rootElem, forwardVector );
                base.Parse( rootElem );
            }
        }

        public override void Update()
        {
            // Only checks that the parent still exists; the rotation itself is applied in
            // LateUpdate.
            if (parent == null)
                throw new ApplicationException( "Animation source lost parent!" );
        }

        public override void LateUpdate()
        {
            // The id lookup is repeated every frame until it returns an object, so a target
            // created after this source is still found.
            if (lookTarget == null)
                _lookTarget = (WeakSystemObject)Application.Get().GetObjectById( lookTargetId );

            if (lookTarget != null)
            {
                UnityEngine.Vector3 lookDir = (UnityEngine.Vector3)(lookTarget.worldPosition - parent.worldPosition);
                // A zero offset, when the target sits exactly at the parent, has no direction for
                // LookRotation, so the rotation is left as it was.
                if (lookDir.sqrMagnitude != 0.0f)
                {
                    parent.transform.rotation = UnityEngine.Quaternion.LookRotation( lookDir, (UnityEngine.Vector3)parent.localVelocity );
                    // Right-multiplying applies alignRotation in local space before the world look
                    // rotation, which maps the nadir axis rather than local +Z onto lookDir.
                    parent.transform.rotation *= alignRotation;
                }
            }
        }

        /// <summary>
        /// When disposing, only the look-target reference is dropped; the base dispose runs in
        /// every case.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _lookTarget = null;
                }
            }
            base.Dispose( disposing );
        }
    }

    public class VectorTwoPoint : AnimationSource
    {
        WeakSystemObject _lookTarget    = null;
        WeakSystemObject _pointTarget   = null;
        private string lookTargetId     = string.Empty;
        private string pointTargetId    = string.Empty;
        private UnityEngine.Vector3 _nadirVector    = UnityEngine.Vector3.down;
        private UnityEngine.Vector3 _forwardVector  = UnityEngine.Vector3.forward;
        private UnityEngine.Quaternion alignRotation    = UnityEngine.Quaternion.identity;

        /// <summary>
        /// Local axis that the roll step turns toward the point target. It is a plain field, so
        /// setting it does not touch alignRotation.
        /// </summary>
        public UnityEngine.Vector3 pointVector  = UnityEngine.Vector3.right;

        public VectorTwoPoint( SystemObject parentBody, string lookTargetName, string pointTargetName ) : base( parentBody )
        {
            lookTargetId    = lookTargetName;
            pointTargetId   = pointTargetName;
            // Built from the default nadir and forward vectors, since the properties are not set
            // here.
            alignRotation   = UnityEngine.Quaternion.Inverse( UnityEngine.Quaternion.LookRotation( nadirVector, forwardVector ) );
        }


        // default is null
        [EcmaScript.ExposedMember] public SystemObject lookTarget
        {
            get { return (SystemObject)_lookTarget; }
        }


        // default is null
        [EcmaScript.ExposedMember] public SystemObject pointTarget
        {
            get { return (SystemObject)_pointTarget; }
        }


        // default is (0, -1, 0)
        [EcmaScript.ExposedMember] public UnityEngine.Vector3 nadirVector
        {
            get { return _nadirVector; }
            set
            {
                _nadirVector = value;
                alignRotation = UnityEngine.Quaternion.Inverse( UnityEngine.Quaternion.LookRotation( _nadirVector, _forwardVector ) );
            }
        }


        // default is (0, 0, 1)
        [EcmaScript.ExposedMember] public UnityEngine.Vector3 forwardVector
        {
            get { return _forwardVector; }
            set
            {
                _forwardVector = value;
                alignRotation = UnityEngine.Quaternion.Inverse( UnityEngine.Quaternion.LookRotation( _nadirVector, _forwardVector ) );
            }
        }


        public static new VectorTwoPoint Parse( XmlElement rootElem, SystemObject parentSystemObject )
        {
            string lookTargetName   = XmlParser.ParseStringAttribute( "target", rootElem, string.Empty );
            // "point" is optional and may stay empty; the roll step only runs once a lookup by
            // this id returns an object.
            string pointTargetName  = XmlParser.ParseStringAttribute( "point", rootElem, string.Empty );

            if (parentSystemObject != null && lookTargetName != string.Empty)
            {
                VectorTwoPoint source = new VectorTwoPoint( parentSystemObject, lookTargetName, pointTargetName );
                source.Parse( rootElem );

                return source;
            }
            return null;
        }


        public override void Parse( XmlElement rootElem )
        {
            if (rootElem != null)
            {
                nadirVector = XmlParser.ParseVector3Attribute( "nadirVector", rootElem, nadirVector );
                forwardVector = XmlParser.ParseVector3Attribute( "forwardVector", rootElem, forwardVector );
                pointVector = XmlParser.ParseVector3Attribute( "pointVector", rootElem, pointVector );
                base.Parse( rootElem );
            }
        }


        public override void Update()
        {
            if (parent == null)
                throw new ApplicationException( "Animation source lost parent!" );
        }


        public override void LateUpdate()
        {
            if (lookTarget == null)
                _lookTarget = (WeakSystemObject)Application.Get().GetObjectById( lookTargetId );
            // Resolved in the same lazy way as the look target, retried each frame while null.
            if (pointTarget == null)
                _pointTarget = (WeakSystemObject)Application.Get().GetObjectById( pointTargetId );

            if (lookTarget != null)
            {
                UnityEngine.Vector3 lookDir = (UnityEngine.Vector3)(lookTarget.worldPosition - parent.worldPosition);
                if (lookDir.sqrMagnitude != 0.0f)
                {
                    // The same aligned look rotation that VectorPoint applies; it is used as-is
                    // when no point target is available.
                    UnityEngine.Quaternion lookRot = UnityEngine.Quaternion.LookRotation( lookDir, (UnityEngine.Vector3)parent.localVelocity ) * alignRotation;

                    if (pointTarget != null)
                    {
                        UnityEngine.Vector3 pointDir = (UnityEngine.Vector3)(pointTarget.worldPosition - parent.worldPosition);
                        if (pointDir.sqrMagnitude != 0.0f)
                        {
                            lookDir.Normalize();
                            pointDir.Normalize();

                            UnityEngine.Vector3 pv = (lookRot * pointVector).normalized;
                            // pointDir and the rotated pointVector are both projected onto the
                            // plane perpendicular to lookDir, so the correction below is a pure
                            // roll about lookDir. Example: lookDir (0,0,1) and normalized pointDir
                            // (0.707,0,0.707) have a dot of 0.707, and removing 0.707 times
                            // lookDir leaves (0.707,0,0), which normalizes to (1,0,0).
                            pointDir = (pointDir - lookDir * UnityEngine.Vector3.Dot( pointDir, lookDir )).normalized;
                            pv = (pv - lookDir * UnityEngine.Vector3.Dot( pv, lookDir )).normalized;

                            // Clamp keeps rounding from pushing the dot outside [-1,1], where Acos
                            // would return NaN; the result is converted from radians to the
                            // degrees AngleAxis expects. Example: pv (0,1,0) and pointDir (1,0,0)
                            // give a dot of 0 and an angle of 90.
                            float angle = UnityEngine.Mathf.Acos( UnityEngine.Mathf.Clamp( UnityEngine.Vector3.Dot( pointDir, pv ), -1.0f, 1.0f ) ) * (180.0f / UnityEngine.Mathf.PI);
                            // In that example the cross product is (0,0,-1), and turning 90
                            // degrees about it carries pv onto pointDir. Left-multiplying applies
                            // the roll in world space after the look and alignment rotations.
                            lookRot = UnityEngine.Quaternion.AngleAxis( angle, UnityEngine.Vector3.Cross( pv, pointDir ) ) * lookRot;
                        }
                    }

                    // Written once, so the aligned look rotation and the optional roll reach the
                    // transform together.
                    parent.transform.rotation = lookRot;
                }
            }
        }


        /// <summary>
        /// As in VectorPoint, only _lookTarget is cleared here before the base dispose.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _lookTarget = null;
                }
            }
            base.Dispose( disposing );
        }
    }

}
