/*
 * Drives the player's 3D scene flow through the shared SceneFixture and its in-process server.
 * Each test starts on the home page web view, opens scenes by navigating a scheme link, and
 * advances the player with Engine.Frames or Engine.RunUntil. It then checks progress, furniture,
 * viewer pose, camera zoom, warnings and the pages opened. Tap, Open and Leave wrap the navigate,
 * wait and back steps. The tutorial preference and network reachability are set per test and
 * restored in the constructor and Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Brateza.Globalization;
using Brateza.UI.Core;
using Brateza.UI.Model;
using UnityEngine;
using UnityPlayer;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    using static Checks;
    using Assert = Xunit.Assert;

    /// <summary>
    /// The 3D scene jobs, from a scheme link on the home page to leaving the scene, in the
    /// player's scene against the in-process server and its sample apartment.
    /// </summary>
    [Collection("Scene")]
    public class SceneTests : IDisposable
    {
        /// <summary>
        /// The fixture is shared by every test in the "Scene" collection. It is not recreated per
        /// test.
        /// </summary>
        readonly SceneFixture scene;
        /// <summary>
        /// Reassigned whenever the home page view is replaced, such as after Leave or the arrange
        /// and render pages, so later Taps navigate the live view.
        /// </summary>
        UniWebView web;

        public SceneTests(SceneFixture scene)
        {
            this.scene = scene;
            // "NONEW" keeps the tutorial from opening. The tutorial test clears it on purpose.
            PlayerPrefs.SetString("Unity_Tutorial_NewComer", "NONEW");
            web = scene.Server.OpenHomePage().GetComponentInChildren<UniWebView>();
        }

        public void Dispose()
        {
            // Restored because the mobile data test switches to carrier data.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            SceneFixture.CloseViews(2);
        }

        static ProgressBarHandler Progress
        {
            // Looked up on each access, since the bar may be rebuilt between scenes.
            get { return Object.FindObjectOfType<ProgressBarHandler>(); }
        }

        Transform Viewer
        {
            get { return scene.Experience.FPSTrans; }
        }

        static void Angle(float expected, string path, Func<Vector3, float> axis)
        {
            float actual = axis(GameObject.Find(path).transform.localEulerAngles);
            // Normalises the difference into [−180, 180) before comparing. Example: actual 359.995
            // and expected 0 give (899.995 % 360) − 180 = −0.005, which passes.
            Assert.True(Mathf.Abs(((actual - expected) % 360f + 540f) % 360f - 180f) < 0.01f, actual.ToString());
        }

        UIView_Main Tap(string sceneId)
        {
            // Uses token "guest0001". After one frame the main view is looked up; it may be null
            // when the link opens nothing.
            web.Navigate(scene.Server.SceneLink(sceneId, "guest0001"));
            Engine.Frames(1);
            return Object.FindObjectOfType<UIView_Main>();
        }

        static bool Loaded(UIView_Main main)
        {
            // Loaded means the main menus are showing, the progress container is hidden and the
            // label has reached "100%".
            return main.goMainMenusRoot.activeSelf && !Progress.Container.activeSelf && Progress.label.text == "100%";
        }

        UIView_Main Open(string sceneId)
        {
            UIView_Main main = Tap(sceneId);
            Assert.True(Engine.RunUntil(() => Loaded(main)));
            return main;
        }

        void Leave(UIView_Main main)
        {
            Click(main.btnGoBackPageScheme);
            // Three frames, because back only closes the scene after a frame. The home page's new
            // web view is then fetched again.
            Engine.Frames(3);
            web = Object.FindObjectOfType<UIView_UniWebView>().GetComponentInChildren<UniWebView>();
        }

        static Transform[] ActiveFurniture()
        {
            // Only active wrappers count, which leaves out furniture in room groups that are
            // hidden.
            return Object.FindObjectsOfType<FurnitureDataWrapper>().Where(w => w.gameObject.activeInHierarchy).Select(w => w.transform).ToArray();
        }

        static void NearXZ(float x, float z, Vector3 actual)
        {
            // Checks x and z only, so the viewer's eye height does not matter.
            Assert.True(Mathf.Abs(actual.x - x) < 1e-3f && Mathf.Abs(actual.z - z) < 1e-3f, actual.ToString());
        }

        [Fact]
        public void LinkLoadsTheApartmentWithOnlyTheFirstRoomGroupFurnished()
        {
            UIView_Main main = Tap("1001");
            int highest = 0;
            Assert.True(Engine.RunUntil(() =>
            {
                // The "0" prefix lets an empty label parse: "" becomes "0" → 0, and "45%" becomes
                // "045" → 45. The maximum seen is kept across frames.
                highest = Math.Max(highest, int.Parse("0" + Progress.label.text.TrimEnd('%')));
                return Loaded(main);
            }));

            Assert.Equal(100, highest);
            Transform rooms = GameObject.Find("/ApartmentExport/Apartment/Rooms").transform;
            Assert.Equal(new[] { "Livingroom", "Bedroom" }, rooms.Cast<Transform>().Select(r => r.name));
            Transform[] furniture = ActiveFurniture();
            // Only the first room group's five pieces are active, all under Livingroom.
            Assert.Equal(new[] { "Cabinet_Lund", "Door_Plain", "Lamp_Halo", "Sofa_Oslo", "Table_Fjord" }, furniture.Select(f => f.name).OrderBy(n => n));
            Assert.All(furniture, f => Assert.True(f.IsChildOf(rooms.Find("Livingroom"))));
            Assert.All(rooms.GetComponentsInChildren<Light>(true), l => Assert.False(l.enabled));
            Assert.True(scene.Experience.goJoystickMainView.activeSelf);
            Assert.True(main.btnArrange.gameObject.activeInHierarchy);
        }

        [Fact]
        public void SecondLinkClosesTheOpenSceneBeforeOpeningItsOwn()
        {
            UIView_Main first = Open("1001");
            Transform apartment = scene.Experience.CurExportApartment;
            // Switches back to the web view by hand, so the second link is tapped while the first
            // scene is still loaded.
            web = UIViewManager.Instance.SwitchTo<UIView_UniWebView>().GetComponentInChildren<UniWebView>();

            UIView_Main second = Tap("1002");
            Assert.True(Engine.RunUntil(() => Loaded(second)));
            // A destroyed Unity object converts to false. The first view and apartment must both
            // be gone.
            Assert.False(first);
            Assert.False(apartment);
            Assert.Equal("1002", scene.Experience.currentScene.ID);
            Assert.Single(Object.FindObjectsOfType<UIView_Main>());
        }

        [Fact]
        public void TutorialOpensOverTheFirstSceneAndSkipReturnsToTheLoadedScene()
        {
            // An empty preference lets the tutorial open over the first scene.
            PlayerPrefs.SetString("Unity_Tutorial_NewComer", string.Empty);
            UIView_Main main = Tap("1001");
            UIView_AppStart tutorial = null;
            // Waits until the tutorial is up and furniture has loaded behind it.
            Assert.True(Engine.RunUntil(() => (tutorial = Object.FindObjectOfType<UIView_AppStart>()) != null && ActiveFurniture().Length > 0));
            Assert.False(main.Visible);

            Click(tutorial.btnSkip);
            Engine.Frames(2);
            Assert.True(main.Visible);
            Assert.Same(scene.Experience.CurExportApartment, GameObject.Find("/ApartmentExport").transform);
            // Skipping stores "NONEW", so the tutorial does not open next time.
            Assert.Equal("NONEW", PlayerPrefs.GetString("Unity_Tutorial_NewComer"));
        }

        [Fact]
        public void OnMobileDataLoadingWaitsForAllowAndRejectGoesBackHome()
        {
            // Carrier data makes the view ask before loading; Dispose restores LAN reachability.
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            UIView_Main main = Tap("1001");
            Engine.Frames(30);
            Assert.True(main.goAllowUseMobileNetTip.activeSelf);
            Click(main.btnRejectMobileNet);
            Engine.Frames(2);
            Assert.False(main);
            Assert.True(web.isShown);

            // On the second try nothing is loaded while the tip waits. Only Allow starts loading.
            main = Tap("1001");
            Engine.Frames(30);
            Assert.Null(GameObject.Find("/ApartmentExport"));
            Click(main.btnAllowMobileNet);
            Assert.True(Engine.RunUntil(() => Loaded(main)));
            Assert.False(main.goAllowUseMobileNetTip.activeSelf);
        }

        [Fact]
        public void DesignScenesStartAtTheInitialPositionAndAutoArrangeInsideTheMainDoor()
        {
            // Scene 1001 starts at (−2.5, 0) facing 90°. The design scene 1003 starts at (−2,
            // −1.5) facing 0°.
            Leave(Open("1001"));
            NearXZ(-2.5f, 0, Viewer.position);
            Angle(90f, Joysticks.TurnPath, e => e.y);

            Open("1003");
            NearXZ(-2, -1.5f, Viewer.position);
            Angle(0f, Joysticks.TurnPath, e => e.y);
        }

        [Fact]
        public void JoysticksWalkAndTurnTheViewerAndAPinchIsRefusedWhileOneIsTouched()
        {
            UIView_Main main = Open("1001");
            // Scripted touches are fed frame by frame with Engine.FrameTime and no output log.
            TouchScreen screen = new TouchScreen(TextWriter.Null, Engine.FrameTime);

            screen.Run("walk 1");
            // The pinch starts while the walk joystick is held, so the zoom stays at 60 and
            // isPinching stays false.
            screen.Run("pinch 50");
            Engine.Frames(30, screen);
            Assert.Equal(60f, scene.Experience.mainCamera.fieldOfView);
            Assert.False(main.pinchHandler.isPinching);
            // Thirty frames of walking move the viewer from x −2.5 to −1.5.
            NearXZ(-1.5f, 0, Viewer.position);

            // Turning by −90 takes the heading from 90 to 0, and the tilt goes to 20.
            screen.Run("look -90 20");
            Engine.Frames(40, screen);
            Angle(0f, Joysticks.TurnPath, e => e.y);
            Angle(20f, Joysticks.TiltPath, e => e.x);
            screen.Run("walk 0.5 1");
            Engine.Frames(30, screen);
            NearXZ(-0.5f, 0.5f, Viewer.position);
        }

        [Fact]
        public void PinchZoomsInAndOutAndBackLeavesTheZoomBeforeTheScene()
        {
            UIView_Main main = Open("1001");
            Camera camera = scene.Experience.mainCamera;
            Action<float> pinch = d =>
            {
                // Each pinch is a whole two-finger gesture: start, pinch by d, lift.
                EasyTouch.FireTouchStart2Fingers();
                EasyTouch.FirePinch(d);
                EasyTouch.FireTouchUp2Fingers();
            };

            // The first inward pinch halves the field of view from 60 to 30. A second pinch and an
            // outward pinch both leave it at 30.
            pinch(50);
            Assert.Equal(30f, camera.fieldOfView);
            Assert.True(main.pinchHandler.pinchUI.activeSelf);
            pinch(50);
            pinch(-50);
            Assert.Equal(30f, camera.fieldOfView);
            pinch(50);

            // While zoomed, back does not close the scene. It hides the pinch UI and restores 60,
            // and an outward pinch then keeps 60.
            Click(main.btnGoBackPageScheme);
            Engine.Frames(3);
            Assert.True(main);
            Assert.False(main.pinchHandler.pinchUI.activeSelf);
            Assert.Equal(60f, camera.fieldOfView);
            pinch(-50);
            Assert.Equal(60f, camera.fieldOfView);
            // Only the second back leaves the scene and destroys the main view.
            Leave(main);
            Assert.False(main);
        }

        [Fact]
        public void OpenDoorTakesTheViewerThroughAndLoadsTheOtherRoomGroup()
        {
            UIView_Main main = Open("1001");
            Engine.Frames(2);
            // The open-door button is hidden at the start point and appears once the viewer stands
            // at (−0.5, y, 0).
            Assert.False(main.btnOpenDoor.gameObject.activeSelf);
            Viewer.position = new Vector3(-0.5f, Viewer.position.y, 0);
            Engine.Frames(2);
            Assert.True(main.btnOpenDoor.gameObject.activeSelf);

            Click(main.btnOpenDoor);
            Transform bedroom = GameObject.Find("/ApartmentExport/Apartment/Rooms/Bedroom").transform;
            // Waits for the bedroom's bed and its "Bedroom_r-0" lightmap. The lightmaps array may
            // be null, so an empty array stands in for it.
            Assert.True(Engine.RunUntil(() => ActiveFurniture().Any(f => f.name == "Bed_Bergen")
                && (LightmapSettings.lightmaps ?? new LightmapData[0]).Any(m => m.lightmapFar != null && m.lightmapFar.name == "Bedroom_r-0")));
            NearXZ(0.5f, 0, Viewer.position);
            Assert.Same(bedroom, scene.Experience.GetFPSRoom());
            Assert.Equal(new[] { bedroom }, scene.Experience.ShowRoomsTrans);
            Assert.All(ActiveFurniture(), f => Assert.True(f.IsChildOf(bedroom)));
            // Living room floor's lightmap is cleared to -1 while the bedroom floor takes index 0.
            Assert.Equal(-1, bedroom.parent.Find("Livingroom/Floor/floor").renderer.lightmapIndex);
            Assert.Equal(0, bedroom.Find("Floor/floor").renderer.lightmapIndex);
        }

        [Fact]
        public void MapTapMovesTheViewerIntoTheTappedRoomAndATapOffTheFloorsDoesNothing()
        {
            UIView_Main main = Open("1001");
            ApartmentMap map = main.apartmentMap;
            Click(map.btnIcon);
            Engine.Frames(30);
            Assert.True(map.goBigMap.activeSelf);
            Camera ui = UICamera.mainCamera;
            Vector3 centre = ui.WorldToScreenPoint(map.transMapTexture.position);
            // Pixels per metre come from the marker's offset over the viewer's x. For example,
            // viewer x −2.5 with the mark 50 px left of centre gives 20.
            float perMetre = (ui.WorldToScreenPoint(map.transMark.position).x - centre.x) / Viewer.position.x;
            Action<float, float> tap = (x, z) =>
            {
                Input.SetMousePosition(centre + new Vector3(x, z, 0) * perMetre);
                Click(map.transMapTexture);
            };

            // Neither tap moves the viewer: (6, 0) and (0.1, 1) both leave it at (−2.5, 0).
            tap(6, 0);
            tap(0.1f, 1);
            Engine.Frames(2);
            NearXZ(-2.5f, 0, Viewer.position);

            // A tap at (2, 1) moves the viewer there within 0.05 and loads the bedroom's
            // furniture.
            tap(2, 1);
            Assert.True(Engine.RunUntil(() => ActiveFurniture().Any(f => f.name == "Bed_Bergen")));
            Assert.True(Mathf.Abs(Viewer.position.x - 2) < 0.05f && Mathf.Abs(Viewer.position.z - 1) < 0.05f, Viewer.position.ToString());
            Assert.Equal("Bedroom", scene.Experience.GetFPSRoom().name);
        }

        [Fact]
        public void MapScaleFitsThePlanSideThatReachesFurthestFromTheOrigin()
        {
            UIView_Main main = Open("1001");
            ApartmentMap map = main.apartmentMap;
            Transform apartment = scene.Experience.CurExportApartment;
            // Shifting the apartment to x −2 and re-initialising the map makes the plan reach
            // further on one side. With the viewer at x −5.5, the mark must stay within half the
            // texture width.
            apartment.position = new Vector3(-2, 0, 0);
            map.Init(apartment);
            Viewer.position = new Vector3(-5.5f, Viewer.position.y, 0);
            Engine.Frames(1);
            float half = map.transMapTexture.GetComponent<UITexture>().width / 2f;
            Assert.True(Mathf.Abs(map.transMark.localPosition.x) < half, map.transMark.localPosition.ToString());
        }

        [Fact]
        public void ProgressBarGivesEachLoadingStageItsShareAndHidesASecondAfterTheEnd()
        {
            ProgressBarHandler.ShowProgress(0.4f, LoadingOptions.Main);
            // Stage shares are Main 50%, Furnitures 25% and Textures 25%. Main 0.4 gives 20,
            // Furnitures 0.4 gives 50 + 10 = 60, and Textures 0.4 gives 75 + 10 = 85.
            Assert.Equal("20%", Progress.label.text);
            Assert.True(Progress.Container.activeSelf);
            ProgressBarHandler.ShowProgress(0.4f, LoadingOptions.Furnitures);
            Assert.Equal("60%", Progress.label.text);
            // A value above 1 leaves the label unchanged.
            ProgressBarHandler.ShowProgress(1.5f, LoadingOptions.Textures);
            Assert.Equal("60%", Progress.label.text);
            ProgressBarHandler.ShowProgress(0.4f, LoadingOptions.Textures);
            Assert.Equal("85%", Progress.label.text);

            ProgressBarHandler.ShowProgress(1f, LoadingOptions.Textures);
            Assert.Equal("100%", Progress.label.text);
            // The bar is still showing 20 frames after reaching 100% and hidden by 40.
            Engine.Frames(20);
            Assert.True(Progress.Container.activeSelf);
            Engine.Frames(20);
            Assert.False(Progress.Container.activeSelf);
        }

        [Fact]
        public void DisplayFlagOffShowsTheWarningFor15SecondsOrUntilTapped()
        {
            UIView_Main main = Open("1002");
            GameObject warning = main.transform.Find("warningAreaGo").gameObject;
            Assert.True(warning.activeSelf);
            Assert.Equal(Language.GetLocalizeString("Warning.NoFullyDisplay"), warning.GetComponentInChildren<UILabel>().text);
            // Fifteen times thirty frames plus two spare, after which the warning is hidden.
            Engine.Frames(15 * 30 + 2);
            Assert.False(warning.activeSelf);

            Leave(main);
            main = Open("1002");
            warning = main.transform.Find("warningAreaGo").gameObject;
            // Tapping the label hides the warning at once. Scene 1001 never shows it.
            Click(warning.GetComponentInChildren<UILabel>().transform);
            Assert.False(warning.activeSelf);
            Leave(main);
            Assert.False(Open("1001").transform.Find("warningAreaGo").gameObject.activeSelf);
        }

        [Fact]
        public void BackClosesTheSceneAfterAFrameAndTheHomePageIsBack()
        {
            UIView_Main main = Open("1001");
            Transform apartment = scene.Experience.CurExportApartment;

            Click(main.btnGoBackPageScheme);
            // Right after back, the view still exists but the camera is off. The view and
            // apartment are destroyed within three frames.
            Assert.True(main);
            Assert.False(scene.Experience.mainCamera.enabled);
            Engine.Frames(3);
            Assert.False(main);
            Assert.False(apartment);
            Assert.Null(GameObject.Find("/ApartmentExport"));
            Assert.True(Object.FindObjectOfType<UIView_UniWebView>().GetComponentInChildren<UniWebView>().isShown);
        }

        [Fact]
        public void ArrangeAndRenderOpenTheirPagesWithTheTokenSceneAndRequest()
        {
            UIView_Main main = Open("1001");
            // Scene 1001 shows Arrange but not Render; the design scene 1003 shows the reverse.
            Assert.False(main.btnRender.gameObject.activeSelf);
            Click(main.btnArrange);
            web = Object.FindObjectOfType<UIView_UniWebView>().GetComponentInChildren<UniWebView>();
            Assert.True(Engine.RunUntil(() => web.pageTitle == "Furniture Shop - Apartment manage"));
            // The arrange URL carries the token and scene ID, and the render URL adds the request
            // ID.
            Assert.EndsWith("/app/usercenter/apartmentmanage?token=guest0001&sceneID=1001", web.currentUrl);

            main = Open("1003");
            Assert.False(main.btnArrange.gameObject.activeSelf);
            Click(main.btnRender);
            web = Object.FindObjectOfType<UIView_UniWebView>().GetComponentInChildren<UniWebView>();
            Assert.True(Engine.RunUntil(() => web.pageTitle == "Furniture Shop - Lightmap render"));
            Assert.EndsWith("/app/scheme/applyLightmapRender?token=guest0001&sceneID=1003&requestId=render-1003", web.currentUrl);
        }

        [Fact]
        public void ASceneLinkNamingAnotherServerOpensNothingAndKeepsTheServer()
        {
            // Same link with the port swapped for a free one. The player's server stays unchanged
            // and no scene opens.
            web.Navigate(scene.Server.SceneLink("1001", "guest0001").Replace(":" + scene.Server.Port + "/", ":" + ServerFixture.FreePort() + "/"));
            Engine.Frames(2);
            Assert.Equal(scene.Server.BaseUrl, SimpleWebManager.SERVER_DEFAULT);
            Assert.Null(Object.FindObjectOfType<UIView_Main>());
        }

        [Fact]
        public void UnknownSceneLeavesTheViewWaitingAndALinkWithoutKeyOpensNothing()
        {
            string log = Logged(() =>
            {
                // An unknown scene keeps the view visible with the loading tip shown and no
                // apartment.
                UIView_Main main = Tap("9999");
                Engine.Frames(60);
                Assert.True(main.Visible && main.LoadingSceneTip.activeSelf);
                Assert.False(scene.Experience.CurExportApartment);
                Leave(main);

                // A link with a null token opens no view.
                web.Navigate(scene.Server.SceneLink("1001", null));
                Engine.Frames(2);
            });
            // The run logs "Key not found." but no "[Exception]".
            Assert.DoesNotContain("[Exception]", log);
            Assert.Contains("Key not found.", log);
            Assert.Null(Object.FindObjectOfType<UIView_Main>());
        }
    }
}
