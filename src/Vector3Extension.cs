using Brateza.Extension.Unity;
using UnityEngine;

/// <summary>
/// Vector3拓展，判断大小，判断范围......
/// </summary>
public static class Vector3Extension {

	/// <summary>
	/// Compare the specified src and target.
	/// Compare three point to negative num,positive num，zero
	/// </summary>
	public static int Compare( this Vector3 src, Vector3 target ) {
		// Exact float equality, so values differing by rounding compare as unequal.
		if( src.x.Equals( target.x ) && src.y.Equals( target.y ) && src.z.Equals( target.z ) ) {
			return 0;
		}

		// Returns 1 only when every component is at least as large; mixed cases all give -1, so
		// this is not a total ordering.
		if( ( src.x.CompareTo( target.x ) >= 0 ) && ( src.y.CompareTo( target.y ) >= 0 ) && ( src.z.CompareTo( target.z ) >= 0 ) ) {
			return 1;
		}

		return -1;
	}

	/// <summary>
	/// Converts the vector3 to vector2 (x, z)
	/// </summary>
	public static Vector2 ToVector2XZ( this Vector3 vec3 ) {
		return new Vector2( vec3.x , vec3.z );
	}

	/// <summary>
	/// Converts the vector2 to vector3 where y = 0
	/// </summary>
	public static Vector3 ToVector3XZ( this Vector2 vec2 ) {
		// The y value is dropped to 0, so a round trip through ToVector2XZ loses height.
		return new Vector3( vec2.x , 0 , vec2.y );
	}
}
