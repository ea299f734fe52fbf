/*
 * Drives the shopping-cart view and the test-checkout view end to end against a ServerFixture
 * built for each test instance, so every test starts from the carts the fixture serves. Each test
 * first sets the credential token by navigating the home page's web view to an UpdateCredential
 * scheme link, then opens a view, waits for it to load and reads its labels, row components and
 * any web page it opens. Counts and prices change only some frames after a click or typed value,
 * so totals are polled rather than read at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brateza.UI.Core;
using Brateza.UI.Model;
using UnityEngine;
using Xunit;

namespace Tests
{
    using static Checks;
    using Assert = Xunit.Assert;

    /// <summary>
    /// The cart screen and the test checkout against a server of their own (each test changes
    /// carts), with the key set by the web page's credential link.
    /// </summary>
    [Collection("Scene")]
    public class CartTests : IDisposable
    {
        /// <summary>
        /// The four keys are opaque tokens. The tests below show that Anna's cart holds five lines
        /// (quantities 1, 2, 4, 1, 1, ￥11591 in all), Ben's is empty, Chen's shows six rows and
        /// Dana's shows two.
        /// </summary>
        const string Anna = "a7f3c9e1d2b84f60";
        const string Ben = "b04e6a1f9c3d7e25";
        const string Chen = "c5d81b27e9f04a36";
        const string Dana = "d19e4c7a2b6f8035";

        /// <summary>
        /// Built as a field, and xUnit creates a new instance per test, so each test gets a fresh
        /// server with unchanged cart data. Dispose shuts it down.
        /// </summary>
        readonly ServerFixture server = new ServerFixture();
        /// <summary>
        /// Read during field initialisation, before the constructor overwrites the static default,
        /// so Dispose can put the old value back.
        /// </summary>
        readonly string previousServer = SimpleWebManager.SERVER_DEFAULT;

        public CartTests()
        {
            // SERVER_DEFAULT is static, so it would leak into later tests unless Dispose restores
            // it. The Scene collection keeps these tests from running in parallel with each other.
            SimpleWebManager.SERVER_DEFAULT = server.BaseUrl;
        }

        public void Dispose()
        {
            // Closes every view still shown so the next test starts with no screen open. Unity's
            // bool check on view skips objects that are already destroyed.
            foreach (UIView view in UnityEngine.Object.FindObjectsOfType<UIView>())
            {
                if (view && view.Visible)
                {
                    view.Close();
                }
            }
            // One frame lets the closes run before the static default is restored and the server
            // disposed.
            Engine.Frames(1);
            SimpleWebManager.SERVER_DEFAULT = previousServer;
            server.Dispose();
        }

        T Open<T>(string key) where T : UIView
        {
            // The credential link arrives through the home page's web view. One frame later the
            // token must equal the key, otherwise the test stops before opening the view.
            server.OpenHomePage().GetComponentInChildren<UniWebView>().Navigate(server.SchemeLink("UpdateCredential?KEY=" + key));
            Engine.Frames(1);
            Assert.Equal(key, UserInfo.Inst.credentialToken);
            return UIViewManager.Instance.GoTo<T>();
        }

        UIView_ShoppingCart OpenCart(string key, int rows)
        {
            UIView_ShoppingCart cart = Open<UIView_ShoppingCart>(key);
            // goInfos turning active marks the cart as loaded. RunUntil's result is asserted, so a
            // cart that never loads fails the test.
            Assert.True(Engine.RunUntil(() => cart.goInfos.activeSelf));
            Assert.Equal(rows, Rows(cart).Length);
            return cart;
        }

        static ShoppingCartPreview[] Rows(UIView_ShoppingCart cart)
        {
            // Passing false leaves inactive rows out, and sorting by local x gives left-to-right
            // order, so index 0 is the first cell of the horizontal list.
            return cart.scrollViewControl.itemParent.GetComponentsInChildren<ShoppingCartPreview>(false)
                .OrderBy(p => p.transform.localPosition.x).ToArray();
        }

        static UniWebView OrderPage()
        {
            // Polls for a web view whose page has loaded and whose URL is the confirmed-order
            // page. The assignment inside the lambda hands the found view out.
            UniWebView web = null;
            Assert.True(Engine.RunUntil(() =>
            {
                UIView_UniWebView view = UnityEngine.Object.FindObjectOfType<UIView_UniWebView>();
                web = view ? view.GetComponentInChildren<UniWebView>() : null;
                return web != null && web.pageHtml != null && web.currentUrl.Contains("UnityConfirmedOrder");
            }));
            return web;
        }

        static void Totals(UIView_ShoppingCart cart, string count, string price)
        {
            // Waits for the count, with the current text as the failure message. The price is
            // checked only after the count has caught up.
            Assert.True(Engine.RunUntil(() => cart.goInfos.activeSelf && cart.lblTotalNum.text == count), cart.lblTotalNum.text);
            Assert.Equal(price, cart.lblTotalPrice.text);
        }

        [Fact]
        public void CartListsTheItemsOfTheKeyWithTotalsAndThumbnails()
        {
            // The preview base is a shared singleton setting, so it is saved here and restored in
            // finally even when an assert throws. Pointing it at the fixture makes the fixture
            // serve the thumbnails.
            string previewBase = RunTimePreference.Instance.FurniturePreviewBase;
            RunTimePreference.Instance.FurniturePreviewBase = server.BaseUrl + "preview/";
            try
            {
                UIView_ShoppingCart cart = OpenCart(Anna, 5);
                ShoppingCartPreview sofa = Rows(cart)[0];
                Assert.Equal("品牌: 奥瑞尔", sofa.lblBrand.text);
                Assert.Equal("Nordic", sofa.lblStyleName.text);
                Assert.Equal("尺寸: 210.00*90.00*85.00", sofa.lblSize.text);
                // The sofa costs ￥2999 at a quantity of 1, the unit price the later totals build
                // on.
                Assert.Equal("￥2999", sofa.lblPrice.text);
                Assert.Equal("1", sofa.inputNum.value);
                Assert.Equal("品牌: Aurel", Rows(cart)[1].lblBrand.text);
                // Quantities 1+2+4+1+1 give the count of 9 shown in the totals below.
                Assert.Equal(new[] { "1", "2", "4", "1", "1" }, Rows(cart).Select(p => p.inputNum.value));
                Totals(cart, "9", "￥11591");
                // Thumbnails arrive later than the labels, so this waits until every row has its
                // content shown and a texture set.
                Assert.True(Engine.RunUntil(() => Rows(cart).All(p => p.goContent.activeSelf && p.uiTextureFur.mainTexture != null)));

                // An empty cart still loads, with zero count and price.
                cart = OpenCart(Ben, 0);
                Totals(cart, "0", "￥0");

                cart = OpenCart(Dana, 2);
                // Dana's first size label is shown as given, while the second is formatted with
                // two decimals like the sofa's.
                Assert.Equal(new[] { "200*140cm", "尺寸: 45.00*52.00*80.00" }, Rows(cart).Select(p => p.lblSize.text));
                Totals(cart, "2", "￥1198");
            }
            finally
            {
                RunTimePreference.Instance.FurniturePreviewBase = previewBase;
            }
        }

        [Fact]
        public void PlusMinusAndTypedNumberUpdateItemAndTotalsFromServerNeverBelowOne()
        {
            UIView_ShoppingCart cart = OpenCart(Anna, 5);
            ShoppingCartPreview table = Rows(cart)[1];
            // Row 1 holds 2 at ￥799 each. One more makes it 3 and ￥2397, the count 9+1=10 and the
            // total 11591+799=12390.
            Click(table.btnIncrease);
            Totals(cart, "10", "￥12390");
            Assert.Equal("3", table.inputNum.value);
            Assert.Equal("￥2397", table.lblPrice.text);

            ShoppingCartPreview sofa = Rows(cart)[0];
            // Typing 0 is refused: the totals stay at 10 and ￥12390, and the field goes back to 1.
            sofa.inputNum.value = "0";
            Totals(cart, "10", "￥12390");
            Assert.Equal("1", sofa.inputNum.value);
            // Typing 3 adds two sofas, giving 12 items and 12390+2×2999=18388.
            sofa.inputNum.value = "3";
            Totals(cart, "12", "￥18388");
            // Row 3 holds a single item, so minus leaves it at 1. No total changes, so fixed
            // frames are waited instead of polling.
            Click(Rows(cart)[3].btnDecrease);
            Engine.Frames(5);
            Assert.Equal("1", Rows(cart)[3].inputNum.value);

            // Reopening reloads from the server, which shows the new quantities were stored there
            // and not only on screen.
            cart = OpenCart(Anna, 5);
            Assert.Equal(new[] { "3", "3", "4", "1", "1" }, Rows(cart).Select(p => p.inputNum.value));
            Totals(cart, "12", "￥18388");
        }

        [Fact]
        public void DeselectedItemsLeaveTheTotalsAndSelectAllBringsThemBack()
        {
            UIView_ShoppingCart cart = OpenCart(Anna, 5);
            // Rows start selected, so the select button deselects. Dropping the sofa (1, ￥2999)
            // and row 2 (4, ￥1596) leaves 9-5=4 items and 11591-4595=6996.
            Click(Rows(cart)[0].btnSelect);
            Click(Rows(cart)[2].btnSelect);
            Totals(cart, "4", "￥6996");
            // A deselected row shows its unselect mask.
            Assert.True(Rows(cart)[0].goUnselectMask.activeSelf);

            Click(Rows(cart)[0].btnSelect);
            // Selecting the sofa again adds back 1 and ￥2999, giving 5 and ￥9995.
            Totals(cart, "5", "￥9995");

            // With the toggle set on before the click, the select-all button selects every row
            // again and restores 9 and ￥11591.
            cart.tglSelectAllCart.value = true;
            Click(cart.btnSelectAllCart);
            Totals(cart, "9", "￥11591");
            Assert.DoesNotContain(Rows(cart), p => p.goUnselectMask.activeSelf);
        }

        [Fact]
        public void DeleteRemovesItemOrSelectedItemsOnServerAndFromListAndNothingWhenNoneSelected()
        {
            UIView_ShoppingCart cart = OpenCart(Anna, 5);
            // Row 4 is one item at ￥4199, so 9-1=8 and 11591-4199=7392.
            Click(Rows(cart)[4].btnDelete);
            Totals(cart, "8", "￥7392");
            Assert.Equal(4, Rows(cart).Length);

            // Only the sofa is deselected, so the view's delete removes the other three rows. One
            // unselected row remains, with zero totals.
            Click(Rows(cart)[0].btnSelect);
            Click(cart.btnDelete);
            Totals(cart, "0", "￥0");
            Assert.Single(Rows(cart));

            // With nothing selected, delete changes nothing. There is no total to wait for, so
            // fixed frames are used.
            Click(cart.btnDelete);
            Engine.Frames(5);
            Assert.Single(Rows(cart));

            // The reopened cart holds only the sofa, so the deletes reached the server.
            cart = OpenCart(Anna, 1);
            Assert.Equal("￥2999", Rows(cart)[0].lblPrice.text);
        }

        [Fact]
        public void RowsAfterADeletedRowMoveUpAndKeepTheirOwnItems()
        {
            UIView_ShoppingCart cart = OpenCart(Anna, 5);
            // Row 1 (2 items, ￥1598) goes, so 9-2=7 and 11591-1598=9993.
            Click(Rows(cart)[1].btnDelete);
            Totals(cart, "7", "￥9993");
            // Sixty frames let the list settle before prices and positions are read.
            Engine.Frames(60);
            ShoppingCartPreview[] rows = Rows(cart);
            Assert.Equal(new[] { "￥2999", "￥1596", "￥1199", "￥4199" }, rows.Select(p => p.lblPrice.text));
            // Dividing x by the cell width gives 0, 1, 2, 3, so the remaining rows close the gap
            // without a hole.
            Assert.Equal(new[] { 0f, 1f, 2f, 3f }, rows.Select(p => p.transform.localPosition.x / cart.scrollViewControl.grid.cellWidth));

            // rows[1] is now the former row 2 (4 at ￥399). Plus makes it 5 at ￥1995 and adds ￥399
            // to 9993, so the moved row kept its own item.
            Click(rows[1].btnIncrease);
            Totals(cart, "8", "￥10392");
            Assert.Equal("￥1995", rows[1].lblPrice.text);
        }

        [Fact]
        public void DeleteAlsoRemovesSelectedLinesThatWereNeverOnScreen()
        {
            UIView_ShoppingCart cart = OpenCart(Chen, 6);
            // Deselecting rows 0, 2, 3, 4 and 5 leaves only row 1 of the shown rows selected.
            foreach (int row in new[] { 0, 2, 3, 4, 5 })
            {
                Click(Rows(cart)[row].btnSelect);
            }
            Click(cart.btnDelete);
            Totals(cart, "0", "￥0");
            Engine.Frames(60);
            // Five rows remain, all deselected, so the totals are zero. Reopening with five rows
            // shows the server removed the same lines.
            Assert.Equal(new[] { "￥2999", "￥4199", "￥798", "￥1199", "￥2999" }, Rows(cart).Select(p => p.lblPrice.text));
            OpenCart(Chen, 5);
        }

        [Fact]
        public void PayOpensConfirmedOrderOfSelectedItemsAndNothingWhenNoneSelected()
        {
            UIView_ShoppingCart cart = OpenCart(Anna, 5);
            // Deselects every row so that pay has nothing to order.
            foreach (ShoppingCartPreview row in Rows(cart))
            {
                Click(row.btnSelect);
            }
            // With no selection, pay must keep the cart shown and open no order page. Ten frames
            // give it the chance to do either.
            Click(cart.btnPay);
            Engine.Frames(10);
            Assert.True(cart.Visible);
            Assert.Null(UnityEngine.Object.FindObjectOfType<UIView_UniWebView>());

            // Selecting the sofa (￥2999) and row 4 (￥4199) again should give an order of 2 items
            // and ￥7198.
            Click(Rows(cart)[0].btnSelect);
            Click(Rows(cart)[4].btnSelect);
            Click(cart.btnPay);
            UniWebView web = OrderPage();
            // The order URL carries the key followed by a verify code, and only the part up to the
            // code is checked.
            Assert.Contains("Unity/Unity/UnityConfirmedOrder?key=" + Anna + "&verifycode=", web.currentUrl);
            Assert.Contains("Oslo three-seat sofa", web.pageHtml);
            Assert.Contains("Bergen double bed", web.pageHtml);
            // A deselected line's name must not appear on the order page.
            Assert.DoesNotContain("Fjord", web.pageHtml);
            Assert.Contains("Total: 2 items, ￥7198", web.pageHtml);
        }

        [Fact]
        public void TestCheckoutOpensOrderOfFixedCartIdsOnlyForTheKeyWhoseCartHoldsThem()
        {
            // Ben's cart is empty, so the test button comes back, the view stays shown and no
            // order page opens.
            UIView_Test test = Open<UIView_Test>(Ben);
            Click(test.btnTest);
            Assert.True(Engine.RunUntil(() => test.btnTest.gameObject.activeSelf));
            Engine.Frames(5);
            Assert.True(test.Visible);
            Assert.Null(UnityEngine.Object.FindObjectOfType<UIView_UniWebView>());

            // For Anna the fixed lines are her first four: 1+2+4+1=8 items and
            // 2999+1598+1596+1199=7392.
            test = Open<UIView_Test>(Anna);
            Click(test.btnTest);
            Assert.Contains("Total: 8 items, ￥7392", OrderPage().pageHtml);
        }
    }
}
