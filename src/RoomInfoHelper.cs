/*
 * A lazily created single instance that forwards room and scene settings from
 * SimpleExperience.staticMe. The reference is captured once, in the constructor, so Inst must not
 * be first read before staticMe is set, and a later replacement of staticMe is not seen.
 */
using UnityEngine;

public class RoomInfoHelper
{
    private SimpleExperience simpleBrain;
    private static RoomInfoHelper _instance;

    public RoomInfoHelper()
    {
        simpleBrain = SimpleExperience.staticMe;
    }

    public static RoomInfoHelper Inst
    {
        get
        {
            if (_instance == null)
            {
                _instance = new RoomInfoHelper();
            }
            return _instance;
        }
    }

    public Camera MainCamera
    {
        get{ return simpleBrain.mainCamera;}
    }

    public Transform[] ShowRoomsTrans
    {
        get { return simpleBrain.ShowRoomsTrans; }
    }

    public bool UseRealtimeLight
    {
        get { return simpleBrain.UseRealtimeLight; }
    }


    public bool IsTimeUseGoodMat
    {
        get { return simpleBrain.IsTimeUseGoodMat; }
    }

    public bool IsHasLightmap
    {
        // True for every scene type except AutoArrangeNoLightMap.
        get { return simpleBrain.currentScene.SceneType != Brateza.Melmelio.Enum.SceneType.AutoArrangeNoLightMap; }
    }

}
