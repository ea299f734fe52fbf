using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brateza {
	/// <summary>
	/// Processing job queue simultaneously.
	/// Only execute one task in the queue at the same time.
	/// </summary>
	public class ContinuationManager : MonoBehaviour {

		#region private field

		/// <summary>
		/// Static, so all jobs share one queue whatever the instance, and they only advance while
		/// some ContinuationManager is updating.
		/// </summary>
		private static readonly List<Job> jobs = new List<Job>();

		/// <summary>
		/// 防止唤醒被过度压制
		/// </summary>
		private static double lastWakeTimeStamp = 0d; 

		#endregion

		#region public interface

		public static void Add( Func<bool> completed , Action continueWith ) {
			jobs.Add( new Job( completed , continueWith ) );
		}

		public static void Add( Func<bool> completed , Action continueWith , Action wakeupEditor ,float intervalWakeup = 1f ) {
			// The interval is global; each call with a wake-up action overwrites it for all jobs.
			IntervalWakeup = intervalWakeup ; 
			jobs.Add( new Job( completed , continueWith , wakeupEditor ) );
		}

		#endregion

		public static float IntervalWakeup { get; set; }

		#region Update

		private void Update() {
			UpdateJobStates();
		}

		private static void UpdateJobStates() {

			// The wake-up actions run together, once every IntervalWakeup seconds.
			double now = Time.realtimeSinceStartup;
			bool wakeup = now - lastWakeTimeStamp >= IntervalWakeup;
			if( wakeup ) {
				lastWakeTimeStamp = now;
			}

			// Every job is polled each frame; i-- after RemoveAt keeps the next job from being
			// skipped. A job leaves the queue before its continuation runs, so a continuation
			// that throws runs once.
			for( int i = 0; i < jobs.Count; i++ ) {
				Job job = jobs[ i ];

				if( job == null ) {
					jobs.RemoveAt( i-- );
				} else {
					try{
					if( wakeup && job.WakeupEditor != null ) {
						job.WakeupEditor();
					}
					if( job.Completed() ) {
						jobs.RemoveAt( i-- );
						job.ContinueWith();
					}
					}
					catch(Exception e){
						Debug.LogError(e);
						if( jobs.Remove( job ) ) {
							i--;
							job.ContinueWith();
						}
					}
				}
			}
		}

		#endregion

		#region private class Job

		private class Job {
			public Job( Func<bool> completed , Action continueWith ) {
				Completed = completed;
				ContinueWith = continueWith;
			}

			public Job( Func<bool> completed , Action continueWith , Action wakeupEditor ) 
				: this( completed , continueWith ) {
				WakeupEditor = wakeupEditor;
			}

			public Action WakeupEditor{
				get;
				set;
			}

			public Func<bool> Completed { get; private set; }
			public Action ContinueWith { get; private set; }
		}

		#endregion
	}
}
