using System;
using System.Collections.Generic;
using EcmaScript;
using Common.Xml;
using UnityEngine;

namespace Explorer.Objects
{
	// equirectangular map applied to inside surface of a quad-sphere.
	//
	// if you want to draw a star or other large texture-mapped graphic as a background
	// that doesn't move, use the rawcube.
	public class rawcube : Component
	{
		/// <summary>
		/// Every constructed cube registers here so update_rawcube_textures can drive it.
		/// Dispose(true) removes it.
		/// </summary>
		static List<rawcube> allrawcube = new List<rawcube>();
		/// <summary>
		/// Frame countdown. It is set to 5 when a high-resolution tile download starts and drops by
		/// one per update_rawcube_textures call. While above zero, no tile may start a new
		/// high-resolution download.
		/// </summary>
		static public int heavyload = 0;

		private string frame;
		private string origin;
		private int p;
		private double eqradius;
		private string himanifest;
		private bool is_himanifest_ready;

		private Texture2D emptytex;
		private Texture2D temptex;

		/// <summary>
		/// Per-tile normal and centre, indexed by tid = face*p*p + row*p + column. Length is 6*p*p.
		/// </summary>
		private Vector3d[] nhat_o;
		private Vector3d[] center_oo;

		// state for level-of-detail calculation
		private int[] current;
		/// <summary>
		/// True while a high-resolution download for that tile is outstanding.
		/// </summary>
		private bool[] inprogress;

		// contains a pointer to the material associated with each
		// tile
		private Material[] tilemat;

		// contains a pointer to the texture used to paint the rest of the tile
		private Texture2D[] detail1tex;
		// contains a pointer to the texture used to paint the rest of the tile
		private Texture2D[] detail2tex;

		/// <summary>
		/// The overrides are applied in the order 2to1, 1to0, 0to1, 1to2. With force1to0 and
		/// force0to1 both set, state-1 tiles stay at 1 and state-0 tiles become 1.
		/// </summary>
		[ExposedMember]
		public static bool force2to1 = false;
		[ExposedMember]
		public static bool force1to0 = false;
		[ExposedMember]
		public static bool force0to1 = false;
		[ExposedMember]
		public static bool force1to2 = false;

		public override string TypeName () { return "rawcube"; }

		// update the tile textures based on the position of the camera
		private void update(Vector3d camera_oo)
		{
			int p = this.p;
			double eqradius = this.eqradius;


			for (int i = 0; i < 6; i++)
			{
				for (int j = 0; j < p; j++)
				{
					for (int k = 0; k < p; k++)
					{
						int tid = i * (p * p) + j * p + k;
					
						Vector3d nhat = nhat_o [tid];
						Vector3d cdir = camera_oo - center_oo [tid];

						int desired_state = 0;

						// State 0 when the camera is well behind the tile's plane (dot < -0.2) or
						// farther than six equatorial radii. State 2 only within about 18 degrees
						// of the tile normal (cos 18° ≈ 0.95).
						if (Vector3d.Dot (cdir.normalized, nhat) < -0.2 ||
						    cdir.magnitude > eqradius * 6)
						{
							desired_state = 0;
						}
						else
						{
							if (Vector3d.Dot (cdir.normalized, nhat) < 0.95)
							{
								desired_state = 1; // lomap
							} 
							else
							{
								desired_state = 2; // map
							}
						}

						if (desired_state == 2 && force2to1) desired_state = 1;
						if (desired_state == 1 && force1to0) desired_state = 0;
						if (desired_state == 0 && force0to1) desired_state = 1;
						if (desired_state == 1 && force1to2) desired_state = 2;
						// High-resolution file names come from himanifest, so state 2 waits until
						// it has arrived.
						if (desired_state == 2 && (!this.is_himanifest_ready))
							desired_state = 1;
							
						// don't change state if already the correct one
						if (desired_state == current[tid])
							continue;

						// During the countdown a state-1 tile stays at 1, and a state-0 tile goes
						// only to 1. Across all cubes, at most one high-resolution request starts
						// per five calls.
						if (desired_state == 2 && heavyload > 0)
						{
							if (current [tid] == 1)
								continue; // skip switch to heavyload

							desired_state = 1; // allow one heavyload transition per frame
						}

						// Shrinking to 1x1 frees the high-resolution pixels when the tile leaves
						// state 2.
						if (current [tid] == 2 && desired_state != 2)
						{
							// release the high-resolution texture
							detail2tex [tid].Resize (1, 1);
							detail2tex [tid].Apply ();
						}

						// The state is stored before any download starts, so the callbacks can see
						// that the tile has since left state 2.
						current [tid] = desired_state;
						Material tilemat = this.tilemat [tid];

						switch (desired_state)
						{
						case 0:
							tilemat.SetTexture ("_MainTex", emptytex);
							break;
						case 1:
							tilemat.SetTexture ("_MainTex", detail1tex [tid]);
							break;
						case 2:
							// A request is already pending: the material keeps its current texture
							// until that callback runs.
							if (inprogress [tid])
								continue;
							heavyload = 5;
							inprogress [tid] = true;
							// Detail textures are Alpha8, so the image's red channel is copied
							// into alpha.
							bool is_map_red_to_alpha = true;

							Texture2D tex = detail2tex [tid];

							DownloadDoneDelegate download_done = delegate(Download download, WWW loader)
							{
								// Cleared before the state check, so a tile that left and later
								// returns to state 2 can request again.
								inprogress [tid] = false;
								if (current [tid] != 2)
									return;

								// temptex is one decode buffer shared by all of this cube's
								// downloads. Its pixels are copied into the tile texture within
								// this same callback.
								loader.LoadImageIntoTexture (this.temptex);
								if (loader.error != null)
								{
									Console.Log (loader.error);
									// On error the tile falls back to its low-resolution texture.
									tilemat.SetTexture ("_MainTex", detail1tex [tid]);
								}
								else
								{
									Color[] pixels = this.temptex.GetPixels ();
									if (is_map_red_to_alpha)
									{
										for (int x = 0; x < pixels.Length; x++)
											pixels [x].a = pixels [x].r;
									}
							
									tex.Resize (this.temptex.width, this.temptex.height);
									tex.SetPixels (pixels);
									tex.Apply ();
							
									tilemat.SetTexture ("_MainTex", tex);
									/* There's nothing we can do about the texture stalling here now -- said tex.Apply() is necessary
									 * to give it pixel data and it only accepts textures on the main thread
									 * Probably the best way to do this asynchronously is to download our textures as ready-to-apply
									 * bytecode blobs and just overwrite the bytes in the texture with those.
									 * However, if we can fit our entire map into dynamic memory, we might be able to speed things up
									 * by sharing the texture instance already loaded into ram from a previous launch.
									 * To do this, pass the load function the texture you want to overwrite instead of loading the texture directly
									 * The option to do such asynchronous downloading is present in WWW.LoadImageIntoTexture() */
								}
							};

							DownloadFailDelegate download_fail = delegate (Download download)
							{
								inprogress [tid] = false;
								if (current [tid] != 2)
									return;

								tilemat.SetTexture ("_MainTex", detail1tex [tid]);
							};

							// For example, face 2, row 0, column 1 gives "output-2-0-1.jpg",
							// resolved through himanifest.
							String dname = metaserver.get_manifest_file_natname (
								this.himanifest,
								"output-" + i + "-" + j + "-" + k + ".jpg");

							metaserver.get_file (DownloadQueueLocation.Front, DownloadPriority.High,
								dname, null, download_done, download_fail);

							break;
						default:
							break;
						}
					} // for k
				} // for j
			} // for i
		}

		// decrements the global lod statistics and calls update() on all rawcubes
		public static void update_rawcube_textures()
		{	if (heavyload > 0)
				heavyload--;

			// heavyload has already been decremented once for this call before any cube runs. A
			// cube whose origin or frame is not found is skipped for this call.
			foreach (rawcube cube in allrawcube)
			{
				SystemObject origin = Application.Get().GetObjectById(cube.origin);
				if (origin == null)
					continue;

				Vector3 camera_oo = (Vector3) (Application.Get().mainCamera.position - origin.worldPosition);

				SystemObject frame = (cube.frame == cube.origin) ?
										origin :
										Application.Get().GetObjectById(cube.frame);
				if (frame == null)
					continue;

				// Only rotates the offset into the frame's axes; the frame object may differ from
				// the origin object.
				Vector3 camera_ff = frame.transform.InverseTransformDirection(camera_oo);

				cube.update((Vector3d) camera_ff);
			}
		}



		// public constructor
		public static rawcube Parse(XmlElement root, SystemObject parent)
		{
			// Missing attributes default to empty strings, p = q = 1 and all radii 1.0.
			string uid		= XmlParser.ParseStringAttribute("id",		root, String.Empty);
			string frame	= XmlParser.ParseStringAttribute("frame",	root, String.Empty);
			string origin	= XmlParser.ParseStringAttribute("origin",	root, String.Empty);
			int p			= XmlParser.ParseIntAttribute("p",			root, 1);
			int q			= XmlParser.ParseIntAttribute("q",			root, 1);
			double eqradius	= XmlParser.ParseDoubleAttribute("eqradius",root, 1.0);
			double npradius	= XmlParser.ParseDoubleAttribute("npradius",root, 1.0);
			double spradius	= XmlParser.ParseDoubleAttribute("spradius",root, 1.0);

			string himanifest = XmlParser.ParseStringAttribute("himanifest",	root, String.Empty);
			string lomanifest = XmlParser.ParseStringAttribute("lomanifest",	root, String.Empty);
			string colortex   = XmlParser.ParseStringAttribute("colortex",		root, String.Empty);

			rawcube component = new rawcube(parent, uid, frame, origin, p, q,
				eqradius, npradius, spradius,
				himanifest, lomanifest, colortex);
			return component;
		}

		private void async_download_and_replace_texture(
			Texture2D tex, String name, bool is_map_red_to_alpha)
		{
		    // Resizes the target to the downloaded image's size and can optionally copy red into
		    // alpha.
		    DownloadDoneDelegate download_done = delegate(Download download, WWW loader)
			{
				loader.LoadImageIntoTexture (this.temptex);

				Color[] pixels = this.temptex.GetPixels ();

				if (is_map_red_to_alpha)
				{
					for (int x = 0; x < pixels.Length; x++)
						pixels [x].a = pixels [x].r;
				}
				
				tex.Resize (this.temptex.width, this.temptex.height);
				tex.SetPixels (pixels);
				tex.Apply ();

				if (loader.error != null)
				{
					Console.Log (loader.error);
				}
			};

			DownloadFailDelegate download_fail = delegate (Download download) {};

			metaserver.get_file (DownloadQueueLocation.Front,
				DownloadPriority.High, name, null, download_done, download_fail);
		}

		private void async_download_and_replace_texture_set(
			Texture2D[] texlist, String name)
		{
			// Each manifest line has the form "cubeface, uidfilesize, natname". The natname of the
			// line at position x is loaded into texlist[x], in line order. The line count must not
			// exceed texlist's length.
			DownloadDoneDelegate download_done = delegate(Download download, WWW loader)
			{
				byte[] manifest_ = loader.bytes;
				if (loader.error != null)
					Console.Log (loader.error);
				Console.Log ("got manifest " + manifest_.Length);
				Console.Log (manifest_);
				Console.Log (loader.text);
				
				// Splitting on both '\n' and '\r' while dropping empty entries handles CRLF line
				// ends and blank lines.
				String[] lines = loader.text.Split (new char[] { '\n', '\r' },
					StringSplitOptions.RemoveEmptyEntries);

				int x = 0;
				// init by queueing a download of every texture.
				// if the highest resolution result happens to already be
				// stored in the cache, then the texture will get updated
				// instantly
				// otherwise it will get downloaded later, by the
				// heavyload mechanism
				foreach (String line in lines)
				{
					String[] parts = line.Split(new char[] { ',' },
						StringSplitOptions.RemoveEmptyEntries);

					// format is # cubeface , uidfilesize , natname
					String natname = parts [2];

					this.async_download_and_replace_texture (texlist [x], natname, false);

					x++;
				}
			};

			DownloadFailDelegate download_fail = delegate (Download download) {};

			metaserver.get_file (DownloadQueueLocation.Front,
				DownloadPriority.High, name, null, download_done, download_fail);
		}

		// constructor
		public	rawcube(SystemObject parent, string id,
					string frame, string origin, int p, int q,
						double eqradius, double npradius, double spradius,
					string himanifest, string lomanifest, string colortex)
			: base(parent, id)
		{
			this.frame = frame;
			this.origin = origin;
			this.p = p;
			this.eqradius = eqradius;

			this.himanifest = himanifest;
			this.is_himanifest_ready = false;

			Shader shader = Shader.Find("rawcube");

			// Mid-grey at half alpha: the texture shown by every tile in state 0.
			emptytex = new Texture2D (1, 1);
			emptytex.SetPixel(0, 0, new Color(0.5f, 0.5f, 0.5f, 0.5f));
			emptytex.Apply ();

			temptex = new Texture2D (1, 1, TextureFormat.RGB24, false);

			// One colour texture per cube face, starting at 1x1 and filled once the colortex
			// manifest downloads.
			Texture2D[] colortexlist = new Texture2D[6];
			for (int i = 0; i < 6; i++)
			{
				colortexlist [i] = new Texture2D (1, 1);
			}

			this.async_download_and_replace_texture_set(colortexlist, colortex);

			bool flip_texture_coordinates = true;

			GameObject root = new GameObject (id + "_root");
			root.transform.parent = parent.transform;
			Vector3d[] nhat_o = new Vector3d[6 * p * p];
			Vector3d[] center_oo = new Vector3d[6 * p * p];

			Material[] tilemat = new Material[6 * p * p];

			// allocate all the meshes
			for (int cubeface = 0; cubeface < 6; cubeface++)
			{
				for (int cubepu = 0; cubepu < p; cubepu++)
				{
					for (int cubepv = 0; cubepv < p; cubepv++)
					{
						int tid = cubeface * (p * p) + cubepu * p + cubepv;
						
						// For example, q = 4 gives 25 vertices, 16 quads and 96 triangle indices
						// per tile.
						int vsz = (q + 1) * (q + 1);
						int fsz = q * q;
						
						Vector3[] vert = new Vector3[vsz];
						Vector3[] norm = new Vector3[vsz];
						Vector2[] texc = new Vector2[vsz];
						Vector2[] texc2 = new Vector2[vsz];
						int[] face = new int[fsz * 6];
						
						// Index of the tile's first vertex in the face-wide grid, which is p*q+1
						// vertices wide. Adjacent tiles share edge vertices. With p = 2 and q = 4,
						// tile (1,1) starts at 1*9*4 + 1*4 = 40, i.e. row 4, column 4.
						int cv = cubepu * (p * q + 1) * q +     	// stepover scanlines in the parent tile
								 cubepv *  q;					// stepover scanline columns in the parent tile
						
						// calculate the tile vertices
						for (int u = 0; u < (q + 1); u++)
						{
							for (int v = 0; v < (q + 1); v++)
							{
								int w = cv + u * (p * q + 1) + v;

								int vdex = u * (q + 1) + v;

								// All three radii are divided by the same constant, so the
								// ellipsoid's proportions are kept.
								cubeface_parameterization(cubeface, p, q, w,
														  eqradius / 3396.2,
														  npradius / 3396.2,
														  spradius / 3396.2,
														  ref vert [vdex],
														  ref norm [vdex],
														  ref texc2 [vdex]);

								// texc spans 0..1 across this tile only, for the detail maps.
								// texc2 spans the whole face, for the colour map.
								texc[vdex].x = (float) ((double) v / (double) q);
								texc[vdex].y = (float) ((double) u / (double) q);
							} // v
						} // u

						// calculate the tile faces (triangles)
						for (int u = 0; u < q; u++)
						{
							for (int v = 0; v < q; v++)
							{
								int vb = u * (q + 1) + v;
								int fb = (u * q + v) * 6;
									
								// Splits each quad into the triangles (vb, vb+q+1, vb+q+2) and
								// (vb+q+2, vb+1, vb).
								if (flip_texture_coordinates)
								{
									face [fb + 0] = vb;
									face [fb + 1] = vb + (q + 1);
									face [fb + 2] = vb + (q + 1) + 1;
									face [fb + 3] = vb + (q + 1) + 1;
									face [fb + 4] = vb + 1;
									face [fb + 5] = vb;
								}
								else
								{
									// flip the vertex ordering on both triangles
									face [5 + fb] = vb;
									face [4 + fb] = vb + (q + 1);
									face [3 + fb] = vb + (q + 1) + 1;
									face [2 + fb] = vb + (q + 1) + 1;
									face [1 + fb] = vb + 1;
									face [0 + fb] = vb;
								}
								
							} // v
						} // u

						// Rotated before the tile normal and centre are taken, so nhat_o and
						// center_oo are in the Unity frame.
						iau_frame_to_explorer_frame(ref vert);
						iau_frame_to_explorer_frame(ref norm);

						// flip the sense of the triangles, which were declared for
						// cull_backface culling, since we are using cull_frontface culling
						// because we are inside the cube
						invert_triangle_winding(ref face);

						// in CUBIE mapping, the "origin" of the cube face is actually
						// at the bottom left corner of the bitmap, not the top left,
						// like for Mollweide projections etc.
						flip_texture_coordinates_vertically(ref texc);

						// normal and center of the tile, used for the
						// level-of-detail calculation
						Vector3 nhat_e = (norm[0] + norm[vsz - 1]).normalized;
						Vector3 center_ee = 0.5f * (vert[0] + vert[vsz - 1]);

						nhat_o[tid] = (Vector3d) nhat_e;
						center_oo[tid] = (Vector3d) center_ee;

						// allocate mesh objects
						Mesh mesh = new Mesh();

						// The digits are joined without separators. For example, face 1, row 2,
						// column 3 gives id + "_123".
						GameObject obj = new GameObject (id + "_" + cubeface + cubepu + cubepv);
						obj.transform.parent = root.transform;
						obj.AddComponent<MeshFilter> ();
						obj.AddComponent<MeshRenderer> ();
						obj.GetComponent<MeshFilter> ().mesh = mesh;

						Material material = new Material(shader);
						material.SetTexture ("_MainTex", emptytex);
						material.SetTexture ("_ColorTex", colortexlist [cubeface]);

						// Each tile owns its material. tilemat keeps them for the per-tile texture
						// swaps and for Dispose.
						obj.GetComponent<MeshRenderer>().sharedMaterial = material;

						mesh.vertices = vert;
						mesh.normals = norm;
						mesh.uv = texc; // colormap
						mesh.uv2 = texc2; // colormap
						mesh.triangles = face;
						mesh.Optimize();
						mesh.RecalculateBounds();
						
						tilemat[tid] = material;
					
					} // cubepv
				} // cubepu
			} // cubeface

			this.nhat_o = nhat_o;
			this.center_oo = center_oo;
			
			// All tiles start in state 0, matching the emptytex set on each material above.
			current = new int[6 * p * p];
			for (int n = 0; n < 6 * p * p; n++)
				current[n] = 0;

			inprogress = new bool[6 * p * p];
			for (int n = 0; n < 6 * p * p; n++)
				inprogress[n] = false;

			detail1tex = new Texture2D[6 * p * p];

			for (int n = 0; n < 6 * p * p; n++)
			{
				// Clamp wrapping keeps edge texels from wrapping to the opposite side of the tile.
				detail1tex[n] = new Texture2D(1, 1, TextureFormat.Alpha8, true);
				detail1tex[n].wrapMode = TextureWrapMode.Clamp;
			}

			detail2tex = new Texture2D[6 * p * p];

			for (int n = 0; n < 6 * p * p; n++)
			{
				detail2tex[n] = new Texture2D(1, 1, TextureFormat.Alpha8, true);
				detail2tex[n].wrapMode = TextureWrapMode.Clamp;
			}

			// Once lomanifest is available, every tile's low-resolution image is queued with red
			// copied into alpha.
			void_fn_void manifest_download = delegate()
			{	Console.Log("lomanifest downloaded");

				for (int i = 0; i < 6; i++)
				{
					for (int j = 0; j < p; j++)
					{
						for (int k = 0; k < p; k++)
						{
							int n = i * (p * p) + j * p + k;

							String name = metaserver.get_manifest_file_natname (
								lomanifest,
								"output-" + i + "-" + j + "-" + k + ".jpg");

							async_download_and_replace_texture(
								detail1tex[n],
								name, true); // true = 'map_red_to_alpha' (naive alpha map)
						}
					}
				}
			};

			metaserver.get_manifest(lomanifest, manifest_download, null);

			void_fn_void manifest_download_done = delegate()
			{	Console.Log("himanifest downloaded");
				this.is_himanifest_ready = true;
			};

			metaserver.get_manifest(himanifest, manifest_download_done, null);

			this.tilemat = tilemat;

			// Registration comes last, so update_rawcube_textures only ever sees fully built
			// cubes.
			rawcube.allrawcube.Add(this);
		}

                protected override void Dispose(bool disposing)
                {
                    // Unity textures and materials are destroyed whenever this runs. List removal
                    // and array release happen only when disposing is true.
                    if (!this.disposed)
                    {
                        if (this.emptytex != null) Texture2D.Destroy(this.emptytex);
                        if (this.temptex != null) Texture2D.Destroy(this.temptex);

                        if (this.tilemat != null)
                        {
                            foreach (Material x in this.tilemat)
                                Material.Destroy(x);
                        }

                        if (this.detail1tex != null)
                        {
                            foreach (Texture2D x in this.detail1tex)
                                Texture2D.Destroy(x);
                        }

                        if (this.detail2tex != null)
                        {
                            foreach (Texture2D x in this.detail2tex)
                                Texture2D.Destroy(x);
                        }

                        if (disposing)
                        {
                            rawcube.allrawcube.Remove(this);
                            this.nhat_o = null;
                            this.center_oo = null;
                            this.current = null;
                            this.inprogress = null;
                        }
                    }

                    base.Dispose(disposing);
                }


	// static methods
	//
	// converting coordinates back and forth
	// converting parameterizations to meshes

	// isn't it funny how something that starts with gl_ has nothing to do with OpenGL?

	public static void	gl_uvcoord_to_cubecoord(double[] uvcoord, int cubeface, ref double[] cubecoord)
	{
		// Maps uv in [0,1] to [-1,1]; c and d are the negations of a and b. For example, uv (0.25,
		// 1) gives a = -0.5, b = 1, c = 0.5, d = -1.
		double a = 2 * uvcoord [0] - 1;
		double b = 2 * uvcoord [1] - 1;
		double c = 1 - 2 * uvcoord [0]; // conj(x+iy) = x - iy
		double d = 1 - 2 * uvcoord [1];

		switch (cubeface)
		{
		case 0:
			cubecoord [2] = c;
			cubecoord [1] = d;
			cubecoord [0] = +1;
			break;
		case 1:
			cubecoord [2] = a;
			cubecoord [1] = d;
			cubecoord [0] = -1;
			break;
		case 2:
			cubecoord [0] = a;
			cubecoord [2] = b;
			cubecoord [1] = +1;
			break;
		case 3:
			cubecoord [0] = a;
			cubecoord [2] = d;
			cubecoord [1] = -1;
			break;
		case 4:
			cubecoord [0] = a;
			cubecoord [1] = d;
			cubecoord [2] = +1;
			break;
		case 5:
			cubecoord [0] = c;
			cubecoord [1] = d;
			cubecoord [2] = -1;
			break;
		// An unknown face number yields the +x axis point.
		default:
			cubecoord [0] = +1;
			cubecoord [1] = +0;
			cubecoord [2] = +0;
			break;
		}
	}

	public static int	gl_cubecoord_to_face(double[] cubecoord)
	{
		double x = Math.Abs(cubecoord [0]);
		double y = Math.Abs(cubecoord [1]);
		double z = Math.Abs(cubecoord [2]);

		// Packs three comparisons into bits. For (0.2, 0.9, 0.3) only y > z holds, giving 2, so
		// the y sign picks face 2 or 3. Ties fall through to face 0.
		int face =
				((x >  z) ? 1 : 0) * 1 +
				((y >  z) ? 1 : 0) * 2 +
				((x >  y) ? 1 : 0) * 4;
			
		switch (face)
		{
		case 5:
		case 7:
			if (cubecoord [0] >= 0)
				{ return 0; }   // x = +1 --- z, y
			else
				{ return 1; }   // x = -1 --- z, y
		case 2:
		case 3:
			if (cubecoord [1] >= 0)
				{ return 2; }   // z = +1 --- x, y
			else
				{ return 3; }   // z = -1 --- x, y
		case 0:
		case 4:
			if (cubecoord [2] >= 0)
				{ return 4; }    // y = +1 --- x, z
			else
				{ return 5; }    // y = -1 --- x, z
		}
		return 0;
	}

	/// <summary>
	/// The component on the chosen face's axis must be nonzero, since it becomes the divisor.
	/// </summary>
	public static void	gl_cubecoord_to_uvcoord(double[] cubecoord, int face, ref double[] uvcoord)
	{
		double x, y, z;

		double absx = Math.Abs(cubecoord[0]);
		double absy = Math.Abs(cubecoord[1]);
		double absz = Math.Abs(cubecoord[2]);

		switch (face)
		{
		case 0:
		case 1: // x = 1, -1
			if (cubecoord [0] >= 0)
			{ x = -cubecoord [2]; y = -cubecoord [1]; z = absx; }   // x = +1 --- z, y
			else
			{ x = cubecoord [2]; y = -cubecoord [1]; z = absx; }   // x = -1 --- z, y
			break;
		case 2:
		case 3: // y = +1, -1
			if (cubecoord [1] >= 0)
			{ x = cubecoord [0]; y = cubecoord [2]; z = absy; }    // z = +1 --- x, y
			else
			{ x = cubecoord [0]; y = -cubecoord [2]; z = absy; }   // z = -1 --- x, y
			break;
		case 4:
		case 5: // z = +1, -1
			if (cubecoord [2] >= 0)
			{ x = cubecoord [0]; y = -cubecoord [1]; z = absz; }    // y = +1 --- x, z
			else
			{ x = -cubecoord [0]; y = -cubecoord [1]; z = absz; }   // y = -1 --- x, z
			break;
		default:
			uvcoord [0] = 0.5;
			uvcoord [1] = 0.5;
			return;
		}

		// For face 0 and point (1, 0.5, -0.5): x = 0.5, y = -0.5, z = 1, so uv = (0.75, 0.25).
		uvcoord [0] = 0.5 * (x / z + 1);
		uvcoord [1] = 0.5 * (y / z + 1);
	}

	public static void	cubeface_parameterization(int cubeface, int p, int q, int cv,
		double eqradius, double npradius, double spradius,
		ref Vector3 vert, ref Vector3 norm, ref Vector2 texc)
	{
		double[] uv_v = new double[] { 0, 0 };
		double[] cs_v = new double[] { 0, 0, 0 };

		// cv is a row-major index into the face grid. For p = 2, q = 4 and cv = 40, uv = (4/8,
		// 4/8).
		uv_v [0] = (double) (cv % (p * q + 1)) / (double) (p * q);
		uv_v [1] = (double) (cv / (p * q + 1)) / (double) (p * q);

		gl_uvcoord_to_cubecoord(uv_v, cubeface, ref cs_v);

		Vector3d fat;
		fat.x = cs_v [0];
		fat.y = cs_v [1];
		fat.z = cs_v [2];
		// Projects the cube point onto the unit sphere before scaling it to the ellipsoid.
		fat.Normalize();

		// parameterization to give an ellipsoid with Z as the polar axis;
		// the polar radius depends on the hemisphere.

		double cvsq;

		// Only the polar radius depends on the hemisphere; x and y both use eqradius.
		if (fat.z >= 0)
		{
			cvsq = npradius * npradius;
		}
		else
		{
			cvsq = spradius * spradius;
		}

		double pvsq = eqradius * eqradius;
		double evsq = pvsq;

		// Scales the unit direction so that x²/a² + y²/b² + z²/c² = 1. For a sphere of radius r,
		// coeff = r.
		double coeff = Math.Sqrt(1 / (fat.x * fat.x / pvsq + fat.y * fat.y / evsq + fat.z * fat.z / cvsq));

		// solve R f = x, y, z; pt equals matrix (k/rx^2  0 0 )(x)
		//                                       (0 k/ry^2 0 )(y),     k = sqrt(x^2/rx^2 + y^2/ry^2 + z^2/rz^2)
		//                                       (0 0 k/rz^2)(z)
		// then
		// vert = position in cube space
		vert = (Vector3) (fat * coeff);

		// compute inv([k/rx^2  0 0 )
		//             ( 0 k/ry^2 0 ),     k = sqrt(x^2/rx^2 + y^2/ry^2 + z^2/rz^2)
		//             ( 0 0 k/rz^2)]
		Vector3d sat;
		// The gradient of the ellipsoid equation is the surface normal.
		sat.x = fat.x / pvsq;
		sat.y = fat.y / evsq;
		sat.z = fat.z / cvsq;
		sat.Normalize();

		// store in normal ptr
		norm.x = (float) sat.x;
		norm.y = (float) sat.y;
		norm.z = (float) sat.z;

		norm.Normalize();

		// flip coordinate to get correct map mapping
		texc.x = (float) uv_v [0];
		texc.y = 1 - (float) uv_v [1];
	}

	// convert from meters in lunar iau radian frame
	// to kilometers in lunar iau radian frame
	public static void convert_to_kilometers(ref Vector3[] v)
	{
		for (int n = 0; n < v.Length; n++)
		{
			v[n].x = (float) (v[n].x * 0.001);
			v[n].y = (float) (v[n].y * 0.001);
			v[n].z = (float) (v[n].z * 0.001);
		}
	}

	// rotation from an IAU coordinate system (Z is up)
	// to the Unity left-handed Y-is-up coordinate system
	// used inside /Objects.
	public static void iau_frame_to_explorer_frame(ref Vector3 v)
	{
		float x = v [0];
		float y = v [1];
		float z = v [2];

		// Maps (x, y, z) to (-y, z, x). For example, IAU +Z (0,0,1) becomes (0,1,0), Unity's up.
		v[0] = -y;
		v[1] =  z;
		v[2] =  x;
	}

	public static void iau_frame_to_explorer_frame(ref Vector3[] v)
	{
		for (int n = 0; n < v.Length; n++)
		{
			float x = v [n][0];
			float y = v [n][1];
			float z = v [n][2];

			v[n][0] = -y;
			v[n][1] =  z;
			v[n][2] =  x;
		}
	}

	// inverts triangle list faces so that their order is reversed
	// used to flip from cull_backface to cull_frontface
	public static void invert_triangle_winding(ref int[] face)
	{
		// Swapping each triangle's second and third index reverses its winding. The length must be
		// a multiple of 3.
		for (int n = 0; n < face.Length; n += 3)
		{
			int t = face [n + 1];
			int u = face [n + 2];
			face [n + 1] = u;
			face [n + 2] = t;
		}
	}

	public static void flip_texture_coordinates_vertically(ref Vector2[] v)
	{
		for (int n = 0; n < v.Length; n++)
		{
			v [n][1] = 1.0f - v [n][1];
		}
	} // flip_texture_coordinates_vertically

	} // class rawcube

}
