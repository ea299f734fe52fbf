/*
 * Runs an action later through a coroutine on the given MonoBehaviour, either after some seconds
 * or after some frames; a null action is skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Brateza.Extension.Unity {

	/// <summary>
	/// Timer , excute action at some accurate time point
	/// </summary>
	public static class MonoBehaviourExtension {

		public static void ExecuteAfter( this MonoBehaviour monoBehaviour , int waitFrameCount , Action action ) {
			monoBehaviour.StartCoroutine( ExecuteLater( waitFrameCount , action ) );
		}

		public static void ExecuteAfter( this MonoBehaviour monoBehaviour , float time , Action action ) {
			monoBehaviour.StartCoroutine( ExecuteLater( time , action ) );
		}

		private static IEnumerator ExecuteLater( float time , Action action ) {

			yield return new WaitForSeconds( time );

			if( action != null ) {
				action();
			}
		}

		private static IEnumerator ExecuteLater( int waitFrameCount , Action action ) {

			// One yield per frame, so 2 runs the action two frames later; 0 or less runs it inside
			// StartCoroutine itself.
			while( waitFrameCount -- > 0 ) {
				yield return null;
			}

			if( action != null ) {
				action();
			}
		}
	}
}
