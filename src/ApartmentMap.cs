/*
 * Draws a top-down minimap of the apartment into a 256x256 render texture shown by an NGUI
 * UITexture, marks the first-person transform on it, and moves that transform when the map is
 * clicked. Init must run first: it derives mapScale from the apartment's overall bound, fetches
 * the UITexture and calls DrawMap, which later draws, OnUpdate and Redraw rely on. World XZ maps
 * to texture UV as pos*mapScale + 0.5; a map click reverses this as (uv - 0.5)/mapScale, and
 * UpdateMarkTrans scales it by the texture width in pixels. While the map object is active,
 * OnUpdate redraws if the render texture has lost its contents and moves the marker every frame.
 */
using UnityEngine;
using Brateza.Helper;

public class ApartmentMap : MonoBehaviour
{
  public Transform btnIcon;
  public Transform btnClose;
  public UISpriteAnimation sptAnimIcon;
  public GameObject goBigMap;
  public Transform transMapTexture;
  public Transform transMark;
  public Material drawLineMat;
  public Color wallColor;
  public Color doorColor;
  public System.Action onFPSPosChange;

  GameObject _Go;

  UITexture mapTexture;
  RenderTexture mapRenderTexture;

  Transform apartmentTrans;

  /// <summary>
  /// Caches gameObject on first access; Show and OnUpdate toggle and test this object's active
  /// state.
  /// </summary>
  GameObject mapGo
  {
    get
    {
      if(_Go == null)
      {
        _Go = gameObject;
      }
      return _Go;
    }
  }

  public float lineBold = 0.002f;
#region draw texture map
  /// <summary>
  /// Texture-space units per world unit, set by Init; stays 1 until then.
  /// </summary>
  float mapScale = 1f;
  /// <summary>
  /// UV of the texture centre, where the world origin lands.
  /// </summary>
  Vector2 textureCenterPos = Vector2.one * 0.5f;
  /// <summary>
  /// Draws one segment with a single in-place Blit using pass 0 of drawLineMat, so each call adds
  /// to what earlier calls left in mapRenderTexture. Positions and bold are in UV units (0..1), not
  /// pixels.
  /// </summary>
  void DrawLine(Vector2 startPos, Vector2 endPos, float bold = 0.002f)
  {
    Vector2 p0 = startPos;
    Vector2 p1 = endPos;
    //a = y2 - y1, b = x1 - x2, c = x2*y1 - x1*y2
    Vector2 v = p1 - p0;
    // Skips segments shorter than 0.01 UV, about 2.5 pixels on the 256 texture, which also keeps
    // 1/d finite.
    if(v.sqrMagnitude > 0.0001f)
    {
      // a*x + b*y + c is zero on the line through both points, and |a*x + b*y + c|*inv_d is a
      // point's distance from it; e.g. from (0,0) to (1,0) gives a=0, b=-1, c=0, d=1.
      float a = p1.y - p0.y;
      float b = p0.x - p1.x;
      float c = p1.x * p0.y - p0.x * p1.y;

      float d = v.magnitude;
      float inv_d = 1f / d;
      drawLineMat.SetVector("_ABCD", new Vector4(a, b, c, inv_d));

       drawLineMat.SetVector("_Dist", new Vector2(bold, d));

        Vector2 shiftDir = v.normalized;
        drawLineMat.SetVector("_StarPosAndDir", new Vector4(startPos.x, startPos.y, shiftDir.x, shiftDir.y));
        Graphics.Blit(mapRenderTexture, mapRenderTexture, drawLineMat, 0);
    }
  }

  /// <summary>
  /// Returns the unit normal of the first non-degenerate triangle among the mesh's first five, or
  /// Vector3.zero when there is no MeshFilter or all of them are degenerate.
  /// </summary>
  Vector3 getPrimaryTriNormal(Transform transform)
  {
    Vector3 primaryTriNormal = Vector3.zero;
    MeshFilter meshFilter = transform.GetComponent<MeshFilter>();
    if(null != meshFilter)
    {
      Mesh mesh = meshFilter.sharedMesh;
      Vector3[] vertices = mesh.vertices;
      int[] triangles = mesh.triangles;
      int stepCount = 3;
      int MAX_COUNT = 5;
      int totalCount = MAX_COUNT * stepCount;
      // i stops at 15 (five triangles of three indices) and before the index array runs out, so
      // i+2 is always a valid index.
      for (int i = 0; i < totalCount && i < triangles.Length - 2; i+=stepCount)
      {
        Vector3 p0 = vertices[triangles[i]];
        Vector3 p1 = vertices[triangles[i+1]];
        Vector3 p2 = vertices[triangles[i+2]];

        primaryTriNormal = Vector3.Cross(p0 - p1, p0 - p2);
        primaryTriNormal.Normalize();
        // Normalize leaves a near-zero vector at zero, so a magnitude above 0.1 means this
        // triangle has area.
        if(primaryTriNormal.magnitude > 0.1f)
        {
          break;
        }
      }
    }
    return primaryTriNormal;
  }

  /// <summary>
  /// Rebuilds the whole map: walls in wallColor at width 0.008, then door frames in doorColor at
  /// 0.02 drawn over them, then the marker is repositioned. Does nothing unless the apartment and
  /// drawLineMat are set, and it uses mapTexture, which only Init assigns.
  /// </summary>
  void DrawMap()
  {
    if(null != apartmentTrans && null != drawLineMat)
    {
      int width = 256;
      int height = 256;

      // The current render texture is passed in and a 256x256 one comes back; the widget's
      // collider is updated to the texture so OnClick's raycast can land on it.
      mapRenderTexture = Tool_Misc.GetRenderTexture(mapRenderTexture, width, height);
      mapTexture.mainTexture = mapRenderTexture;
      NGUITools.UpdateWidgetCollider(transMapTexture.gameObject, true);
      // Pass 1 runs once over the texture before any line is drawn with pass 0.
      Graphics.Blit(mapRenderTexture, mapRenderTexture, drawLineMat, 1);

      Transform roomsTransform = apartmentTrans.Find(InteConstants.ROOMS_IN_ROOT);
      if(null != roomsTransform)
      {
        drawLineMat.SetColor("_Color", wallColor);
        foreach (Transform child in roomsTransform)
        {
          Transform wallTrans = child.Find("Wall");
          if(null != wallTrans)
          {
            foreach (Transform wallChild in wallTrans)
            {
              MeshFilter wallMeshFilter = wallChild.GetComponent<MeshFilter>();
              if(null != wallMeshFilter && null != wallMeshFilter.sharedMesh)
              {
                Mesh wallMesh = wallMeshFilter.sharedMesh;

                // Bound of the raw mesh vertices in mesh-local space; for a flat wall its min and
                // max corners are the two ends of the wall.
                MyBound bound = Utils.findMinMax(Matrix4x4.identity, wallMesh.vertices);

                Vector3 boundSize = bound.max - bound.min;
                // With extent in both X and Z the min-to-max diagonal may be the wrong one: a
                // normal whose x and z share a sign, e.g. (0.7, 0, 0.7), means the wall runs along
                // (1, 0, -1), so z falls as x rises and the z values of min and max are swapped.
                if(boundSize.x > 0.01f && boundSize.z > 0.01f)
                {
                  Debug.LogError("this wall has thickness!! it isn't a plane ??");
                  Vector3 primaryNormal = getPrimaryTriNormal(wallChild);

                  if(primaryNormal.x * primaryNormal.z > 0)
                  {
                    float mz = bound.max.z;
                    float oz = bound.min.z;
                    bound.max.z = oz;
                    bound.min.z = mz;
                  }
                }

                // Both ends go through the wall's local-to-world matrix, then their XZ is scaled
                // and centred into UV.
                Matrix4x4 localToWorldMatrix = wallChild.localToWorldMatrix;
                Vector2 minPos = localToWorldMatrix.MultiplyPoint3x4(bound.min).ToVector2XZ();
                Vector2 maxPos = localToWorldMatrix.MultiplyPoint3x4(bound.max).ToVector2XZ();

                DrawLine(minPos*mapScale + textureCenterPos, maxPos*mapScale + textureCenterPos, 0.008f);
              }
            }
          }
        }

        drawLineMat.SetColor("_Color", doorColor);
        foreach (Transform child in roomsTransform)
        {
          Transform doorTrans = child.Find("Doorframe");
          if(null != doorTrans)
          {
            foreach (Transform doorChild in doorTrans)
            {
              // Half-extents of the frame's bound with the smaller horizontal one zeroed, so the
              // segment runs through the centre along the frame's width; e.g. size (1.0, 2.1, 0.2)
              // gives cornDir (0.5, 1.05, 0), and ToVector2XZ drops the Y part.
              MyBound bound = Utils.findMinMaxRecursive(doorChild, Matrix4x4.identity, true, true);
              Vector3 cornDir = (bound.max - bound.min)*0.5f;
              if(cornDir.x > cornDir.z)
              {
                cornDir.z = 0f;
              }
              else
              {
                cornDir.x = 0f;
              }
              Vector3 centerPos = (bound.max + bound.min) * 0.5f;
              Vector3 minPos = centerPos - cornDir;
              Vector3 maxPos = centerPos + cornDir;
              Matrix4x4 localToWorldMatrix = doorChild.localToWorldMatrix;
              Vector2 minP = localToWorldMatrix.MultiplyPoint3x4(minPos).ToVector2XZ();
              Vector2 maxP = localToWorldMatrix.MultiplyPoint3x4(maxPos).ToVector2XZ();

              DrawLine(minP*mapScale + textureCenterPos, maxP*mapScale + textureCenterPos, 0.02f);
            }
          }
        }
        UpdateMarkTrans();
      }
    }
  }
#endregion

  /// <summary>
  /// Refreshes the marker only when the map goes from hidden to shown; hiding, or showing an
  /// already active map, just sets the state.
  /// </summary>
  public void Show(bool showFlag)
  {
    if(!mapGo.activeSelf)
    {
      if(showFlag)
      {
        UpdateMarkTrans();
      }
    }
    mapGo.SetActive(showFlag);
  }

  /// <summary>
  /// Resets local position, stores the apartment and sets mapScale so the larger half-extent fills
  /// half the texture width, then draws. mapTexture is fetched here, so DrawMap, OnUpdate and
  /// Redraw all need Init to have run.
  /// </summary>
  public void Init(Transform curApartmentTrans)
  {
    transform.localPosition = Vector3.zero;
    apartmentTrans = curApartmentTrans;


    MyBound overallBoundary = Utils.findMinMaxRecursive(apartmentTrans, apartmentTrans.localToWorldMatrix, true, true);
    // Takes the larger of max and -min per axis, the side that reaches further from the origin,
    // times 2% margin. This assumes the apartment sits around the origin; e.g. a half extent of
    // 10 m gives mapScale 1/(10.2*2) ≈ 0.049.
    float halfX = (Mathf.Max(overallBoundary.max.x, -overallBoundary.min.x)) * 1.02f;
    float halfZ = (Mathf.Max(overallBoundary.max.z, -overallBoundary.min.z)) * 1.02f;
    float maxFactor = Mathf.Max(halfX, halfZ);
    mapScale = 1f / (maxFactor * 2f);

    mapTexture = transMapTexture.GetComponent<UITexture>();
    DrawMap();
  }


  public void OnUpdate()
  {
    if(mapGo.activeSelf)
    {
      // A render texture can lose its contents while the object remains; IsCreated turning false
      // triggers a full redraw.
      bool bNeedRedraw = null != mapRenderTexture && !mapRenderTexture.IsCreated();
      if(bNeedRedraw)
      {
        DrawMap();
      }
      UpdateMarkTrans();
    }
  }
  
  /// <summary>
  /// Full redraw through DrawMap, with the same need for Init to have run.
  /// </summary>
  public void Redraw()
  {
    DrawMap();
  }

  /// <summary>
  /// True only when a downward ray from the point, at the player's current height, finds a Floor
  /// and three more rays on a 0.3 circle at 0, 120 and 240 degrees all find that same floor
  /// transform, so points near a floor edge are refused.
  /// </summary>
  bool IsCanStandAt(Vector2 pos)
  {
    Transform fpsTrans = SimpleExperience.staticMe.FPSTrans;
    Vector3 standPos = new Vector3(pos.x, fpsTrans.position.y, pos.y);
    Ray ray = new Ray(standPos, Vector3.down);
    Transform floorTrans = RoomHelper.DetectRoom(ray, "Floor", false, true);
    if(null != floorTrans)
    {
      for (int i = 0; i < 3; i++)
      {
        float radius = 0.3f;
        Vector3 worldStandPos = standPos + Quaternion.AngleAxis(i*120, Vector3.up)* Vector3.forward*radius;
        ray = new Ray(worldStandPos, Vector3.down);
        Transform curFloorTrans = RoomHelper.DetectRoom(ray, "Floor", false, true);
        if(curFloorTrans != floorTrans)
        {
          floorTrans = null;
          break;
        }
      }
    }
    return null != floorTrans;
  }
#region onclick
  /// <summary>
  /// Dispatches on the clicked button: the map texture moves the player, the icon opens the big map
  /// and the close button shuts it.
  /// </summary>
  public void OnClick()
  {
    Transform clickBtn = EventHelper.GetClickButton();
    if(null == clickBtn)
    {
      return;
    }
    if(clickBtn == transMapTexture)
    {
      RaycastHit hitInfo;
      // Casts only against layer 0 (mask 1) within 10 units; textureCoord is only filled in for a
      // MeshCollider hit.
      bool bRayHit = Physics.Raycast(UICamera.mainCamera.ScreenPointToRay(Input.mousePosition), out hitInfo, 10f, 1); 
      if(bRayHit)
      {
        Vector2 textureCoord = hitInfo.textureCoord;
        // Inverts the map mapping: with mapScale 0.05, a hit at UV (0.75, 0.5) gives world XZ (5,
        // 0).
        Vector2 startPos = new Vector2(textureCoord.x - 0.5f, textureCoord.y - 0.5f) / mapScale;

        if(IsCanStandAt(startPos))
        {
          Transform fpsTrans = SimpleExperience.staticMe.FPSTrans;
          Vector3 fpsPos = fpsTrans.position;
          // Height is kept; only X and Z come from the click.
          Vector3 newPos = new Vector3(startPos.x, fpsPos.y, startPos.y);
          fpsTrans.position = newPos;

          Vector3 markPos = Input.mousePosition;
          // Walks up from the marker's parent to this component's transform, subtracting each
          // local offset from the mouse position; only translations are removed.
          for(var tr = transMark.parent; tr != transform && tr != null; tr = tr.parent)
          {
            markPos -= tr.localPosition;
          }
          transMark.localPosition = markPos;

          if(null != onFPSPosChange)
          {
            onFPSPosChange();
          }
        }
      }
    }
    else if(clickBtn == btnIcon)
    {
      btnIcon.gameObject.SetActive(false);
      goBigMap.SetActive(true);
      // Starts from zero scale so iTween grows it to full size over half a second.
      goBigMap.transform.localScale = Vector3.zero;
      iTween.ScaleTo(goBigMap, iTween.Hash(
          "Scale", Vector3.one,
          "Time", .5f,
          "easetype", iTween.EaseType.easeInOutCubic));
    }
    else if(clickBtn == btnClose)
    {
      iTween.ScaleTo(goBigMap, iTween.Hash(
          "Scale", Vector3.zero,
          "Time", .5f,
          "easetype", iTween.EaseType.easeInOutCubic));
      // Both delays count from the start of the shrink: the icon returns at 0.25 s, and at 0.5 s,
      // when the shrink ends, the big map is deactivated and the icon animation restarts.
      Tool_Misc.BeginCoroutine(()=>
      {
        sptAnimIcon.enabled = true;
        goBigMap.SetActive(false);
      }, 0.5f);

      Tool_Misc.BeginCoroutine(()=>
      {
        btnIcon.gameObject.SetActive(true);
      }, .25f);
    }
  }
#endregion

  /// <summary>
  /// While the big map is hidden, pauses the icon animation when the pointer is on it and resumes
  /// it when hover ends; the close button is shown on hover over any object and hidden when hover
  /// ends with nothing hovered.
  /// </summary>
  void OnHover(bool isOver)
  {
    GameObject hoveredObj = UICamera.hoveredObject;
    if(!goBigMap.activeSelf)
    {
      if(null != hoveredObj && sptAnimIcon.enabled && hoveredObj == sptAnimIcon.gameObject)
      {
        sptAnimIcon.enabled = false;
      }
      if(!isOver)
      {
        sptAnimIcon.enabled = true;
      }
    }
    GameObject closeObj = btnClose.gameObject;
    if(isOver && null != hoveredObj)
    {
      closeObj.SetActive(true);
    }
    else if(!isOver && null == hoveredObj)
    {
      closeObj.SetActive(false);
    }
  }

  /// <summary>
  /// Converts the player's world XZ to pixels from the texture centre, e.g. x = 2 with mapScale
  /// 0.05 and width 256 gives 25.6, and turns the marker by minus the player's local yaw.
  /// </summary>
  void UpdateMarkTrans()
  {
    Transform fpsTrans = SimpleExperience.staticMe.FPSTrans;
    Vector3 fpsPos = fpsTrans.position;
    transMark.localPosition = new Vector3(fpsPos.x, fpsPos.z, 0f) * mapScale * mapTexture.width;
    transMark.localEulerAngles = new Vector3(0f, 0f, -fpsTrans.localEulerAngles.y);
  }
}
