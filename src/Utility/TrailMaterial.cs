// A class for the trail material.
namespace Explorer.Utility {
	/// <summary>
	/// Holds the source text of the ComputedTrails shader as one string. Its vertex programs repeat
	/// the WorldTransform.Transform mapping on the GPU. The vertex position and its normal are each
	/// offset by _TransformOrigin. Each is kept if its length is at most _TransformParams.x +
	/// _TransformParams.z; otherwise its length becomes x + (length − x)^w, capped at y. The
	/// _TransformParams default holds transitionDistance, farDistance, the threshold offset and the
	/// 0.7 exponent, so changing those constants also means changing this default.
	/// </summary>
	class TrailMaterial {
		/// <summary>
		/// The vertex is pushed sideways along normalize(cross(pos − ppos, pos)), where ppos is the
		/// transformed normal. The push is scaled by length(pos) · _RenderParams.w and by clamp(2.5
		/// − 3 · tangent.x / _RenderParams.z, 0, 1), and goes to the minus side when tangent.z &gt;
		/// 0. Alpha is _Color.w · clamp(1 − tangent.x / (_RenderParams.z + 1), 0, 1). With the
		/// default _RenderParams of (0,0,1,1), tangent.x = 0.5 gives full width and an alpha of 0.5
		/// · 0.75 = 0.375. Fragments output 2 · colour · _TintColor, added with Blend SrcAlpha One
		/// and without depth writes.
		/// </summary>
		public static string TrailMaterialString = "Shader \"ComputedTrails\" {\nProperties {\n" +
			"\t_Color (\"Color and maximum Alpha\", Color) = (1, 0, 1, 0.5)\n" +
			"\n" +
			"\t_TransformOrigin (\"Transform Origin\", Vector) = (0,0,0,0)\n" +
			"\n" +
			"\t//These parameters come from Assets/Scripts/Explorer/WorldTransform.cs\n" +
			"\t_TransformParams (\"WorldTransform Parameters\", Vector) = (2000000, 9000000, 0.304551, 0.7)\n" +
			"\n" +
			"\t_RenderParams (\"Trail rendering parameters\", Vector) = (0, 0, 1, 1)\n" +
			"\n" +
			"\t_TintColor (\"Tint Color\", Color) = (0.5,0.5,0.5,0.5)\n" +
			"}\n" +
			"\n" +
			"Category {\n" +
			"\tTags { \"Queue\"=\"Transparent\" \"IgnoreProjector\"=\"True\" \"RenderType\"=\"Transparent\" }\n" +
			"\tBlend SrcAlpha One\n" +
			"\tAlphaTest Greater .01\n" +
			"\tColorMask RGB\n" +
			"\tCull Off Lighting Off ZWrite Off Fog { Color (0,0,0,0) }\n" +
			"\n" +
			"\tSubShader {\n" +
			"\t\tPass {\n" +
			"\t\t\n" +
			"Program \"vp\" {\n" +
			"// Vertex combos: 1\n" +
			"//   opengl - ALU: 64 to 64\n" +
			"//   d3d9 - ALU: 83 to 83\n" +
			"SubProgram \"opengl \" {\n" +
			"Keywords { }\n" +
			"Bind \"vertex\" Vertex\n" +
			"Bind \"normal\" Normal\n" +
			"Bind \"tangent\" ATTR14\n" +
			"Vector 5 [_Color]\n" +
			"Vector 6 [_TransformOrigin]\n" +
			"Vector 7 [_TransformParams]\n" +
			"Vector 8 [_RenderParams]\n" +
			"\"!!ARBvp1.0\n" +
			"# 64 ALU\n" +
			"PARAM c[9] = { { 0, 3, 2.5, 1 },\n" +
			"\t\tstate.matrix.mvp,\n" +
			"\t\tprogram.local[5..8] };\n" +
			"TEMP R0;\n" +
			"TEMP R1;\n" +
			"TEMP R2;\n" +
			"TEMP R3;\n" +
			"ADD R0.xyz, vertex.normal, c[6];\n" +
			"DP3 R0.w, R0, R0;\n" +
			"RSQ R1.x, R0.w;\n" +
			"RCP R0.w, R1.x;\n" +
			"ADD R1.y, R0.w, -c[7].x;\n" +
			"POW R1.y, R1.y, c[7].w;\n" +
			"ADD R1.y, R1, c[7].x;\n" +
			"MIN R1.w, R1.y, c[7].y;\n" +
			"MUL R1.xyz, R1.x, R0;\n" +
			"MAD R2.xyz, R1, R1.w, -R0;\n" +
			"ADD R1.w, c[7].x, c[7].z;\n" +
			"SGE R2.w, R1, R0;\n" +
			"ADD R1.xyz, vertex.position, c[6];\n" +
			"ABS R3.x, R2.w;\n" +
			"DP3 R0.w, R1, R1;\n" +
			"RSQ R2.w, R0.w;\n" +
			"RCP R0.w, R2.w;\n" +
			"SGE R1.w, R1, R0;\n" +
			"SGE R3.x, c[0], R3;\n" +
			"MAD R2.xyz, R2, R3.x, R0;\n" +
			"ABS R1.w, R1;\n" +
			"MUL R0.xyz, R2.w, R1;\n" +
			"ADD R3.x, R0.w, -c[7];\n" +
			"POW R2.w, R3.x, c[7].w;\n" +
			"ADD R0.w, R2, c[7].x;\n" +
			"MIN R0.w, R0, c[7].y;\n" +
			"MAD R0.xyz, R0, R0.w, -R1;\n" +
			"SGE R1.w, c[0].x, R1;\n" +
			"MAD R0.xyz, R0, R1.w, R1;\n" +
			"ADD R1.xyz, R0, -R2;\n" +
			"MUL R2.xyz, R1.zxyw, R0.yzxw;\n" +
			"MAD R1.xyz, R1.yzxw, R0.zxyw, -R2;\n" +
			"DP3 R0.w, R1, R1;\n" +
			"RSQ R0.w, R0.w;\n" +
			"MUL R1.xyz, R0.w, R1;\n" +
			"DP3 R0.w, R0, R0;\n" +
			"RCP R1.w, c[8].z;\n" +
			"RSQ R0.w, R0.w;\n" +
			"MUL R1.w, vertex.attrib[14].x, R1;\n" +
			"RCP R0.w, R0.w;\n" +
			"MUL R0.w, R0, c[8];\n" +
			"MAD R1.w, -R1, c[0].y, c[0].z;\n" +
			"MUL R1.xyz, R1, R0.w;\n" +
			"MIN R1.w, R1, c[0];\n" +
			"MAX R0.w, R1, c[0].x;\n" +
			"MUL R1.xyz, R1, R0.w;\n" +
			"SLT R1.w, c[0].x, vertex.attrib[14].z;\n" +
			"MAD R2.xyz, -R1, R1.w, R0;\n" +
			"ABS R0.w, R1;\n" +
			"SGE R0.x, c[0], R0.w;\n" +
			"MAD R0.xyz, R1, R0.x, R2;\n" +
			"MOV R0.w, c[0];\n" +
			"MOV R1.x, c[0].w;\n" +
			"ADD R1.x, R1, c[8].z;\n" +
			"RCP R1.x, R1.x;\n" +
			"MAD R1.x, -vertex.attrib[14], R1, c[0].w;\n" +
			"DP4 result.position.w, R0, c[4];\n" +
			"DP4 result.position.z, R0, c[3];\n" +
			"DP4 result.position.y, R0, c[2];\n" +
			"MIN R1.x, R1, c[0].w;\n" +
			"DP4 result.position.x, R0, c[1];\n" +
			"MAX R0.x, R1, c[0];\n" +
			"MOV result.color.xyz, c[5];\n" +
			"MUL result.color.w, R0.x, c[5];\n" +
			"END\n" +
			"# 64 instructions, 4 R-regs\n" +
			"\"\n" +
			"}\n" +
			"\n" +
			"SubProgram \"d3d9 \" {\n" +
			"Keywords { }\n" +
			"Bind \"vertex\" Vertex\n" +
			"Bind \"normal\" Normal\n" +
			"Bind \"tangent\" TexCoord2\n" +
			"Matrix 0 [glstate_matrix_mvp]\n" +
			"Vector 4 [_Color]\n" +
			"Vector 5 [_TransformOrigin]\n" +
			"Vector 6 [_TransformParams]\n" +
			"Vector 7 [_RenderParams]\n" +
			"\"vs_2_0\n" +
			"; 83 ALU\n" +
			"def c8, 0.00000000, 3.00000000, 2.50000000, 1.00000000\n" +
			"dcl_position0 v0\n" +
			"dcl_normal0 v1\n" +
			"dcl_tangent0 v2\n" +
			"add r0.xyz, v1, c5\n" +
			"dp3 r0.w, r0, r0\n" +
			"rsq r0.w, r0.w\n" +
			"rcp r2.x, r0.w\n" +
			"add r2.y, r2.x, -c6.x\n" +
			"pow r1, r2.y, c6.w\n" +
			"mov r1.w, r1.x\n" +
			"mul r1.xyz, r0.w, r0\n" +
			"add r1.w, r1, c6.x\n" +
			"add r0.w, c6.x, c6.z\n" +
			"min r2.y, r1.w, c6\n" +
			"slt r1.w, r0, r2.x\n" +
			"mul r2.xyz, r1, r2.y\n" +
			"max r1.w, -r1, r1\n" +
			"slt r2.w, c8.x, r1\n" +
			"add r1.xyz, v0, c5\n" +
			"add r3.x, -r2.w, c8.w\n" +
			"mul r0.xyz, r0, r3.x\n" +
			"dp3 r1.w, r1, r1\n" +
			"rsq r1.w, r1.w\n" +
			"rcp r3.x, r1.w\n" +
			"mad r2.xyz, r2.w, r2, r0\n" +
			"slt r2.w, r0, r3.x\n" +
			"add r3.y, r3.x, -c6.x\n" +
			"pow r0, r3.y, c6.w\n" +
			"max r0.y, -r2.w, r2.w\n" +
			"slt r0.w, c8.x, r0.y\n" +
			"add r2.w, r0.x, c6.x\n" +
			"add r0.y, -r0.w, c8.w\n" +
			"mul r0.xyz, r1, r0.y\n" +
			"mul r1.xyz, r1.w, r1\n" +
			"min r2.w, r2, c6.y\n" +
			"mul r1.xyz, r1, r2.w\n" +
			"mad r0.xyz, r0.w, r1, r0\n" +
			"add r1.xyz, r0, -r2\n" +
			"mul r2.xyz, r1.zxyw, r0.yzxw\n" +
			"mad r1.xyz, r1.yzxw, r0.zxyw, -r2\n" +
			"dp3 r0.w, r1, r1\n" +
			"rsq r0.w, r0.w\n" +
			"mul r1.xyz, r0.w, r1\n" +
			"dp3 r0.w, r0, r0\n" +
			"rcp r1.w, c7.z\n" +
			"rsq r0.w, r0.w\n" +
			"mul r1.w, v2.x, r1\n" +
			"rcp r0.w, r0.w\n" +
			"mul r0.w, r0, c7\n" +
			"mul r1.xyz, r1, r0.w\n" +
			"slt r0.w, c8.x, v2.z\n" +
			"mad r1.w, -r1, c8.y, c8.z\n" +
			"min r1.w, r1, c8\n" +
			"max r1.w, r1, c8.x\n" +
			"mad r2.xyz, -r1, r1.w, r0\n" +
			"max r3.x, -r0.w, r0.w\n" +
			"sge r2.w, c8.x, r0\n" +
			"sge r0.w, r0, c8.x\n" +
			"mul r0.w, r0, r2\n" +
			"slt r2.w, c8.x, r3.x\n" +
			"add r3.x, -r2.w, c8.w\n" +
			"mul r0.xyz, r0, r3.x\n" +
			"max r0.w, -r0, r0\n" +
			"slt r0.w, c8.x, r0\n" +
			"mad r0.xyz, r2.w, r2, r0\n" +
			"add r3.x, -r0.w, c8.w\n" +
			"mul r2.xyz, r0, r3.x\n" +
			"mad r0.xyz, r1, r1.w, r0\n" +
			"mad r0.xyz, r0.w, r0, r2\n" +
			"mov r0.w, c8\n" +
			"mov r1.x, c7.z\n" +
			"add r1.x, c8.w, r1\n" +
			"rcp r1.x, r1.x\n" +
			"mad r1.x, -v2, r1, c8.w\n" +
			"dp4 oPos.w, r0, c3\n" +
			"dp4 oPos.z, r0, c2\n" +
			"dp4 oPos.y, r0, c1\n" +
			"min r1.x, r1, c8.w\n" +
			"dp4 oPos.x, r0, c0\n" +
			"max r0.x, r1, c8\n" +
			"mov oD0.xyz, c4\n" +
			"mul oD0.w, r0.x, c4\n" +
			"\"\n" +
			"}\n" +
			"\n" +
			"SubProgram \"gles \" {\n" +
			"Keywords { }\n" +
			"\"!!GLES\n" +
			"#define SHADER_API_GLES 1\n" +
			"#define tex2D texture2D\n" +
			"\n" +
			"\n" +
			"#ifdef VERTEX\n" +
			"#define gl_ModelViewProjectionMatrix glstate_matrix_mvp\n" +
			"uniform mat4 glstate_matrix_mvp;\n" +
			"\n" +
			"varying lowp vec4 xlv_COLOR;\n" +
			"\n" +
			"uniform highp vec4 _TransformParams;\n" +
			"uniform highp vec4 _TransformOrigin;\n" +
			"uniform highp vec4 _RenderParams;\n" +
			"uniform highp vec4 _Color;\n" +
			"attribute vec4 _glesTANGENT;\n" +
			"attribute vec3 _glesNormal;\n" +
			"attribute vec4 _glesVertex;\n" +
			"void main ()\n" +
			"{\n" +
			"  vec3 tmpvar_1;\n" +
			"  tmpvar_1 = _glesNormal;\n" +
			"  vec4 tmpvar_2;\n" +
			"  tmpvar_2 = _glesTANGENT;\n" +
			"  lowp vec4 tmpvar_3;\n" +
			"  highp vec3 ppos;\n" +
			"  highp vec3 pos;\n" +
			"  highp vec3 tmpvar_4;\n" +
			"  tmpvar_4 = (_TransformOrigin.xyz + _glesVertex.xyz);\n" +
			"  highp float tmpvar_5;\n" +
			"  tmpvar_5 = length (tmpvar_4);\n" +
			"  if ((tmpvar_5 <= (_TransformParams.x + _TransformParams.z))) {\n" +
			"    pos = tmpvar_4;\n" +
			"  } else {\n" +
			"    pos = (normalize (tmpvar_4) * min (_TransformParams.y, (_TransformParams.x + pow ((tmpvar_5 - _TransformParams.x), _TransformParams.w))));\n" +
			"  };\n" +
			"  highp vec3 tmpvar_6;\n" +
			"  tmpvar_6 = (_TransformOrigin.xyz + tmpvar_1);\n" +
			"  highp float tmpvar_7;\n" +
			"  tmpvar_7 = length (tmpvar_6);\n" +
			"  if ((tmpvar_7 <= (_TransformParams.x + _TransformParams.z))) {\n" +
			"    ppos = tmpvar_6;\n" +
			"  } else {\n" +
			"    ppos = (normalize (tmpvar_6) * min (_TransformParams.y, (_TransformParams.x + pow ((tmpvar_7 - _TransformParams.x), _TransformParams.w))));\n" +
			"  };\n" +
			"  highp vec3 tmpvar_8;\n" +
			"  tmpvar_8 = ((normalize (cross ((pos - ppos), pos)) * (length (pos) * _RenderParams.w)) * clamp ((2.5 - (3.0 * (tmpvar_2.x / _RenderParams.z))), 0.0, 1.0));\n" +
			"  if ((tmpvar_2.z > 0.0)) {\n" +
			"    pos = (pos - tmpvar_8);\n" +
			"  } else {\n" +
			"    pos = (pos + tmpvar_8);\n" +
			"  };\n" +
			"  highp vec4 tmpvar_9;\n" +
			"  tmpvar_9.w = 1.0;\n" +
			"  tmpvar_9.xyz = pos;\n" +
			"  highp vec4 tmpvar_10;\n" +
			"  tmpvar_10.xyz = _Color.xyz;\n" +
			"  tmpvar_10.w = (_Color.w * clamp ((1.0 - (tmpvar_2.x / (_RenderParams.z + 1.0))), 0.0, 1.0));\n" +
			"  tmpvar_3 = tmpvar_10;\n" +
			"  gl_Position = (gl_ModelViewProjectionMatrix * tmpvar_9);\n" +
			"  xlv_COLOR = tmpvar_3;\n" +
			"}\n" +
			"\n" +
			"\n" +
			"\n" +
			"#endif\n" +
			"#ifdef FRAGMENT\n" +
			"\n" +
			"varying lowp vec4 xlv_COLOR;\n" +
			"uniform highp vec4 _TintColor;\n" +
			"void main ()\n" +
			"{\n" +
			"  gl_FragData[0] = ((2.0 * xlv_COLOR) * _TintColor);\n" +
			"}\n" +
			"\n" +
			"\n" +
			"\n" +
			"#endif\"\n" +
			"}\n" +
			"\n" +
			"SubProgram \"glesdesktop \" {\n" +
			"Keywords { }\n" +
			"\"!!GLES\n" +
			"#define SHADER_API_GLES 1\n" +
			"#define tex2D texture2D\n" +
			"\n" +
			"\n" +
			"#ifdef VERTEX\n" +
			"#define gl_ModelViewProjectionMatrix glstate_matrix_mvp\n" +
			"uniform mat4 glstate_matrix_mvp;\n" +
			"\n" +
			"varying lowp vec4 xlv_COLOR;\n" +
			"\n" +
			"uniform highp vec4 _TransformParams;\n" +
			"uniform highp vec4 _TransformOrigin;\n" +
			"uniform highp vec4 _RenderParams;\n" +
			"uniform highp vec4 _Color;\n" +
			"attribute vec4 _glesTANGENT;\n" +
			"attribute vec3 _glesNormal;\n" +
			"attribute vec4 _glesVertex;\n" +
			"void main ()\n" +
			"{\n" +
			"  vec3 tmpvar_1;\n" +
			"  tmpvar_1 = _glesNormal;\n" +
			"  vec4 tmpvar_2;\n" +
			"  tmpvar_2 = _glesTANGENT;\n" +
			"  lowp vec4 tmpvar_3;\n" +
			"  highp vec3 ppos;\n" +
			"  highp vec3 pos;\n" +
			"  highp vec3 tmpvar_4;\n" +
			"  tmpvar_4 = (_TransformOrigin.xyz + _glesVertex.xyz);\n" +
			"  highp float tmpvar_5;\n" +
			"  tmpvar_5 = length (tmpvar_4);\n" +
			"  if ((tmpvar_5 <= (_TransformParams.x + _TransformParams.z))) {\n" +
			"    pos = tmpvar_4;\n" +
			"  } else {\n" +
			"    pos = (normalize (tmpvar_4) * min (_TransformParams.y, (_TransformParams.x + pow ((tmpvar_5 - _TransformParams.x), _TransformParams.w))));\n" +
			"  };\n" +
			"  highp vec3 tmpvar_6;\n" +
			"  tmpvar_6 = (_TransformOrigin.xyz + tmpvar_1);\n" +
			"  highp float tmpvar_7;\n" +
			"  tmpvar_7 = length (tmpvar_6);\n" +
			"  if ((tmpvar_7 <= (_TransformParams.x + _TransformParams.z))) {\n" +
			"    ppos = tmpvar_6;\n" +
			"  } else {\n" +
			"    ppos = (normalize (tmpvar_6) * min (_TransformParams.y, (_TransformParams.x + pow ((tmpvar_7 - _TransformParams.x), _TransformParams.w))));\n" +
			"  };\n" +
			"  highp vec3 tmpvar_8;\n" +
			"  tmpvar_8 = ((normalize (cross ((pos - ppos), pos)) * (length (pos) * _RenderParams.w)) * clamp ((2.5 - (3.0 * (tmpvar_2.x / _RenderParams.z))), 0.0, 1.0));\n" +
			"  if ((tmpvar_2.z > 0.0)) {\n" +
			"    pos = (pos - tmpvar_8);\n" +
			"  } else {\n" +
			"    pos = (pos + tmpvar_8);\n" +
			"  };\n" +
			"  highp vec4 tmpvar_9;\n" +
			"  tmpvar_9.w = 1.0;\n" +
			"  tmpvar_9.xyz = pos;\n" +
			"  highp vec4 tmpvar_10;\n" +
			"  tmpvar_10.xyz = _Color.xyz;\n" +
			"  tmpvar_10.w = (_Color.w * clamp ((1.0 - (tmpvar_2.x / (_RenderParams.z + 1.0))), 0.0, 1.0));\n" +
			"  tmpvar_3 = tmpvar_10;\n" +
			"  gl_Position = (gl_ModelViewProjectionMatrix * tmpvar_9);\n" +
			"  xlv_COLOR = tmpvar_3;\n" +
			"}\n" +
			"\n" +
			"\n" +
			"\n" +
			"#endif\n" +
			"#ifdef FRAGMENT\n" +
			"\n" +
			"varying lowp vec4 xlv_COLOR;\n" +
			"uniform highp vec4 _TintColor;\n" +
			"void main ()\n" +
			"{\n" +
			"  gl_FragData[0] = ((2.0 * xlv_COLOR) * _TintColor);\n" +
			"}\n" +
			"\n" +
			"\n" +
			"\n" +
			"#endif\"\n" +
			"}\n" +
			"\n" +
			"}\n" +
			"Program \"fp\" {\n" +
			"// Fragment combos: 1\n" +
			"//   opengl - ALU: 2 to 2, TEX: 0 to 0\n" +
			"//   d3d9 - ALU: 3 to 3\n" +
			"SubProgram \"opengl \" {\n" +
			"Keywords { }\n" +
			"Vector 0 [_TintColor]\n" +
			"\"!!ARBfp1.0\n" +
			"OPTION ARB_precision_hint_fastest;\n" +
			"# 2 ALU, 0 TEX\n" +
			"PARAM c[2] = { program.local[0],\n" +
			"\t\t{ 2 } };\n" +
			"TEMP R0;\n" +
			"MUL R0, fragment.color.primary, c[0];\n" +
			"MUL result.color, R0, c[1].x;\n" +
			"END\n" +
			"# 2 instructions, 1 R-regs\n" +
			"\"\n" +
			"}\n" +
			"\n" +
			"SubProgram \"d3d9 \" {\n" +
			"Keywords { }\n" +
			"Vector 0 [_TintColor]\n" +
			"\"ps_2_0\n" +
			"; 3 ALU\n" +
			"def c1, 2.00000000, 0, 0, 0\n" +
			"dcl v0\n" +
			"mul r0, v0, c0\n" +
			"mul r0, r0, c1.x\n" +
			"mov oC0, r0\n" +
			"\"\n" +
			"}\n" +
			"\n" +
			"SubProgram \"gles \" {\n" +
			"Keywords { }\n" +
			"\"!!GLES\"\n" +
			"}\n" +
			"\n" +
			"SubProgram \"glesdesktop \" {\n" +
			"Keywords { }\n" +
			"\"!!GLES\"\n" +
			"}\n" +
			"\n" +
			"}\n" +
			"\n" +
			"#LINE 99\n" +
			" \n" +
			"\t\t}\n" +
			"\t} \t\n" +
			"}\n" +
			"}\n";
	}
}
