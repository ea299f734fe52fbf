/*
 * Tests for the view manager's stack of screens, all run against one shared player scene.
 * SceneFixture points the persistent data path at a fresh temporary folder and writes two
 * PlayerPrefs before building the scene, then restores the variable and deletes the folder on
 * disposal. xUnit's collection fixture hands every ViewTests instance that same SceneFixture. Each
 * test opens views through Open so that Dispose can clear the stack and close whatever it left
 * visible, leaving the scene empty for the next test. Engine.Frames and Engine.RunUntil advance
 * frames so that closing, destruction and page loads happen before the assertions run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brateza.UI.Core;
using Brateza.UI.Model;
using UnityEngine;
using Xunit;

namespace Tests
{
    using static Checks;
    using Assert = Xunit.Assert;

    /// <summary>
    /// The player's scene, built once per test process (UIViewManager binds it once), started with
    /// the tutorial already seen so the start only opens the home page.
    /// </summary>
    public sealed class SceneFixture : IDisposable
    {
        public readonly ServerFixture Server = new ServerFixture();
        public readonly SimpleExperience Experience;
        readonly string folder = Path.Combine(Path.GetTempPath(), "tc-scene-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read when the field is initialised, before the constructor overwrites the variable, so
        /// Dispose can put back whatever value was there, including none.
        /// </summary>
        readonly string previousFolder = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

        public SceneFixture()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
            // Both prefs are written before Build so they are already in place when the scene
            // starts.
            PlayerPrefs.SetString("App_NewComer", "NONEW");
            PlayerPrefs.SetString(AppConstant.Test_ServerDefault, Server.BaseUrl);
            Experience = UnityPlayer.PlayerScene.Build();
            // One frame lets the scene's start-up work finish before any test runs.
            Engine.Frames(1);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", previousFolder);
            Server.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Clears the view stack, closes every view still open and runs the frames their closing takes.
        /// </summary>
        public static void CloseViews(int frames)
        {
            UIViewManager.Instance.CleanUp();
            // FindObjectsOfType returns only active objects, so views hidden under others on the
            // stack (deactivated) are not found here.
            foreach (UIView view in UnityEngine.Object.FindObjectsOfType<UIView>())
            {
                view.Close();
            }
            Engine.Frames(frames);
        }
    }

    [CollectionDefinition("Scene")]
    public class SceneCollection : ICollectionFixture<SceneFixture>
    {
    }

    [Collection("Scene")]
    public class ViewTests : IDisposable
    {
        readonly SceneFixture scene;
        /// <summary>
        /// Only the views this test opened, so teardown touches nothing the scene itself owns.
        /// </summary>
        readonly List<UIView> opened = new List<UIView>();

        public ViewTests(SceneFixture scene)
        {
            this.scene = scene;
        }

        public void Dispose()
        {
            UIViewManager.Instance.CleanUp();
            foreach (UIView view in opened)
            {
                // Unity's bool conversion is false for destroyed objects, so views the test
                // already closed are skipped. CleanUp has already emptied the stack before this
                // loop.
                if (view && view.Visible)
                {
                    view.Close();
                }
            }
            Engine.Frames(1);
        }

        /// <summary>
        /// Every view is recorded for teardown. With destroyOldView false the current screen stays
        /// on the stack, hidden, under the new one.
        /// </summary>
        T Open<T>(object data = null, bool destroyOldView = true) where T : UIView
        {
            T view = UIViewManager.Instance.GoTo<T>(data, destroyOldView);
            opened.Add(view);
            return view;
        }

        [Fact]
        public void GoToBuildsScreenFromPrefabThenLoadsAndShowsIt()
        {
            string url = scene.Server.BaseUrl + "app/shoppingcart/index";
            UIView_UniWebView view = Open<UIView_UniWebView>(url);

            Assert.Equal("UIView_UniWebView", view.name);
            Assert.Equal("Views", view.transform.parent.name);
            Assert.True(view.Visible);
            UniWebView web = view.GetComponentInChildren<UniWebView>();
            Assert.Equal(url, web.url);
            Assert.True(web.isShown);
            // Loading is asynchronous, so frames are pumped until the web view reports the
            // requested URL and a non-empty page title.
            Assert.True(Engine.RunUntil(() => web.currentUrl == url && !string.IsNullOrEmpty(web.pageTitle)));
        }

        [Fact]
        public void ScreenKeptUnderNewOneComesBackWhenNewOneCloses()
        {
            UIView_Tip tip = Open<UIView_Tip>("first");
            UIView_Test test = Open<UIView_Test>(null, false);

            Assert.False(tip.Visible);
            Assert.False(tip.gameObject.activeSelf);
            Assert.True(test.Visible);

            test.Close();
            Engine.Frames(1);
            // Unity's bool conversion makes this assert that the closed view has been destroyed,
            // not just hidden.
            Assert.False(test);
            Assert.True(tip.Visible && tip.gameObject.activeSelf);
            // The hidden view keeps the data it was opened with.
            Assert.Equal("first", tip.lblTip.text);
        }

        [Fact]
        public void BackToClosesScreensAboveTheOneAskedFor()
        {
            UIView_Tip tip = Open<UIView_Tip>("bottom");
            UIView_Test middle = Open<UIView_Test>(null, false);
            UIView_Test top = Open<UIView_Test>(null, false);

            Assert.Same(tip, UIViewManager.Instance.BackTo<UIView_Tip>());
            Engine.Frames(1);
            Assert.False(middle);
            Assert.False(top);
            Assert.True(tip.Visible);
            // Both test views were destroyed by the BackTo call above, so none is left to go back
            // to and the result is null.
            Assert.Null(UIViewManager.Instance.BackTo<UIView_Test>());
        }

        [Fact]
        public void SwitchToKeepsCurrentScreenHiddenOnTheStack()
        {
            UIView_Tip tip = Open<UIView_Tip>("tip");
            UIView_Test test = Open<UIView_Test>(null, false);

            // SwitchTo returns the existing tip instance rather than building a new one, and hides
            // test without closing it.
            Assert.Same(tip, UIViewManager.Instance.SwitchTo<UIView_Tip>());
            Assert.True(tip.Visible);
            Assert.False(test.Visible);

            tip.Close();
            Engine.Frames(1);
            Assert.True(test && test.Visible);
        }

        [Fact]
        public void EscapeClosesOnlyShownScreenThatAsksForIt()
        {
            UIView_Tip tip = Open<UIView_Tip>("stays");
            UIView_Test test = Open<UIView_Test>(null, false);
            // Only the top view opts in. The second Escape, with tip shown and not opted in, must
            // leave tip open.
            test.CloseOnEsc = true;

            Input.SetKeyUp(KeyCode.Escape);
            Engine.Frames(1);
            Assert.False(test);
            Assert.True(tip.Visible);

            Input.SetKeyUp(KeyCode.Escape);
            Engine.Frames(1);
            Assert.True(tip && tip.Visible);
        }

        [Fact]
        public void TipShowsItsMessageAndItsButtonClosesIt()
        {
            UIView_Tip tip = Open<UIView_Tip>("Saved");
            Assert.Equal("Saved", tip.lblTip.text);

            // A click on the label must not close the tip; only btnGoBack does.
            Click(tip.lblTip);
            Assert.True(tip.Visible);
            Click(tip.btnGoBack);
            Engine.Frames(1);
            Assert.False(tip);
        }

        [Fact]
        public void CredentialLinkFromWebPageSetsTokenAndLinkWithoutQueryChangesNothing()
        {
            UIView_UniWebView view = scene.Server.OpenHomePage();
            // Not opened through Open, so it is added by hand to be closed in Dispose.
            opened.Add(view);
            UniWebView web = view.GetComponentInChildren<UniWebView>();
            string link = scene.Server.SchemeLink("UpdateCredential");

            web.Navigate(link + "?KEY=abc");
            Engine.Frames(1);
            Assert.Equal("abc", UserInfo.Inst.credentialToken);

            // Without a query the link cannot be processed. The failure is logged and the token
            // set from the first link stays unchanged.
            string log = Logged(() =>
            {
                web.Navigate(link);
                Engine.Frames(1);
            });
            Assert.Contains("fail to process url " + link, log);
            Assert.Equal("abc", UserInfo.Inst.credentialToken);
        }
    }
}
