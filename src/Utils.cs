/*
 * Static helpers for a Unity scene: walking Transform hierarchies to find nodes by name or prefix
 * and to set static flags, layers, colors, textures, renderer and light state; measuring meshes
 * for bounds, centers, area and tangents; parsing and formatting vectors and numbers; 2D distance,
 * segment and polygon tests; and a few process, proxy and config-file tasks. Every method is
 * static and keeps no state between calls. Most hierarchy helpers recurse depth-first from the
 * node they are given. findMinMaxRecursive and averageCenterRecursive compose each node's local
 * TRS onto its parent's matrix and hand mesh vertices to findMinMax or averageCenter, while the
 * Bounds variants work on raw mesh-space vertices through findMinMax_Bounds. Segment-polygon tests
 * use a bounding-box rejection before a two-way straddle test, and point-in-polygon builds a
 * winding number from isBesideSegment.
 */
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;
using System.Collections;
using System;
using ApartmentTools.Helper;

public class Utils : MonoBehaviour
{
    /// <summary>
    /// Creates a new primitive sphere on every call, with no check for an existing one of the same
    /// name, and places it at pos in parentObj's local space with a local scale of 0.1.
    /// </summary>
    public static void attachSphere(Transform parentObj, Vector3 pos, string name)
    {
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        
        sphere.name = name;
        // The parent is set before localPosition and localScale so that both are read relative to
        // parentObj rather than to the world.
        sphere.transform.parent = parentObj;
        sphere.transform.localPosition = pos;
        const float scale = 0.1f;
        sphere.transform.localScale = new Vector3(scale, scale, scale);
        
    }

	/// <summary>
	/// Same pattern as attachSphere but with a Unity plane primitive, which is 10 units across, so
	/// the 0.1 scale gives a one-unit square when the parent has unit scale.
	/// </summary>
	public static void attachPlane(Transform parentObj, Vector3 pos, string name)
	{
		GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
		
        plane.name = name;
        plane.transform.parent = parentObj;
		plane.transform.localPosition = pos;
		const float scale = 0.1f;
        plane.transform.localScale = new Vector3(scale, scale, scale);
        
	}
	
    public static void justAttach(GameObject parentObj, GameObject childObj)
    {
        // Forwards to the Transform overload, so the reparenting and reset rules are the same for
        // both.
        justAttach(parentObj.transform, childObj.transform);
    }

    public static void justAttach(Transform parentTrans, Transform childTrans)
    {
        // Assigning parent keeps the child's world pose, so the next three lines overwrite it and
        // put the child exactly on the parent's origin with the parent's orientation and scale.
        childTrans.parent = parentTrans;
        childTrans.localPosition = Vector3.zero;
        childTrans.localRotation = Quaternion.identity;
        childTrans.localScale = Vector3.one;
    }
    /// <summary>
    /// Sets the flag on the node itself first, then on every descendant, depth-first.
    /// </summary>
    public static void setStatic(GameObject gameObject, bool state)
    {
        gameObject.isStatic = state;
        foreach (Transform child in gameObject.transform)
        {
            setStatic(child.gameObject, state);
        }
    }

    /// <summary>
    /// Appends one [node name, main texture name] pair per material slot that has a main texture,
    /// first for this node and then for its descendants in sibling order; slots without a texture
    /// add nothing. The pairs have the same two-element shape that applyStyle reads back.
    /// </summary>
    public static void listMaterials(Transform trans, List<object> dataListOfSingleMesh)
    {
        Renderer renderer = trans.GetComponent<Renderer>();
        if (null != renderer)
        {
            // sharedMaterials reads the materials without creating per-renderer copies, which
            // suits a read-only walk.
            Material[] materials = renderer.sharedMaterials;
            for (int j = 0; j < materials.Length; j++)
            {
                Material aMat = materials[j];
                Texture mTex = aMat.mainTexture;
                if (null != mTex)
                {
                    List<string> dataListOfMaterial = new List<string>();
                    // Only the node's own name is stored, not its path; applyStyle resolves it by
                    // path first and then by a subtree name search.
                    dataListOfMaterial.Add(trans.name);
                    dataListOfMaterial.Add(mTex.name);
                    dataListOfSingleMesh.Add(dataListOfMaterial);

                }
            }
        }

        for (int i = 0; i < trans.childCount; i++)
        {
            Transform child = trans.GetChild(i);
            listMaterials(child, dataListOfSingleMesh);
        }

    }

    /// <summary>
    /// Sets the main texture of every material on this node and all descendants; with the default
    /// null argument the textures are cleared.
    /// </summary>
    public static void setAllMaterial(Transform trans, Texture replaceTo=null)
    {
        Renderer renderer = trans.GetComponent<Renderer>();
        if (null != renderer)
        {
            // renderer.materials gives this renderer its own material copies, so the change does
            // not reach other objects that share the same material asset.
            Material[] materials = renderer.materials;
            for (int j = 0; j < materials.Length; j++)
            {
                Material aMat = materials[j];
                aMat.mainTexture = replaceTo;
            }
        }

        for (int i = 0; i < trans.childCount; i++)
        {
            Transform child = trans.GetChild(i);
            setAllMaterial(child, replaceTo);
        }
    }

    /// <summary>
    /// Expects a JSON array of two-element arrays, [node path or name, texture resource name]. For
    /// each pair it finds the node under trans, loads "texture/" plus the name from Resources and
    /// assigns a copy of it as the node's main texture. For [["Wall/Floor","oak"]] it loads
    /// texture/oak and puts it on the node at Wall/Floor. A resource that does not load is skipped
    /// without a message.
    /// </summary>
    public static void applyStyle(Transform trans, string styleString)
    {
        string BaseTextureFolder = "texture/";
        List<object> dataList = Json.Deserialize(styleString) as List<object>;
        foreach (object singleList in dataList)
        {
            List<object> aList = singleList as List<object>;
            string path_texture = aList[0] as string;
            string source = aList[1] as string;

            // Resolution tries Transform.Find as a relative path, then falls back to a depth-first
            // search for the exact name.
            Transform UVParent = searchByFullPathOrAName(trans, path_texture);
            UnityEngine.Object asset = Resources.Load(BaseTextureFolder + source);
            if (asset != null)
            {
                // The loaded asset is instantiated and assigned through .material, so both the
                // texture and the material are per-object copies.
                Texture new_texture = Instantiate(asset) as Texture;
                UVParent.GetComponent<Renderer>().material.mainTexture = new_texture;
            }
        }
    }

    public static Transform searchByFullPathOrAName(Transform trans, string name)
    {
        // Transform.Find reads the string as a path such as "A/B" beneath trans, so a bare name
        // only matches a direct child; a node nested deeper needs the fallback search.
        Transform findResult = trans.Find(name);
        if (findResult == null)
        {//try session search
            findResult = searchChildNodeByName(trans, name);
        }

        return findResult;
    }

    /// <summary>
    /// Pre-order depth-first search that checks trans itself first, returns the first node whose
    /// name equals name exactly, and returns null when there is none.
    /// </summary>
    public static Transform searchChildNodeByName(Transform trans, string name)
    {
        if (trans.name == name)
        {
            return trans;
        }

        foreach (Transform child in trans)
        {

            if (null != child)
            {
                if (child.name == name)
                {
                    return child;
                }

                Transform result = searchChildNodeByName(child, name);
                if (result != null)
                    return result;
            }
        }
        return null;
    }

    /// <summary>
    /// Looks only at direct children and returns the first one, in sibling order, whose name starts
    /// with prefix, or null if none does; an empty prefix matches the first child.
    /// </summary>
    public static Transform searchByPrefix(Transform trans, string prefix)
    {
        int childCnt = trans.childCount;

        for (int i = 0; i < childCnt; i++)
        {
            Transform child = trans.GetChild(i);
            string childName = child.name;
            if (childName.StartsWith(prefix) == true)
            {
                return child;
            }
        }

        return null;
    }

	 /// <summary>
	 /// Same test as searchByPrefix over direct children only, but collects every match in sibling
	 /// order; with no match the array is empty.
	 /// </summary>
	 public static Transform[] searchArrayByPrefix(Transform trans, string prefix)
    {
		List<Transform> transList=new List<Transform>();
        int childCnt = trans.childCount;

        for (int i = 0; i < childCnt; i++)
        {
            Transform child = trans.GetChild(i);
            string childName = child.name;
            if (childName.StartsWith(prefix) == true)
            {
                transList.Add(child);
            }
        }

        return transList.ToArray();
    }

    /// <summary>
    /// Collects matching nodes from the whole subtree, trans included, in pre-order. With block
    /// set, a matching node's descendants are not searched: for Win_1 containing Win_frame and
    /// prefix "Win", block false returns both and block true returns only Win_1.
    /// </summary>
    public static Transform[] searchByPrefixRecursive(Transform trans, string prefix, bool block = false)
    {
        List<Transform> foundTransList = new List<Transform>();
        searchByPrefixRecursive(trans, prefix, foundTransList, block);
        return foundTransList.ToArray();
    }

    public static void searchByPrefixRecursive(Transform trans, string prefix, List<Transform> foundTransList, bool block)
    {
        if (trans.name.StartsWith(prefix) == true)
        {
            foundTransList.Add(trans);
            if (block== true)
            {
                return;
            }
        }

        foreach (Transform child in trans)
        {
            if (null != child)
            {
                searchByPrefixRecursive(child, prefix, foundTransList, block);
            }
        }
    }
    /// <summary>
    /// A null root returns at once; otherwise the layer is set on the whole subtree.
    /// </summary>
    public static void setLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            setLayerRecursively(child.gameObject, newLayer);
        }
    }

    public static void removeAllChildren(Transform transform, bool immediate)
    {
        int initialChildCount = transform.childCount;
        // Runs from the last index down to 0. DestroyImmediate removes a child at once and shifts
        // the later indices, so walking backwards keeps the remaining indices valid; Destroy
        // defers removal to the end of the frame, so the children stay in the hierarchy until
        // then.
        for (int i = initialChildCount - 1; i >= 0; i--)
        {
            if (immediate)
            {
                UnityEngine.Object.DestroyImmediate(transform.GetChild(i).gameObject);
            }
            else
            {
                UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Splits on commas, drops empty pieces and parses each one into x, y, z in order. "1,2" gives
    /// (1,2,0), while a fourth piece throws because the Vector3 indexer only accepts 0 to 2.
    /// float.Parse uses the current culture and accepts surrounding spaces, so "1, 2, 3" parses.
    /// </summary>
    public static Vector3 parseVector(string input)
    {
        string[] arr = input.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        Vector3 v = Vector3.zero;
        for (int i = 0; i < arr.Length; i++)
        {
            string s = arr[i];
            v[i] = float.Parse(s);
        }
        return v;
    }

    public static Quaternion parseQuaternion(string input)
    {
        string[] arr = input.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        // Starting from identity means missing components keep their identity values: "0.5,0.5"
        // gives x 0.5, y 0.5, z 0, w 1. The result is not normalized, and a fifth piece throws.
        Quaternion q = Quaternion.identity;
        for (int i = 0; i < arr.Length; i++)
        {
            string s = arr[i];
            q[i] = float.Parse(s);
        }
        return q;
    }

    /// <summary>
    /// Joins x, y and z with the separator and no trailing separator, so (1,2.5,0) becomes
    /// "1,2.5,0", the form parseVector reads back when the default comma is used and the culture
    /// writes '.' as its decimal mark.
    /// </summary>
    public static string toString(Vector3 input, string separator = ",")
    {
        string s = string.Empty;
        for (int i = 0; i < 3; i++)
        {
            s += input[i];
            if (i != 2)
            {
                s += separator;
            }
        }

        return s;
    }
    /// <summary>
    /// Writes x, y, z, w in the same order that parseQuaternion fills them.
    /// </summary>
    public static string toString(Quaternion input, string separator = ",")
    {
        string s = string.Empty;
        for (int i = 0; i < 4; i++)
        {
            s += input[i];
            if (i != 3)
            {
                s += separator;
            }
        }

        return s;
    }

    /// <summary>
    /// Each renderer's .material is a per-object copy, so the tint does not reach other objects
    /// that share the material; descendants are tinted too.
    /// </summary>
    public static void setColor(GameObject gameObject, Color color)
    {
        if (gameObject.GetComponent<Renderer>())
        {
            gameObject.GetComponent<Renderer>().material.color = color;
        }

        foreach (Transform child in gameObject.transform)
        {
            setColor(child.gameObject, color);
        }
    }

    public static void setRendererState(String name, bool state)
    {
        // GameObject.Find only finds active objects and accepts a path with '/'; when nothing is
        // found the call does nothing.
        GameObject gObj = GameObject.Find(name);
        if (gObj)
        {
            setRendererState(gObj, state);
        }
    }

    public static void EnableRendererByTag(string tagName, bool enable)
    {
        // FindGameObjectsWithTag returns only active objects with the tag and throws if the tag is
        // not defined; each result has its whole subtree toggled.
        var gObjs = GameObject.FindGameObjectsWithTag(tagName);
        foreach (var item in gObjs)
        {
            setRendererState(item, enable);
        }
    }
    /// <summary>
    /// For each node that has a renderer, the renderer is switched first and the helper is then
    /// called with that node. Nodes without a renderer get no helper call, but their children are
    /// still visited.
    /// </summary>
    public static void setRendererState(GameObject gameObject, bool state)
    {
        if (gameObject.GetComponent<Renderer>())
        {
            gameObject.GetComponent<Renderer>().enabled = state;
            Brateza.Helper.RoomHelper.FixFunctionalGroup(gameObject.transform);
        }

        foreach (Transform child in gameObject.transform)
        {
            setRendererState(child.gameObject, state);
        }
    }


    /// <summary>
    /// Only Light components are switched; the GameObjects stay active.
    /// </summary>
    public static void setLightState(GameObject gameObject, bool state)
    {
        Light aLight = gameObject.GetComponent<Light>();
        if (aLight != null)
        {
            aLight.enabled = state;
        }


        foreach (Transform child in gameObject.transform)
        {
            setLightState(child.gameObject, state);
        }
    }

    /// <summary>
    /// Only a trimmed "1" or "T" gives true. The match is case-sensitive, so "t", "true" and "TRUE"
    /// all give false, and a null input throws on Trim.
    /// </summary>
    public static bool toBool(string input)
    {
        bool output = false;

        string cleanString = input.Trim();
        if (cleanString == "1" || cleanString == "T")
        {
            output = true;
        }
        return output;
    }

    /// <summary>
    /// Convert.ToSingle parses with the current culture and returns 0 for a null string. On failure
    /// the input is logged and Assert.die(false) is called; if that call returns, the result stays
    /// 0.
    /// </summary>
    public static float toFloat(string input)
    {
        float aFloat = 0;
        try
        {
            aFloat = Convert.ToSingle(input);
        }
        catch (Exception)
        {
            Debug.Log("Cannot toFloat: " + input);
            Assert.die(false);
        }

        return aFloat;
    }

    /// <summary>
    /// Any parse failure returns defaultValue: "abc" with default 5 gives 5. A null string still
    /// gives 0, because Convert returns 0 for it without throwing.
    /// </summary>
    public static float toFloat(string input, float defaultValue)
    {
        float aFloat = 0;
        try
        {
            aFloat = Convert.ToSingle(input);
        }
        catch (Exception)
        {
            aFloat = defaultValue;
        }

        return aFloat;
    }
    
    /// <summary>
    /// Convert.ToInt32 rejects decimals such as "1.5" and values outside the int range; both are
    /// logged and passed to Assert.die(false), leaving 0 if that returns.
    /// </summary>
    public static int toInt(string input)
    {
        int aInt = 0;
        try
        {
            aInt = Convert.ToInt32(input);
        }
        catch (Exception)
        {
            Debug.Log("Cannot ToInt: " + input);
            Assert.die(false);
        }

        return aInt;
    }

    /// <summary>
    /// Format and overflow errors both fall to defaultValue: "1.5" and "99999999999" each return
    /// it.
    /// </summary>
    public static int toInt(string input, int defaultValue)
    {
        int aInt = 0;
        try
        {
            aInt = Convert.ToInt32(input);
        }
        catch (Exception)
        {
            aInt = defaultValue;
        }

        return aInt;
    }
    public static bool toBoolByInt(string input, bool defaultValue)
    {
        // The string is parsed with a fallback of 0, so "2" or "-1" gives true while "0", "x" or
        // an empty string gives false.
        int aInt = toInt(input, 0);
        return (0 != aInt);
    }
    public static bool closeToZero(float input)
    {
        // The bound is strict, so 0.001 itself is not close to zero and 0.0009 is.
        return Mathf.Abs(input) < 0.001f;
    }

    public static MyBound initEmptyBound()
    {
        // Min starts at the largest float and max at the most negative one, an inverted box
        // holding no point; findMinMaxRecursive starts from the same values.
        MyBound bound = new MyBound(new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), new Vector3(float.MinValue, float.MinValue, float.MinValue));
        return bound;
    }

    public static MyBound findMinMaxRecursive(Transform aTrans)
    {
        // The identity parent matrix still applies the root's own local TRS, so the result is in
        // the root's parent's space, which is world space only for a top-level root.
        return findMinMaxRecursive(aTrans, Matrix4x4.identity);
    }

    public static MyBound findMinMaxRecursive(Transform aTrans, Matrix4x4 parentMat, bool skipLocalTransform = false, bool skipDisabled = false)
    {
        // Child bounds are gathered first and the node's own mesh last. A node with neither
        // children nor a mesh returns the inverted start box unchanged.
        MyBound bound = new MyBound(new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), new Vector3(float.MinValue, float.MinValue, float.MinValue));

        Matrix4x4 myMat;
        if (skipLocalTransform)
        {
            myMat = parentMat;
        }
        else
        {
            Matrix4x4 localMat = Matrix4x4.TRS(aTrans.localPosition, aTrans.localRotation, aTrans.localScale);
            // The parent matrix is on the left because MultiplyPoint applies the right-most factor
            // first: a vertex goes through this node's TRS before its ancestors'. With a child at
            // local (2,0,0) under an identity root, vertex (1,0,0) lands at (3,0,0).
            myMat = parentMat * localMat;
        }

        int childCount = aTrans.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = aTrans.GetChild(i);
            // skipLocalTransform applies only to the node it is given; the recursive calls pass
            // false, so every descendant uses its own local transform. activeSelf checks the
            // child's own flag, not whether it is active in the hierarchy.
            if (skipDisabled)
            {
                if (child.gameObject.activeSelf)
                {
                    MyBound check = findMinMaxRecursive(child, myMat, false, skipDisabled);
                    bound.Encapsulate(check);
                }

            }
            else
            {
                MyBound check = findMinMaxRecursive(child, myMat);
                bound.Encapsulate(check);
            }
        }

        // sharedMesh avoids creating a mesh copy, but reading .vertices still returns a fresh
        // array on each call.
        MeshFilter aMeshFilter = aTrans.GetComponent<MeshFilter>();
        if (null != aMeshFilter && null != aMeshFilter.sharedMesh)
        {
            MyBound myBound = findMinMax(myMat, aMeshFilter.sharedMesh.vertices);
            bound.Encapsulate(myBound);
        }
        return bound;
    }

    /// <summary>
    /// Each vertex is mapped with MultiplyPoint3x4, an affine transform, and each axis keeps its
    /// own min and max. With the identity matrix and vertices (0,0,0) and (1,2,-1), min is (0,0,-1)
    /// and max is (1,2,0). An empty list returns the inverted start values.
    /// </summary>
    public static MyBound findMinMax(Matrix4x4 aMat, IList<Vector3> listOfVertex)
    {
        MyBound bound = new MyBound();

        float maxX = float.MinValue;
        float maxY = float.MinValue;
        float maxZ = float.MinValue;
        float minX = float.MaxValue;
        float minY = float.MaxValue;
        float minZ = float.MaxValue;

        int vertexCount = listOfVertex.Count;
        for (int i = 0; i < vertexCount; i++)
        {
            Vector3 vertex = listOfVertex[i];
            Vector3 tVertex = aMat.MultiplyPoint3x4(vertex);

            if (tVertex.x > maxX)
            {
                maxX = tVertex.x;
            }

            if (tVertex.y > maxY)
            {
                maxY = tVertex.y;
            }

            if (tVertex.z > maxZ)
            {
                maxZ = tVertex.z;
            }

            if (tVertex.x < minX)
            {
                minX = tVertex.x;
            }

            if (tVertex.y < minY)
            {
                minY = tVertex.y;
            }

            if (tVertex.z < minZ)
            {
                minZ = tVertex.z;
            }
        }

        bound.max = new Vector3(maxX, maxY, maxZ);
        bound.min = new Vector3(minX, minY, minZ);
        return bound;
    }

    public static Bounds GetBounds(Transform aTrans) 
    {
        // GetComponentsInChildren includes aTrans itself and by default only active components. No
        // transforms are applied, so every box is in its mesh's own local space. With no filters
        // the result is a zero-size Bounds at the origin.
        MeshFilter[] meshFilters = aTrans.GetComponentsInChildren<MeshFilter>();
        if (meshFilters.Length > 0)
        {
            // Seeding from the first mesh's own bounds keeps the origin out of the result unless a
            // mesh covers it, unlike FindMinMaxBounds; meshes without vertices after the first are
            // skipped.
            Bounds myBounds = meshFilters[0].sharedMesh.bounds;
            for (int i = 1; i < meshFilters.Length; ++i)
            {
                MeshFilter meshFilter = meshFilters[i];
                Mesh aSharedMesh = meshFilter.sharedMesh;
                if (null != aSharedMesh)
                {
                    if (aSharedMesh.vertexCount > 0)
                    {
                        myBounds.Encapsulate(findMinMax_Bounds(meshFilter.sharedMesh.vertices));
                    }
                }
            }

            return myBounds;
        }
        return new Bounds();
    }

    public static Bounds FindMinMaxBounds(Transform aTrans)
    {
        // A default Bounds sits at the origin with zero size and Encapsulate only grows it, so the
        // result always contains (0,0,0): a single mesh spanning x 2 to 4 yields an x range of 0
        // to 4. Vertices stay in each mesh's local space.
        Bounds myBounds = new Bounds();

        MeshFilter[] meshFilters = aTrans.GetComponentsInChildren<MeshFilter>();

        foreach (MeshFilter aMeshFilter in meshFilters)
        {
            if (null != aMeshFilter.sharedMesh)
            {
                myBounds.Encapsulate(findMinMax_Bounds(aMeshFilter.sharedMesh.vertices));
            }
        }

        return myBounds;
    }

    public static MeshFilter[] GetMeshFiltersInChildren()
    {
        return null;
    }

    public static Bounds findMinMaxRecursive_Bounds(Transform aTrans)
    {
        // Also starts from a zero-size box at the origin, so the origin is always inside. Only
        // descendants are measured, because the walk reads each child's MeshFilter and never
        // aTrans's own.
        Bounds myBounds = new Bounds();
        findMinMaxRecursive_Bounds(aTrans, ref myBounds);
        return myBounds;
    }

    private static void findMinMaxRecursive_Bounds(Transform aTrans, ref Bounds bound)
    {
        int childCount = aTrans.childCount;

        for (int i = 0; i < childCount; i++)
        {
            Transform child = aTrans.GetChild(i);

            MeshFilter aMeshFilter = child.GetComponent<MeshFilter>();
            if (null != aMeshFilter && null != aMeshFilter.sharedMesh)
            {
                Bounds minMax = findMinMax_Bounds(aMeshFilter.sharedMesh.vertices);
                bound.Encapsulate(minMax);
            }
            // Each child's mesh is added before its own children are visited, so the walk is
            // pre-order; no transforms are applied.
            findMinMaxRecursive_Bounds(child, ref bound);
        }
    }

    /// <summary>
    /// Takes an untyped IList, so a Vector3[] can be passed directly and each element is unboxed
    /// back to a Vector3.
    /// </summary>
    public static Bounds findMinMax_Bounds(IList listOfVertex)
    {
        Bounds myBounds = new Bounds();
        float maxX = float.MinValue;
        float maxY = float.MinValue;
        float maxZ = float.MinValue;
        float minX = float.MaxValue;
        float minY = float.MaxValue;
        float minZ = float.MaxValue;

        int vertexCount = listOfVertex.Count;

        for (int i = 0; i < vertexCount; i++)
        {
            Vector3 vertex = (Vector3)listOfVertex[i];

            if (vertex.x > maxX)
            {
                maxX = vertex.x;
            }

            if (vertex.y > maxY)
            {
                maxY = vertex.y;
            }

            if (vertex.z > maxZ)
            {
                maxZ = vertex.z;
            }

            if (vertex.x < minX)
            {
                minX = vertex.x;
            }

            if (vertex.y < minY)
            {
                minY = vertex.y;
            }

            if (vertex.z < minZ)
            {
                minZ = vertex.z;
            }
        }
        // max is assigned before min; each setter keeps the other corner, and because a default
        // Bounds starts with both corners at the origin, the two steps leave exactly the computed
        // box.
        myBounds.max = new Vector3(maxX, maxY, maxZ);
        myBounds.min = new Vector3(minX, minY, minZ);
        return myBounds;
    }


    /// <summary>
    /// Sums the triangle areas, each |cross| / 2, in the mesh's local space, so Transform scale is
    /// ignored. The mesh comes from GetMesh, which prefers the MeshCollider's mesh, and the result
    /// is 0 when there is no mesh. The triangle (0,0,0),(1,0,0),(0,1,0) gives a cross of (0,0,1)
    /// and adds 0.5.
    /// </summary>
    public static float calArea(Transform trans)
    {
        float area = 0;
        Mesh aMesh = GetMesh(trans);
        if (null != aMesh)
        {
            Vector3[] vertices = aMesh.vertices;
            int[] triangles = aMesh.triangles;

            int triCount = triangles.Length / 3;
            for (int ii = 0; ii < triCount; ++ii)
            {
                int pointIndexStart = ii * 3;
                Vector3 v0 = vertices[triangles[pointIndexStart]];
                Vector3 v1 = vertices[triangles[pointIndexStart + 1]];
                Vector3 v2 = vertices[triangles[pointIndexStart + 2]];
                Vector3 cross = Vector3.Cross(v0 - v1, v0 - v2);
                area += cross.magnitude * 0.5f;
            }
        }
        return area;
    }

    /// <summary>
    /// Unlike searchByPrefix, this compares the whole first token of the name, cut at the first
    /// space or underscore: for prefix "Door", "Door_1" and "Door 2" match but "Doorway" does not.
    /// Only direct children are checked, and the first match or null is returned.
    /// </summary>
    public static Transform searchTransByPrefix(Transform trans, string prefix)
    {
        int childCnt = trans.childCount;

        for (int i = 0; i < childCnt; i++)
        {
            Transform child = trans.GetChild(i);
            string childName = child.name;
            string firstString = childName.Split(new char[] { ' ', '_' }, StringSplitOptions.None)[0];
            if (firstString == prefix)
            {
                return child;
            }
        }
        return null;
    }

    /// <summary>
    /// Same first-token rule as searchTransByPrefix, collecting every matching direct child in
    /// sibling order.
    /// </summary>
    public static Transform[] searchTransArrayByPrefix(Transform trans, string prefix)
    {
        List<Transform> transList = new List<Transform>();

        int childCnt = trans.childCount;

        for (int i = 0; i < childCnt; i++)
        {
            Transform child = trans.GetChild(i);
            string childName = child.name;
            string firstString = childName.Split(new char[] { ' ', '_' }, StringSplitOptions.None)[0];
            if (firstString == prefix)
            {
                transList.Add(child);
            }
        }

        return transList.ToArray();
    }

    //get tangent
    public static void calculateMeshTangents(Mesh mesh)
    {
        //speed up math by copying the mesh arrays
        int[] triangles = mesh.triangles;
        // For each triangle, the position and UV deltas give a tangent (sdir) and bitangent
        // (tdir), which are summed into each corner vertex; each vertex's sum is then made
        // perpendicular to its normal, and w records handedness. The uv and normals arrays must be
        // at least as long as the vertex array. mesh.triangles lists the triangles of every
        // submesh.
        Vector3[] vertices = mesh.vertices;
        Vector2[] uv = mesh.uv;
        Vector3[] normals = mesh.normals;

        //variable definitions
        int triangleCount = triangles.Length;
        int vertexCount = vertices.Length;

        Vector3[] tan1 = new Vector3[vertexCount];
        Vector3[] tan2 = new Vector3[vertexCount];

        Vector4[] tangents = new Vector4[vertexCount];

        // The index array holds three vertex indices per triangle, so a moves three entries at a
        // time.
        for (long a = 0; a < triangleCount; a += 3)
        {
            long i1 = triangles[a + 0];
            long i2 = triangles[a + 1];
            long i3 = triangles[a + 2];

            Vector3 v1 = vertices[i1];
            Vector3 v2 = vertices[i2];
            Vector3 v3 = vertices[i3];

            Vector2 w1 = uv[i1];
            Vector2 w2 = uv[i2];
            Vector2 w3 = uv[i3];

            float x1 = v2.x - v1.x;
            float x2 = v3.x - v1.x;
            float y1 = v2.y - v1.y;
            float y2 = v3.y - v1.y;
            float z1 = v2.z - v1.z;
            float z2 = v3.z - v1.z;

            float s1 = w2.x - w1.x;
            float s2 = w3.x - w1.x;
            float t1 = w2.y - w1.y;
            float t2 = w3.y - w1.y;

            // div is the determinant of the two UV edge deltas. It is zero when the triangle's UVs
            // are collinear, and r then becomes 0, so that triangle adds zero vectors instead of
            // infinities.
            float div = s1 * t2 - s2 * t1;
            float r = div != 0.0f ? 1.0f / div : 0.0f;

            Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
            Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

            // Vertices shared by several triangles receive the unnormalized sum of every adjacent
            // triangle's direction.
            tan1[i1] += sdir;
            tan1[i2] += sdir;
            tan1[i3] += sdir;

            tan2[i1] += tdir;
            tan2[i2] += tdir;
            tan2[i3] += tdir;
        }


        for (long a = 0; a < vertexCount; ++a)
        {
            Vector3 n = normals[a];
            Vector3 t = tan1[a];

            // OrthoNormalize normalizes n, then removes t's component along n and normalizes what
            // is left, giving a unit tangent perpendicular to the normal.
            Vector3.OrthoNormalize(ref n, ref t);
            tangents[a].x = t.x;
            tangents[a].y = t.y;
            tangents[a].z = t.z;

            // w is -1 when cross(n, t) points against the accumulated bitangent, as happens with
            // mirrored UVs, and +1 otherwise; shaders multiply the bitangent by this sign.
            tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f;
        }

        mesh.tangents = tangents;
    }

    public static Vector3 calWorldCenterOnGround(Camera sceneCam)
    {
        // Casts a ray through the middle of the camera's view and intersects it with the y = 0
        // plane through the origin.
        Ray ray = sceneCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
        float dist;
        // The bool result is not used. Unity sets dist to 0 for a ray parallel to the plane, which
        // returns the ray origin, and to a negative distance when the plane is behind the ray,
        // which returns a point behind the camera.
        groundPlane.Raycast(ray, out dist);

        Vector3 aPoint = ray.GetPoint(dist);
        return aPoint;
    }


    /// <summary>
    /// Grows color into fully transparent pixels: each pass gives every pixel with alpha 0 the
    /// average RGB of its valid left, right, upper and lower neighbours in the flat row-major
    /// array, while keeping alpha at 0, so color creeps two pixels into transparent areas.
    /// Filtering and mipmapping then blend with nearby colors instead of the transparent pixels'
    /// own RGB. The texture must be readable.
    /// </summary>
    public static void fixAlphaKeepColor(Texture2D tex)
    {
        int width = tex.width;
        int height = tex.height;
        int pixCount = width * height;
        Color32[] pixels = tex.GetPixels32();
        Color32[] newPixels = new Color32[pixCount];

        // pixelValidStateList marks pixels that already hold usable color, at first every pixel
        // whose alpha is non-zero.
        bool[] pixelValidStateList = new bool[pixCount];
        bool[] newPixelValidStateList = new bool[pixCount];
        for (int i = 0; i < pixCount; i++)
        {
            if (pixels[i].a != 0)
            {
                pixelValidStateList[i] = true;
                newPixelValidStateList[i] = true;
                newPixels[i] = pixels[i];
            }
        }

        const int EXPAND_PIXEL_COUNT = 2;
        // Each pass reads only the previous pass's pixels and flags and writes into the new
        // arrays, so a pixel filled in this pass cannot feed its neighbours until the next one;
        // two passes reach two pixels out.
        for (int iExpand = 0; iExpand < EXPAND_PIXEL_COUNT; iExpand++)
        {
            for (int i = 0; i < pixCount; i++)
            {
                if (!pixelValidStateList[i])
                {
                    int validPixelCount = 0;
                    int sumR = 0, sumG = 0, sumB = 0;
                    if (i > 1)
                    {
                        if (pixelValidStateList[i - 1])
                        {
                            Color32 otherPixel = pixels[i - 1];
                            sumR += otherPixel.r;
                            sumG += otherPixel.g;
                            sumB += otherPixel.b;
                            validPixelCount++;
                        }
                    }


                    if (i < pixCount - 1)
                    {
                        if (pixelValidStateList[i + 1])
                        {
                            Color32 otherPixel = pixels[i + 1];
                            sumR += otherPixel.r;
                            sumG += otherPixel.g;
                            sumB += otherPixel.b;
                            validPixelCount++;
                        }
                    }

                    if (i > width)
                    {
                        if (pixelValidStateList[i - width])
                        {
                            Color32 otherPixel = pixels[i - width];
                            sumR += otherPixel.r;
                            sumG += otherPixel.g;
                            sumB += otherPixel.b;
                            validPixelCount++;
                        }
                    }

                    if (i < pixCount - width - 1)
                    {
                        if (pixelValidStateList[i + width])
                        {
                            Color32 otherPixel = pixels[i + width];
                            sumR += otherPixel.r;
                            sumG += otherPixel.g;
                            sumB += otherPixel.b;
                            validPixelCount++;
                        }
                    }

                    if (validPixelCount > 0)
                    {
                        // Averages use integer division, and alpha stays 0 so the pixel is still
                        // transparent: neighbours (200,0,0) and (100,50,0) give (150,25,0,0).
                        newPixels[i] = new Color32((byte)(sumR / validPixelCount), (byte)(sumG / validPixelCount), (byte)(sumB / validPixelCount), (byte)(0x00));
                        newPixelValidStateList[i] = true;
                    }
                }
            }

            // Copying back makes this pass's results the input of the next pass.
            for (int i = 0; i < pixCount; i++)
            {
                pixels[i] = newPixels[i];
                pixelValidStateList[i] = newPixelValidStateList[i];
            }
        }

        tex.SetPixels32(pixels);
        // Apply(true, true) rebuilds the mipmaps and then drops the CPU-side copy, so the texture
        // can no longer be read or edited afterwards.
        tex.Apply(true, true);
    }

    /// <summary>
    /// Sets every pixel's RGB to white and keeps its alpha, leaving only the alpha channel's shape;
    /// as in fixAlphaKeepColor, the texture is no longer readable after Apply.
    /// </summary>
    public static void fixAlpha(Texture2D tex)
    {
        Color[] colors = tex.GetPixels();

        int pixCount = colors.Length;

        for (int i = 0; i < pixCount; i++)
        {
            Color cc = colors[i];
            cc.r = 1.0f;
            cc.g = 1.0f;
            cc.b = 1.0f;

            colors[i] = cc;
        }

        tex.SetPixels(colors);

        tex.Apply(true, true);
    }


    public static string addComma(int aNumber, int decimalPlace=0)
    {
        // The "N" formats add group separators by the current culture and print the requested
        // number of decimals, 0 to 3: 1234567 with 2 gives "1,234,567.00" under en-US. Any other
        // count calls Assert.die(false), falling back to plain ToString if that returns.
        switch (decimalPlace)
        {
            case 0:
                return aNumber.ToString("N0");
            case 1:
                return aNumber.ToString("N1");
            case 2:
                return aNumber.ToString("N2");
            case 3:
                return aNumber.ToString("N3");
            default:
                Assert.die(false);
                break;
        }

        return aNumber.ToString();
    }

    public static string addComma(float aNumber, int decimalPlace = 0)
    {
        // Same rules as the int overload; 1234.567f with 1 decimal gives "1,234.6" under en-US.
        switch (decimalPlace)
        {
            case 0:
                return aNumber.ToString("N0");
            case 1:
                return aNumber.ToString("N1");
            case 2:
                return aNumber.ToString("N2");
            case 3:
                return aNumber.ToString("N3");
            default:
                Assert.die(false);
                break;
        }
        
        return aNumber.ToString();
    }

    /// <summary>
    /// Returns an average of averages: each child subtree and the node's own mesh add one center
    /// with equal weight, whatever their vertex counts. With a child centered at (0,0,0) and an own
    /// mesh centered at (4,0,0) the result is (2,0,0), even if the child has far more vertices. It
    /// returns null when nothing below has vertices. The matrices are composed as in
    /// findMinMaxRecursive.
    /// </summary>
    public static Vector3? averageCenterRecursive(Transform aTrans, Matrix4x4 parentMat, bool skipLocalTransform = false, bool skipDisabled = false)
    {
        Matrix4x4 myMat;
        if (skipLocalTransform)
        {
            myMat = parentMat;
        }
        else
        {
            Matrix4x4 localMat = Matrix4x4.TRS(aTrans.localPosition, aTrans.localRotation, aTrans.localScale);
            myMat = parentMat * localMat;
        }

        // scale->rotation->translation
        // translation->rotation->scale

        Vector3? validSumAverage = Vector3.zero;
        // The sum starts as a non-null zero and only non-null centers are added, so the lifted +
        // never turns it to null; validCount alone decides between dividing and returning null.
        int validCount = 0;

        int childCount = aTrans.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = aTrans.GetChild(i);

            if (skipDisabled)
            {
                if (child.gameObject.activeSelf)
                {
                    var center = averageCenterRecursive(child, myMat, false, skipDisabled);
                    if (center.HasValue)
                    {
                        validSumAverage = validSumAverage + center;
                        validCount++;
                    }
                }

            }
            else
            {
                var center = averageCenterRecursive(child, myMat);
                if (center.HasValue)
                {
                    validSumAverage = validSumAverage + center;
                    validCount++;
                }
            }

        }

        MeshFilter aMeshFilter = aTrans.GetComponent<MeshFilter>();
        if (null != aMeshFilter)
        {
            Mesh aMesh = aMeshFilter.sharedMesh;
            if (null != aMesh)
            {
                var center = averageCenter(myMat, aMesh.vertices);
                if (center.HasValue)
                {
                    validSumAverage = validSumAverage + center;
                    validCount++;
                }
            }
        }

        if (validCount != 0)
        {
            // Divides the sum by the number of contributors, not by a vertex count.
            validSumAverage = validSumAverage / validCount;
        }
        else
        {
            validSumAverage = null;
        }

        return validSumAverage;
    }

    public static Vector3? averageCenter(Matrix4x4 mat, Vector3[] vertices)
    {
        // Mean of the vertices after mapping each one through mat; an empty array gives null,
        // which averageCenterRecursive uses to skip the mesh.
        int vertexCount = vertices.Length;

        Vector3 accumulateVertex = Vector3.zero;

        for (int i = 0; i < vertexCount; i++)
        {
            Vector3 vertex = vertices[i];
            Vector3 tVertex = mat.MultiplyPoint3x4(vertex);
            accumulateVertex += tVertex;

        }
        
        Vector3? validSumAverage = null;

        if (vertexCount != 0)
        {
            validSumAverage = accumulateVertex / vertexCount;
        }

        return validSumAverage;
    }


    /// <summary>
    /// Unlike the matrix overload, an empty array returns Vector3.zero rather than null, and no
    /// transform is applied.
    /// </summary>
    public static Vector3 averageCenter(Vector3[] vertices)
    {
        int vertexCount = vertices.Length;

        if (vertexCount == 0)
        {
            return Vector3.zero;
        }

        Vector3 accumulateVertex = vertices[0];

        for (int i = 1; i < vertexCount; i++)
        {
            accumulateVertex += vertices[i];

        }

        return accumulateVertex / vertexCount;
    }

    public static string getChainName_for_GameObject_find(Transform aTrans)
    {
        // Builds the name chain from aTrans up to the scene root with a leading slash, such as
        // "/Root/Child/Leaf"; GameObject.Find reads a leading slash as a path from a top-level
        // object.
        string name = string.Empty;

        for (Transform tt = aTrans; tt != null; tt = tt.parent)
        {
            if (name.Length == 0)
            {
                name = tt.name;
            }
            else
            {
                name = tt.name + "/" + name;
            }
        }

        if (name.Length > 0)
        {
            name = "/" + name;
        }


        return name;
    }

    public static string getChainName(Transform aTrans)
    {
        // Every name gets a trailing slash and there is no leading slash, so the result looks like
        // "Root/Child/Leaf/".
        string name = string.Empty;

        for (Transform tt = aTrans; tt != null; tt = tt.parent)
        {
            name = tt.name + "/" + name;
        }

        return name;
    }

    //NOTE: root trans is not included 
    public static string getChainName(Transform aTrans, Transform root)
    {
        // The chain stops before root, so Root>Child>Leaf gives "Child/Leaf/", and aTrans equal to
        // root gives an empty string. If root is not an ancestor, the chain runs to the scene top.
        string name = string.Empty;
       
        for (Transform tt=aTrans;tt!=root&&tt!=null;tt=tt.parent)
        {
            name = tt.name +"/" + name;
        }

        return name;
    }

    /// <summary>
    /// Walks up from aTrans and returns the node directly below root on that path: for
    /// Root&gt;A&gt;B&gt;C and aTrans C it returns A. It returns null when aTrans is root, and the
    /// top-most ancestor when root is not above aTrans.
    /// </summary>
    public static Transform GetChildOfRoot(Transform root, Transform aTrans)
    {
        Transform child = aTrans;
        Transform parent = null;
        while (child != null)
        {
            if( child==root )
            {
                break ;
            }
            parent = child;
            child = child.parent;
        }

        return parent;

    }


    public static List<Light> FindAllPointLight(Transform trans)
    {
        List<Light> listFound = new List<Light>();
        // A node with any Light stops the descent, even a directional one, so lights under such a
        // node are never collected; a point or spot light found there is added.
        Light aLight = trans.GetComponent<Light>();
        if (null != aLight)
        {
            if (trans.GetComponent<Light>().type == LightType.Point ||
                        trans.GetComponent<Light>().type == LightType.Spot)
            {
                listFound.Add(trans.GetComponent<Light>());
            }
        }
        else
        {
            int childCount = trans.childCount;
            for (int i = 0; i < childCount; i++)
            {
                List<Light> foundList = FindAllPointLight(trans.GetChild(i));
                if (foundList.Count != 0)
                {
                    listFound.AddRange(foundList);
                }

            }
        }
        return listFound;
    }

    /// <summary>
    /// Starts the executable with the given argument string. When waiting, the calling thread
    /// blocks until the process exits and a non-zero exit code is logged; without waiting the exit
    /// code is never read. Start throws if the program cannot be launched.
    /// </summary>
    public static void RunProcess(string exePath, string argument, bool waitForExit = true)
    {
        System.Diagnostics.Process proc = new System.Diagnostics.Process();

        proc.StartInfo.FileName = exePath;
        proc.StartInfo.Arguments = argument;
        proc.Start();

        if (waitForExit)
        {
            proc.WaitForExit();

            if (proc.ExitCode != 0)
            {
                Debug.Log("error when executing: " + exePath + " " + argument);
            }

        }

    }

    /// <summary>
    /// Tries a TCP connection to the proxy and, only if it connects within 400 ms, sets the
    /// process-wide DefaultWebProxy so later WebRequests go through it; otherwise the proxy setting
    /// is left as it was. The caller is blocked for up to 400 ms.
    /// </summary>
    public static void SetProxyServer(bool needFeedback = false, string host = InteConstants.ProxyHost, int port = InteConstants.ProxyPort)
    {

        System.Net.Sockets.TcpClient tcpClient = new System.Net.Sockets.TcpClient();
        IAsyncResult result = tcpClient.BeginConnect(host, port, null, null);
        // The wait handle is also signalled when the connect attempt fails, so Connected is what
        // separates a reachable proxy from a refused one.
        bool success = result.AsyncWaitHandle.WaitOne(400) && tcpClient.Connected;
        if (success)
        {
            if (needFeedback)
            {
                Debug.Log("Set proxy");
            }

            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(host, port);
            tcpClient.EndConnect(result);
        }
        else
        {
            if (needFeedback)
            {
                Debug.Log("No proxy");
            }
        }
    }

    public static int GetVersion(int major, int minor, int build)
    {  
        Assert.die(major <= InteConstants.MaxVersion);
        Assert.die(minor <= InteConstants.MaxVersion);
        Assert.die(build <= InteConstants.MaxVersion);
        // Packs the three parts into one int as (major × VersionBase + minor) × VersionBase +
        // build; if VersionBase were 100, version 1.2.3 would give 10203. The packed values order
        // like the triples only while each part stays below VersionBase.
        return (major * InteConstants.VersionBase + minor) * InteConstants.VersionBase + build;
    }

    public static int GetCurrentVersion()
    {
        return GetVersion(InteConstants.MAJOR_VERSION,InteConstants.MINOR_VERSION,InteConstants.BUILD_VERSION);
    }


    public static Material GetDullMaterialWithColor(Color color)
    {
        // The loaded material is instantiated so the shared asset stays unchanged, and each call
        // returns a new material for the caller to own. Alpha is forced to 1 and the texture
        // cleared so the color alone shows.
        Material material = Instantiate(Resources.Load("Dull_Material")) as Material;
        color.a = 1;
        material.color = color;
        material.mainTexture = null;

        return material;
    }


    //find nodes in roomTrans which contain specified string
    public static List<Transform> GetRoomTranNodeByName(Transform roomTrans, string name)
    {
        // Matches when the name contains the string anywhere (IndexOf, culture-sensitive). Once a
        // node matches, its descendants are not searched: with "Kitchen" containing
        // "Kitchen_Table", only "Kitchen" is returned.
        List<Transform> nodeList = new List<Transform>();
        if (roomTrans.name.IndexOf(name) > -1)
        {
            nodeList.Add(roomTrans);
        }
        else
        {
            int count = roomTrans.childCount;

            if (count != 0)
            {
                for (int childIndex = 0; childIndex < count; childIndex++)
                {
                    List<Transform> transListInChild = GetRoomTranNodeByName(roomTrans.GetChild(childIndex), name);
                    nodeList.AddRange(transListInChild);
                }
            }
        }

        return nodeList;
    }


    



    /// <summary>
    /// Compares every pair, O(n²), and returns the two points farthest apart. The strict &gt; keeps
    /// the first pair found when distances tie. An empty or null array gives two zero vectors, and
    /// a single point is returned twice.
    /// </summary>
    public static void GetLongestTwoPoints(Vector3[] points, out Vector3 point1, out Vector3 point2)
    {
        if (points == null || points.Length == 0)
        {
            point1 = Vector3.zero;
            point2 = Vector3.zero;
            return;
        }
        if (points.Length == 1)
        {
            point1 = points[0];
            point2 = points[0];
            return;
        }

        int point1Index = 0;
        int point2Index = 1;
        float longestLength = (points[0] - points[1]).magnitude;
        for (int i = 0; i < points.Length; i++)
        {
            var currentPoint = points[i];
            for (int j = i + 1; j < points.Length; j++)
            {
                var tempPoint = points[j];
                float dis = (currentPoint - tempPoint).magnitude;
                if (dis > longestLength)
                {
                    longestLength = dis;
                    point1Index = i;
                    point2Index = j;
                }
            }
        }

        point1 = points[point1Index];
        point2 = points[point2Index];
    }

    /// <summary>
    /// 2D twin of the Vector3 overload with the same empty, single-point and tie rules.
    /// </summary>
    public static void GetLongestTwoPoints(Vector2[] points, out Vector2 point1, out Vector2 point2)
    {
        if (points == null || points.Length == 0)
        {
            point1 = Vector2.zero;
            point2 = Vector2.zero;
            return;
        }
        if (points.Length == 1)
        {
            point1 = points[0];
            point2 = points[0];
            return;
        }

        int point1Index = 0;
        int point2Index = 1;
        float longestLength = (points[0] - points[1]).magnitude;
        for (int i = 0; i < points.Length; i++)
        {
            var currentPoint = points[i];
            for (int j = i + 1; j < points.Length; j++)
            {
                var tempPoint = points[j];
                float dis = (currentPoint - tempPoint).magnitude;
                if (dis > longestLength)
                {
                    longestLength = dis;
                    point1Index = i;
                    point2Index = j;
                }
            }
        }

        point1 = points[point1Index];
        point2 = points[point2Index];
    }

    /// <summary>
    /// Returns the point farthest from fixedPoint, keeping the earliest one on ties; a null or
    /// empty array gives zero.
    /// </summary>
    public static void GetLongestPointToPoint2D(Vector2 fixedPoint, Vector2[] points, out Vector2 point)
    {
        if (points == null || points.Length == 0)
        {
            point = Vector3.zero;
            return;
        }
        if (points.Length == 1)
        {
            point = points[0];
            return;
        }

        int pointIndex = 0;
        float longestLength = (points[0] - fixedPoint).magnitude;

        for (int i = 1; i < points.Length; i++)
        {
            var dis = (points[i] - fixedPoint).magnitude;
            if (dis > longestLength)
            {
                longestLength = dis;
                pointIndex = i;
            }
        }

        point = points[pointIndex];
    }

    /// <summary>
    /// Works from the triangle's side lengths: a = |start - point|, b = |end - point|, c = |start -
    /// end|. If the angle at an endpoint is right or obtuse, the nearest point is that endpoint;
    /// otherwise the height is taken from Heron's area S as 2S / c. Point (6,0) on (0,0)-(4,0) has
    /// a = 6, b = 2, c = 4; 36 ≥ 4 + 16, so b = 2 is returned.
    /// </summary>
    public static float GetDistanceFromPointToSegment(Vector2 point, Vector2 start, Vector2 end)
    {
        float a = getDistanceFromPointToPoint(start, point);
        if (a <= 0.00001)
        {
            return 0;
        }
        float b = getDistanceFromPointToPoint(end, point);
        if (b <= 0.00001)
        {
            return 0;
        }
        float c = getDistanceFromPointToPoint(start, end);
        // A segment shorter than the tolerance is treated as a single point, so the distance is a.
        if (c <= 0.00001)
        {
            return a;
        }
        if (a * a >= b * b + c * c)
        {
            return b;
        }
        if (b * b >= a * a + c * c)
        {
            return a;
        }

        // For point (2,3) on (0,0)-(4,0), a = b ≈ 3.606 and c = 4, so halfC ≈ 5.606, S = √(5.606 ×
        // 2 × 2 × 1.606) ≈ 6 and the distance is 2 × 6 / 4 = 3.
        float halfC = (a + b + c) * 0.5f;
        float S = (float)Math.Sqrt(halfC * (halfC - a) * (halfC - b) * (halfC - c));
        return 2 * S / c;
    }

    /// <summary>
    /// Distance to the infinite line through start and end, with no endpoint clamp; a point on
    /// either endpoint or a near-zero-length line gives 0.
    /// </summary>
    public static float GetDistanceFromPointToLine(Vector2 point, Vector2 start, Vector2 end)
    {
        float a = getDistanceFromPointToPoint(start, point);
        if (a <= 0.00001)
        {
            return 0;
        }
        float b = getDistanceFromPointToPoint(end, point);
        if (b <= 0.00001)
        {
            return 0;
        }
        float c = getDistanceFromPointToPoint(start, end);
        if (c <= 0.00001)
        {
            return 0;
        }

        float halfC = (a + b + c) * 0.5f;
        float S = (float)Math.Sqrt(halfC * (halfC - a) * (halfC - b) * (halfC - c));
        return 2 * S / c;
    }

    private static float getDistanceFromPointToPoint(Vector2 point1, Vector2 point2)
    {
        return (point1 - point2).magnitude;
    }

    // Rotates the array right by i positions.
    // Array looks like :
    //   0 1 2 3 4 5 6
    //   after RightShift(array, 3)
    //   4 5 6 0 1 2 3
    public static void RightShift(int[] array, int i)
    {
        // Three reversals rotate in place. For 0 1 2 3 4 5 6 and i = 3: reversing the first four
        // gives 3 2 1 0 4 5 6, reversing the last three gives 3 2 1 0 6 5 4, and reversing all
        // gives 4 5 6 0 1 2 3. The modulo lets i exceed the length; an empty array throws
        // DivideByZeroException.
        int cnt = array.Length;
        i = i % cnt;
        System.Array.Reverse(array, 0, cnt - i);
        System.Array.Reverse(array, cnt - i, i);
        System.Array.Reverse(array, 0, cnt);
    }
    
    public static Mesh GetMesh(Transform aTrans)
    {
        // A MeshCollider takes priority even when its mesh is null; only when there is no collider
        // is the MeshFilter's mesh used.
        Mesh cMesh = null;
        MeshCollider meshCollider = aTrans.GetComponent<MeshCollider>();
        if (null != meshCollider)
        {
            cMesh = meshCollider.sharedMesh;
        }
        else
        {
            MeshFilter aMeshFilter = aTrans.GetComponent<MeshFilter>();
            if (null != aMeshFilter)
            {
                cMesh = aMeshFilter.sharedMesh;
            }
        }

        return cMesh;
    }

    /*
     * 
     *judge whether a segment intersect with a polygon
     *
     */
    public static bool judgeSegmentPolygonIntersect(Vector2[] polygon, Vector2 point_A, Vector2 point_B)
    {
        bool intersectState = false;

        // Every edge is tested, including the closing edge from the last vertex back to the first
        // through the modulo, and the loop stops at the first hit; an empty polygon gives false.
        int cnt = polygon.Length;

        for (int i = 0; i < cnt; i++)
        {
            int nextIndex = (i + 1) % cnt;
            intersectState = judgeSegmentIntersect(polygon[i], polygon[nextIndex], point_A, point_B);
            if (intersectState)
            {
                break;
            }
        }

        return intersectState;
    }

    //P1 -- P2 
    //Q1 -- Q2

    public static bool judgeSegmentIntersect(Vector2 P1, Vector2 P2, Vector2 Q1, Vector2 Q2)
    {
        // A cheap bounding-box test runs first and the two straddle tests only when the boxes
        // overlap. The straddle tests accept zero, so touching at an endpoint or lying on the
        // other segment's line counts as intersecting.
        bool crossResult = false;

        bool state1 = judgeFastExclusive(P1, P2, Q1, Q2);
        if (!state1)
        {
            bool state2 = judgeCrossMade(P1, P2, Q1, Q2);
            if (state2)
            {
                crossResult = true;
            }
        }

        return crossResult;

    }

    public static bool judgeFastExclusive(Vector2 P1, Vector2 P2, Vector2 Q1, Vector2 Q2)
    {
        bool excludedResult = false;

        Vector2 PI_MIN = Vector2.Min(P1, P2);
        Vector2 PI_MAX = Vector2.Max(P1, P2);
        Vector2 QI_MIN = Vector2.Min(Q1, Q2);
        Vector2 QI_MAX = Vector2.Max(Q1, Q2);


        // The segments are excluded only when their axis-aligned boxes are apart on x or y; boxes
        // that merely touch count as overlapping.
        if (PI_MIN.x > QI_MAX.x || PI_MIN.y > QI_MAX.y || (PI_MAX.x < QI_MIN.x) || PI_MAX.y < QI_MIN.y)
        {
            excludedResult = true;
        }

        return excludedResult;
    }

    public static bool judgeCrossMade(Vector2 P1, Vector2 P2, Vector2 Q1, Vector2 Q2)
    {
        bool crossResult = false;

        // Each segment must straddle, or touch, the line through the other; a single straddle is
        // not enough.
        bool state1 = judgeCrossMade_PQ(P1, P2, Q1, Q2);
        bool state2 = judgeCrossMade_PQ(Q1, Q2, P1, P2);

        crossResult = state1 && state2;

        return crossResult;
    }

    public static bool judgeCrossMade_PQ(Vector2 P1, Vector2 P2, Vector2 Q1, Vector2 Q2)
    {
        bool crossResult = false;

        Vector2 P1ToQ1 = P1 - Q1;
        Vector2 P2ToQ1 = P2 - Q1;
        Vector2 Q2ToQ1 = Q2 - Q1;

        // Both Cross values are taken relative to Q1 along Q1-Q2; a product of zero or more is
        // read as P1 and P2 lying on opposite sides of that line or touching it.
        if (P1ToQ1.Cross(Q2ToQ1) * Q2ToQ1.Cross(P2ToQ1) >= 0)
        {
            crossResult = true;
        }

        return crossResult;
    }

    //判定一个点在多边形内用下面这个，注意线段重合的时候可能会有问题，需要特殊处理
    /*
     * 
     * Point with in polygon jugde
     * 
    */
    public static bool judgePolygonContainPoint(Vector2[] polygon, Vector2 point)
    {
        // Winding number: an upward edge crossing the point's height with the point on its left
        // adds 1, and a downward edge with the point on its right subtracts 1; any non-zero total
        // means inside, for either vertex order. The half-open test (<= on one end, > on the
        // other) counts a vertex at exactly the point's height once. For square
        // (0,0),(2,0),(2,2),(0,2) and point (1,1), only the edge from (2,0) to (2,2) counts,
        // giving 1.
        int windingNumber = 0;
        for (int i = 0; i < polygon.Length; i++)
        {
            int nextIndex = (i != polygon.Length - 1) ? i + 1 : 0;

            if (polygon[i].y <= point.y)
            {
                if (polygon[nextIndex].y > point.y && isBesideSegment(polygon[i], polygon[nextIndex], point) > 0)
                {
                    windingNumber++;
                }
            }
            else
            {
                if (polygon[nextIndex].y <= point.y && isBesideSegment(polygon[i], polygon[nextIndex], point) < 0)
                {
                    windingNumber--;
                }
            }
        }

        if (windingNumber == 0)
        {
            return false;
        }

        return true;
    }

    //判定点是否在某一线段的某一侧面
    private static int isBesideSegment(Vector2 segPt0, Vector2 segPt1, Vector2 point)
    {
        // 2D cross product of the edge direction with the vector to the point: 1 when the point is
        // left of segPt0→segPt1, -1 when right, 0 when collinear. Segment (0,0)-(1,0) and point
        // (0,1) give 1 × 1 - 0 × 0 = 1.
        float cross = (segPt1.x - segPt0.x) * (point.y - segPt0.y) - (point.x - segPt0.x) * (segPt1.y - segPt0.y);
        int sideIndex = cross > 0 ? 1 : (cross < 0 ? -1 : 0);
        return sideIndex;
    }

    public static void replaceToLocalHost(string filePath, ref string apartmentBase, ref string furnitureBase, ref string arrangeFileBase, ref string designFileBase)
    {
        // A missing file leaves all four strings unchanged.
        if (System.IO.File.Exists(filePath))
        {
            System.IO.StreamReader streamReader = new System.IO.StreamReader(filePath);
            while (!streamReader.EndOfStream)
            {
                string line = streamReader.ReadLine();
                // Empty lines and lines starting with '#' are skipped; every other line is split
                // on ':' and '>'. A line "apartmentBase:remote>local" replaces every "remote" in
                // apartmentBase with "local". Lines apply in file order, each on the result of the
                // previous ones.
                if (!String.IsNullOrEmpty(line)
                    && line.Substring(0, 1) != "#")
                {
                    string[] splitStrings = line.Split(new char[] { ':', '>', '\r', '\n' });
                    replaceSingle(ref apartmentBase, "apartmentBase", splitStrings);
                    replaceSingle(ref furnitureBase, "furnitureBase", splitStrings);
                    replaceSingle(ref arrangeFileBase, "arrangeFileBase", splitStrings);
                    replaceSingle(ref designFileBase, "designFileBase", splitStrings);
                }
            }
            streamReader.Close();
        }
    }

    private static void replaceSingle(ref string beReplace, string name, string[] splitStrings)
    {
        // Only the string whose key matches the first token is changed, and string.Replace swaps
        // every occurrence of the second token for the third.
        if (splitStrings[0] == name)
        {
            beReplace = beReplace.Replace(splitStrings[1], splitStrings[2]);
        }
    }
}
