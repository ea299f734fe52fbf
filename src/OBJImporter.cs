/*
 * Parses OBJ text into Unity meshes, one per group. The constructor reads all lines once,
 * collecting every position, UV, normal and face corner into one combined MeshData and recording
 * for each group a list of triangle corner indices into it. GenerateMeshes then walks each group's
 * triangles, merges corners that share a position (and, unless skipped, UV and normal), and builds
 * a Mesh with its own compact vertex arrays. The x axis of positions and normals is negated while
 * parsing, so GenerateMeshes reverses each triangle's index order.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

public class OBJImporter
{
	/// <summary>
	/// One entry per group, starting with a "default" group; each fills only Triangles,
	/// FaceDataIndices and Name.
	/// </summary>
	List<MeshData> meshDataList;
	/// <summary>
	/// Shared pools: the 1-based OBJ indices in the face triples point into its Vertices, UVs and
	/// Normals.
	/// </summary>
	private MeshData allInOneMesh;

	public OBJImporter(string objLines, float scaleFactor)
	{
		meshDataList = new List<MeshData>();
		// scaleFactor multiplies only positions, not UVs or normals.
		allInOneMesh = populateMeshStruct(meshDataList, objLines, scaleFactor);
	}

	public Mesh[] GenerateMeshes(bool skipUVAndNormal)
	{
		var uv = Vector2.zero; 
		var normal = Vector3.zero; 
		bool hasUV = false;
		bool hasNormal = false;
		Mesh mesh = null;
		var meshes = new List<Mesh>();

		foreach (MeshData md in meshDataList)
		{
			// A group with no faces, such as an empty "default" group, yields no mesh.
			if (md.Triangles == null)
			{
				continue;
			}
			var verticesCount = md.Triangles.Count;
			var vertices = new List<Vector3>(verticesCount);
			var normals = new List<Vector3>(verticesCount);
			var uvs = new List<Vector2>(verticesCount);
			// Copied so each entry can be rewritten in place from a global corner index to an
			// index into this mesh's own vertices.
			var triangles = md.Triangles.ToArray();

			var vertexIndex = 0;
			for (int i = 0; i < verticesCount; i++)
			{
				// data holds [vertex, uv, normal] as 1-based indices; a 0 means the corner lacked
				// that part.
				var data = allInOneMesh.FaceDataIndices[ triangles[i] ];
				Vector3 v = allInOneMesh.Vertices[data[0] - 1];			

				// hasUV and hasNormal are set per corner; uv and normal keep the last values when
				// a corner lacks them.
				if (hasUV = (data[1] >= 1))
				{
					uv = allInOneMesh.UVs[data[1] - 1];
				}
				if (hasNormal = (data[2] >= 1))
				{
					normal = allInOneMesh.Normals[data[2] - 1];
				}

				// Only an exact position already added counts as a match; the linear search makes
				// each group's cost grow with the square of its corner count.
				int j = vertices.IndexOf(v);
				if (j == -1)
				{
					vertices.Add(v);
					if (hasUV)
					{
						uvs.Add(uv);
					}
					if (hasNormal)
					{
						normals.Add(normal);
					}
					triangles[i] = vertexIndex++;
				}
				else
				{
					bool addNewVertex = false;
					// A missing part, or an empty list so far, counts as a match; otherwise the
					// value stored at index j is compared.
					bool same_uv = !hasUV || (hasUV && (uvs.Count == 0 || uvs[j].Equals(uv)));
					bool same_nor = !hasNormal || (hasNormal && (normals.Count == 0 || normals[j].Equals(normal)));
					if (
							(skipUVAndNormal) || 
							(same_nor && same_uv) //原算法很强大，当有重复uv和normal的时候，因为不重复而被扔掉，
												  //但是由于我们导出的uv素材是有重复的，normal是没有重复的，所以加上first if
												  //让uv相同的也加进去
						)
					{
						// With skipUVAndNormal set, any corner at an equal position reuses vertex
						// j whatever its UV or normal.
						triangles[i] = j;
					}
					else
					{
						addNewVertex = true;
					}

					if (addNewVertex)
					{
						vertices.Add(v);
						if (hasUV)
						{
							uvs.Add(uv);
						}
						if (hasNormal)
						{
							normals.Add(normal);
						}
						triangles[i] = vertexIndex++;
					}
				}
			}

			mesh = new Mesh();
			mesh.vertices = vertices.ToArray();
			// Unity needs uv and normal arrays as long as the vertex array, so a partial set is
			// replaced by a zeroed array of that length.
			if ((uvs.Count > 0) && (uvs.Count == vertices.Count))
			{
				mesh.uv = uvs.ToArray();
			}
			else//IPADTEST_FIT_UV 必须设置为默认的(0,0)，不然在ipad1等机型中零件模型会出现只有只覆盖模型的1个uv块面积的黑色块绘制不出来
			{
				mesh.uv = new Vector2[vertices.Count];
			}
			if ((normals.Count > 0) && (normals.Count == vertices.Count))
			{
				mesh.normals = normals.ToArray();
			}
			else
			{
				mesh.normals = new Vector3[vertices.Count];
			}
			// Negating x while parsing mirrors the mesh and flips its winding; reversing each
			// triple, e.g. (0,1,2) to (2,1,0), turns the faces back outward.
			for (int i = 0; i < verticesCount; i+= 3)
			{
				Array.Reverse(triangles, i, 3);
			}
			mesh.triangles = triangles;
			mesh.name = md.Name;
			// Bounds are recomputed after the vertices are assigned.
			mesh.RecalculateBounds();
			meshes.Add(mesh);
		}

		return meshes.ToArray();
	}

	private static MeshData populateMeshStruct(List<MeshData> meshDataList, string lines, float scaleFactor)
	{
		var spaceSeparator = new char[] { ' ' };
		var slashSeparator = new char[] { '/' };
		string[] strArray; 
		int vertexIndex = 0, faceIndex = 0;

		// Half the character count serves only as starting capacity for the lists.
		int estimatedLength = lines.Length / 2;
		var vertices = new List<Vector3>(estimatedLength);
		var normals = new List<Vector3>(estimatedLength);
		var uvs = new List<Vector2>(estimatedLength);
		var triangles = new List<int>(estimatedLength);
		var allFaceIndices = new List<int[]>();		

		// Becomes the combined pool returned to the constructor; it is not added to meshDataList.
		var meshData = new MeshData();
		MeshData curMeshData = new MeshData { Name = "default" };
		meshDataList.Add(curMeshData);

		using (var reader = new StringReader(lines))
		{
			string line;
			while((line = reader.ReadLine()) != null)
			{
				// Pairs of spaces are reduced to one before splitting, and Split keeps at most 50
				// tokens.
				line = line.Trim().Replace("  ", " ");
				strArray = line.Split(spaceSeparator, 50);

				switch (strArray[0])
				{
					case "g":
						curMeshData = new MeshData(); 
						curMeshData.Name = strArray[1];
						meshDataList.Add(curMeshData);
						faceIndex = 0;
						break;
					case "v":
						// x is negated and all three axes are scaled by scaleFactor.
						vertices.Add(new Vector3(Convert.ToSingle(strArray[1], CultureInfo.InvariantCulture) * -scaleFactor, Convert.ToSingle(strArray[2], CultureInfo.InvariantCulture) * scaleFactor, Convert.ToSingle(strArray[3], CultureInfo.InvariantCulture) * scaleFactor));
						break;
					case "vt":
						// u is negated for "vt" and "vt1" but kept as is for "vt2".
						uvs.Add(new Vector2(-Convert.ToSingle(strArray[1], CultureInfo.InvariantCulture), Convert.ToSingle(strArray[2], CultureInfo.InvariantCulture)));
						break;
					case "vt1":
						uvs.Add(new Vector2(-Convert.ToSingle(strArray[1], CultureInfo.InvariantCulture), Convert.ToSingle(strArray[2], CultureInfo.InvariantCulture)));
						break;
					case "vt2":
						uvs.Add(new Vector2(Convert.ToSingle(strArray[1], CultureInfo.InvariantCulture), Convert.ToSingle(strArray[2], CultureInfo.InvariantCulture)));
						break;
					case "vn":
						// x is negated to match the mirrored positions; normals are not scaled.
						normals.Add(new Vector3(-Convert.ToSingle(strArray[1], CultureInfo.InvariantCulture), Convert.ToSingle(strArray[2], CultureInfo.InvariantCulture), Convert.ToSingle(strArray[3], CultureInfo.InvariantCulture)));
						break;
					// An "f" before any "g" goes to the group "default".
					case "f":
						// f 1/1/1 2/2/1 3/3/1 4/4/1
						var i = 1;
						// Global corner numbers of this face, used for triangulation below.
						var localVertexIndex = new List<int>();
						var localFaceIndices = new List<int>();
						//赋值语句返回赋值后的索引对象
						var vertexIndices = (curMeshData.FaceDataIndices == null) 
											//if
											? (curMeshData.FaceDataIndices = new List<int[]>())
											//else
											: curMeshData.FaceDataIndices;
						//赋值语句返回赋值后的索引对象
						var triangleIndices = (curMeshData.Triangles == null)
											? (curMeshData.Triangles = new List<int>())
											: curMeshData.Triangles;
						// An empty token ends the corner list.
						while ((i < strArray.Length) && (strArray[i].Length > 0))
						{
							//单个face在".obj"文件中的存储形式
							// #face 1/1/1 2/2/1 3/3/1 4/4/1
							//现阶段每一个顶点信息可能是以下4中形式之一:
							//顶点插值信息 = Vertex/UV/Normal where: 
							//	Vertex = required, 
							//	UV = optional(您可以这样做) if a Normal is present, 
							//	Normal = optional;
							//不过这里事实上也给出了完全支持的版本
							int[] faceDataIndex = new int[3];
							string[] faceData = strArray[i].Split(slashSeparator, 3);
							// Accepts "v", "v/vt", "v//vn" and "v/vt/vn"; parts not given stay 0.
							faceDataIndex[0] = Convert.ToInt32(faceData[0]);
							if (faceData.Length > 1)
							{
								if (faceData[1] != string.Empty)
								{
									faceDataIndex[1] = Convert.ToInt32(faceData[1]);
								}
								if (faceData.Length > 2)
								{
									faceDataIndex[2] = Convert.ToInt32(faceData[2]);
								}
							}
							i++;

							// The same triple goes into the combined list and the group's list;
							// vertexIndex is its position in the combined list, and group
							// triangles store that number.
							allFaceIndices.Add(faceDataIndex);
							vertexIndices.Add(faceDataIndex);
							localVertexIndex.Add(vertexIndex);
							localFaceIndices.Add(faceIndex);
							vertexIndex++;
							faceIndex++;
						}
						i = 1;
						// Fan triangulation around the first corner: for "f a b c d" strArray has
						// 5 tokens, giving (0,1,2) at i=1 and (0,2,3) at i=2, then stopping at
						// i=3.
						while (i + 2 < strArray.Length)
						{
							triangles.Add(localVertexIndex[0]);
							triangleIndices.Add(localVertexIndex[0]);

							triangles.Add(localVertexIndex[i]);
							triangleIndices.Add(localVertexIndex[i]);

							triangles.Add(localVertexIndex[i + 1]);
							triangleIndices.Add(localVertexIndex[i + 1]);
							i++;
						}
						break;
				}
			}
		}

		meshData.Vertices = vertices.ToArray();
		meshData.Normals = normals.ToArray();
		meshData.UVs = uvs.ToArray();
		meshData.Triangles = triangles;
		meshData.FaceDataIndices = allFaceIndices;

		return meshData;
	}
}
