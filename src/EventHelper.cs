/*
 * Returns the transform of the current UIEventTrigger, or null when no trigger is current.
 */
using UnityEngine;

public class EventHelper
{
    /// <summary>
    /// 获取点击按钮
    /// </summary>
    /// <returns></returns>
    public static Transform GetClickButton()
    {
        UIEventTrigger eventTrigger=UIEventTrigger.current;
        if (null==eventTrigger)
        {
            return null;
        }
        return eventTrigger.transform;
    }
}
