/*
 * Drives the account screens of the shared scene frame by frame: each test opens a view through
 * UIViewManager, fills inputs or clicks, steps Engine until a label, view or PlayerPrefs value
 * changes, and checks the result against the fixture's server and the ShopData read from the data
 * folder. The static helpers build on each other: OpenLogin navigates, LogIn fills and clicks
 * without waiting, Shown waits for the next view, and SendCode reads the register code back out of
 * the server's console output. Because the collection shares one scene, Dispose closes views and
 * restores the server address after every test, and registering tests use fresh addresses.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Brateza.UI.Core;
using Brateza.UI.Model;
using ShopServer;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Tests
{
    using static Checks;
    using Assert = Xunit.Assert;
    using Object = UnityEngine.Object;

    /// <summary>
    /// The account screens, from UIView_Login as the player's `open` shows it, against the server
    /// stand-in of the scene fixture.
    /// </summary>
    [Collection("Scene")]
    public class AccountTests : IDisposable
    {
        /// <summary>
        /// Existing account that the login tests use with the password anna2026; ShopData must hold
        /// it, since its expected token is read from there.
        /// </summary>
        const string Anna = "anna@shop.example";
        readonly SceneFixture scene;
        /// <summary>
        /// Server data files beside the test binaries, used for expected values such as Anna's
        /// token and the tutorial page count.
        /// </summary>
        readonly ShopData shop = ShopData.Load(Path.Combine(AppContext.BaseDirectory, "data"));

        public AccountTests(SceneFixture scene)
        {
            this.scene = scene;
        }

        /// <summary>
        /// Runs after every test: closes the open views and points both
        /// SimpleWebManager.SERVER_DEFAULT and the saved Test_ServerDefault back at the fixture
        /// server, so a test that picked another server in the settings or aimed at a dead port
        /// leaves nothing behind for the next one.
        /// </summary>
        public void Dispose()
        {
            SceneFixture.CloseViews(1);
            SimpleWebManager.SERVER_DEFAULT = scene.Server.BaseUrl;
            PlayerPrefs.SetString(AppConstant.Test_ServerDefault, scene.Server.BaseUrl);
        }

        static UIView_Login OpenLogin()
        {
            return UIViewManager.Instance.GoTo<UIView_Login>();
        }

        /// <summary>
        /// Steps the engine until a view of type T exists and is visible, then returns it; the
        /// assignment inside the condition keeps the found instance, and the test fails if RunUntil
        /// gives up.
        /// </summary>
        static T Shown<T>() where T : UIView
        {
            T view = null;
            Assert.True(Engine.RunUntil(() => (view = Object.FindObjectOfType<T>()) != null && view.Visible));
            return view;
        }

        /// <summary>
        /// Only fills the fields and clicks; callers wait for the outcome themselves with Shown or
        /// RunUntil.
        /// </summary>
        static void LogIn(UIView_Login login, string account, string password)
        {
            login.accountInput.value = account;
            login.passwdInput.value = password;
            Click(login.btnLogin);
        }

        /// <summary>
        /// Asks for a register code and reads it, with the way it was sent, from the server's log.
        /// </summary>
        static Match SendCode(UIView_Register register, string address)
        {
            register.accountInput.value = address;
            // The click runs inside Logged so the server's standard output during the request is
            // captured; waiting for the tip text with 60 in it makes sure the request has finished
            // before the log is searched.
            string log = Logged(() =>
            {
                Click(register.btnSendVerification);
                Assert.True(Engine.RunUntil(() => register.lblVerificationTip.text == "重新发送（60）"));
            }, standardOutput: true);
            return Regex.Match(log, "register code for " + Regex.Escape(address) + @" \((\w+)\): (\d+)");
        }

        static UIView_Register OpenRegister()
        {
            Click(OpenLogin().btnGoToRegister);
            return Shown<UIView_Register>();
        }

        /// <summary>
        /// Eight hex digits of a new Guid, so each registering test uses an account the shared
        /// server has not seen yet.
        /// </summary>
        static string NewAddress()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 8) + "@shop.example";
        }

        [Fact]
        public void RightPasswordKeepsTokenOpensHouseAndItsBackReturnsToLoginWithoutPassword()
        {
            // After login the client holds the server's token for Anna and saves the password in
            // PlayerPrefs; going back from the house shows the same login view with the account
            // kept and the password field emptied.
            UIView_Login login = OpenLogin();
            LogIn(login, Anna, "anna2026");

            UIView_House house = Shown<UIView_House>();
            Assert.Equal(shop.FindAccount(Anna).Token, UserInfo.Inst.credentialToken);
            Assert.Equal("anna2026", PlayerPrefs.GetString("PlayerPrefs_LoginPwd"));

            Click(house.btnGoBack);
            Engine.Frames(1);
            Assert.True(login.Visible);
            Assert.Equal(Anna, login.accountInput.value);
            Assert.Equal(string.Empty, login.passwdInput.value);
        }

        [Fact]
        public void ServerMessagesGoUnderTheFieldThatTheirKeyNames()
        {
            // A wrong password marks only the password field, and an unknown account only the
            // account field.
            UIView_Login login = OpenLogin();
            LogIn(login, Anna, "wrong");
            Assert.True(Engine.RunUntil(() => login.lblErrorPwd.text.Length > 0));
            Assert.True(login.errorTipPwd.activeSelf);
            Assert.Equal(string.Empty, login.lblErrorAccount.text);

            LogIn(login, "nobody@shop.example", "anna2026");
            Assert.True(Engine.RunUntil(() => login.lblErrorAccount.text.Length > 0));
            Assert.True(login.errorTipAccount.activeSelf);

            UIView_Register register = OpenRegister();
            // With a valid code but an empty password the error lands on the password tip; next,
            // an already registered account lands on the account tip while the verification tip
            // stays empty.
            register.passwdInput.value = string.Empty;
            register.verificationInput.value = SendCode(register, NewAddress()).Groups[2].Value;
            Click(register.btnRegister);
            Assert.True(Engine.RunUntil(() => register.lblErrorTipPwd.text.Length > 0));
            Assert.Equal(string.Empty, register.lblErrorTipAccount.text);

            register.accountInput.value = Anna;
            register.passwdInput.value = "pw";
            Click(register.btnRegister);
            Assert.True(Engine.RunUntil(() => register.lblErrorTipAccount.text.Length > 0));
            Assert.Equal(string.Empty, register.lblErrorTipVerification.text);
        }

        [Fact]
        public void WithServerStoppedTipSaysSoAndItsBackReturnsToLogin()
        {
            // The test expects nothing to listen on a port from ServerFixture.FreePort, so login
            // cannot connect; Dispose puts the address back.
            SimpleWebManager.SERVER_DEFAULT = string.Format("http://127.0.0.1:{0}/", ServerFixture.FreePort());
            UIView_Login login = OpenLogin();
            LogIn(login, Anna, "anna2026");

            // The connection failure opens the tip view, whose back button returns to the same
            // login view.
            UIView_Tip tip = Shown<UIView_Tip>();
            Assert.Equal("连接服务器失败", tip.lblTip.text);
            Click(tip.btnGoBack);
            Engine.Frames(1);
            Assert.True(login.Visible);
        }

        [Fact]
        public void SavedLoginFillsLoginAndRevealingClearsTheRestoredPassword()
        {
            // A saved account and password fill the login on open with the password hidden;
            // switching PwdHideState off empties the restored password instead of showing it.
            PlayerPrefs.SetString("PlayerPrefs_LoginAccount", Anna);
            PlayerPrefs.SetString("PlayerPrefs_LoginPwd", "anna2026");

            UIView_Login login = OpenLogin();
            Assert.Equal(Anna, login.accountInput.value);
            Assert.Equal("anna2026", login.passwdInput.value);
            Assert.True(login.PwdHideState);

            login.PwdHideState = false;
            Assert.Equal(string.Empty, login.passwdInput.value);
        }

        [Fact]
        public void CodeNeedsAnAccountGoesByEmailOrPhoneAndButtonReturnsAfterOneMinute()
        {
            UIView_Register register = OpenRegister();
            // With no account the send button only shows an error and stays active.
            register.accountInput.value = string.Empty;
            Click(register.btnSendVerification);
            Assert.Equal("请填号码", register.lblErrorTipAccount.text);
            Assert.True(register.btnSendVerification.gameObject.activeSelf);

            // An address that is nothing but @shop.example is expected to go out by phone. Waiting
            // ceil(60 / FrameTime) + 1 frames lets the sixty-second countdown run out; with a
            // frame time of 0.5 s that would be 121 frames.
            Assert.Equal("phone", SendCode(register, "@shop.example").Groups[1].Value);
            Engine.Frames(Mathf.CeilToInt(60f / Engine.FrameTime) + 1);
            Assert.True(register.btnSendVerification.gameObject.activeSelf);

            // A real address goes by email and hides the button; it is still hidden after 59
            // seconds of frames and comes back, with the countdown tip hidden, after one more
            // second.
            Assert.Equal("email", SendCode(register, NewAddress()).Groups[1].Value);
            Assert.False(register.btnSendVerification.gameObject.activeSelf);
            Engine.Frames(Mathf.CeilToInt(59f / Engine.FrameTime));
            Assert.False(register.btnSendVerification.gameObject.activeSelf);
            Engine.Frames(Mathf.CeilToInt(1f / Engine.FrameTime));
            Assert.True(register.btnSendVerification.gameObject.activeSelf);
            Assert.False(register.lblVerificationTip.gameObject.activeSelf);
        }

        [Fact]
        public void RegisterNeedsTheSentCodeThenTheAccountLogsIn()
        {
            UIView_Register register = OpenRegister();
            string address = NewAddress();
            string code = SendCode(register, address).Groups[2].Value;
            register.passwdInput.value = "pw2026";
            // Picks a wrong code that can never equal the sent one: 222222 when the server sent
            // 111111, else 111111.
            register.verificationInput.value = code == "111111" ? "222222" : "111111";
            Click(register.btnRegister);
            Assert.True(Engine.RunUntil(() => register.lblErrorTipVerification.text.Length > 0));

            register.verificationInput.value = code;
            Click(register.btnRegister);
            // Once the right code registers the account, the new address and password log in and
            // reach the house.
            Assert.True(Engine.RunUntil(() => register.lblRegister.text == "注册成功"));

            Click(register.btnGoToLogin);
            Engine.Frames(1);
            UIView_Login login = Shown<UIView_Login>();
            LogIn(login, address, "pw2026");
            Shown<UIView_House>();
        }

        /// <summary>
        /// Renders the text as a 120 by 120 QR code with ZXing and writes it as a PNG; the test
        /// overwrites the same file to change what the scanner sees.
        /// </summary>
        static void WriteQrCode(string path, string text)
        {
            BarcodeWriterPixelData writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 120, Height = 120 } };
            ZXing.Rendering.PixelData qr = writer.Write(text);
            using (FileStream file = File.Create(path))
            {
                new ImageWriter().WritePng(qr.Pixels, qr.Width, qr.Height, ColorComponents.RedGreenBlueAlpha, file);
            }
        }

        [Fact]
        public void ScannerShowsCodesUntilASceneCodeAndWithoutCameraSaysSo()
        {
            // A unique temp file name, so repeated runs never share an image.
            string image = Path.Combine(Path.GetTempPath(), "tc-camera-" + Guid.NewGuid().ToString("N") + ".png");
            WriteQrCode(image, "hello");
            // The test relies on the webcam in this scene reading the image file that
            // UNITY_WEBCAM_IMAGE names.
            Environment.SetEnvironmentVariable("UNITY_WEBCAM_IMAGE", image);
            try
            {
                UIView_Login login = OpenLogin();
                Click(login.btnGoToQRScanner);
                UIView_QRScanner scanner = Shown<UIView_QRScanner>();
                UILabel result = scanner.GetComponentInChildren<UILabel>();
                Assert.True(Engine.RunUntil(() => result.text == "hello"));
                // Opening the tip without destroying the scanner and then going back must leave
                // the scanner visible and still scanning.
                UIView_Tip tip = UIViewManager.Instance.GoTo<UIView_Tip>("tip", destroyOldView: false);
                Engine.Frames(1);
                Click(tip.btnGoBack);
                Engine.Frames(1);
                Assert.True(scanner.Visible);

                // A code starting with Scene: is shown and then scanning stops, so a code written
                // afterwards is still not shown 30 frames later.
                WriteQrCode(image, "Scene:1001");
                Assert.True(Engine.RunUntil(() => result.text == "Scene:1001"));
                WriteQrCode(image, "later");
                Engine.Frames(30);
                Assert.Equal("Scene:1001", result.text);

                Click(scanner.transform.Find("btnGoBack"));
                Engine.Frames(1);
                Assert.True(login.Visible);
            }
            finally
            {
                // Clears the variable and deletes the image even when an assertion failed; without
                // the variable, the scanner opened below finds no camera.
                Environment.SetEnvironmentVariable("UNITY_WEBCAM_IMAGE", null);
                File.Delete(image);
            }

            Click(OpenLogin().btnGoToQRScanner);
            UILabel noCamera = Shown<UIView_QRScanner>().GetComponentInChildren<UILabel>();
            Assert.True(Engine.RunUntil(() => noCamera.text == "NoCameraFound"));
        }

        [Fact]
        public void ConfigButtonOpensSettingsThatSaveTheChosenServerAndTheRenderFlags()
        {
            UIView_Login login = OpenLogin();
            // One frame lets the login draw its GUI so that Press can find the Config button.
            Engine.Frames(1);
            Assert.True(GUI.Press("Config"));
            Engine.Frames(1);

            UIView_TestConfig config = Shown<UIView_TestConfig>();
            Assert.Equal(scene.Server.BaseUrl, config.popupListServerUrl.value);
            // The fixture server is expected as the current value, and the second server in the
            // list becomes the new choice.
            string chosen = config.popupListServerUrl.items[1];
            config.popupListServerUrl.value = chosen;
            UIToggle roomTexture = config.transform.Find("roomTextureToggle").GetComponent<UIToggle>();
            bool displayRoomTexture = RunTimePreference.Instance.DisplayRoomTexture;
            // Flipping the room texture toggle changes RunTimePreference at once; it is flipped
            // back so the shared preference ends as it started.
            roomTexture.value = !roomTexture.value;
            Assert.Equal(!displayRoomTexture, RunTimePreference.Instance.DisplayRoomTexture);
            roomTexture.value = !roomTexture.value;

            Click(config.btnClose);
            Engine.Frames(1);
            Assert.True(login.Visible);
            // Closing the settings saves the chosen server under Test_ServerDefault and shows it
            // in the login's lblServer label.
            Assert.Equal(chosen, PlayerPrefs.GetString(AppConstant.Test_ServerDefault));
            Assert.Equal(chosen, login.transform.Find("lblServer").GetComponent<UILabel>().text);
        }

        [Fact]
        public void OverlayShowsFramesPerSecondAndServerOnceSettingsOpened()
        {
            UIViewManager.Instance.GoTo<UIView_TestConfig>();
            // Forty frames give the overlay time to measure; the text after the five characters
            // FPS: must parse, culture-independently, to between 29 and 31.
            Engine.Frames(40);

            Assert.Contains("Server url: " + scene.Server.BaseUrl, GUI.drawnLabels);
            string fps = GUI.drawnLabels.Single(l => l.StartsWith("FPS: ", StringComparison.Ordinal));
            Assert.InRange(float.Parse(fps.Substring(5), System.Globalization.CultureInfo.InvariantCulture), 29f, 31f);
        }

        [Fact]
        public void TwoEscapesWithinASecondOnLoginQuitAndSlowerOnesDoNot()
        {
            OpenLogin();
            // Sleeps of 1.1 s of real time put each Escape more than a second after the one
            // before, so neither quits; the third comes straight after the second and does.
            Thread.Sleep(1100);
            Input.SetKeyUp(KeyCode.Escape);
            Engine.Frames(1);
            Thread.Sleep(1100);
            Input.SetKeyUp(KeyCode.Escape);
            Engine.Frames(1);
            Assert.False(Application.quitRequested);

            Input.SetKeyUp(KeyCode.Escape);
            Engine.Frames(1);
            Assert.True(Application.quitRequested);
        }

        [Fact]
        public void SwipingToTheTutorialsLastPageShowsLoginWhichMarksItSeen()
        {
            // An empty App_NewComer value makes the tutorial show; on its first page Skip is shown
            // and Login hidden.
            PlayerPrefs.SetString("App_NewComer", string.Empty);
            UIView_AppStart tutorial = UIViewManager.Instance.GoTo<UIView_AppStart>("App_NewComer");
            Assert.True(Engine.RunUntil(() => tutorial.goTutorial.activeSelf));
            Engine.Frames(2);
            Assert.True(tutorial.btnSkip.gameObject.activeSelf);
            Assert.False(tutorial.btnLogin.gameObject.activeSelf);

            int pages = shop.FindTutorial("App_NewComer").PageCount;
            // Dragging left by one cell width for each page after the first lands on the last
            // page: with 4 pages of width 100 the drag is -300.
            Assert.True(UICamera.Drag(tutorial.transScrollView.gameObject, new Vector2(-tutorial.pageGrid.cellWidth * (pages - 1), 0f)));
            Engine.Frames(2);
            Assert.False(tutorial.btnSkip.gameObject.activeSelf);
            Click(tutorial.btnLogin);
            Engine.Frames(1);
            // Clicking Login destroys the tutorial, which Unity's object-to-bool test reports as
            // false, and stores NONEW under App_NewComer.
            Assert.False(tutorial);
            Assert.Equal("NONEW", PlayerPrefs.GetString("App_NewComer"));
        }
    }
}
