/*
 * Manages which UI view is shown: one current view plus a list of hidden earlier views that acts
 * as a back stack. GoTo loads a view prefab from Resources, places it under the HUD or Views group
 * of the UI root and shows it, either hiding the previous view onto the stack or closing it.
 * SwitchTo and BackTo bring back the newest hidden view of an exact type. OnViewClose is
 * subscribed to each view opened with GoTo and shows the top of the stack when the current view
 * closes itself. Update also drives the views' per-frame handlers and flags resizes.
 */
using Brateza.UI.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Brateza.Extension.Unity;

namespace Brateza.UI.Core
{
    public class UIViewManager : MonoBehaviour
    {

        public static UIViewManager Instance;
        public string viewResourcePath = "UI/ViewPage";
        public string viewHierarchyPath = "/General HUD/UI/";

        /// <summary>
        /// Views add their OnUpdate here in Show and remove it in Hide, and Update calls it every
        /// frame.
        /// </summary>
        public System.Action updateHandler;

        public event System.Action<UIView> ViewClosed;
        public event System.Action<UIView> ViewOpening;

        /// <summary>
        /// Set from the screen in Start and again on every resize.
        /// </summary>
        public static int SCREEN_HEIGHT = 1080;
        public static int ScreenWidth;

        public bool forceUpdateNow;
        public bool ignoreInactive;
        [SerializeField]
        private Camera uiCamera;
        public Camera UICamera
        {
            get { return uiCamera; }
            set { uiCamera = value; }
        }

        /// <summary>
        /// Setting true switches to the last entry of Screen.resolutions in full-screen mode;
        /// setting false only clears the full-screen flag.
        /// </summary>
        public bool IsFullScreen
        {
            get { return Screen.fullScreen; }
            set
            {
                if (value)
                {
                    Resolution[] resolutions = Screen.resolutions;
                    Resolution nativeResolution = resolutions[resolutions.Length - 1];
                    Screen.SetResolution(nativeResolution.width, nativeResolution.height, true);
                }
                else
                {
                    Screen.fullScreen = false;
                }
            }
        }

        /// <summary>
        /// Screen size seen at the last check, compared in each Update to detect resizes.
        /// </summary>
        int lastWidth;
        int lastHeight;


        // 后退到之前查看的所有界面
        private IList<UIView> oldViews;
        // 当前界面
        private UIView currentView;
        private Transform viewHierarchyTrans = null;

        /// <summary>
        /// Runs before the class is first used. It builds the instance through Singleton, then
        /// checks the lookup at viewHierarchyPath with Assert.die before storing its transform.
        /// </summary>
        static UIViewManager()
        {
            Instance = Singleton<UIViewManager>.Instance;
            Instance.oldViews = new List<UIView>();
            GameObject uiRoot = GameObject.Find(Instance.viewHierarchyPath);
            Assert.die(null != uiRoot);
            Instance.viewHierarchyTrans = uiRoot.transform;
        }

        void Start()
        {
            SCREEN_HEIGHT = Screen.height;
            lastHeight = Screen.height;
            lastWidth = Screen.width;
            // ScreenWidth is the screen height times the aspect ratio, truncated to int.
            float aspect = (float)Screen.width / Screen.height;
            ScreenWidth = (int)(SCREEN_HEIGHT * aspect);
        }

        /// <summary>
        /// Returns to the newest hidden view whose type is exactly T, closing the current view and
        /// every hidden view above it. Handlers are unsubscribed first, so these closings do not
        /// trigger OnViewClose. Example: with hidden [A, B, C] and D current, BackTo&lt;B&gt;
        /// closes D and C, shows B and leaves [A]. If T is already current it is returned
        /// unchanged; if nothing matches, null is returned and nothing changes.
        /// </summary>
        public T BackTo<T>() where T : UIView
        {
            // 判断是否是当前界面
            // 这里注意是同类型判断
            Type expectingType = typeof(T);

            if (null != currentView)
            {
                if (currentView.GetType() == expectingType)
                {
                    return currentView as T;
                }
            }


            int nCount = oldViews.Count;
            int switchIndex = nCount - 1;
            // Searches from the newest entry; the loop ends at -1 when no view matches.
            for (; switchIndex >= 0; switchIndex--)
            {

                UIView item = oldViews[switchIndex];
                if (item.GetType() == expectingType)
                {
                    break;
                }
            }

            if (switchIndex >= 0)
            {
                if (null != currentView)
                {
                    currentView.ViewClose -= OnViewClose;
                    currentView.Close();
                }

                for (int i = nCount - 1; i > switchIndex; i--)
                {
                    var view = oldViews[i];
                    view.ViewClose -= OnViewClose;
                    oldViews.RemoveAt(i);
                    view.Close();
                }

                currentView = oldViews[switchIndex];

                oldViews.RemoveAt(switchIndex);

                if (null != ViewOpening)
                {
                    ViewOpening(currentView);
                }

                // 显示
                currentView.Show();

                return currentView as T;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Works like BackTo, but the current view is hidden and pushed onto the stack instead of
        /// closed, and views above the match stay hidden. Example: with hidden [A, B, C] and D
        /// current, SwitchTo&lt;B&gt; shows B and leaves [A, C, D].
        /// </summary>
        public T SwitchTo<T>() where T : UIView
        {
            // 判断是否是当前界面
            // 这里注意是同类型判断
            Type expectingType = typeof(T);

            if (null != currentView)
            {
                if (currentView.GetType() == expectingType)
                {
                    return currentView as T;
                }
            }


            int nCount = oldViews.Count;
            int switchIndex = nCount - 1;
            for (; switchIndex >= 0; switchIndex--)
            {

                UIView item = oldViews[switchIndex];
                if (item.GetType() == expectingType)
                {
                    break;
                }
            }

            if (switchIndex >= 0)
            {
                if (null != currentView)
                {
                    currentView.Hide();
                    // Appending does not shift switchIndex, which was found before this step.
                    oldViews.Add(currentView);
                }

                currentView = oldViews[switchIndex];

                oldViews.RemoveAt(switchIndex);

                if (null != ViewOpening)
                {
                    ViewOpening(currentView);
                }

                // 显示
                currentView.Show();

                return currentView as T;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// 关闭所有界面
        /// </summary>
        public void CleanUp()
        {
            // Only hidden views are closed and the current view stays. Handlers are removed first
            // so that OnViewClose does not reopen anything.
            for (int i = oldViews.Count - 1; i >= 0; i--)
            {
                UIView view = oldViews[i];
                view.ViewClose -= OnViewClose;
                oldViews.RemoveAt(i);
                view.Close();
            }
        }

        /// <summary>
        /// With destroyOldView false, the current view is hidden onto the stack. With true, it is
        /// closed after unsubscribing, so its closing does not bring back a hidden view. The new
        /// view is loaded from viewResourcePath/TypeName, so the prefab name must match the class
        /// name.
        /// </summary>
        public T GoTo<T>(object data = null, bool destroyOldView = true) where T : UIView
        {


            if (!destroyOldView)
            {
                if (null != currentView)
                {
                    currentView.Hide();
                    oldViews.Add(currentView);
                }
            }
            else
            {
                if (null != currentView)
                {
                    currentView.ViewClose -= OnViewClose;
                    currentView.Close();


                }
            }

            string path = string.Format("{0}/{1}", viewResourcePath, typeof(T).Name);


            UnityEngine.Object prefab = Resources.Load(path,typeof(UnityEngine.Object));
            Assert.die(null != prefab, string.Format("Prefab {0} not found.", path));

            GameObject go = Instantiate(prefab) as GameObject;
            Assert.die(null != go, string.Format("Prefab {0} is not gameobject.", path));

            Transform trans = go.transform;
            // T must be on the prefab's root object, because GetComponent does not search child
            // objects.
            T view = go.GetComponent<T>();
            Assert.die(null != view,string.Format("Prefab {0} SHOULD attach with Script inherited {1} .",path, typeof(UIView)));

            view.data = data;
            view.name = prefab.name;
            this.currentView = view;

            // Subscribed before Load and Show, so a view that closes itself from then on hands
            // control back through OnViewClose.
            view.ViewClose += OnViewClose;
            view.Load();

            // IsHUD decides whether the view goes under the HUD child or the Views child of the UI
            // root.
            Transform viewGroup = this.viewHierarchyTrans.Find(view.IsHUD ? "HUD" : "Views");

            trans.parent = viewGroup.transform;
            trans.Reset();
            
            if (null != ViewOpening)
            {
                ViewOpening(view);
            }
            Brateza.Log.LogManager.AddLog("Show UI: " + view.name, true);
            view.Show();
            return view;
        }

        public bool JustClickOnUI { get { return justClickOnUI; } }
        /// <summary>
        /// Set by views in OnClick and cleared at the end of each manager Update, so it only
        /// reflects clicks since the previous Update.
        /// </summary>
        internal bool justClickOnUI = false;
        void Update()
        {
            if (null != updateHandler)
                updateHandler();
            // On a size change, or when forceUpdateNow is set, the current view is flagged and
            // handles the resize in its own OnUpdate.
            if (lastWidth != Screen.width || lastHeight != Screen.height || forceUpdateNow)
            {
                forceUpdateNow = false;
                lastHeight = Screen.height;
                lastWidth = Screen.width;
                SCREEN_HEIGHT = Screen.height;
                ScreenWidth = Screen.width;
                if (null != currentView)
                {

                    currentView.needResize = true;

                }
            }

            justClickOnUI = false;
        }




        public Vector3 GetScreenPoint(Vector3 pos)
        {
            return uiCamera.WorldToScreenPoint(pos);
        }

        /// <summary>
        /// Raises ViewClosed and drops the closed view from the stack if it is there. It then shows
        /// the newest hidden view and records it in BrowseHistory. Example: with hidden [A, B] when
        /// the current C closes, B becomes current and [A] remains; with an empty stack,
        /// currentView becomes null.
        /// </summary>
        void OnViewClose(UIView view)
        {

            if (null != ViewClosed)
            {
                ViewClosed(view);
            }

            if (oldViews.Count > 0)
            {
                
				oldViews.Remove (view);
            }

			if (oldViews.Count > 0) {

				int switchIndex = oldViews.Count - 1;

				currentView = oldViews [switchIndex];

				oldViews.RemoveAt (switchIndex);

				if (null != currentView) {
					if (null != ViewOpening) {
						ViewOpening (currentView);
					}

					currentView.Show ();
					BrowseHistory.Instance.Add (currentView.GetType (), currentView.data);
				}
				else {
					Debug.LogError (string.Format ("view #{0} is null", this.oldViews.Count - 1));
				}
			} else {
				currentView = null;
			}
        }
    }


}
