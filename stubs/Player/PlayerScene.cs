// Stands in for the Unity player (host): the scene that the Unity editor held, built as the player loads it.
using System.Collections.Generic;
using System.Reflection;
using Brateza.Melmelio.Model;
using UnityEngine;

namespace UnityPlayer
{
    public static class PlayerScene
    {
        public const string GeneralHudName = "General HUD";
        public const string MainCameraTag = "MainCamera";
        const string ViewPrefabFolder = "UI/ViewPage/";
        static readonly string[] tweenedTips =
        {
            "UIView_Login/errorTipAccount",
            "UIView_Login/errorTipPwd",
            "UIView_Register/goErrorTipAccount",
            "UIView_Register/goErrorTipPwd",
            "UIView_Register/goErrorTipVerification",
        };
        static readonly string[] passwordInputs = { "UIView_Login/passwdInput", "UIView_Register/passwdInput" };
        public const int ProgressBarWidth = 600;

        /// <summary>
        /// The mini-map's texture in UI pixels, a quad with a collider (on the default layer, in
        /// front of the UI plane) whose texture coordinates the map reads where it is tapped.
        /// </summary>
        const int MapSize = 256;

        /// <summary>
        /// The UI hangs far above the apartments, so no ray from the UI camera meets the rooms.
        /// </summary>
        public static readonly Vector3 HudPosition = new Vector3(0f, 1000f, 0f);

        /// <summary>
        /// Builds the scene's objects, wires the fields that the editor's inspector set, then
        /// activates the roots in load order, so SimpleExperience.Awake runs last and finds
        /// "/General HUD/UI/". Start runs on the first EngineLoop.Frame.
        /// </summary>
        public static SimpleExperience Build()
        {
            CompletePrefabs();
            List<GameObject> roots = new List<GameObject>();

            GameObject hud = NewRoot(GeneralHudName, roots);
            hud.layer = InteConstants.UILayer;
            hud.transform.position = HudPosition;
            hud.AddComponent<UIRoot>();
            hud.AddComponent<UIPanel>();
            hud.transform.localScale = Vector3.one * (2f / UIHelper.perfectScreenHeight);

            GameObject uiCamera = NewChild("Camera", hud);
            Camera uiCam = uiCamera.AddComponent<Camera>();
            uiCam.orthographic = true;
            uiCam.orthographicSize = 1f;
            uiCam.nearClipPlane = -10f;
            uiCam.farClipPlane = 10f;
            uiCam.depth = 1f;
            uiCam.cullingMask = InteConstants.UIMask;
            uiCamera.AddComponent<UICamera>();

            GameObject ui = NewChild("UI", hud);
            NewChild("HUD", ui);
            NewChild("Views", ui);
            ProgressBarHandler progress = NewChild("ProgressBar", ui).AddComponent<ProgressBarHandler>();
            progress.Container = NewChild("Container", progress.gameObject);
            progress.Container.SetActive(false);
            progress.label = NewChild("label", progress.Container).AddComponent<UILabel>();
            progress.background = NewChild("background", progress.Container).AddComponent<UISprite>();
            progress.background.width = ProgressBarWidth;
            progress.foreground = NewChild("foreground", progress.Container).AddComponent<UISprite>();

            GameObject fps = NewRoot("FPS", roots);
            fps.transform.position = new Vector3(0f, 1.6f, 0f);
            GameObject rotateX = NewChild("RotateX", fps);
            GameObject rotateY = NewChild("RotateY", rotateX);
            GameObject mainCameraGo = NewChild("Main Camera", rotateY);
            mainCameraGo.tag = MainCameraTag;
            Camera mainCamera = mainCameraGo.AddComponent<Camera>();
            mainCamera.cullingMask = ~InteConstants.UIMask;

            GameObject directionalLights = NewRoot("Directional Lights", roots);
            Light sun = NewChild("Directional Light", directionalLights).AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.transform.localEulerAngles = new Vector3(50f, -30f, 0f);

            GameObject noLightMapLights = NewRoot("No Lightmap Lights", roots);
            noLightMapLights.layer = InteConstants.NO_LIGHTMAP_LAYER;
            GameObject noLightMapLightGo = NewChild("Directional Light", noLightMapLights);
            noLightMapLightGo.layer = InteConstants.NO_LIGHTMAP_LAYER;
            Light noLightMapLight = noLightMapLightGo.AddComponent<Light>();
            noLightMapLight.type = LightType.Directional;
            noLightMapLight.cullingMask = InteConstants.NO_LIGHTMAP_MASK;
            noLightMapLight.transform.localEulerAngles = new Vector3(50f, -30f, 0f);

            GameObject joysticks = NewRoot("Joysticks", roots);
            joysticks.layer = InteConstants.UILayer;
            NewChild("MoveJoystick", joysticks).AddComponent<EasyJoystick>();
            NewChild("LookJoystick", joysticks).AddComponent<EasyJoystick>();

            GameObject experienceGo = NewRoot("SimpleExperience", roots);
            SimpleExperience experience = experienceGo.AddComponent<SimpleExperience>();
            experience.directionalLights = directionalLights;
            experience.noLightMapLights = noLightMapLights;
            experience.goJoystickMainView = joysticks;
            experience.mainCamera = mainCamera;
            experience.FPSTrans = fps.transform;
            experience.currentScene = new SceneInfo();
            SetSerialized(experience, "rotateXHandleTrans", rotateX.transform);
            SetSerialized(experience, "rotateYHandleTrans", rotateY.transform);

            foreach (GameObject root in roots)
            {
                if (root != joysticks)
                {
                    root.SetActive(true);
                }
            }
            return experience;
        }

        /// <summary>
        /// Sets what the editor set in the view prefabs and no field of their scripts names, as
        /// Resources builds a view from its fields: the error tips carry a tweener, the password
        /// inputs hide their text, the QR scanner shows the camera in a texture.
        /// </summary>
        static void CompletePrefabs()
        {
            foreach (string tip in tweenedTips)
            {
                PrefabPart(tip).AddComponent<UITweener>();
            }
            foreach (string input in passwordInputs)
            {
                PrefabPart(input).GetComponent<UIInput>().inputType = UIInput.InputType.Password;
            }
            GameObject cameraPreview = new GameObject("cameraPreview");
            cameraPreview.AddComponent<UITexture>();
            cameraPreview.transform.parent = ViewPrefab("UIView_QRScanner").transform;

            GameObject map = PrefabPart("UIView_Main/apartmentMap/goBigMap/transMapTexture");
            map.transform.localPosition = new Vector3(0f, 0f, -1f);
            UITexture texture = map.GetComponent<UITexture>();
            texture.width = texture.height = MapSize;
            float half = MapSize / 2f;
            Mesh quad = new Mesh();
            quad.vertices = new[] { new Vector3(-half, -half, 0f), new Vector3(-half, half, 0f), new Vector3(half, half, 0f), new Vector3(half, -half, 0f) };
            quad.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            quad.uv = new[] { Vector2.zero, new Vector2(0f, 1f), Vector2.one, new Vector2(1f, 0f) };
            quad.RecalculateBounds();
            map.AddComponent<MeshFilter>().sharedMesh = quad;
            map.AddComponent<MeshCollider>().sharedMesh = quad;
        }

        static GameObject PrefabPart(string path)
        {
            int slash = path.IndexOf('/');
            return ViewPrefab(path.Substring(0, slash)).transform.Find(path.Substring(slash + 1)).gameObject;
        }

        static GameObject ViewPrefab(string viewClass)
        {
            return (GameObject)Resources.Load(ViewPrefabFolder + viewClass);
        }

        static GameObject NewRoot(string name, List<GameObject> roots)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        static GameObject NewChild(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            go.layer = parent.layer;
            go.transform.parent = parent.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            return go;
        }

        static void SetSerialized(Object target, string fieldName, object value)
        {
            FieldInfo field = target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            field.SetValue(target, value);
        }
    }
}
