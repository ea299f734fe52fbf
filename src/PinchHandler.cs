/*
 * Zooms the main camera by pinch gestures, one step per two-finger gesture, by dividing the field
 * of view stored at Start by enlargePower. A pinch out first enters a zoom mode that disables
 * joysticks, plays the tweens and shows pinchUI. DisableEnlargeUI leaves that mode and resets the
 * zoom. The gesture handlers are added in OnEnable and removed on disable and destroy.
 */
using UnityEngine;

public class PinchHandler : MonoBehaviour
{

    private Camera mainCamera;
    private float defaultFov;
    public GameObject pinchUI;
    public UITweener[] UITweeners;

    /// <summary>
    /// Set after one zoom step and cleared when two fingers lift, so a held pinch changes the level
    /// only once.
    /// </summary>
    private bool isFingersTouching = false;
    public bool isPinching = false;

    public float speed = 1f;

    public int enlargePower = 1;

    public int maxPower = 3;

    void OnEnable()
    {
        EasyTouch.On_PinchIn += On_PinchIn;
        EasyTouch.On_PinchOut += On_PinchOut;
        EasyTouch.On_TouchUp2Fingers += On_TouchUp2Fingers;
    }

    void OnDisable()
    {
        UnsubscribeEvent();
    }

    void OnDestroy()
    {
        UnsubscribeEvent();
    }

    void UnsubscribeEvent()
    {
        EasyTouch.On_PinchIn -= On_PinchIn;
        EasyTouch.On_PinchOut -= On_PinchOut;
        EasyTouch.On_TouchUp2Fingers -= On_TouchUp2Fingers;
    }

    void On_TouchUp2Fingers(Gesture gesture)
    {
        isFingersTouching = false;
    }

    void Start()
    {
        mainCamera = RoomInfoHelper.Inst.MainCamera;
        defaultFov = mainCamera.fieldOfView;
    }

    void On_PinchIn(Gesture gesture)
    {
        if (!isFingersTouching)
        {
            if (1 < enlargePower)
            {
                enlargePower--;
            }

            // With a default field of view of 60, powers 1, 2 and 3 give 60, 30 and 20; the power
            // stays within 1 to maxPower.
            mainCamera.fieldOfView = defaultFov / enlargePower;
            isFingersTouching = true;
        }
    }

    void On_PinchOut(Gesture gesture)
    {
        // Zooming in requires the zoom mode, so a pinch out is ignored while a joystick is held.
        if (!EnableEnlargeUI())
        {
            return;
        }

        if (!isFingersTouching)
        {
            if (enlargePower < maxPower)
            {
                enlargePower++;
            }

            mainCamera.fieldOfView = defaultFov / enlargePower;
            isFingersTouching = true;
        }
    }
    
    /// <summary>
    /// 进入缩放界面
    /// </summary>
    public bool EnableEnlargeUI()
    {
        // Returns true at once when already in zoom mode; otherwise it refuses while any joystick
        // is being touched.
        if (!isPinching)
        {
            EasyJoystick[] easyJoysticks = FindObjectsOfType<EasyJoystick>();

            //如果虚拟按钮是点击状态，则不允许进入缩放界面
            for (int i = 0, length = easyJoysticks.Length; i < length; i++)
            {
                if (easyJoysticks[i].isTouching)
                {
                    return false;
                }
            }

            //禁用虚拟按钮
            for (int i = 0, length = easyJoysticks.Length; i < length; i++)
            {
                easyJoysticks[i].enabled = false;
            }

            //播放UITween动画
            for (int i = 0, length = UITweeners.Length; i < length; i++)
            {
                UITweener uiTween = UITweeners[i];
                uiTween.enabled = true;
                uiTween.PlayForward();
            }

            pinchUI.SetActive(true);
            isPinching = true;

            return isPinching;
        }

        return isPinching;
    }


    /// <summary>
    /// 退出缩放界面
    /// </summary>
    public void DisableEnlargeUI()
    {
        for (int i = 0, length = UITweeners.Length; i < length; i++)
        {
            UITweener uiTween = UITweeners[i];
            uiTween.PlayReverse();
        }

        pinchUI.SetActive(false);

        EasyJoystick[] easyJoysticks = FindObjectsOfType<EasyJoystick>();
        for (int i = 0, length = easyJoysticks.Length; i < length; i++)
        {
            easyJoysticks[i].enabled = true;
        }

        // Resets the power to 1 and the field of view to its default, so the next zoom starts from
        // the unzoomed view.
        enlargePower = 1;
        mainCamera.fieldOfView = defaultFov;
        isPinching = false;
    }

}
