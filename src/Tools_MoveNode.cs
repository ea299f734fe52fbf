/*
 * Maps door and window frames to the room walls they sit in. Frames are gathered from the fixture
 * groups beside the room. Each frame gets a wall either by testing its DetectPlane outline against
 * each wall mesh in the XZ plane, or, without a DetectPlane, by casting rays from around its hole
 * mesh toward the walls and scoring the hits. The result groups frames per wall, and frames with
 * no wall found are left out.
 */
using System;
using System.Collections.Generic;
using Brateza.Extension.Unity;
using UnityEngine;

public class Tools_MoveNode {
	
	/// <summary>
	/// 四舍五入的精度，由于可能出现当离墙很近时被包点的情况
	/// </summary>
	public static readonly float Precision = 0.05F;

	/// <summary>
	/// 获取门窗框所在的墙面
	/// </summary>
	public static Dictionary<Transform, List<Transform>> GetDictWall2DoorWindowFrame( Transform currRoom ) {

		Dictionary<Transform, List<Transform>> dictWall2Holes = new Dictionary<Transform, List<Transform>>();

		List<Transform> toMoveNodes = getToMoveNodes( currRoom );

		foreach ( Transform node in toMoveNodes ) {

			// 判断可移动物件与墙之前的所属关系
			Transform wall = null;

			Transform detectPlane = node.Find( "DetectPlane" );
			if ( detectPlane == null ) {
				wall = judgeToMoveWallByRaycast( node, currRoom );
			} else {
				wall = judgeToMoveWallByBound( node, currRoom );
			}

			// 保存墙上的洞列表
			if ( wall != null ) {

				if ( !dictWall2Holes.ContainsKey( wall ) ) {
					dictWall2Holes.Add( wall, new List<Transform>() );
				}

				dictWall2Holes[wall].Add( node );
			}
		}

		return dictWall2Holes;
	}

	/// <summary>
	/// 获取位移可动门窗框列表
	/// </summary>
	private static List<Transform> getToMoveNodes( Transform currRoom ) {
		List<Transform> toMoveNodes = new List<Transform>();
		// The frames are children of items named WindowFrame, Windowsill or Doorframe, which are
		// children of each child of currRoom's parent, currRoom itself included.
		Transform fixtureGroup = currRoom.parent;

		foreach ( Transform fixture in fixtureGroup ) {
			foreach ( Transform item in fixture ) {
				string itemName = item.name;
				if ( itemName == "WindowFrame"
					|| itemName == "Windowsill"
					|| itemName == "Doorframe" ) {
					foreach ( Transform frame in item ) {
						toMoveNodes.Add( frame );
					}
				}
			}
		}

		return toMoveNodes;
	}
		

	private static Transform judgeToMoveWallByRaycast( Transform toMoveNode, Transform currRoom ) {
		Transform hole = Utils.searchTransByPrefix( toMoveNode, InteConstants.FURNITURE_MESH );

		if ( hole == null ) {
			Debug.LogError( toMoveNode + " has no mesh node, ignore it." );
			return null;
		}

		// The bound is taken in the hole's own space (identity matrix, local transform skipped),
		// so the sizes and the center pos are local and reach world space only through mat.
		MyBound bound = Utils.findMinMaxRecursive( hole, Matrix4x4.identity, skipLocalTransform: true, skipDisabled: false );
		Vector3 pos = ( bound.max + bound.min ) / 2;

		float holeVerticalHalfLength = bound.Size().y / 2;		// 窗户层间墙厚的一半
		float holeHorizontalHalfLength = bound.Size().x / 2;			// 窗户长度的一半
		float holeWidthHalfLength = bound.Size().z / 2;			// 窗户厚度的一半

		Matrix4x4 mat = hole.localToWorldMatrix;

		Vector3 dirForward = Vector3.forward;		// 射线假定向前
		Vector3 dirRight = Vector3.right;			// 假定hole在新的坐标系中右方向与x方向平行
		Vector3 dirUp = Vector3.forward;			// 假定hole在新的坐标系中上方向与y方向平行

		// When the local z span is larger than x, z is treated as the hole's length and x as its
		// thickness, and the axis roles swap.
		if ( bound.Size().z > bound.Size().x ) {
			holeHorizontalHalfLength = bound.Size().z / 2;
			holeWidthHalfLength = bound.Size().x / 2;

			dirRight = Vector3.forward;
			dirUp = Vector3.right;
			dirForward = Vector3.right;
		}

		Vector3 dirBack = -dirRight;
		Vector3 dirDown = -dirUp;

		// 局部坐标系下关键点
		Vector3 p_up = pos + Vector3.up * ( holeVerticalHalfLength + Precision );
		Vector3 p_down = pos + Vector3.down * ( holeVerticalHalfLength + Precision );
		Vector3 p_left = pos + dirBack * ( holeHorizontalHalfLength + Precision );
		Vector3 p_right = pos + dirRight * ( holeHorizontalHalfLength + Precision );

		Vector3 dir = mat.MultiplyVector( dirForward ).normalized;

		// 定位绝对值大的正好相交的点
		Vector3[] keyPoints = new Vector3[] { p_up, p_down, p_left, p_right };
		Vector3[] forwardPoints = new Vector3[4];
		Vector3[] backPoints = new Vector3[4];		// 向back方向选取原始点

		// 为了保证与射线与门窗框相关，原始点向前或向后偏移一个延长量, 其中导致射线与墙不平行
		float offset = toMoveNode.parent.name == "Doorframe" ?  (holeWidthHalfLength + .3F) : (holeWidthHalfLength + 1F);		// 如果是门洞，窗户墙面上有窗台，墙内还有一定的部分

		// Each key point, padded by Precision beyond the hole's edge, is pushed by offset to both
		// sides and converted to world space, giving one set of ray origins per side.
		for ( int i = 0; i < keyPoints.Length; i++ ) {
			forwardPoints[i] = mat.MultiplyPoint3x4( keyPoints[i] + dirUp  * offset );
			backPoints[i] = mat.MultiplyPoint3x4( keyPoints[i] + dirDown * offset );
		}

		RaycastHit hitInfo;
		Ray ray1 = new Ray( forwardPoints[0], Vector3.down );
		Ray ray2 = new Ray( backPoints[0], Vector3.down );

		// 默认向前方向包穿墙
		Vector3[] originPoints = new Vector3[4];
		bool isHit = false;
		Transform floors = currRoom.Find( "Floor" );
		// A straight-down ray from the first point of each side shows which side lies over one of
		// this room's floor colliders; floor children are tried from last to first, and the first
		// hit decides.
		for ( int i = floors.childCount - 1; i >= 0; i-- ) {//create room->floor子节点总数不包含floorMask, 进入体验模式构建backfloor时用navmesh的floor，floor下有两个子节点（ClearZone和deltaFloor），layer和tag也为floor
			Collider roomfloor = floors.GetChild( i ).GetComponent<Collider>();
		
			if ( roomfloor != null ) {//create room->floor
			
				if ( roomfloor.Raycast( ray1, out hitInfo, float.MaxValue ) ) {
					isHit = true;
					originPoints = forwardPoints;
					// The forward side is over the floor, so the ray direction is flipped to run
					// from that side toward the other.
					dir = -dir;
				} else if ( roomfloor.Raycast( ray2, out hitInfo, float.MaxValue ) ) {
					isHit = true;
					originPoints = backPoints;
				}
			
				if ( isHit == true ) {
					break;
				}
			}
		}
		if ( isHit == false ) {
			return null;
		}

		Ray[] rays = new Ray[4];
		for ( int i = 0; i < rays.Length; i++ ) {
			rays[i] = new Ray( originPoints[i], dir );
		}

		Vector3 holeVec = mat.MultiplyPoint3x4( pos );
		// 选取最近的墙，绝对优先选取垂直于射线的墙面，其次优先选取距离较近的墙
		float maxRayRelation = float.MinValue;	// ray direction与墙面角度优先级最大
		float baseRayRelation = -100f;	
		float baseDis = -10f / Math.Max( bound.Size().magnitude, 0.1f );	// 0.1f防止部分洞没有detectPlane且wall又与room解耦而导致的分母为0
		Transform wall = null;

		Transform walls = currRoom.Find( "Wall" );
		foreach ( Transform roomWall in walls ) {
			Collider wallCD = roomWall.GetComponent<Collider>();
			if ( wallCD != null ) {
				for ( int i = 0; i < rays.Length; i++ ) {
					if ( wallCD.Raycast( rays[i], out hitInfo, float.MaxValue ) ) {
						float angle = Vector3.Dot( rays[i].direction, hitInfo.normal );
						float dis = ( hitInfo.point - holeVec ).magnitude;

						// A head-on hit has dot -1 and earns 100, and distance costs 10 per unit
						// of the hole's bound diagonal. For example, with a 2-unit diagonal, a
						// head-on hit 1 unit away scores 100 - 5 = 95, beating a hit at dot -0.5
						// and 0.5 away, which scores 50 - 2.5 = 47.5. Across all walls and all
						// four rays, the highest score wins.
						float res = angle * baseRayRelation + dis * baseDis;

						if ( res > maxRayRelation ) {
							maxRayRelation = res;
							wall = roomWall;
						}
					}
				}
			}
		}

		return wall;
	}

	/// <summary>
	/// 判断可移动物件与墙之间的所属关系, detectPlane被使用
	/// </summary>
	private static Transform judgeToMoveWallByBound( Transform toMoveNode, Transform currRoom ) {

		Transform res_wallNode = null;
		Transform walls = currRoom.Find( "Wall" );
		foreach ( Transform roomWall in walls ) {
			// Only children whose names begin with lowercase wall are tested, and the first one
			// that matches is returned, so child order breaks ties.
			if ( false == filterRealWall( roomWall ) ) {
				continue;
			}

			// 过滤已判断墙
			bool isBelong = isBelongToWall( toMoveNode, roomWall );

			if ( isBelong == true ) {
				res_wallNode = roomWall;
				break;
			}
		}

		return res_wallNode;
	}

	/// <summary>
	/// 过滤掉失效的墙权限
	/// </summary>
	private static bool filterRealWall( Transform wallTrans ) {

		bool ret = false;
		string wallName = wallTrans.name;

		// The length check keeps Substring(0, 4) from throwing on names shorter than four
		// characters.
		if ( wallName.Length > 3 && wallName.Substring( 0, 4 ) == "wall" ) {
			ret = true;
		}

		return ret;
	}

	// detectPlane in localspace
	private static Vector2[] getBoundPolygon2D_inLocalSpace( Transform obj ) {
		Vector2[] boundPolygon2D = null;
		string errMsg = null;

		Transform detectPlane = obj.Find( "DetectPlane" );
		if ( detectPlane != null ) {
			MeshFilter filter = detectPlane.GetComponent<MeshFilter>();
			if ( filter != null ) {
				Mesh mesh = filter.sharedMesh;
				if ( mesh != null ) {
					Vector3[] verts = mesh.vertices;

					// Vertices are mapped by the DetectPlane's local TRS into its parent's space
					// and then flattened to (x, z); a missing child, filter or mesh is logged and
					// gives null.
					Matrix4x4 tsl = Matrix4x4.TRS( detectPlane.localPosition, detectPlane.localRotation, detectPlane.localScale );

					boundPolygon2D = new Vector2[verts.Length];

					for ( int i = 0; i < verts.Length; i++ ) {
						boundPolygon2D[i] = tsl.MultiplyPoint3x4( verts[i] ).ToVector2XZ();
					}
				} else {
					errMsg = "DetectPlane has no mesh.";
				}
			} else {
				errMsg = "DetectPlane has no MeshFilter.";
			}
		} else {
			errMsg = "No DetectPlane.";
		}

		if ( errMsg != null ) {
			Debug.LogError( obj.name + " : " + errMsg );
		} 

		return boundPolygon2D;
	}

	// detectPlane被使用 目前只判断XZ平面关系
	private static bool isBelongToWall( Transform toMoveNode, Transform wallTrans ) {

		bool isBelong = false;

		Mesh wallMesh = Utils.GetMesh( wallTrans );
		if ( wallMesh == null ) {
			return false;
		}

		Vector2[] boundPolygon = getBoundPolygon2D_inLocalSpace( toMoveNode );
		if ( boundPolygon == null ) {
			return false;
		}

		Vector2[] boundPoints2D = new Vector2[boundPolygon.Length];
		// Outline points are lifted to y = 0, carried from the frame's local space through world
		// space into the wall's local space, and flattened again.
		Matrix4x4 mat = wallTrans.worldToLocalMatrix * toMoveNode.localToWorldMatrix;
		for ( int i = 0; i < boundPolygon.Length; i++ ) {
			boundPoints2D[i] = mat.MultiplyPoint3x4( boundPolygon[i].ToVector3XZ() ).ToVector2XZ();
		}

		Vector3 p0;
		Vector3 p1;
		// Mesh vertices are already in the wall's local space, matching the converted outline; the
		// wall counts only if Utils.judgeSegmentPolygonIntersect reports the p0-p1 segment against
		// that outline.
		Utils.GetLongestTwoPoints( wallMesh.vertices, out p0, out p1 );
		Vector2 p0XZ = p0.ToVector2XZ();
		Vector2 p1XZ = p1.ToVector2XZ();

		bool lineCrossed = Utils.judgeSegmentPolygonIntersect( boundPoints2D, p0XZ, p1XZ );
		isBelong = lineCrossed;

		return isBelong;
	}
}
