using UnityEngine;
using Brateza.Extension.Unity;

namespace Brateza.Extension.Unity
{
	public static class GameObjectExtension
	{

		/// <summary>
		/// Set this game object tree to be static
		/// </summary>
		/// <param name="go">Go.</param>
		/// <param name="isStatic">If set to <c>true</c> is static.</param>
		public static void SetStatic( this GameObject go , bool isStatic )
		{
			// GetAllChild leaves out the root, so only descendants change; go itself keeps its own
			// static flag.
			var allChild = go.transform.GetAllChild();
			for ( int i = 0, len = allChild.Length; i < len; i++ )
			{
				allChild[ i ].gameObject.isStatic = isStatic;
			}
		}


		/// <summary>
		/// Sets the game object tree active.
		/// </summary>
		/// <param name="go">Go.</param>
		/// <param name="isActive">If set to <c>true</c> is active.</param>
		public static void SetActive( this GameObject go , bool isActive )
		{
			var allChild = go.transform.GetAllChild();
			for ( int i = 0, len = allChild.Length; i < len; i++ )
			{
				// Only descendants are toggled.
				allChild[ i ].gameObject.SetActive( isActive );
			}
		}


	}

}
