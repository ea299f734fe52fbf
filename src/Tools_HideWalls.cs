/*
 * Shows or hides wall renderers for every room under the object named by
 * InteConstants.ROOMS_IN_SCENE. Each room's child named OuterWall, in any letter case, follows the
 * flag directly. Each piece under a child named exactly Wall is shown when the flag is true; when
 * it is false, the piece is hidden only if upward rays on both of its sides hit a collider.
 */
using UnityEngine;

/// <summary>
/// 公寓楼中房间之外的挡墙的隐藏与显示
/// </summary>
public class Tools_HideWalls : MonoBehaviour {

	/// <summary>
	/// 挡墙的显示与隐藏（房间显示外墙隐藏，反之亦然）
	/// </summary>
	public static void showHideApartmentParts( bool enable ) {

		// The named object must exist, since GameObject.Find returns null otherwise and .transform
		// would then throw.
		Transform roomInScene = GameObject.Find( InteConstants.ROOMS_IN_SCENE ).transform;
		int roomInSceneChildCount = roomInScene.childCount;
		for ( int i = 0; i < roomInSceneChildCount; i++ ) {
			Transform room = roomInScene.GetChild( i );
			int roomChildCount = room.childCount;
			for ( int j = 0; j < roomChildCount; j++ ) {
				Transform roomChild = room.GetChild( j );
				if ( roomChild.name.Equals( "OuterWall", System.StringComparison.OrdinalIgnoreCase ) ) {
					Utils.setRendererState( roomChild.gameObject, enable );
				} else if ( roomChild.name.Equals( "Wall" ) ) {
					int wallChildCount = roomChild.childCount;
					for ( int k = 0; k < wallChildCount; k++ ) {
						GameObject wall = roomChild.GetChild( k ).gameObject;
						bool isWallRayed = false;	// 墙是否为射线可照射的
						if ( true == enable ) {
							isWallRayed = true;
						} else {
							isWallRayed = isWallRayCast( wall );
						}

						Utils.setRendererState( wall, isWallRayed );
					}
				}
			}
		}
	}

	// wall 为 单piece墙, 判断是否是射线可以照射到其的墙
	private static bool isWallRayCast( GameObject wall ) {
		Renderer wallRenderer = wall.GetComponent<Renderer>();
		Vector3 v1 = new Vector3();
		v1.x = wallRenderer.bounds.min.x;
		v1.y = wallRenderer.bounds.min.y;
		v1.z = wallRenderer.bounds.min.z;

		Vector3 v2 = new Vector3();
		v2.x = wallRenderer.bounds.max.x;
		v2.y = wallRenderer.bounds.max.y;
		v2.z = wallRenderer.bounds.max.z;

		Vector3 start_point = new Vector3();
		Vector3 start_point2 = new Vector3();
		float offset = 0.5f;
		Vector3 direction = new Vector3( 0, 5, 0 );		// 射线往y轴正方向发射，wall是顶天立地的，能碰到就算照射到，与y长度是5还是10无关

		float delta_x = Mathf.Abs( v2.x - v1.x );
		float delta_z = Mathf.Abs( v2.z - v1.z );

		// 照射线在wall的法线方向偏移一定值
		if ( delta_x > 0.1 ) {		// 墙长轴方向在x轴方向
			start_point.x = ( v1.x + v2.x ) / 2;
			start_point.y = ( v1.y + v2.y ) / 2;
			start_point.z = ( v1.z + v2.z ) / 2 + offset;

			start_point2.x = ( v1.x + v2.x ) / 2;
			start_point2.y = ( v1.y + v2.y ) / 2;
			start_point2.z = ( v1.z + v2.z ) / 2 - offset;
		} else if ( delta_z > 0.1 ) {		// 墙长轴方向在z轴方向
			start_point.x = ( v1.x + v2.x ) / 2 + offset;
			start_point.y = ( v1.y + v2.y ) / 2;
			start_point.z = ( v1.z + v2.z ) / 2;

			start_point2.x = ( v1.x + v2.x ) / 2 - offset;
			start_point2.y = ( v1.y + v2.y ) / 2;
			start_point2.z = ( v1.z + v2.z ) / 2;
		}

		// 两个方向照射
		bool is_roomside0_raycast = Physics.Raycast( start_point, direction );
		bool is_roomside1_raycast = Physics.Raycast( start_point2, direction );

		// Only a hit on both sides returns false; one side or neither gives true, keeping the
		// piece visible.
		if ( is_roomside0_raycast ) {		// room0 roomside可照射
			if ( is_roomside1_raycast ) {	// room1 roomside可照射
				return false;
			}
		}

		return true;
	}
}
