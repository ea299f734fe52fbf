/*
 * Drives the house map, the scheme lists and the downloaded-scheme list through the shared scene
 * fixture: it clicks controls, advances frames with Engine.RunUntil or Engine.Frames, and checks
 * labels, textures, files on disk and logged requests. The helpers open a view by setting
 * UserInfo.Inst fields before UIViewManager.GoTo, then wait until the expected number of shown
 * markers or cards appears. Download and OpenDownloaded chain these so that later tests start from
 * schemes already downloaded. Dispose empties the download cache and closes views so each test
 * starts clean. Sharing the Scene collection keeps xUnit from running these tests in parallel on
 * the one fixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Brateza.Melmelio.Model;
using Brateza.UI.Core;
using Brateza.UI.Model;
using Brateza.Web;
using UnityEngine;
using Xunit;
using Zaldaren.Cache;

namespace Tests
{
    using static Checks;
    using Assert = Xunit.Assert;

    /// <summary>
    /// The estate map, a building's houses, the scheme lists, downloads for offline use and the
    /// Back paths between them, against the server stand-in's map.csv (buildings 1-3; building 1
    /// has four houses, the first 1-101 with six designer schemes) and schemes (two of them
    /// anna's own; all of the sample apartment, 1002 with its own arrangement file).
    /// </summary>
    [Collection("Scene")]
    public class SchemeTests : IDisposable
    {
        /// <summary>
        /// Credential tokens for two accounts. Tests using the first expect two own schemes in the
        /// my-schemes list; tests using the second expect that list to be empty.
        /// </summary>
        const string Anna = "a7f3c9e1d2b84f60";
        const string Ben = "b04e6a1f9c3d7e25";

        /// <summary>
        /// Injected by xUnit from the Scene collection; supplies the server's base URL and the
        /// running experience used to check entered scenes.
        /// </summary>
        readonly SceneFixture scene;

        public SchemeTests(SceneFixture scene)
        {
            this.scene = scene;
        }

        /// <summary>
        /// Runs after every test. It deletes each scene that GetAllCacheScene(true) reports, so one
        /// test's downloads never show up in the next test's cached list, and then closes the open
        /// views through the fixture.
        /// </summary>
        public void Dispose()
        {
            foreach (SceneInfo cached in SceneManager.GetAllCacheScene(true))
            {
                SceneManager.DeleteCacheScene(cached.ID);
            }
            SceneFixture.CloseViews(1);
        }

        /// <summary>
        /// Inactive children are skipped, so hidden or pooled items never count toward the card and
        /// marker totals the tests wait for.
        /// </summary>
        static List<Transform> Shown(Transform parent)
        {
            List<Transform> shown = new List<Transform>();
            foreach (Transform child in parent)
            {
                if (child.gameObject.activeSelf)
                {
                    shown.Add(child);
                }
            }
            return shown;
        }

        /// <summary>
        /// Keeps only shown children that carry a SchemePreview with a bound scheme, so other list
        /// children such as the guard objects are left out. The order follows the hierarchy, not
        /// the list index; tests that need the first item by index use GetItemIdx.
        /// </summary>
        static List<SchemePreview> Cards(ScrollViewControl list)
        {
            return Shown(list.itemParent).Select(t => t.GetComponent<SchemePreview>()).Where(p => p != null && p.unityScheme != null).ToList();
        }

        static UIView_House OpenMap()
        {
            UIView_House house = UIViewManager.Instance.GoTo<UIView_House>();
            // The map file lists three buildings, so three shown markers mean the map has finished
            // building; the assert fails if RunUntil gives up first.
            Assert.True(Engine.RunUntil(() => Shown(house.uiTextureMainMap.transform).Count == 3));
            return house;
        }

        static UIView_Scheme OpenSchemes(string houseId, int cards = 4)
        {
            // Set before GoTo so that the view loads the schemes of this house.
            UserInfo.Inst.selectedHouse = houseId;
            UIView_Scheme schemes = UIViewManager.Instance.GoTo<UIView_Scheme>();
            // The default of 4 is the first page for house 1-101; other houses pass their own
            // count, for example 1 for 2-101.
            Assert.True(Engine.RunUntil(() => Cards(schemes.scrollViewControl).Count == cards));
            return schemes;
        }

        static Transform Part(SchemePreview card, string name)
        {
            return card.transform.Find(name);
        }

        /// <summary>
        /// Downloads the schemes of house 1-101 one after another from their cards' download buttons.
        /// </summary>
        static UIView_Scheme Download(params string[] sceneIds)
        {
            UIView_Scheme schemes = OpenSchemes("1-101");
            foreach (string id in sceneIds)
            {
                // Single fails the test if the scheme's card is not on the first page.
                SchemePreview card = Cards(schemes.scrollViewControl).Single(p => p.unityScheme.SceneId == id);
                Click(Part(card, "btnDownLoad"));
                // Waits for each card's downloaded mark before clicking the next one, so downloads
                // run one after another and never overlap.
                Assert.True(Engine.RunUntil(() => Part(card, "goDownloadedSpt").gameObject.activeSelf));
            }
            return schemes;
        }

        static UIView_UserScheme OpenDownloaded()
        {
            UIView_UserScheme mine = UIViewManager.Instance.GoTo<UIView_UserScheme>();
            // btnShowCache switches between the account's own schemes and the downloaded ones. One
            // click right after opening shows the downloads; tests click it again to switch back.
            Click(mine.btnShowCache);
            return mine;
        }

        /// <summary>
        /// Taps the card and its enter button, and waits for the scene's menus.
        /// </summary>
        static UIView_Main Enter(SchemePreview card)
        {
            Click(card.transChoose);
            Click(Part(card, "btnGoScene"));
            // Found in the scene rather than opened with GoTo, because entering happens through
            // the card's buttons.
            UIView_Main main = UnityEngine.Object.FindObjectOfType<UIView_Main>();
            Assert.True(Engine.RunUntil(() => main.goMainMenusRoot.activeSelf));
            return main;
        }

        /// <summary>
        /// The file that the cache holds for a file of the server's, null when it holds none.
        /// </summary>
        string CachedFile(string path)
        {
            WWW cached = CacheManager.GetCache(scene.Server.BaseUrl + path, true);
            return cached == null ? null : cached.url.Substring("file://".Length);
        }

        static string SceneFile(string name)
        {
            // Downloaded scene files and preference.json are kept under Library/CacheScene in the
            // persistent data path.
            return Path.Combine(Application.persistentDataPath, "Library/CacheScene", name);
        }

        [Fact]
        public void EstateMapShowsALabelledMarkerPerBuildingAndPinchZoomsBetweenOneAndSix()
        {
            UIView_House house = OpenMap();

            Assert.False(house.goLoadingTip.activeSelf);
            Assert.Equal(new[] { "1", "2", "3" }, Shown(house.uiTextureMainMap.transform).Select(t => t.GetComponentInChildren<UILabel>().text));
            // A width of 1000 shows that the full map texture has loaded.
            Assert.Equal(1000, house.uiTextureMainMap.mainTexture.width);

            // The pinches need a two-finger touch start first. From scale 1, a pinch of 60 gives
            // scale 3. A pinch of +1000 stops at 6 and one of -1000 stops at 1, so the scale stays
            // between 1 and 6.
            EasyTouch.FireTouchStart2Fingers();
            EasyTouch.FirePinch(60f);
            Assert.Equal(3f, house.uiTextureMainMap.transform.localScale.x, 3);
            EasyTouch.FirePinch(1000f);
            Assert.Equal(6f, house.uiTextureMainMap.transform.localScale.x);
            EasyTouch.FirePinch(-1000f);
            Assert.Equal(1f, house.uiTextureMainMap.transform.localScale.x);
        }

        [Fact]
        public void BuildingShowsItsTitleAndHouseAreasAndAHouseOpensItsSchemesOverTheMap()
        {
            UIView_House house = OpenMap();
            Transform detail = house.uiTextureDetailMap.transform;

            // Building 2 has two houses. Opening it hides the main map and sizes each house area
            // at 240 wide.
            Click(house.uiTextureMainMap.transform.Find("2"));
            Assert.True(Engine.RunUntil(() => Shown(detail).Count == 2));
            Assert.Equal("锦园 2栋", house.lblBuildingName.text);
            Assert.False(house.uiTextureMainMap.gameObject.activeSelf);
            Assert.Equal(240, Shown(detail)[0].GetComponent<UIWidget>().width);

            // Back brings the main map back and hides the detail layer.
            Click(house.btnGoBackMainMap);
            Assert.True(house.uiTextureMainMap.gameObject.activeSelf);
            Assert.False(detail.gameObject.activeSelf);

            Click(house.uiTextureMainMap.transform.Find("1"));
            Assert.True(Engine.RunUntil(() => Shown(detail).Count == 4));
            // Clicking the first house of building 1 (1-101) opens its schemes. The house view is
            // hidden, but the last assert shows it has not been destroyed.
            Click(Shown(detail)[0]);
            UIView_Scheme schemes = UnityEngine.Object.FindObjectOfType<UIView_Scheme>();
            Assert.True(Engine.RunUntil(() => Cards(schemes.scrollViewControl).Count == 4));
            Assert.Contains("Nordic living room", Cards(schemes.scrollViewControl).Select(p => p.lblSceneName_Designer.text));
            Assert.False(house.Visible);
            Assert.True(house);
        }

        [Fact]
        public void SchemeListShowsFourCardsWithImagesAndLoadsTheNextPageOnceWhenScrolledToTheEnd()
        {
            UIView_Scheme schemes = OpenSchemes("1-101");
            ScrollViewControl list = schemes.scrollViewControl;

            SchemePreview nordic = Cards(list).Single(p => p.lblSceneName_Designer.text == "Nordic living room");
            Assert.Equal("Lena Berg", nordic.lblDesigner.text);
            Assert.Equal("Nordic", nordic.lblStyle.text);
            Assert.True(Engine.RunUntil(() => Cards(list).All(p => p.texturePreview.mainTexture != null && !p.goLoadingTip.activeSelf)));
            Assert.Equal(600, nordic.texturePreview.mainTexture.width);
            Assert.False(schemes.goLoading.activeSelf);

            // Logged captures the log lines written inside the block. Scrolling to 0.5 starts
            // loading the next page; moving to 0.75 while that load runs must not start another.
            // After the load there are 6 cards, the first 4 plus the remaining 2. Scrolling to the
            // end, back to the start and to the end again once everything has loaded must request
            // nothing more.
            string log = Logged(() =>
            {
                list.scrollBar.value = 0.5f;
                Assert.True(schemes.goLoading.activeSelf);
                list.scrollBar.value = 0.75f;
                Assert.True(Engine.RunUntil(() => !schemes.goLoading.activeSelf));
                Assert.Equal(6, Cards(list).Count);
                foreach (float value in new[] { 1f, 0f, 1f })
                {
                    list.scrollBar.value = value;
                    Engine.Frames(1);
                }
            });
            // Six distinct scene IDs means the second page added no duplicates of the first.
            Assert.Equal(6, Cards(list).Select(p => p.unityScheme.SceneId).Distinct().Count());
            // Exactly one GetPolyScheme line means the scrolling fetched the next page once.
            Assert.Single(log.Split('\n'), line => line.StartsWith("[Log]") && line.Contains("GetPolyScheme"));
            // Opening another house afterwards must show only its own single card, so the paging
            // state does not carry over between houses.
            OpenSchemes("2-101", 1);
        }

        [Fact]
        public void TappingACardHighlightsItAloneAndStoresItsSceneAndArrangeStep()
        {
            UIView_Scheme schemes = OpenSchemes("1-101");
            List<SchemePreview> cards = Cards(schemes.scrollViewControl);

            // Each tap moves the mask to the tapped card and stores that card's scheme with
            // arrange step "0" in UserInfo.
            Click(cards[0].transChoose);
            Assert.True(cards[0].goMask.activeSelf);
            Click(cards[1].transChoose);
            Assert.False(cards[0].goMask.activeSelf);
            Assert.True(cards[1].goMask.activeSelf);
            Assert.Equal(cards[1].unityScheme.SceneId, UserInfo.Inst.selectedScheme);
            Assert.Equal("0", UserInfo.Inst.selectedSchemeArrangeStep);
        }

        [Fact]
        public void MySchemesListsTheAccountsOwnSchemesAndTheHouseButtonSwitchesBack()
        {
            // Set before the map opens so that the my-schemes request is made for this account.
            UserInfo.Inst.credentialToken = Anna;
            UIView_House house = OpenMap();

            Click(house.btnGoUserSchemePage);
            UIView_UserScheme mine = UnityEngine.Object.FindObjectOfType<UIView_UserScheme>();
            Assert.True(Engine.RunUntil(() => Cards(mine.scrollViewControl).Count == 2));
            SchemePreview family = Cards(mine.scrollViewControl).Single(p => p.lblSceneName_User.text == "Family apartment, arranging");
            Assert.Equal("2 rooms, 1 hall", family.lblApartmentType.text);
            Assert.Equal("86 m²", family.lblArea.text);
            // Compared through DateTime.ToString, so the check follows the current culture's date
            // format.
            Assert.Equal(new DateTime(2015, 6, 18, 10, 30, 0).ToString(), family.lblCreateTime.text);
            Assert.False(mine.goNoContentTip.activeSelf);

            Click(mine.btnGoHousePage);
            UIView_House back = UnityEngine.Object.FindObjectOfType<UIView_House>();
            Assert.True(back && back.Visible);
        }

        [Fact]
        public void MySchemesShowsTheNoContentTipExactlyWhileTheListOnShowIsEmpty()
        {
            // This account has no own schemes. One scheme is downloaded first so that the cached
            // list has something in it while the own list is empty.
            UserInfo.Inst.credentialToken = Ben;
            Download("1001");
            UIView_UserScheme mine = UIViewManager.Instance.GoTo<UIView_UserScheme>();

            Assert.True(Engine.RunUntil(() => mine.goNoContentTip.activeSelf));
            Assert.False(mine.goLoading.activeSelf);
            Assert.Empty(Cards(mine.scrollViewControl));

            // Switching to the downloads shows one card and hides the tip. A frame later both
            // scroll guards are present under the item parent.
            Click(mine.btnShowCache);
            Assert.Single(Cards(mine.scrollViewControl));
            Assert.False(mine.goNoContentTip.activeSelf);
            Engine.Frames(1);
            Assert.All(new[] { "startGuard", "endGuard" }, guard => Assert.NotNull(mine.scrollViewControl.itemParent.Find(guard)));
            // Switching back to the empty own list shows the tip again. Clearing the only download
            // after its countdown also leaves the list empty, and the tip shows once more.
            Click(mine.btnShowCache);
            Assert.True(Engine.RunUntil(() => Cards(mine.scrollViewControl).Count == 0));
            Assert.True(mine.goNoContentTip.activeSelf);
            Click(mine.btnShowCache);
            Click(Part(Cards(mine.scrollViewControl)[0], "btnClear"));
            Assert.True(Engine.RunUntil(() => mine.goNoContentTip.activeSelf));
            Assert.Empty(Cards(mine.scrollViewControl));
        }

        [Fact]
        public void SchemesBackReturnsToTheMapAndTheMapsAndMySchemesBackReturnToLogin()
        {
            // The house and scheme views are stacked on top of login through GoTo(null, false), so
            // each Back is expected to step one view down.
            UIView_Login login = UIViewManager.Instance.GoTo<UIView_Login>();
            UIView_House house = UIViewManager.Instance.GoTo<UIView_House>(null, false);
            UserInfo.Inst.selectedHouse = "1-101";
            UIView_Scheme schemes = UIViewManager.Instance.GoTo<UIView_Scheme>(null, false);

            Click(schemes.btnGoBack);
            Engine.Frames(1);
            Assert.True(house.Visible);
            Click(house.btnGoBack);
            Engine.Frames(1);
            Assert.True(login.Visible);
            // A Unity object that has been destroyed compares as false, so this checks that Back
            // from the map destroys the house view rather than hiding it.
            Assert.False(house);

            UIView_UserScheme mine = UIViewManager.Instance.GoTo<UIView_UserScheme>(null, false);
            Click(mine.btnGoBack);
            Engine.Frames(1);
            Assert.True(login.Visible);
            Assert.False(mine);
        }

        [Fact]
        public void DownloadRunsOnceToTheDownloadedMarkAndCachesTheSceneAndItsFiles()
        {
            UIView_Scheme schemes = OpenSchemes("1-101");
            SchemePreview nordic = Cards(schemes.scrollViewControl).Single(p => p.unityScheme.SceneId == "1001");
            // The second click, one frame after the first, must not start a second download. The
            // single Unityruntimeparam line in the log shows the parameters were fetched once.
            string log = Logged(() =>
            {
                Click(Part(nordic, "btnDownLoad"));
                Engine.Frames(1);
                Click(Part(nordic, "btnDownLoad"));
                Assert.True(Engine.RunUntil(() => Part(nordic, "goDownloadedSpt").gameObject.activeSelf));
            });

            Assert.Single(log.Split('\n'), line => line.StartsWith("[Log]") && line.Contains("Unityruntimeparam"));
            Assert.Equal("100%", nordic.DownloadPercentage.text);
            Assert.False(nordic.UIDownloading.activeSelf);
            Assert.False(Part(nordic, "btnDownLoad").gameObject.activeSelf);
            // Besides the scene file and preference.json, the files of the sample arrangement,
            // apartment, lightmap and furniture must all be in the cache.
            Assert.True(File.Exists(SceneFile("1001.scene")));
            Assert.True(File.Exists(SceneFile("preference.json")));
            Assert.All(new[] { "arrange/sample/info.json", "arrange/sample/autoResult.arrange", "apartment/sample/roughcast.second", "arrange/sample/android/Bedroom.lightmap",
                "furniture/Aurel/Sofa/Sofa_Oslo.first", "furniture/Aurel/Sofa/Sofa_Oslo.json", "furniture/Mirell/texture/Bed_Bergen.png" },
                path => Assert.True(File.Exists(CachedFile(path)), path));
        }

        [Fact]
        public void CacheButtonListsTheDownloadedSchemesWithTheirNamesAndImages()
        {
            Download("1001");
            UIView_UserScheme mine = OpenDownloaded();

            Assert.True(Engine.RunUntil(() => Cards(mine.scrollViewControl).Count == 1 && Cards(mine.scrollViewControl)[0].texturePreview.mainTexture != null));
            SchemePreview card = Cards(mine.scrollViewControl)[0];
            Assert.Equal("Nordic living room", card.lblSceneName_Designer.text);
            Assert.Equal("Lena Berg", card.lblDesigner.text);
            Assert.Equal(600, card.texturePreview.mainTexture.width);
            Assert.True(Part(card, "btnClear").gameObject.activeSelf);
        }

        [Fact]
        public void HoldingClearForFiveSecondsDeletesTheDownloadAndCancellingKeepsIt()
        {
            Download("1001");
            UIView_UserScheme mine = OpenDownloaded();
            SchemePreview card = Cards(mine.scrollViewControl).Single();

            // The frame counts assume 30 frames a second, as in 6 * 30 below. Cancelling after 120
            // frames and waiting 60 more leaves the file in place. A fresh countdown keeps the
            // file at 140 frames and has deleted it by 150, just after five seconds.
            Click(Part(card, "btnClear"));
            Engine.Frames(120);
            Click(Part(card, "btnCancelClear"));
            Engine.Frames(60);
            Assert.True(File.Exists(SceneFile("1001.scene")));
            Assert.Single(Cards(mine.scrollViewControl));

            Click(Part(card, "btnClear"));
            Engine.Frames(140);
            Assert.True(File.Exists(SceneFile("1001.scene")));
            Engine.Frames(10);
            Assert.False(File.Exists(SceneFile("1001.scene")));
            Assert.Empty(Cards(mine.scrollViewControl));
        }

        [Fact]
        public void AClearCountingDownOnACardScrolledOnToAnotherDownloadEndsAndDeletesNothing()
        {
            // Copies 1001's scene file as 1002 to 1009 with the IDs replaced. The result is nine
            // downloads, enough for the list to scroll and reuse card objects.
            Download("1001");
            string json = File.ReadAllText(SceneFile("1001.scene"));
            for (int id = 1002; id <= 1009; id++)
            {
                File.WriteAllText(SceneFile(id + ".scene"), json.Replace("1001", id.ToString()));
            }
            UIView_UserScheme mine = OpenDownloaded();
            ScrollViewControl list = mine.scrollViewControl;
            // The card at list index 0 is picked with GetItemIdx because hierarchy order need not
            // match list order.
            SchemePreview first = Cards(list).Single(p => list.GetItemIdx(p.transform) == 0);
            string cleared = first.unityScheme.SceneId;

            // After the clear starts, scrolling to the end makes that same card object show
            // another scheme.
            Click(Part(first, "btnClear"));
            foreach (float value in new[] { 0.5f, 1f })
            {
                list.scrollBar.value = value;
                Engine.Frames(1);
            }
            Assert.NotEqual(cleared, first.unityScheme.SceneId);
            // Six seconds is longer than the countdown. All nine scene files must remain, and the
            // reused card shows no cancel button.
            Engine.Frames(6 * 30);
            Assert.Equal(9, Directory.GetFiles(Path.GetDirectoryName(SceneFile("1001.scene")), "*.scene").Length);
            Assert.False(Part(first, "btnCancelClear").gameObject.activeSelf);
        }

        [Fact]
        public void ClearingADownloadAgainAfterItsListWasLeftMidCountdownTakesFiveSecondsAgain()
        {
            UserInfo.Inst.credentialToken = Ben;
            Download("1001");
            UIView_UserScheme mine = OpenDownloaded();
            // The countdown is left after 30 frames by switching to the own list, which is empty
            // for this account.
            Click(Part(Cards(mine.scrollViewControl).Single(), "btnClear"));
            Engine.Frames(30);
            Click(mine.btnShowCache);
            Assert.True(Engine.RunUntil(() => Cards(mine.scrollViewControl).Count == 0));

            // Clearing again must take the full 150 frames, so the countdown restarts rather than
            // resuming from 30.
            Click(mine.btnShowCache);
            Click(Part(Cards(mine.scrollViewControl).Single(), "btnClear"));
            Engine.Frames(140);
            Assert.True(File.Exists(SceneFile("1001.scene")));
            Engine.Frames(10);
            Assert.False(File.Exists(SceneFile("1001.scene")));
        }

        [Fact]
        public void MySchemesArrivingAfterTheCacheButtonLeaveTheDownloadsListedAndShowWhenSwitchedBack()
        {
            UserInfo.Inst.credentialToken = Anna;
            Download("1001");
            UIView_UserScheme mine = UIViewManager.Instance.GoTo<UIView_UserScheme>();
            Click(mine.btnShowCache);
            // The condition never holds, so RunUntil simply runs frames for the given time. The
            // own-schemes response (GetUserSchemeData) arrives during that wait, after the switch
            // to the downloads.
            Assert.Contains("GetUserSchemeData", Logged(() => Engine.RunUntil(() => false, 1f)));

            // The late response must not replace the downloads on show. Switching back then shows
            // the account's two own schemes.
            Assert.Equal(new[] { "Nordic living room" }, Cards(mine.scrollViewControl).Select(p => p.lblSceneName_Designer.text));
            Click(mine.btnShowCache);
            Assert.True(Engine.RunUntil(() => Cards(mine.scrollViewControl).Count == 2));
        }

        [Fact]
        public void DeletingADownloadKeepsTheCachedFilesThatAnotherDownloadUses()
        {
            Download("1001", "1002");
            // The paths are taken while both downloads exist, because CachedFile returns null once
            // a file is no longer cached.
            string autoResult = CachedFile("arrange/sample/autoResult.arrange"), roughcast = CachedFile("arrange/sample/roughcast.arrange");
            string sofa = CachedFile("furniture/Aurel/Sofa/Sofa_Oslo.second"), sofaJson = CachedFile("furniture/Aurel/Sofa/Sofa_Oslo.json");

            // Deleting 1001 removes only the files it alone uses. The roughcast arrangement and
            // the sofa files are kept because 1002 still uses them, and they go only when 1002 is
            // deleted.
            SceneManager.DeleteCacheScene("1001");
            Assert.False(File.Exists(autoResult));
            Assert.True(File.Exists(roughcast));
            Assert.True(File.Exists(sofa));
            Assert.True(File.Exists(sofaJson));

            SceneManager.DeleteCacheScene("1002");
            Assert.False(File.Exists(roughcast));
            Assert.False(File.Exists(sofa));
            Assert.False(File.Exists(sofaJson));
        }

        [Fact]
        public void EnteringADownloadedSchemeStartsItsSceneFromTheCachedParametersAndBackReturnsToItsList()
        {
            // Downloads 1002 before 1001; the test then enters 1001.
            UIView_Scheme schemes = Download("1002", "1001");
            SchemePreview nordic = Cards(schemes.scrollViewControl).Single(p => p.unityScheme.SceneId == "1001");

            UIView_Main main = Enter(nordic);
            // The entered scene takes its ID and preview URL from the cached parameters.
            Assert.Equal("1001", scene.Experience.currentScene.ID);
            Assert.Equal(scene.Server.BaseUrl + "scheme/1001_600x600.png", scene.Experience.currentScene.PreviewUrl);
            Click(main.btnGoBackPageScheme);
            Assert.True(Engine.RunUntil(() => schemes.Visible));

            UIView_UserScheme mine = OpenDownloaded();
            Assert.True(Engine.RunUntil(() => Cards(mine.scrollViewControl).Count == 2));
            // Enters a scheme from the downloads list. Back must return to that list with the
            // cache button still checked.
            Click(Enter(Cards(mine.scrollViewControl)[0]).btnGoBackPageScheme);
            Assert.True(Engine.RunUntil(() => mine.Visible && mine.btnCacheChecked.activeSelf));
        }

        [Fact]
        public void MapCsvLocksABuildingsHouseSectionAndNoneForABuildingWithoutOne()
        {
            // Fetches map.csv straight from the server and parses it with MapBasicInfo.Init,
            // without going through a view.
            string csv = new HttpClient().GetStringAsync(scene.Server.BaseUrl + "map/map.csv").Result;
            UIView_House.MapBasicInfo map = new UIView_House.MapBasicInfo();
            map.Init(csv);

            Assert.Equal(3, map.ItemNumInMainMap);
            Assert.Equal("3", map.GetItemBuildingIndexName(2));
            Assert.Equal(new Vector3(100, -120), map.GetCoordInMainMap(0)[0]);
            // LockDetailMap returns true for building 2, which has two houses, and false for
            // building 4, which the file does not list.
            Assert.True(map.LockDetailMap("2"));
            Assert.Equal(2, map.ItemNumInLockDetailMap);
            Assert.Equal("2-102", map.GetHouseIDInLockDetailMap(1));
            Assert.Equal(new Vector3(560, -180), map.GetCoordInLockDetailMap(1)[1]);
            Assert.False(map.LockDetailMap("4"));

            UIView_House.MapBasicInfo unsplit = new UIView_House.MapBasicInfo();
            // With every run of asterisks removed, Init reads no main-map items, so it only finds
            // buildings when those runs are present.
            unsplit.Init(csv.Replace("************", string.Empty));
            Assert.Equal(0, unsplit.ItemNumInMainMap);
        }
    }
}
