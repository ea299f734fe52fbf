// Stand-in for NGUI 3 UITweener, headless: plays forward or back over the frames' delta time for its duration, then switches itself off.
using UnityEngine;

public class UITweener : MonoBehaviour
{
    public float duration = 1f;

    private float mFactor = 0f;
    private float mDirection = 1f;

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    private void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
    }

    protected void Update()
    {
        float amountPerDelta = duration > 0f ? 1f / duration : 1000f;
        // This uses the raw factor and scaled time. NGUI's UITweener shapes the factor by its
        // animation curve and by default ignores time scale.
        mFactor += mDirection * amountPerDelta * Time.deltaTime;

        bool finished = false;
        if (mFactor >= 1f && mDirection > 0f)
        {
            mFactor = 1f;
            finished = true;
        }
        else if (mFactor <= 0f && mDirection < 0f)
        {
            mFactor = 0f;
            finished = true;
        }
        mFactor = Mathf.Clamp01(mFactor);

        OnUpdate(mFactor, finished);
        if (finished)
        {
            enabled = false;
        }
    }

    protected virtual void OnUpdate(float factor, bool isFinished)
    {
    }
}
