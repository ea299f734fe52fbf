// Stand-in for what the Unity editor held in the view prefabs beyond their scripts, where the code relies on it: which part sits inside which, which starts hidden, which is a widget or a tweener, and the parts and settings that no field names.
using System;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Resources
    {
        /// <summary>
        /// View class, field, the field whose object it sits under (null: the view), active at
        /// start, a component the editor gave it. Templates that the code clones and then shows
        /// start hidden, and so do parts that the code only shows on a condition. A field of a
        /// part's own script is named after the part's: "apartmentMap.goBigMap".
        /// </summary>
        static readonly object[][] editorLayout =
        {
            new object[] { "UIView_Login", "errorTipAccount", null, true, typeof(UITweener) },
            new object[] { "UIView_Login", "errorTipPwd", null, true, typeof(UITweener) },
            new object[] { "UIView_Register", "goErrorTipAccount", null, true, typeof(UITweener) },
            new object[] { "UIView_Register", "goErrorTipPwd", null, true, typeof(UITweener) },
            new object[] { "UIView_Register", "goErrorTipVerification", null, true, typeof(UITweener) },
            new object[] { "UIView_House", "btnGoBackMainMap", null, false, null },
            new object[] { "UIView_House", "locateBuildingIconPre", "uiTextureMainMap", false, null },
            new object[] { "UIView_House", "lblLocateBuildingNum", "locateBuildingIconPre", true, null },
            new object[] { "UIView_House", "locateHouseIconPre", "uiTextureDetailMap", false, typeof(UIWidget) },
            new object[] { "UIView_ShoppingCart", "cartPreviewPre", null, false, null },
            new object[] { "UIView_Scheme", "schemePreviewPre", null, false, null },
            new object[] { "UIView_Scheme", "schemePreviewPre.UIDownloading", "schemePreviewPre", false, null },
            new object[] { "UIView_UserScheme", "schemePreviewPre", null, false, null },
            new object[] { "UIView_UserScheme", "schemePreviewPre.UIDownloading", "schemePreviewPre", false, null },
            new object[] { "UIView_UserScheme", "goNoContentTip", null, false, null },
            new object[] { "UIView_Main", "goAllowUseMobileNetTip", null, false, null },
            new object[] { "UIView_Main", "btnAllowMobileNet", "goAllowUseMobileNetTip", true, null },
            new object[] { "UIView_Main", "btnRejectMobileNet", "goAllowUseMobileNetTip", true, null },
            new object[] { "UIView_Main", "btnOpenDoor", null, false, null },
            new object[] { "UIView_Main", "warningAreaGo", null, false, null },
            new object[] { "UIView_Main", "warningLabel", "warningAreaGo", true, null },
            new object[] { "UIView_Main", "transPreEnterDetail", null, false, null },
            new object[] { "UIView_Main", "btnArrange", "goMainMenusRoot", true, null },
            new object[] { "UIView_Main", "btnRender", "goMainMenusRoot", true, null },
            new object[] { "UIView_Main", "pinchHandler.pinchUI", "pinchHandler", false, null },
            new object[] { "UIView_Main", "apartmentMap", null, false, null },
            new object[] { "UIView_Main", "apartmentMap.goBigMap", "apartmentMap", false, null },
            new object[] { "UIView_Main", "apartmentMap.transMapTexture", "apartmentMap.goBigMap", true, typeof(UITexture) },
            new object[] { "UIView_Main", "apartmentMap.btnClose", "apartmentMap.goBigMap", true, null },
            new object[] { "UIView_Main", "apartmentMap.transMark", "apartmentMap.transMapTexture", true, null },
            new object[] { "UIView_FurnitureDetail", "furniturePreviewPre", null, false, null },
            new object[] { "UIView_FurnitureDetail", "attributeItemPreviewPre", null, false, null },
            new object[] { "UIView_FurnitureDetail", "btnAddShoppingCart", null, true, typeof(BoxCollider) },
            new object[] { "UIView_FurnitureDetail", "goShoppingCartNum", null, false, null },
            new object[] { "UIView_FurnitureDetail", "lblShoppingCartNum", "goShoppingCartNum", true, null },
            new object[] { "UIView_FurnitureDetail", "lblName", "goInfo", true, null },
            new object[] { "UIView_FurnitureDetail", "lblBrand", "goInfo", true, null },
            new object[] { "UIView_FurnitureDetail", "lblPrice", "goInfo", true, null },
            new object[] { "UIView_FurnitureDetail", "itemsParent", "goInfo", true, null },
        };

        /// <summary>
        /// The mini-map's texture in UI pixels, a quad with a collider (on the default layer, in
        /// front of the UI plane) whose texture coordinates the map reads where it is tapped.
        /// </summary>
        const int MapSize = 256;

        /// <summary>
        /// The furniture details' info panel, in UI pixels: the part that slides in from the right.
        /// </summary>
        const int InfoPanelWidth = 400;

        static void ApplyEditorLayout(Component view)
        {
            foreach (object[] part in editorLayout)
            {
                if ((string)part[0] != view.GetType().Name)
                {
                    continue;
                }
                GameObject go = FieldObject(view, (string)part[1]);
                if (part[2] != null)
                {
                    go.transform.Attach(FieldObject(view, (string)part[2]).transform);
                }
                go.SetActive((bool)part[3]);
                if (part[4] != null)
                {
                    go.AddComponent((Type)part[4]);
                }
            }
            ApplyEditorSettings(view);
        }

        /// <summary>
        /// The rest that the editor set: the password inputs hide their text, the QR scanner shows
        /// the camera in a texture that no field names, the furniture details' info panel has its
        /// background widget, the mini-map's texture is a tappable quad.
        /// </summary>
        static void ApplyEditorSettings(Component view)
        {
            switch (view.GetType().Name)
            {
                case "UIView_Login":
                case "UIView_Register":
                    FieldObject(view, "passwdInput").GetComponent<UIInput>().inputType = UIInput.InputType.Password;
                    break;
                case "UIView_QRScanner":
                    GameObject cameraPreview = GameObject.NewAsset("cameraPreview");
                    cameraPreview.AddComponent<UITexture>();
                    cameraPreview.transform.Attach(view.transform);
                    break;
                case "UIView_FurnitureDetail":
                    GameObject infoBackground = GameObject.NewAsset("infoBackground");
                    UIWidget panel = infoBackground.AddComponent<UIWidget>();
                    panel.width = InfoPanelWidth;
                    panel.height = Screen.height;
                    infoBackground.transform.Attach(FieldObject(view, "infoAreaTweener").transform);
                    break;
                case "UIView_Main":
                    GameObject map = FieldObject(view, "apartmentMap.transMapTexture");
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
                    break;
            }
        }

        static GameObject FieldObject(Component view, string field)
        {
            object value = view;
            foreach (string name in field.Split('.'))
            {
                value = value.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(value);
            }
            Component component = value as Component;
            return component != null ? component.gameObject : (GameObject)value;
        }
    }
}
