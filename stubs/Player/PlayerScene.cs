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
        public const int ProgressBarWidth = 600;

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
            List<GameObject> roots = new List<GameObject>();

            GameObject hud = NewRoot(GeneralHudName, roots);
            hud.layer = InteConstants.UILayer;
            hud.transform.position = HudPosition;
            hud.AddComponent<UIRoot>();
            hud.AddComponent<UIPanel>();
            // NGUI's UIRoot sets this scale itself from its active height; the stub UIRoot does
            // nothing, so it is set here once.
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
