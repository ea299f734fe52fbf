/*
 * Plain container for parsed mesh data: positions, normals, UVs, triangle index lists, per-corner
 * face index triples and a group name.
 */
using UnityEngine;
using System.Collections.Generic;

internal class MeshData
{
	public Vector3[] Vertices
	{
		get;
		set;
	}

	public Vector3[] Normals
	{
		get;
		set;
	}

	public Vector2[] UVs
	{
		get;
		set;
	}

	public List<int> Triangles
	{
		get;
		set;
	}

	public List<int[]> FaceDataIndices
	{
		get;
		set;
	}

	public string Name
	{
		get;
		set;
	}
}
