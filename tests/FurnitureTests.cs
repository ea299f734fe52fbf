/*
 * Runs the furniture interactions through simulated touches and clicks, checking the highlight,
 * the detail view's model, carousel, attribute rows and info panel, and the product, login and
 * cart web pages. OpenScene sets the key through a home page link, waits for the apartment and
 * poses the camera, so screen points projected from piece positions land on the intended pieces.
 * Touch commands go through a TouchScreen stepped frame by frame until it is idle. Most checks
 * poll with Engine.RunUntil because models, thumbnails and web replies arrive frames later.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brateza.Melmelio.Model;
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
    /// The furniture jobs in the sample apartment's Livingroom, the viewer turned to the sofa:
    /// select, details by long press, carousel, model, attributes, info panel, product page, cart.
    /// They use the scene's server, but for the tests that add to the guest cart: these start
    /// one of their own, so that the cart starts as the data holds it.
    /// </summary>
    [Collection("Scene")]
    public class FurnitureTests : IDisposable
    {
        /// <summary>
        /// The key whose cart the add-to-cart tests change.
        /// </summary>
        const string Guest = "guest0001";

        readonly SceneFixture scene;
        /// <summary>
        /// Set only by tests that need a fresh cart. It stays null otherwise, so Server falls back
        /// to the scene's shared server.
        /// </summary>
        ServerFixture cartServer;
        /// <summary>
        /// Captured at construction so Dispose can undo the static change that OpenScene makes.
        /// </summary>
        readonly string previousServer = SimpleWebManager.SERVER_DEFAULT;
        readonly TouchScreen screen = new TouchScreen(TextWriter.Null, Engine.FrameTime);

        public FurnitureTests(SceneFixture scene)
        {
            this.scene = scene;
            // Stored before every test, because PlayerPrefs values persist across tests and runs.
            PlayerPrefs.SetString("Unity_Tutorial_NewComer", "NONEW");
        }

        public void Dispose()
        {
            // Closes the views a test left open before the static server is restored.
            SceneFixture.CloseViews(2);
            SimpleWebManager.SERVER_DEFAULT = previousServer;
            // Only tests that made their own server dispose one. The scene's server stays up for
            // the rest of the collection.
            if (cartServer != null)
            {
                cartServer.Dispose();
            }
        }

        ServerFixture Server
        {
            get { return cartServer ?? scene.Server; }
        }

        /// <summary>
        /// Sets the client to the server, opens scheme 1001 from a home page link with that key and
        /// turns the viewer from its start point (-2.5, 1.6, 0) north, 30° down: the sofa ahead, the
        /// lamp to the left.
        /// </summary>
        UIView_Main OpenScene(string key)
        {
            // Set before navigating, so the scene and its later requests use the same server the
            // link came from.
            SimpleWebManager.SERVER_DEFAULT = Server.BaseUrl;
            Server.OpenHomePage().GetComponentInChildren<UniWebView>().Navigate(Server.SceneLink("1001", key));
            Engine.Frames(1);
            UIView_Main main = Object.FindObjectOfType<UIView_Main>();
            ProgressBarHandler progress = Object.FindObjectOfType<ProgressBarHandler>();
            // The scene counts as loaded when the main menus show, the progress bar reads 100% and
            // the joystick view is up. All three must hold before the camera can be posed.
            Assert.True(Engine.RunUntil(() => main.goMainMenusRoot.activeSelf && progress.label.text == "100%" && scene.Experience.goJoystickMainView.activeSelf));
            // Resetting both joysticks here overrides whatever angle a previous test left, which
            // the projected screen points depend on.
            GameObject.Find(Joysticks.TurnPath).transform.localEulerAngles = Vector3.zero;
            GameObject.Find(Joysticks.TiltPath).transform.localEulerAngles = new Vector3(30f, 0f, 0f);
            return main;
        }

        void Run(string command, params float[] values)
        {
            // Invariant culture keeps '.' as the decimal mark, so a command such as tap 512.5 300
            // reads the same under any current culture.
            screen.Run(command + string.Concat(values.Select(v => " " + v.ToString(CultureInfo.InvariantCulture))));
            // Steps one frame at a time, handing the screen to Engine, until the command has
            // finished.
            while (screen.Busy)
            {
                Engine.Frames(1, screen);
            }
        }

        Transform Piece(string prefab)
        {
            // First throws if no piece in the current apartment uses that prefab.
            return scene.Experience.CurExportApartment.GetComponentsInChildren<FurnitureDataWrapper>().First(w => w.fData.prefabName == prefab).transform;
        }

        Vector3 ScreenPoint(Vector3 world)
        {
            return scene.Experience.mainCamera.WorldToScreenPoint(world);
        }

        Vector3 Point(string prefab)
        {
            // Projects a point 0.4 units above the piece's pivot into screen pixels.
            return ScreenPoint(Piece(prefab).position + Vector3.up * 0.4f);
        }

        UIView_FurnitureDetail LongPress(string prefab)
        {
            Vector3 p = Point(prefab);
            // After the long tap, the detail view must show its info and have a model loaded
            // before the test goes on.
            Run("longtap", p.x, p.y);
            UIView_FurnitureDetail detail = Object.FindObjectOfType<UIView_FurnitureDetail>();
            Assert.True(Engine.RunUntil(() => detail.goInfo.activeSelf && Model(detail) != null));
            return detail;
        }

        static Transform Model(UIView_FurnitureDetail detail)
        {
            // The model is the FurnitureDataWrapper under detailContainer. Unity's bool check
            // gives null while none is there or after it was destroyed.
            FurnitureDataWrapper model = detail.transform.Find("detailContainer").GetComponentInChildren<FurnitureDataWrapper>();
            return model ? model.transform : null;
        }

        static FurniturePreview[] Previews(UIView_FurnitureDetail detail)
        {
            // Only previews bound to furniture data count. They are ordered by ID, so indexes stay
            // stable however the carousel places them.
            return detail.scrollViewControl.itemParent.GetComponentsInChildren<FurniturePreview>().Where(p => p.furnitureData != null).OrderBy(p => p.ID).ToArray();
        }

        static AttributeItemPreview[] Rows(UIView_FurnitureDetail detail)
        {
            // Ordered by descending y, so index 0 is the topmost row.
            return detail.itemsParent.GetComponentsInChildren<AttributeItemPreview>().OrderBy(r => -r.transform.localPosition.y).ToArray();
        }

        static UniWebView ShownPage(string title)
        {
            UniWebView web = null;
            Assert.True(Engine.RunUntil(() =>
            {
                // Any shown web view with the expected title counts.
                web = Object.FindObjectsOfType<UniWebView>().FirstOrDefault(w => w.isShown);
                return web != null && web.pageTitle == title;
            }));
            return web;
        }

        static void ClickAdd(UIView_FurnitureDetail detail)
        {
            // Waits until the add button's collider is enabled, so the click is not sent while the
            // button cannot take it.
            Assert.True(Engine.RunUntil(() => detail.btnAddShoppingCart.collider.enabled));
            Click(detail.btnAddShoppingCart);
        }

        static void AddToCart(UIView_FurnitureDetail detail, string count)
        {
            ClickAdd(detail);
            // The badge must appear and show the expected running count.
            Assert.True(Engine.RunUntil(() => detail.goShoppingCartNum.activeSelf && detail.lblShoppingCartNum.text == count));
        }

        [Fact]
        public void TapHighlightsASaleablePieceAndNothingOnAPieceNotForSaleOrAWall()
        {
            OpenScene(Guest);
            // The sofa is saleable, so a tap makes its transform the highlight.
            Vector3 sofa = Point("Sofa_Oslo");
            Run("tap", sofa.x, sofa.y);
            Assert.Same(Piece("Sofa_Oslo"), CameraScript.highlightObject);

            // 0.8 above the lamp's pivot, higher than Point's 0.4. A piece not for sale leaves no
            // highlight.
            Vector3 lamp = ScreenPoint(Piece("Lamp_Halo").position + Vector3.up * 0.8f);
            Run("tap", lamp.x, lamp.y);
            Assert.Null(CameraScript.highlightObject);

            // The sofa is highlighted again first, so the wall tap must clear an existing
            // highlight.
            Run("tap", sofa.x, sofa.y);
            // A point 0.01 short of the wall at z=2, below eye height.
            Vector3 wall = ScreenPoint(new Vector3(-2.5f, 1.2f, 1.99f));
            Run("tap", wall.x, wall.y);
            Assert.Null(CameraScript.highlightObject);
        }

        [Fact]
        public void LongPressOverAPointSixSecondsOpensDetailsOverTheSceneAndBackReturnsToIt()
        {
            UIView_Main main = OpenScene(Guest);
            Transform apartment = scene.Experience.CurExportApartment;
            Vector3 sofa = Point("Sofa_Oslo");
            Run("tap", sofa.x, sofa.y);
            // Long-tap events fired directly with 0.6 s do not open details, so a press must last
            // longer than 0.6 s.
            EasyTouch.FireLongTapStart(sofa, 0.3f);
            EasyTouch.FireLongTap(sofa, 0.6f);
            EasyTouch.FireLongTapEnd(sofa, 0.6f);
            Assert.Null(Object.FindObjectOfType<UIView_FurnitureDetail>());

            // The screen's longtap is long enough, and the detail view hides the main view.
            UIView_FurnitureDetail detail = LongPress("Sofa_Oslo");
            Assert.False(main.Visible);
            Click(detail.btnGoBack);
            Engine.Frames(2);
            // Unity's bool check reports the detail view destroyed after going back.
            Assert.False(detail);
            Assert.True(main.Visible);
            // The same apartment object and an active sofa show that going back did not reload the
            // scene.
            Assert.Same(apartment, scene.Experience.CurExportApartment);
            Assert.True(Piece("Sofa_Oslo").gameObject.activeInHierarchy);
        }

        [Fact]
        public void CarouselHoldsTheSelectablePiecesWithThumbnailsAndNextAndPrevMoveTheSelection()
        {
            OpenScene(Guest);
            UIView_FurnitureDetail detail = LongPress("Sofa_Oslo");
            FurniturePreview[] previews = Previews(detail);
            // Only these three pieces are selectable. Names are sorted for the comparison because
            // the array itself is in ID order.
            Assert.Equal(new[] { "Cabinet_Lund", "Sofa_Oslo", "Table_Fjord" }, previews.Select(p => p.furnitureData.prefabName).OrderBy(n => n));
            Assert.Equal("Sofa_Oslo", Model(detail).name);
            // The selected piece's preview is enlarged to 1.5.
            Assert.Equal(1.5f, previews.Single(p => p.furnitureData.prefabName == "Sofa_Oslo").transform.localScale.x);
            Assert.True(Engine.RunUntil(() => previews.All(p => p.texturePreview.mainTexture != null)));

            // Next moves to previews[1] in ID order and enlarges it.
            Click(detail.btnNext);
            Assert.True(Engine.RunUntil(() => Model(detail) && Model(detail).name == previews[1].furnitureData.prefabName));
            Assert.Equal(1.5f, previews[1].transform.localScale.x);
            // With the scroll bar moved to the middle, Prev still follows the selection back to
            // previews[0], and the deselected preview returns to scale 1.
            detail.scrollBar.value = 0.5f;
            Click(detail.btnPrev);
            Assert.True(Engine.RunUntil(() => Model(detail) && Model(detail).name == previews[0].furnitureData.prefabName));
            Assert.Equal(1f, previews[1].transform.localScale.x);

            RunTimePreference preference = RunTimePreference.Instance;
            string furnitureBase = preference.furnitureBasePath;
            // A furniture path on ServerFixture.FreePort(), where the next load is expected to
            // fail.
            preference.furnitureBasePath = string.Format("http://127.0.0.1:{0}/", ServerFixture.FreePort());
            Click(detail.btnNext);
            // After the failed load, no FurnitureReplacer may remain in the container. The test
            // passes RunUntil a wait argument of 5.
            Assert.True(Engine.RunUntil(() => !detail.transform.Find("detailContainer").GetComponentInChildren<FurnitureReplacer>(), 5f));
            preference.furnitureBasePath = furnitureBase;
        }

        [Fact]
        public void ModelIsFittedToTheDetailCameraSpunByADragAndPinchedBetweenHalfAndThreeTimes()
        {
            OpenScene(Guest);
            UIView_FurnitureDetail detail = LongPress("Sofa_Oslo");
            Transform model = Model(detail);
            // 1.5/2.1 ≈ 0.714 is the scale at which the sofa appears in the detail view.
            float fitted = 1.5f / 2.1f;
            Assert.Equal(fitted, model.localScale.x, 3);
            // The model's body is put on the detail camera's layer.
            Assert.Equal(detail.detailCam.gameObject.layer, model.Find("Model/mesh/body").gameObject.layer);

            // A drag of 60 by 20 over the spin area yaws the model to 150° and tilts the container
            // to 340°, which is -20°.
            Run("drag UIView_FurnitureDetail/spinWithMouse 60 20");
            Assert.Equal(150f, model.localEulerAngles.y, 2);
            Assert.Equal(340f, detail.transform.Find("detailContainer").localEulerAngles.x, 2);

            // One large pinch in scales to 0.4 of the 3× limit: 0.714×3×0.4 ≈ 0.857.
            Run("pinch 1000");
            Assert.Equal(fitted * 3f * 0.4f, model.localScale.x, 3);
            // 5×30 frames, five seconds at 30 frames per second, let the info panel hide itself.
            Engine.Frames(5 * 30);
            Assert.True(detail.tglHideInfo.value);
            // A second pinch stops at 3× (≈2.143), and a pinch out stops at 0.5× (≈0.357).
            Run("pinch 1000");
            Assert.Equal(fitted * 3f, model.localScale.x, 3);
            Run("pinch -1000");
            Assert.Equal(fitted * 0.5f, model.localScale.x, 3);
        }

        [Fact]
        public void LabelsShowTheServersNamesOrThePrefabsAndOneRowPerAttributeTemplate()
        {
            OpenScene(Guest);
            UIView_FurnitureDetail detail = LongPress("Sofa_Oslo");
            // Name, brand and price come from the server's data for the sofa.
            Assert.Equal(new[] { "奥斯陆三人沙发", "奥瑞尔", "2999" }, new[] { detail.lblName.text, detail.lblBrand.text, detail.lblPrice.text });
            AttributeItemPreview[] rows = Rows(detail);
            // One row per template type, with label and value joined by a space.
            Assert.Equal(new[] { "颜色 灰色", "材料 布" }, rows.Select(r => r.lblName.text + " " + r.lblValue.text));
            // The first row takes the select colour once styled, and the second stays white.
            Assert.True(Engine.RunUntil(() => rows[0].lblName.color == rows[0].selectColor));
            Assert.Equal(Color.white, rows[1].lblName.color);

            // A piece without a server name shows its prefab name, while price and brand still
            // load.
            Click(Previews(detail).First(p => p.furnitureData.prefabName == "Table_Fjord").btnSelect);
            Assert.True(Engine.RunUntil(() => detail.lblPrice.text == "799"));
            Assert.Equal(new[] { "Table_Fjord", "Aurel" }, new[] { detail.lblName.text, detail.lblBrand.text });
            Assert.Equal(new[] { "颜色 橡木" }, Rows(detail).Select(r => r.lblName.text + " " + r.lblValue.text));
        }

        [Fact]
        public void RowsFollowTheTemplatesTypesWithTheLastMatchingAttributeAndSkipTypesWithNone()
        {
            OpenScene(Guest);
            FurnitureData data = Piece("Sofa_Oslo").GetComponent<FurnitureDataWrapper>().fData;
            Func<string, string, FurnitureAttribute> attribute = (type, label) => new FurnitureAttribute { AttributeType = type, ID = label, Lable = label };
            // Template keys differ in case from the attributes' types, and leg has no attribute at
            // all.
            data.attributeTemplates = new Dictionary<string, List<FurnitureAttribute>>
            {
                { "size", new List<FurnitureAttribute> { attribute("size", "S") } },
                { "leg", new List<FurnitureAttribute> { attribute("leg", "L") } },
                { "Colour", new List<FurnitureAttribute> { attribute("Colour", "C") } }
            };
            // There are two colour attributes, and the later one, blue, must win.
            data.attributes = new List<FurnitureAttribute> { attribute("colour", "red"), attribute("Size", "S"), attribute("colour", "blue") };

            UIView_FurnitureDetail detail = LongPress("Sofa_Oslo");
            // Rows follow template order (size, then colour) and match types ignoring case. Each
            // takes the last matching attribute, is labelled with that attribute's own type text,
            // and leg is dropped.
            Assert.Equal(new[] { "Size S", "colour blue" }, Rows(detail).Select(r => r.lblName.text + " " + r.lblValue.text));
        }

        [Fact]
        public void AnErrorReplyKeepsTheAttributesAndStillCompletes()
        {
            SimpleWebManager.SERVER_DEFAULT = Server.BaseUrl;
            // An ID the server does not know, with one existing attribute to watch.
            FurnitureData data = new FurnitureData { ID = "no-such-product", prefabName = "Sofa_Oslo", Saleable = true };
            data.chineseAttributes["名称"] = "旧";
            bool completed = false;
            // The callback must still run after the error reply, and the data must stay as it was:
            // the old Chinese attribute kept and attributes still null.
            Tool_Misc.UpdateFurnitureAttributes(data, () => completed = true);
            Assert.True(Engine.RunUntil(() => completed));
            Assert.Equal("旧", data.chineseAttributes["名称"]);
            Assert.Null(data.attributes);
        }

        [Fact]
        public void InfoPanelHidesItselfAfterFiveSecondsUnlessToggledAndTheButtonSlidesItBack()
        {
            OpenScene(Guest);
            UIView_FurnitureDetail detail = LongPress("Sofa_Oslo");
            Transform panel = detail.transform.Find("infoAreaTweener");
            // Shown, the panel sits its width left of the right edge: x = Screen.width/2 - width,
            // measured from the centre. The detail camera's rect shifts left by the same share,
            // for example width 400 on a 1920 screen gives x 560 and rect x ≈ -0.208.
            float shown = panel.localPosition.x;
            float width = panel.GetComponentInChildren<UIWidget>().width;
            Assert.Equal(Screen.width / 2 - width, shown);
            Assert.Equal(-width / Screen.width, detail.detailCam.rect.x);
            // Five seconds for the timeout plus 30 frames for the slide. Afterwards only 15 pixels
            // of the panel stay on screen, and the camera gets the full screen.
            Engine.Frames(5 * 30 + 30);
            Assert.True(detail.tglHideInfo.value);
            Assert.Equal(Screen.width / 2 - 15f, panel.localPosition.x);
            Assert.Equal(new Rect(0f, 0f, 1f, 1f), detail.detailCam.rect);

            // The button, with the toggle turned off, slides the panel back within 40 frames.
            Click(detail.btnHideInfo);
            detail.tglHideInfo.value = false;
            Engine.Frames(40);
            Assert.Equal(shown, panel.localPosition.x);

            Click(detail.btnGoBack);
            Engine.Frames(2);
            // In a fresh detail view, hiding and then showing the panel before the timeout keeps
            // it shown even after six seconds.
            detail = LongPress("Sofa_Oslo");
            Click(detail.btnHideInfo);
            detail.tglHideInfo.value = true;
            Click(detail.btnHideInfo);
            detail.tglHideInfo.value = false;
            Engine.Frames(6 * 30);
            Assert.False(detail.tglHideInfo.value);
            Assert.Equal(shown, detail.transform.Find("infoAreaTweener").localPosition.x);
        }

        [Fact]
        public void MoreInfoOpensTheProductPageOverTheDetailsAndBackReturnsToThem()
        {
            OpenScene(Guest);
            UIView_FurnitureDetail detail = LongPress("Sofa_Oslo");
            Click(detail.btnMoreInfo);
            // Title and price come from the fixture's product page.
            UniWebView web = ShownPage("Furniture Shop - Oslo three-seat sofa");
            Assert.Contains("Price: ￥2999", web.pageHtml);
            // The product page hides the details while it is shown.
            Assert.False(detail.Visible);

            // The back button sits beside the web view under the same parent.
            Click(web.transform.parent.Find("btnGoBack"));
            Engine.Frames(2);
            Assert.True(detail.Visible);
        }

        [Fact]
        public void AddToCartRaisesTheBadgeWithTheGuestKeyComesBackWithoutTheServerAndAnUnknownKeyOpensTheLoginPage()
        {
            // A fresh server, so the guest cart starts from the data and the badge counts from 1.
            cartServer = new ServerFixture();
            OpenScene(Guest);
            UIView_FurnitureDetail detail = LongPress("Sofa_Oslo");
            Assert.False(detail.goShoppingCartNum.activeSelf);
            AddToCart(detail, "1");
            AddToCart(detail, "2");
            // With the client on a free port the add fails: the button comes back and the badge
            // stays at 2.
            SimpleWebManager.SERVER_DEFAULT = string.Format("http://127.0.0.1:{0}/", ServerFixture.FreePort());
            ClickAdd(detail);
            Assert.True(Engine.RunUntil(() => detail.btnAddShoppingCart.collider.enabled));
            Assert.Equal("2", detail.lblShoppingCartNum.text);

            SceneFixture.CloseViews(2);
            // OpenScene points the client at the server again. The unknown key's add then opens
            // the login page and hides the details.
            OpenScene("nobody");
            detail = LongPress("Sofa_Oslo");
            ClickAdd(detail);
            ShownPage("Furniture Shop - Login");
            Assert.False(detail.Visible);
        }

        [Fact]
        public void SeeCartOpensTheWebCartListingWhatWasAdded()
        {
            cartServer = new ServerFixture();
            OpenScene(Guest);
            UIView_FurnitureDetail detail = LongPress("Sofa_Oslo");
            AddToCart(detail, "1");
            Click(detail.btnSeeShoppingCart);
            UniWebView web = ShownPage("Furniture Shop - Shopping cart");
            // The web cart lists the added item with its quantity and unit price.
            Assert.Contains("Oslo three-seat sofa (Aurel): 1 x ￥2999", web.pageHtml);
        }
    }
}
