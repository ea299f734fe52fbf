// Stand-in for what the Unity editor held in the view prefabs beyond their scripts, where the code relies on it: which part sits inside which, which starts hidden, which is a widget.
using System;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Resources
    {
        /// <summary>
        /// View class, field, the field whose object it sits under (null: the view), active at
        /// start, a component the editor gave it. Templates that the code clones and then shows
        /// start hidden.
        /// </summary>
        static readonly object[][] editorLayout =
        {
            new object[] { "UIView_House", "btnGoBackMainMap", null, false, null },
            new object[] { "UIView_House", "locateBuildingIconPre", "uiTextureMainMap", false, null },
            new object[] { "UIView_House", "lblLocateBuildingNum", "locateBuildingIconPre", true, null },
            new object[] { "UIView_House", "locateHouseIconPre", "uiTextureDetailMap", false, typeof(UIWidget) },
            new object[] { "UIView_Scheme", "schemePreviewPre", null, false, null },
            new object[] { "UIView_UserScheme", "schemePreviewPre", null, false, null },
            new object[] { "UIView_UserScheme", "goNoContentTip", null, false, null },
        };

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
        }

        static GameObject FieldObject(Component view, string field)
        {
            object value = view.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(view);
            Component component = value as Component;
            return component != null ? component.gameObject : (GameObject)value;
        }
    }
}
