namespace Precise
{
	public static class cspice
	{
		/// <summary>
		/// q.x acts as the scalar part and y, z, w as the vector part, since the diagonal uses only
		/// the squares of y, z and w.
		/// </summary>
		public static void q2m_rn( Double4 q, out Ranger.Matrix3x3 m )
		{
			//adapted from q2m_c -- using a right-handed. converts a right-handed quaternion to a right-handed matrix
	
		    double zz, z4;

		    //construct the products of entries of the input quaternion
			double t1 = q.x * q.y;
			double t2 = q.x * q.z;
			double t3 = q.x * q.w;
			double t4 = q.y * q.z;
			double t5 = q.y * q.w;
			double t6 = q.z * q.w;
				
			double t12 = q.y * q.y;
			double t13 = q.z * q.z;
			double t14 = q.w * q.w;
				
			z4 = q.x * q.x + t12 + t13 + t14;

			//test appropriateness of z4
			if ( z4 != 1.0 && z4 != 0.0)
			{
				//z4 isn't identically 1 or 0 so scale the products by 1 / z4

				zz = 1.0 / z4;

				// Dividing by the squared norm makes a non-unit quaternion give a rotation matrix.
				// q and 2q give the same result. An all-zero q skips this step and produces the
				// identity.
				t1 *= zz;
				t2 *= zz;
				t3 *= zz;
				t4 *= zz;
				t5 *= zz;
				t6 *= zz;

				t12 *= zz;
				t13 *= zz;
				t14 *= zz;
			}

			m = new Ranger.Matrix3x3(1.0 - (t13 + t14) * 2, (t4 + t3) * 2, (t5 - t2) * 2, 
				(t4 - t3) * 2, 1.0 - (t12 + t14) * 2, (t6 + t1) * 2, 
				(t5 + t2) * 2, (t6 - t1) * 2, 1.0 - (t12 + t13) * 2);
		}
	}
}
