// Stands in for the Unity player (host): the device's touch screen and keys, one command a line, applied between frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Brateza.UI.Core;
using Brateza.UI.Model;
using UnityEngine;

namespace UnityPlayer
{
    public class TouchScreen
    {
        const string ViewGroupsPath = "/" + PlayerScene.GeneralHudName + "/UI";
        static readonly string[] viewGroupNames = { "Views", "HUD" };
        const float LongTapSeconds = 1f;
        const float ScrollSeconds = 0.5f;

        readonly TextWriter output;
        readonly float frameTime;
        readonly Queue<Action> upcoming = new Queue<Action>();
        readonly Joysticks joysticks;

        public bool quit;

        public TouchScreen(TextWriter output, float frameTime)
        {
            this.output = output;
            this.frameTime = frameTime;
            joysticks = new Joysticks(frameTime);
        }

        /// <summary>
        /// True while a command still has frames to run (wait, key, long tap, pinch, scroll).
        /// </summary>
        public bool Busy
        {
            get { return upcoming.Count > 0; }
        }

        /// <summary>
        /// Applies what a multi-frame command does in the next frame; call once before each frame.
        /// </summary>
        public void BeforeFrame()
        {
            if (upcoming.Count > 0)
            {
                upcoming.Dequeue()();
            }
            joysticks.BeforeFrame();
        }

        public void Run(string line)
        {
            string trimmed = line.Trim();
            if (trimmed.Length == 0)
            {
                return;
            }
            int space = trimmed.IndexOfAny(new[] { ' ', '\t' });
            string command = space < 0 ? trimmed : trimmed.Substring(0, space);
            string rest = space < 0 ? string.Empty : trimmed.Substring(space + 1).Trim();
            try
            {
                switch (command)
                {
                    case "click":
                        Click(rest);
                        break;
                    case "type":
                        TypeText(rest);
                        break;
                    case "toggle":
                        Toggle(rest);
                        break;
                    case "key":
                        Key(rest);
                        break;
                    case "tap":
                        Tap(rest);
                        break;
                    case "longtap":
                        LongTap(rest);
                        break;
                    case "pinch":
                        Pinch(rest);
                        break;
                    case "drag":
                        Drag(rest);
                        break;
                    case "gui":
                        PressGuiButton(rest);
                        break;
                    case "pick":
                        Pick(rest);
                        break;
                    case "walk":
                    case "look":
                        string failed = command == "walk" ? joysticks.Walk(rest) : joysticks.Look(rest);
                        if (failed != null)
                        {
                            Error(command + ": " + failed);
                        }
                        break;
                    case "web":
                        Web(rest);
                        break;
                    case "scroll":
                        Scroll(rest);
                        break;
                    case "open":
                        Open(rest);
                        break;
                    case "wait":
                        Wait(rest);
                        break;
                    case "show":
                        Show();
                        break;
                    case "quit":
                        quit = true;
                        break;
                    default:
                        Error("unknown command: " + command);
                        break;
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void Click(string args)
        {
            string path = args;
            Vector2 point;
            int split = args.LastIndexOf(' ', Math.Max(0, args.LastIndexOf(' ') - 1));
            if (split > 0 && ParsePoint(args.Substring(split + 1), out point))
            {
                path = args.Substring(0, split).Trim();
                // Unity's Input.mousePosition is read-only and follows the real pointer, while
                // this command sets it to the given point before the click.
                Input.SetMousePosition(point);
            }
            GameObject go = FindObject(path);
            if (go == null)
            {
                Error("click: not found: " + path);
            }
            else if (!UICamera.Click(go))
            {
                Error("click: not clickable: " + path);
            }
        }

        void TypeText(string args)
        {
            string path;
            string text;
            if (args.StartsWith("\"", StringComparison.Ordinal) && args.IndexOf('"', 1) > 0)
            {
                int end = args.IndexOf('"', 1);
                path = args.Substring(1, end - 1);
                text = args.Substring(end + 1).TrimStart();
            }
            else
            {
                int space = args.IndexOfAny(new[] { ' ', '\t' });
                path = space < 0 ? args : args.Substring(0, space);
                text = space < 0 ? string.Empty : args.Substring(space + 1).TrimStart();
            }
            GameObject go = FindObject(path);
            UIInput input = go == null ? null : go.GetComponent<UIInput>();
            if (input == null)
            {
                Error("type: no input at: " + path);
                return;
            }
            if (!input.enabled)
            {
                Error("type: input is locked: " + path);
                return;
            }
            input.value = text;
        }

        void Toggle(string path)
        {
            GameObject go = FindObject(path);
            UIToggle toggle = go == null ? null : go.GetComponent<UIToggle>();
            if (toggle == null)
            {
                ToggleBoundProperty(path);
                return;
            }
            toggle.value = !toggle.value;
        }

        /// <summary>
        /// A toggle that the prefab bound to a bool property of its view (UIView_Login/PwdHideState).
        /// </summary>
        void ToggleBoundProperty(string path)
        {
            int slash = path.LastIndexOf('/');
            GameObject owner = slash > 0 ? FindObject(path.Substring(0, slash)) : null;
            UIView view = owner == null ? null : owner.GetComponent<UIView>();
            PropertyInfo bound = view == null ? null : view.GetType().GetProperty(path.Substring(slash + 1), BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (bound == null || bound.PropertyType != typeof(bool) || !bound.CanWrite)
            {
                Error("toggle: no toggle at: " + path);
                return;
            }
            bound.SetValue(view, !(bool)bound.GetValue(view));
        }

        void Key(string name)
        {
            KeyCode key;
            if (!Enum.TryParse(name, true, out key) || !Enum.IsDefined(typeof(KeyCode), key))
            {
                Error("key: unknown key: " + name);
                return;
            }
            // Unity's Input cannot press a key from code. Here the key goes down at once, and the
            // queued action releases it in BeforeFrame before the next frame runs.
            Input.SetKeyDown(key);
            upcoming.Enqueue(() => Input.SetKeyUp(key));
        }

        void Tap(string args)
        {
            Vector2 position;
            if (!ParsePoint(args, out position))
            {
                Error("tap: expected x y");
                return;
            }
            Input.SetMousePosition(position);
            EasyTouch.FireTouchStart(position);
        }

        void LongTap(string args)
        {
            Vector2 position;
            if (!ParsePoint(args, out position))
            {
                Error("longtap: expected x y");
                return;
            }
            Input.SetMousePosition(position);
            EasyTouch.FireTouchStart(position);
            int frames = Mathf.CeilToInt(LongTapSeconds / frameTime);
            upcoming.Enqueue(() => EasyTouch.FireLongTapStart(position, frameTime));
            for (int i = 2; i <= frames; i++)
            {
                float held = i * frameTime;
                upcoming.Enqueue(() => EasyTouch.FireLongTap(position, held));
            }
            upcoming.Enqueue(() => EasyTouch.FireLongTapEnd(position, frames * frameTime));
        }

        void Pinch(string args)
        {
            float delta;
            if (!float.TryParse(args, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out delta))
            {
                Error("pinch: expected a distance");
                return;
            }
            EasyTouch.FireTouchStart2Fingers();
            EasyTouch.FirePinch(delta);
            upcoming.Enqueue(() => EasyTouch.FireTouchUp2Fingers());
        }

        void Drag(string args)
        {
            string[] parts = args.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            Vector2 delta;
            Vector2 position;
            if (parts.Length < 3 || !ParsePoint(string.Join(" ", parts.Skip(parts.Length - 2)), out delta))
            {
                Error("drag: expected <path> dx dy, or x y dx dy");
                return;
            }
            string over = string.Join(" ", parts.Take(parts.Length - 2));
            GameObject go;
            if (parts.Length == 4 && ParsePoint(over, out position))
            {
                go = UICamera.Raycast(position) ? UICamera.hoveredObject : null;
            }
            else
            {
                go = FindObject(over);
            }
            if (!UICamera.Drag(go, delta))
            {
                Error("drag: nothing to drag at: " + over);
            }
        }

        void PressGuiButton(string text)
        {
            if (!GUI.Press(text))
            {
                Error("gui: no button: " + text);
            }
        }

        void Pick(string args)
        {
            int space = args.LastIndexOfAny(new[] { ' ', '\t' });
            GameObject go = space < 0 ? null : FindObject(args.Substring(0, space).TrimEnd());
            UIPopupList popup = go == null ? null : go.GetComponent<UIPopupList>();
            string item = args.Substring(space + 1);
            if (popup == null || !popup.items.Contains(item))
            {
                Error("pick: no popup list with that item: " + args);
                return;
            }
            popup.value = item;
        }

        void Web(string url)
        {
            UniWebView webView = UnityEngine.Object.FindObjectsOfType<UniWebView>().LastOrDefault(w => w.isShown);
            if (webView == null)
            {
                Error("web: no web view is shown");
                return;
            }
            webView.Navigate(url);
        }

        void Scroll(string args)
        {
            int space = args.LastIndexOfAny(new[] { ' ', '\t' });
            GameObject go = space < 0 ? null : FindObject(args.Substring(0, space).TrimEnd());
            UIScrollBar bar = go == null ? null : go.GetComponent<UIScrollBar>();
            float value;
            if (bar == null || !float.TryParse(args.Substring(space + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                Error("scroll: expected a scroll bar and a value from 0 to 1");
                return;
            }
            float from = bar.value;
            int frames = Mathf.CeilToInt(ScrollSeconds / frameTime);
            for (int i = 1; i <= frames; i++)
            {
                float step = Mathf.Lerp(from, value, (float)i / frames);
                upcoming.Enqueue(() => bar.value = step);
            }
        }

        void Open(string className)
        {
            Type viewType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == className && typeof(UIView).IsAssignableFrom(t) && !t.IsAbstract);
            if (viewType == null)
            {
                Error("open: no view class: " + className);
                return;
            }
            MethodInfo goTo = typeof(UIViewManager).GetMethod("GoTo").MakeGenericMethod(viewType);
            goTo.Invoke(UIViewManager.Instance, new object[] { null, true });
        }

        void Wait(string args)
        {
            float seconds;
            if (!float.TryParse(args, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds) || seconds < 0f)
            {
                Error("wait: expected seconds");
                return;
            }
            int frames = Mathf.CeilToInt(seconds / frameTime);
            for (int i = 1; i < frames; i++)
            {
                upcoming.Enqueue(() => { });
            }
        }

        void Show()
        {
            List<UIView> views = OpenViews();
            if (views.Count == 0)
            {
                output.WriteLine("no view open");
            }
            foreach (UIView view in views)
            {
                output.WriteLine("view {0} ({1})", view.name, view.transform.parent.name);
                ShowChildren(view.transform, view.name);
                if (view is UIView_Main)
                {
                    SceneReport.Write(output);
                }
                else if (view is UIView_FurnitureDetail)
                {
                    DetailReport.Write(output, (UIView_FurnitureDetail)view);
                }
            }
            foreach (string text in GUI.drawnButtons)
            {
                output.WriteLine("gui button \"{0}\"", text);
            }
            foreach (string text in GUI.drawnLabels)
            {
                output.WriteLine("gui label \"{0}\"", text);
            }
            output.Flush();
        }

        void ShowChildren(Transform parent, string parentPath)
        {
            HashSet<string> shown = new HashSet<string>();
            foreach (Transform child in parent)
            {
                if (!child.gameObject.activeSelf || !shown.Add(child.name))
                {
                    continue;
                }
                List<Transform> rows = Rows(parent, child.name);
                for (int i = 0; i < rows.Count; i++)
                {
                    string path = parentPath + "/" + child.name + (parent.Cast<Transform>().Count(t => t.name == child.name) > 1 ? "#" + (i + 1) : string.Empty);
                    output.WriteLine("  {0}{1}", path, Describe(rows[i].gameObject));
                    ShowChildren(rows[i], path);
                }
            }
        }

        /// <summary>
        /// The active children of that name (the rows of a list), in the order they stand on the
        /// screen: top to bottom, then left to right.
        /// </summary>
        static List<Transform> Rows(Transform parent, string name)
        {
            return parent.Cast<Transform>().Where(t => t.name == name && t.gameObject.activeSelf)
                .OrderBy(t => -t.localPosition.y).ThenBy(t => t.localPosition.x).ToList();
        }

        static string Describe(GameObject go)
        {
            string text = string.Empty;
            UILabel label = go.GetComponent<UILabel>();
            if (label != null)
            {
                text += string.Format(" label=\"{0}\"", label.text);
            }
            UIInput input = go.GetComponent<UIInput>();
            if (input != null)
            {
                text += string.Format(" input=\"{0}\"", input.value);
            }
            UIToggle toggle = go.GetComponent<UIToggle>();
            if (toggle != null)
            {
                text += string.Format(" toggle={0}", toggle.value ? "on" : "off");
            }
            UIPopupList popup = go.GetComponent<UIPopupList>();
            if (popup != null)
            {
                text += string.Format(" popup=\"{0}\" items: {1}", popup.value, string.Join(" ", popup.items));
            }
            UITexture texture = go.GetComponent<UITexture>();
            if (texture != null && texture.mainTexture != null)
            {
                text += string.Format(" texture={0}x{1}", texture.mainTexture.width, texture.mainTexture.height);
            }
            UIBasicSprite sprite = go.GetComponent<UIBasicSprite>();
            if (sprite != null && sprite.fillAmount < 1f)
            {
                text += string.Format(System.Globalization.CultureInfo.InvariantCulture, " fill={0:0.##}", sprite.fillAmount);
            }
            if (go.transform.localScale != Vector3.one)
            {
                text += string.Format(System.Globalization.CultureInfo.InvariantCulture, " scale={0:0.##}", go.transform.localScale.x);
            }
            UniWebView webView = go.GetComponent<UniWebView>();
            if (webView != null)
            {
                text += string.Format(" web url=\"{0}\" title=\"{1}\" {2}", webView.currentUrl, webView.pageTitle, webView.isShown ? "shown" : "hidden");
                text += string.Concat(Regex.Matches(webView.pageHtml ?? string.Empty, @"<(p|li)>([^<]*)</\1>").Cast<Match>()
                    .Select(m => string.Format(" \"{0}\"", WebUtility.HtmlDecode(m.Groups[2].Value))));
            }
            return text;
        }

        static List<UIView> OpenViews()
        {
            List<UIView> views = new List<UIView>();
            GameObject groups = GameObject.Find(ViewGroupsPath);
            if (groups == null)
            {
                return views;
            }
            foreach (string groupName in viewGroupNames)
            {
                Transform group = groups.transform.Find(groupName);
                if (group == null)
                {
                    continue;
                }
                foreach (Transform child in group)
                {
                    UIView view = child.GetComponent<UIView>();
                    if (view != null && child.gameObject.activeSelf)
                    {
                        views.Add(view);
                    }
                }
            }
            return views;
        }

        /// <summary>
        /// An absolute path from a scene root, or a path relative to the open views (starting with
        /// the view's name or inside it), else any active object on that path; "name#2" is the
        /// second of the rows of that name.
        /// </summary>
        static GameObject FindObject(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            int mark = path.IndexOf('#');
            if (mark > 0)
            {
                int slash = path.LastIndexOf('/', mark);
                int end = path.IndexOf('/', mark);
                int number;
                int.TryParse(path.Substring(mark + 1, (end < 0 ? path.Length : end) - mark - 1), out number);
                GameObject parent = slash < 0 ? null : FindObject(path.Substring(0, slash));
                List<Transform> rows = parent == null ? new List<Transform>() : Rows(parent.transform, path.Substring(slash + 1, mark - slash - 1));
                Transform row = number >= 1 && number <= rows.Count ? rows[number - 1] : null;
                Transform found = row == null || end < 0 ? row : row.Find(path.Substring(end + 1));
                return found == null ? null : found.gameObject;
            }
            if (!path.StartsWith("/", StringComparison.Ordinal))
            {
                foreach (UIView view in Enumerable.Reverse(OpenViews()))
                {
                    string inside = path.StartsWith(view.name + "/", StringComparison.Ordinal) ? path.Substring(view.name.Length + 1) : path;
                    Transform found = view.transform.Find(inside);
                    if (found != null)
                    {
                        return found.gameObject;
                    }
                }
            }
            GameObject go = GameObject.Find(path);
            if (go != null)
            {
                return go;
            }
            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (path.StartsWith("/", StringComparison.Ordinal) && parts.Length > 0)
            {
                foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
                {
                    if (t.parent == null && t.name == parts[0])
                    {
                        Transform found = parts.Length == 1 ? t : t.Find(string.Join("/", parts.Skip(1)));
                        if (found != null)
                        {
                            return found.gameObject;
                        }
                    }
                }
            }
            return null;
        }

        static bool ParsePoint(string args, out Vector2 position)
        {
            position = Vector2.zero;
            string[] parts = args.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            float x;
            float y;
            if (parts.Length != 2
                || !float.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x)
                || !float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y))
            {
                return false;
            }
            position = new Vector2(x, y);
            return true;
        }

        void Error(string message)
        {
            output.WriteLine("error: " + message);
            output.Flush();
        }
    }
}
