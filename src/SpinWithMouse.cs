/*
 * Turns drag input into rotation of up to two transforms. OnDrag scales the drag delta and passes
 * it to Rotate, which yaws the X target step by step and sets the Y target's pitch from an
 * accumulated, clamped angle. Start copies the inspector targets into the private fields that
 * Rotate reads, and SetTarget can swap them later. SetRotationY overwrites the stored pitch that
 * later drags add to.
 */
using UnityEngine;

public class SpinWithMouse : MonoBehaviour
{

	public Transform targetX;
	public Transform targetY;
	/// <summary>
	/// The speed by which the target will be moved with a scroll.
	/// </summary>

	public float speedX = 1f;
	public float speedY = 1f;
	public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
	public RotationAxes axes = RotationAxes.MouseXAndY;
	public float minimumX = -360F;
	public float maximumX = 360F;
	public float minimumY = -60F;
	public float maximumY = 60F;
	float rotationX = 0F;
	float rotationY = 0F;




	#region Object Reference
	/// <summary>
	/// Rotate reads only these fields. The public targets are copied into them once, in Start, so
	/// assigning targetX or targetY afterwards has no effect unless SetTarget is called.
	/// </summary>
	private Transform mTargetX;
	private Transform mTargetY;
	#endregion

	#region Unity
	void Start()
	{
		SetTarget(targetX, targetY);
	}
	#endregion
	void OnDrag(Vector2 delta)
	{
		// This runs before the enabled check, so a drag clears the current touch's click
		// notification even while the component is disabled.
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;

		if (!enabled) return;
		
		// Each axis uses half the drag delta times its speed. For example, a delta.x of 20 with
		// speedX 1 gives 10 degrees of yaw.
		float dx = (0.5f * delta.x) * speedX;
		float dy = (0.5f * delta.y) * speedY;
		
		Rotate(dx, dy);
	}

	void Rotate(float rotX, float rotY)
	{
		if (axes == RotationAxes.MouseXAndY)
		{
			if (mTargetX != null)
			{
				// This is a relative turn about the target's own Y axis, and unlike pitch it is
				// never clamped.
				mTargetX.Rotate(0f, -rotX, 0f);
			}
			if (mTargetY != null)
			{
				// Pitch accumulates in rotationY instead of being read back from the transform.
				// With the default limits, 55 plus 10 clamps to 60. The local Y angle is kept and
				// Z is zeroed.
				rotationY += rotY;
				rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
				mTargetY.localEulerAngles = new Vector3(rotationY,
				                                        mTargetY.localEulerAngles.y, 0f);
			}
		}
		else if (axes == RotationAxes.MouseX)
		{
			if (mTargetX != null)
			{
				mTargetX.Rotate(0f, -rotX, 0f);
			}
		}
		else
		{
			// This branch handles MouseY, the only remaining enum value.
			if (mTargetY != null)
			{
				rotationY += rotY;
				rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
				mTargetY.localEulerAngles = new Vector3(rotationY,
				                                        mTargetY.localEulerAngles.y, 0f);
			}
		}
	}

	/// <summary>
	/// Later drags add to this value. The transform itself does not change until the next Rotate on
	/// the Y axis.
	/// </summary>
	public void SetRotationY(float y)
	{
		rotationY = y;
	}

	/// <summary>
	/// Change the targets that are rotated.
	/// </summary>

	public void SetTarget (Transform transX, Transform transY)
	{
		mTargetX = transX;
		mTargetY = transY;
	}
}
