/*
 * Gives lazy access to one component of type T, creating a new GameObject named after T's full
 * type name, with that component, when none is held.
 */
using UnityEngine;

public class Singleton<T> where T : Component
{

	private static T instance;
 
    public static T Instance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed component as null, so a
            // replacement is created after destruction.
            if (Singleton<T>.instance == null)
            {
                GameObject go = new GameObject(typeof(T).ToString(),new System.Type[]{ typeof(T)});
                Singleton<T>.instance = go.GetComponent<T>();
            }
            return Singleton<T>.instance;
        }
    }
	
	public static bool IsExist
	{
		get
		{
			// Checks for an instance without creating one.
			return ( null != Singleton<T>.instance);
		}
		
	}

}
