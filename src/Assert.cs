/*
 * Logs the reason, or a default message when it is null, and pauses the editor whenever the
 * condition is false.
 */
using UnityEngine;

public class Assert
{
    
    public static void die(bool condition,string reason=null)
    {
        if (condition==false)
        {
            if (reason!=null)
            {
                Debug.LogError(reason);
            }
            else
            {
                Debug.LogError("Has bug.");
            }
            Debug.Break();
        }
    }

}
