/*
 * Sends a request to a server page described by a ServerPageInOut and reports back through that
 * same object. The caller fills in urlBase, serverPage, param and binaryData, and the code writes
 * back result, ResponseType and, on one path, sourceWWW before invoking the optional callback. The
 * param array is read as alternating name/value pairs and packed, with any binary data, into a
 * WWWForm. DownloadManager then runs the request. A coroutine path covers play mode, a second path
 * calls DownloadManager.StartTasks_EDITOR_NOTRUN directly without a coroutine, and a third method
 * forwards a call to the hosting web page.
 */
namespace Brateza.Web
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Brateza;
    using Brateza.Web;
    using Brateza.Web.Enum;
    using UnityEngine;

    public class Tools_ConnectServer
    {
        /// <summary>
        /// Nothing happens until the caller runs this enumerator as a coroutine. In the Windows
        /// editor outside play mode it never contacts the server: it passes param to
        /// inoutData.gener, stores the returned string as result and calls serverRespond at once.
        /// ResponseType is not set on that path.
        /// </summary>
        public static IEnumerator getServerPage(ServerPageInOut inoutData, Action<ServerPageInOut> serverRespond = null)
        {
            string result = string.Empty;
            Debug.Log(string.Format("go to {0}", inoutData.serverPage));

            // 유니티에서 edit 모드로 플레이 중인 상태라면 실제로 서버에 가지 않고
            if (Application.platform == RuntimePlatform.WindowsEditor && Application.isPlaying == false)
            {
                result = inoutData.gener(inoutData.param);
                inoutData.result = result;
                if (serverRespond != null)
                {
                    serverRespond(inoutData);
                }
            }
            // 서버에 접속함
            else
            {
                // php 에게 보낼 파라미터 정보를 만들어냄
                WWWForm form = new WWWForm();

                if (inoutData.param != null)
                {
                    int paramLength = inoutData.param.Length;
                    // An odd length would leave a name without a value, so the check is given
                    // false in that case.
                    Assert.die((paramLength % 2) == 0, null);

                    for (int i = 0; i < paramLength; i += 2)
                    {
                        // A null value is sent as an empty string, so every name still reaches the
                        // server; for example, {"id","7","memo",null} sends id=7 and an empty
                        // memo.
                        string value = inoutData.param[i + 1];
                        if( value == null ) 
                        {
                            value = string.Empty;
                        }

                        form.AddField(inoutData.param[i], value);
                    }
                }

                if (inoutData.binaryData != null)
                {
                    foreach (KeyValuePair<string, byte[]> pair in inoutData.binaryData)
                    {
                        // Every entry goes under the same field name "file", with the dictionary
                        // key used as the upload's file name, so several files share one field.
                        form.AddBinaryData("file", pair.Value, pair.Key, "multipart/form-data");
                    }
                }

                // 서버에 접속하기 위한 순수 URL를 구한다
                string actualPath = string.Empty;

                // php 페이지 url 주소 만들기
                // url base 가 슬래시, 인 경우라면 php 페이지가 nginx 에서 바로 실행되기 때문에 url base 를 안 붙임
                if (string.Equals(inoutData.urlBase, "/"))
                {
                    // With urlBase "/" and serverPage "a.php", this gives "/a.php" and avoids a
                    // doubled slash.
                    actualPath = string.Format("{0}{1}", inoutData.urlBase, inoutData.serverPage);
                }
                else
                {
                    // With urlBase "base" and serverPage "a.php", this gives "base/a.php".
                    actualPath = string.Format("{0}/{1}", inoutData.urlBase, inoutData.serverPage);
                }

                // 서버에 http 요청을 하기 위한 객체 생성
                WWW www = new WWW(actualPath, form);

                // 다운로드 시도
                yield return Singleton<DownloadManager>.Instance.StartCoroutine(Singleton<DownloadManager>.Instance.StartTasks(new WWW[] { www }, delegate(WWW wwwFinished, int i)
                {
                    // 다운로드 성공했을 때
                    if (wwwFinished != null)
                    {
                        // On an error, the error text is used as result and the status is set to
                        // Fail.
                        if (!string.IsNullOrEmpty(wwwFinished.error))
                        {
                            Debug.LogError(wwwFinished.error);
                            inoutData.ResponseType = ServerResponse.Fail;
                            result = wwwFinished.error;
                        }
                        else
                        {
                            result = wwwFinished.text;
                        }

                        // 다운로드 결과 검증이 필요할 때
                        if (inoutData.Validate != null)
                        {
                            // Validate, when present, decides the status from the result text
                            // alone and replaces the Fail set above, even when result holds an
                            // error message.
                            inoutData.ResponseType = inoutData.Validate(result);
                        }
                        else if (string.IsNullOrEmpty(wwwFinished.error))
                        {
                            // Without a validator, Success is set only when there was no error, so
                            // a failed request keeps Fail.
                            inoutData.ResponseType = ServerResponse.Success;
                        }

                        inoutData.result = result;

                        // 서버에서 결과를 돌려받았을 때 해야 할 작업이 있다면, 시킨다
                        if (serverRespond != null)
                        {
                            serverRespond(inoutData);
                        }
                    }
                    else
                    {
                        // result is not assigned here, so the callback sees whatever
                        // inoutData.result held before the call.
                        inoutData.ResponseType = ServerResponse.Fail;

                        if (serverRespond != null)
                        {
                            serverRespond(inoutData);
                        }
                    }
                },
                false, null, 3, 0.1f, true));

            }
        }

        /// <summary>
        /// Editor counterpart that drives DownloadManager directly. A form is built only when there
        /// are params or binary data. The URL is a plain concatenation with no slash inserted, so
        /// urlBase must supply its own separator. inoutData.WakeupEditor is passed through to
        /// DownloadManager.
        /// </summary>
        public static void getServerPage_EDITOR_NOTRUN(ServerPageInOut inoutData, Action<ServerPageInOut> serverRespond = null)
        {
            string result = string.Empty;
            Debug.Log(string.Format("go to {0}", inoutData.serverPage));

            // php 에게 보낼 파라미터 정보를 만들어냄
            WWWForm form = null;

            if (inoutData.param != null || inoutData.binaryData != null)
            {
                form = new WWWForm();

                if (inoutData.param != null)
                {
                    int paramLength = inoutData.param.Length;
                    Assert.die((paramLength % 2) == 0, null);

                    for (int i = 0; i < paramLength; i += 2)
                    {
                        string value = inoutData.param[i + 1];
                        if (value == null)
                        {
                            value = string.Empty;
                        }
                        form.AddField(inoutData.param[i], value);
                    }
                }

                if (inoutData.binaryData != null)
                {
                    foreach (KeyValuePair<string, byte[]> pair in inoutData.binaryData)
                    {
                        form.AddBinaryData("file", pair.Value, pair.Key, "multipart/form-data");
                    }
                }
            }
            
            // 서버에 접속하기 위한 순수 URL를 구한다
            string actualPath = inoutData.urlBase + inoutData.serverPage;

            // http 요청 생성
            WWW www = null;
            if (form != null)
            {
                www = new WWW(actualPath, form);
            }
            else
            {
                // Using the URL-only WWW constructor makes this a GET request, while the form
                // overload makes it a POST.
                www = new WWW(actualPath);
            }

            // 다운로드 시도
            DownloadManager.StartTasks_EDITOR_NOTRUN(new WWW[] { www }, delegate(WWW wwwFinished, int i)
            {
                // 다운로드 성공했을 때
                if (wwwFinished != null)
                {
                    // The status starts as Success and is overwritten by the error branch or by
                    // Validate.
                    inoutData.ResponseType = ServerResponse.Success;

                    if (!string.IsNullOrEmpty(wwwFinished.error))
                    {
                        Debug.LogError(wwwFinished.error);
                        inoutData.ResponseType = ServerResponse.Fail;
                        result = wwwFinished.error;
                    }
                    else
                    {
                        result = wwwFinished.text;
                    }

                    // 다운로드 결과 검증이 필요할 때
                    if (inoutData.Validate != null)
                    {
                        inoutData.ResponseType = inoutData.Validate(result);
                    }

                    inoutData.result = result;
                    // Only this path stores the finished WWW, so the callback can read more than
                    // the text.
                    inoutData.sourceWWW = wwwFinished;

                    // 서버에서 결과를 돌려받았을 때 해야 할 작업이 있다면, 시킨다
                    if (serverRespond != null)
                    {
                        serverRespond(inoutData);
                    }
                }
                else
                {
                    inoutData.ResponseType = ServerResponse.Fail;

                    if (serverRespond != null)
                    {
                        serverRespond(inoutData);
                    }
                }
            },
            inoutData.WakeupEditor, true, null, 3, 0.1f, true);
        }

        public static void OpenServerUrl(string actionName, params object[] paramArrays)
        {
            // Application.ExternalCall invokes the script function named actionName in the page
            // hosting a browser build, passing paramArrays as its arguments.
            Application.ExternalCall(actionName, paramArrays);
        }
    }
}
