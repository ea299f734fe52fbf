// Stands in for the Unity player (host): the view prefabs as the editor saved them, on top of the parts that the engine stand-in makes from each view's script: parts nested in their panels, parts that the code only shows on a condition hidden, the mini-map's texture and line material.
using UnityEngine;

namespace UnityPlayer
{
    public static class ViewPrefabs
    {
        public const float MapSize = 256f;

        public static void Prepare()
        {
            Transform main = ((GameObject)Resources.Load("UI/ViewPage/UIView_Main")).transform;
            Nest(main, "goAllowUseMobileNetTip", "btnAllowMobileNet", "btnRejectMobileNet");
            Nest(main, "warningAreaGo", "warningLabel");
            Nest(main, "goMainMenusRoot", "btnArrange", "btnRender");
            Nest(main, "apartmentMap/goBigMap", "apartmentMap/transMapTexture", "apartmentMap/btnClose");
            Nest(main, "apartmentMap/goBigMap/transMapTexture", "apartmentMap/transMark");
            foreach (string path in new[] { "goAllowUseMobileNetTip", "btnOpenDoor", "warningAreaGo", "transPreEnterDetail", "pinchHandler/pinchUI", "apartmentMap", "apartmentMap/goBigMap" })
            {
                main.Find(path).gameObject.SetActive(false);
            }

            main.Find("apartmentMap").GetComponent<ApartmentMap>().drawLineMat = new Material(Shader.Find("Hidden/DrawLine"));
            GameObject map = main.Find("apartmentMap/goBigMap/transMapTexture").gameObject;
            map.transform.localPosition = new Vector3(0f, 0f, -1f);
            UITexture texture = map.AddComponent<UITexture>();
            texture.width = texture.height = (int)MapSize;
            float half = MapSize / 2;
            Mesh quad = new Mesh();
            quad.vertices = new[] { new Vector3(-half, -half, 0f), new Vector3(-half, half, 0f), new Vector3(half, half, 0f), new Vector3(half, -half, 0f) };
            quad.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            quad.uv = new[] { Vector2.zero, new Vector2(0f, 1f), Vector2.one, new Vector2(1f, 0f) };
            quad.RecalculateBounds();
            map.AddComponent<MeshFilter>().sharedMesh = quad;
            map.AddComponent<MeshCollider>().sharedMesh = quad;
        }

        static void Nest(Transform view, string parent, params string[] children)
        {
            foreach (string child in children)
            {
                view.Find(child).parent = view.Find(parent);
            }
        }
    }
}
