/*
 * Hierarchy helpers for Transform: building name paths, resetting or copying transform values,
 * breadth-first gathering of descendants or matching components, and walking up the parent chain
 * to test ancestors or find the root. The traversals use a List as a queue with a read index, so
 * results come level by level in sibling order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Brateza.Extension.Unity {
	
	public static class TransformExtension
	{

		/// <summary>
		/// 反回自身到指定parent的层结构
		/// </summary>
		public static string GetFullPath( this Transform trans , Transform parent = null ) {
			if( trans == parent ) {
				return string.Empty;
			}

			// Names are prepended while walking upward, so for A/B/C, C.GetFullPath(A) gives B/C;
			// if parent is never met, the path runs up to the root.
			StringBuilder sb = new StringBuilder( trans.name );
			trans = trans.parent;
			while( null != trans && trans != parent ) {
				sb.Insert( 0 , trans.name + "/" );
				trans = trans.parent;
			}
			return sb.ToString();
		}

		/// <summary>
		/// 重置Transform的位置、旋转、缩放
		/// </summary>
		public static void Reset( this Transform trans ) {
			trans.localPosition = Vector3.zero;
			trans.localEulerAngles = Vector3.zero;
			trans.localScale = Vector3.one;
		}

		/// <summary>
		/// 获得所有的子节点
		/// </summary>
		public static Transform[] GetAllChild( this Transform trans )
		{

			List<Transform> childTransforms = new List<Transform>();

			int currentConsumeIndex = 0;

			childTransforms.Add( trans );//add self(parent) as first element

			while( currentConsumeIndex < childTransforms.Count )
			{
				// Entries before the read index are done; each visited node appends its direct
				// children, and the loop ends when the index reaches the end of the list.
				trans = childTransforms[ currentConsumeIndex++ ];

				foreach( var child in trans )
				{
					childTransforms.Add( child as Transform );
				}
			}

			childTransforms.RemoveAt( 0 );//remove self(parent)

			return childTransforms.ToArray();
		}

		/// <summary>
		/// Against all its children to find components that meet certain rules
		/// </summary>
		public static T[] GetAllChildAs<T>( this Transform trans , Predicate<T> match , Predicate<Transform> ignorePredicate ) where T : UnityEngine.Component
		{
			List<T> components = new List<T>();

			List<Transform> deque = new List<Transform>();

			int currentConsumeIndex = 0;

			deque.Add( trans );//add self(parent) as first element

			while( currentConsumeIndex < deque.Count )
			{
				trans = deque[ currentConsumeIndex++ ];

				// Only one component of type T per transform is considered.
				var component = trans.GetComponent<T>();
				if( null != component ) {
					if( match == null || match( component ) ) {
						components.Add( component );
					}
				}

				foreach( var child in trans )
				{
					// A child rejected by ignorePredicate is never queued, so its whole subtree is
					// skipped; the starting transform is never tested, and its own component can
					// be returned.
					if( ignorePredicate == null || ! ignorePredicate( child as Transform) ) {
						deque.Add( child as Transform );
					}
				}
			}

			return components.ToArray();
		}

		/// <summary>
		/// 判断ancestor节点是否是传入节点的祖先节点
		/// </summary>
		public static bool IsMyAncestor( this Transform trans , string ancestor )
		{
			// The walk starts at the parent, so the transform's own name is never compared; it
			// stops only after the root.
			for( Transform parent = trans.parent ; null != parent ; parent = trans.parent )
			{
				if( string.Equals( ancestor , parent.name ) )
				{
					return true;
				}

				trans = parent;
			}

			return false;
		}

		/// <summary>
		/// Is my ancestor.
		/// </summary>
		/// <returns><c>true</c>, if any ancestor name starts with the prefix, <c>false</c> otherwise.</returns>
		public static bool IsMyAncestorStartWith( this Transform trans , string prefix )
		{
			for( Transform parent = trans.parent ; null != parent ; parent = trans.parent )
			{
				// StartsWith without a comparison argument uses the current culture.
				if( parent.name.StartsWith( prefix ) )
				{
					return true;
				}

				trans = parent;
			}

			return false;
		}

		/// <summary>
		/// 判断某节点是否是传入节点的祖先节点
		/// </summary>
		public static bool IsMyAncestor( this Transform trans , Transform ancestorTrans )
		{
			for( Transform parent = trans.parent ; null != parent ; parent = trans.parent )
			{
				if( parent == ancestorTrans )
				{
					return true;
				}
				trans = parent;
			}

			return false;
		}

		/// <summary>
		/// 除父节点外，Copy Transform属性
		/// </summary>
		public static void CopyFrom( this Transform trans , Transform source )
		{
			// Rotation and position are copied in world space, but scale is copied as a local
			// value.
			trans.eulerAngles = source.eulerAngles;
			trans.position = source.position;
			trans.localScale = source.localScale;
		}

		/// <summary>
		/// 取得根节点
		/// </summary>
		public static Transform GetRoot( this Transform trans ){
			Transform root = trans;
			while( null != root.parent ){
				root = root.parent;
			}
			return root;
		}

		public static Transform FindByPrefix( this Transform trans , string prefix , StringComparison op ) {
			foreach( Transform child in trans ) {
				if( child.name.StartsWith( prefix , op )) {
					return child;
				}
			}

			return null;
		}


		public static T Find<T>( this Transform trans , string path )  where T : UnityEngine.Component{
			// Returns null when the path is not found or the target has no T.
			Transform target = trans.Find( path );
			if (null != target) {
				return target.GetComponent<T>();
			}
			return null;
		}
	}
}
