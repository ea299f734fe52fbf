/*
 * Runs batches of Unity WWW downloads as coroutines, polling them at a fixed interval, retrying
 * failed requests, and reporting each one to a callback by its index in the input. The Hashtable
 * overload of StartTasks reads options and forwards to the string[] overload. That overload starts
 * a capped number of URLs and wraps the callback so that each completion starts the next pending
 * URL. It then hands the shared list to the IList<WWW> overload, which polls it until a whole pass
 * sees every entry null. StartWWWs instead keeps ConcurrentCount slots and refills them as
 * downloads end, keeping the counters that Percentage reads.
 */
using System;
using Brateza;
using Brateza.Log;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

namespace Brateza.Web
{
    /// <summary>
    /// This component manages downloads, do not use it in every single scene, use it in a single repository
    /// 這個組件管理下載物件，不要每個場景都使用，使用在一個單獨的repository裡
    /// </summary>
    public class DownloadManager : MonoBehaviour
    {

        #region delegate
        /// <summary>
        /// Receives the finished WWW, or null when a task ended without a usable download, together
        /// with the task's index in the list the caller passed.
        /// </summary>
        public delegate void DownloadComplete(WWW www, int taskIndex);
        public delegate void LogDownloadFail(string wwwUrl);
        /// <summary>
        /// Set through SetLogDownLoadFail and called by the string[] StartTasks wrapper with the
        /// original URL whenever a task ends with a null WWW; when it is null, nothing is logged.
        /// </summary>
        LogDownloadFail logDownloadFail;
        #endregion delegate


        #region default setting
        const bool defaultCalcPercentage = true;
        /// <summary>
        /// the amount of retry on error
        /// 出現錯誤后的重試次數
        /// </summary>
        const int defaultRetryAmount = 3;
        /// <summary>
        /// the interval of waiting time, default = 0.1 secs
        /// 重試間隔時間
        /// </summary>
        const float defaultWaitTime = 0.1f;
        const bool defaultShowError = true;
        /// <summary>
        /// How many non-empty URLs the string[] StartTasks starts before any of them completes;
        /// later URLs wait until a completion starts them.
        /// </summary>
        const int defaultMaxRequestNum = 4;
        #endregion

        #region PROPERTY
        /// <summary>
        /// Read through RetryAmount by StartWWWs only; the StartTasks overloads take their own
        /// retry count, and the Hashtable overload's local of the same name hides this field.
        /// </summary>
        int retryAmount = defaultRetryAmount;
        /// <summary>
        /// the amount of retry on error, default = 3
        /// 出現錯誤后的重試次數
        /// </summary>
        public int RetryAmount { get { return this.retryAmount; } set { this.retryAmount = value; } }

        /// <summary>
        /// StartWWWs reads this when it begins, sizing its per-slot arrays and filling at most this
        /// many slots.
        /// </summary>
        int concurrentCount = 5; //maximum of concurrent downloading, default = 5
        public int ConcurrentCount { get { return this.concurrentCount; } set { this.concurrentCount = value; } }

        /// <summary>
        /// StartWWWs waits this long after each URL it tries while filling the first slots, and
        /// between polls.
        /// </summary>
        float loopInterval = defaultWaitTime; // the interval of waiting when loop download, default=0.1 secs
        public float LoopInterval { get { return this.loopInterval; } set { this.loopInterval = value; } }
        /// <summary>
        /// Mean progress of the live slots in StartWWWs' latest poll; Percentage adds
        /// CompletedTaskCount and divides by CurrentTaskCount, so with 10 URLs, 4 completed and
        /// this at 0.5, Percentage is 4.5 / 10 = 0.45.
        /// </summary>
        float ongoingProgress; //the ongoing progress value

        /// <summary>
        /// Set to the URL count by StartWWWs and zeroed by Clear; Percentage returns 0 while it is
        /// 0, which avoids dividing by zero.
        /// </summary>
        public int CurrentTaskCount { get; private set; }

        /// <summary>
        /// Counts every URL StartWWWs has settled, including ones that could not start and ones
        /// that failed after their retries.
        /// </summary>
        public int CompletedTaskCount { get; private set; }

        /// <summary>
        /// When true, StartWWWs passes each successful download's bytes to
        /// CacheManager.RegisterCache keyed by its URL.
        /// </summary>
        public bool CacheUrl { get; set; }

        const string VERSION_GROUP_NAME = "Version";
        const string URL_GROUP_NAME = "URL";
        /// <summary>
        /// Case-insensitive pattern: the extension (its first character escaped by the leading
        /// backslash) followed by "?v" and an optionally negative integer, captured in the Version
        /// group; after the extension, "?v-12" captures "-12".
        /// </summary>
        static Regex regex = new Regex("\\" + InteConstants.UNITY3D_EXTENSION + "\\?v(?<" + VERSION_GROUP_NAME + ">-?\\d+)", RegexOptions.IgnoreCase);
        public static bool allowCarrierDataNetwork = false;

        /// <summary>
        /// Get current progress percentage
        /// 取得現在的下載進度
        /// </summary>
        public float Percentage { get { return this.CurrentTaskCount != 0 ? (this.ongoingProgress + this.CompletedTaskCount) / this.CurrentTaskCount : 0; } }
        #endregion PROPERTY

        #region DownloadManager
        /// <summary>
        /// Replaces any earlier handler; passing null turns the failure logging off.
        /// </summary>
        public void SetLogDownLoadFail(LogDownloadFail LogFunc)
        {
            logDownloadFail = LogFunc;
        }
        #endregion DownloadManger
        /// <summary>
        /// Adds the progress of each non-null entry in downloadingTasks to finishedCount and
        /// divides by the list's length. The list is a copy taken when polling began, so it keeps
        /// the first WWW of each task and null for URLs not started then. With 6 URLs and 4
        /// started, the divisor is 6.
        /// </summary>
        public float getLoadPercent()
        {
            if (downloadingTasks != null)
            {
                float taskCount = downloadingTasks.Count;
                float progress = 0;
                foreach (var w in downloadingTasks)
                {
                    if (w != null)
                        progress += w.progress;
                }
                progress += finishedCount;
                float percent = 0;

                // An empty list leaves percent at 0 instead of dividing by zero.
                if(taskCount > 0.01f)
                {
                    percent = progress / taskCount;
                    // The ratio is required to stay at or below 1 here.
                    Assert.die(percent <= 1, null);
                }
                return percent;
            }
            else
                return 0;
        }
        #region public method
        /// <summary>
        /// Clear list of operating download file data set
        /// 清除内部正在下载的资料集合
        /// </summary>
        public void Clear()
        {
            // Emptying the list in place makes getLoadPercent return 0, because its divisor
            // becomes 0; finishedCount is left as it is.
            if (this.downloadingTasks != null)
            {
                this.downloadingTasks.Clear();
            }
            this.CurrentTaskCount = 0;
        }
        #endregion public method

        #region private method
        int finishedCount = 0;   //count of the finished downloading files
        IList<WWW> downloadingTasks;    //the tasks list being downloaded

        /// <summary>
        /// Returns null for a null or empty URL or one containing a space; every caller treats null
        /// as a task that cannot start.
        /// </summary>
        WWW GetWWW(string url)
        {
            WWW w = null;
            if (!string.IsNullOrEmpty(url) && !url.Contains(" "))
            {
                w = new WWW(url);
            }
            return w;
        }
        /// <summary>
        /// paramsHashtable must not be null; the keys maxRequestNum, calcPercentage and coroutineGo
        /// are unboxed or cast to int, bool and GameObject, so a value of another type throws.
        /// Every other setting uses its default, and no fallback URL is used.
        /// </summary>
        public IEnumerator StartTasks(string[] tasksUrl, DownloadManager.DownloadComplete completedCallback, Hashtable paramsHashtable)
        {
            string defaultUrl = null;
            int retryAmount = defaultRetryAmount;
            float waitTime = defaultWaitTime;
            bool showError =  defaultShowError ;
            int maxRequestNum =  paramsHashtable.Contains("maxRequestNum") ? (int)paramsHashtable["maxRequestNum"] : defaultMaxRequestNum;

            // Percentage tracking stays on unless the key is present and false.
            bool calcPercentage = !paramsHashtable.Contains("calcPercentage") || (bool)paramsHashtable["calcPercentage"];

            GameObject coroutineGo = !paramsHashtable.Contains("coroutineGo") ? null : (GameObject)paramsHashtable["coroutineGo"];

            // Yielding the nested coroutine makes this one finish only when the whole batch has
            // finished.
            yield return StartCoroutine(StartTasks(tasksUrl, completedCallback, calcPercentage, defaultUrl, retryAmount, waitTime, showError, maxRequestNum, coroutineGo ));

        }
        /// <summary>
        /// Start the tasks of downloading file from website
        /// 透過網頁下載網站的資料
        /// </summary>
        /// <param name="tasksUrl">html array</param>
        /// <param name="completedCallback">callback after completed downloading</param>
        /// <param name="defaultUrl">when retry times is more than setting, download the file from this site </param>
        public IEnumerator StartTasks(string[] tasksUrl, DownloadManager.DownloadComplete completedCallback, bool calcPercentage = defaultCalcPercentage,
                                         string defaultUrl = null, int retryAmount = defaultRetryAmount, 
                                        float waitTime = defaultWaitTime, bool showError = defaultShowError, int maxRequestNum = defaultMaxRequestNum ,GameObject coroutineGo = null)
        {
            // The wrapper below tests this object with Unity's overloaded null check, so
            // destroying it stops further downloads from being started and further callbacks from
            // being made.
            if (null == coroutineGo)
            {
                coroutineGo = this.gameObject;
            }

            //初始化tasksWWW，遍歷url列表，如果是空字符串的url，添加null到載入列表
            IList<WWW> tasksWWW = new List<WWW>();
            // Highest index started so far; the wrapper searches for the next URL only past it.
            int lastWwwIndex = 0;
            int requestNum = 0;
            // Every URL gets a list entry, null until started. The poller counts null as finished,
            // so empty URLs never reach the callback. Entries past the cap stay null until the
            // wrapper fills them.
            for (int i = 0; i < tasksUrl.Length; ++i)
            {
                tasksWWW.Add(null);
                string url = tasksUrl[i];

                if (!string.IsNullOrEmpty(url))
                {
                    // The post-increment counts only non-empty URLs; with maxRequestNum 4 and six
                    // URLs, indices 0 to 3 start now.
                    if (requestNum++ < maxRequestNum)
                    {
                        // EscapeUriString percent-encodes spaces, so GetWWW does not reject the
                        // escaped URL for containing one.
                        url = Uri.EscapeUriString(url);
                        WWW w = GetWWW(url);
                        tasksWWW[i] = w;
                        lastWwwIndex = i;
                    }
                }
            }

            //完成下載后，如果還有沒有下載的url，開始下載
            DownloadManager.DownloadComplete myCallBack = (www, i) =>
            {
                if (null == coroutineGo)
                {
                    return;
                }
                // Starts at most one new URL per completion, the first non-empty one after both i
                // and the last started index. With lastWwwIndex 3 and task 0 done, the scan begins
                // at 4. Because j is always above i, the poller reaches the new entry later in the
                // same pass.
                for (int j = Mathf.Max(i + 1, lastWwwIndex + 1); j < tasksWWW.Count; j++)
                {
                    string url = tasksUrl[j];
                    if (!string.IsNullOrEmpty(url))
                    {
                        url = Uri.EscapeUriString(url);
                        WWW w = GetWWW(url);
                        tasksWWW[j] = w;
                        lastWwwIndex = j;
                        if (calcPercentage)
                        {
                            // finishedCount rises only when a completion hands off to a new URL,
                            // and only while percentages are tracked.
                            finishedCount++;
                        }
                        break;
                    }
                }

                // A null WWW means the task used up its retries with no fallback download.
                if (www == null && logDownloadFail != null)
                {
                    logDownloadFail(tasksUrl[i]);
                }
                // The next download has already been started when the caller's callback runs.
                completedCallback(www, i);

            };
            
            // tasksWWW is the same list the poller walks, so the wrapper's assignments show up in
            // its next loop iterations.
            yield return StartCoroutine(StartTasks(tasksWWW, myCallBack, calcPercentage, defaultUrl, retryAmount, waitTime, showError));
        }

        /// <summary>
        /// Start the tasks of downloading file from website
        /// 透過網頁下載網站的資料
        /// </summary>
        /// <param name="tasks">WWW object to download file from web </param>
        /// <param name="completedCallback">callback function after file is prepared</param>
        /// <param name="calcPercentage">set true if you want to get the ongoing level of downloading, use with DownloadManager.getLoadPercent</param>
        /// <param name="defaultUrl">when result of downloading is error, retry at this url, not WWW.url, the retrying is based on retryAmount </param>
        /// <param name="retryAmount">the amount of retrying to download which cases error</param>
        /// <param name="waitTime">the interval of waiting time among loopings, 0.1~1 sec recommended.</param>
        /// <param name="showError">send error to console if true</param>
        /// <returns>a enumeration for the coroutine in Unity Engine</returns>
        public IEnumerator StartTasks(IList<WWW> tasks, DownloadManager.DownloadComplete completedCallback, bool calcPercentage = defaultCalcPercentage, 
                                            string defaultUrl = null, int retryAmount = defaultRetryAmount, float waitTime = defaultWaitTime, bool showError = defaultShowError)
        {
            if (tasks == null)
            {
                Debug.LogError("tasks can't be null in downloadmanager startTask");
                yield break;
            }
            // The copy keeps the references held at this moment; later replacements in tasks do
            // not reach it, and getLoadPercent reads the copy.
            if (calcPercentage)
            {
                this.finishedCount = 0;
                this.downloadingTasks = new List<WWW>(tasks);
            }

            int tasksCount = tasks.Count;
            // The extra last element counts failed fallback downloads across all tasks; the rest
            // count retries per task.
            int[] retryCounts = new int[tasksCount + 1];
            WWW defaultWWW = null;
            yield return new WaitForSeconds(waitTime);
            while (true)
            {
                // Reset each pass; the loop ends only when one pass finds every entry null.
                int finishedLoadingCount = 0;
                for (int i = 0; i < tasksCount; ++i)
                {
                    WWW www = tasks[i];
                    if (www == null)
                    {
                        finishedLoadingCount++;
                        continue;
                    }

                    string error = www.error;
                    bool isError = !string.IsNullOrEmpty(error);
                    // The entry is nulled after the callback, so each task is reported once.
                    if (www.isDone && !isError)
                    {
                        completedCallback(www, i);
                        tasks[i] = null;
                        ++finishedLoadingCount;
                    }
                    else if (isError)
                    {
                        if (showError)
                        {
                            Debug.LogError(error + ": " + www.url);
                        }


                        // The post-increment makes retryAmount 3 mean three new requests: counts
                        // 0, 1 and 2 retry, and the fourth error falls through to the fallback.
                        if (retryCounts[i]++ < retryAmount)
                        {
 
                            www = new WWW(www.url);
                            tasks[i] = www;
                        }
                        else
                        {
                            if (defaultUrl != null && null == defaultWWW && retryCounts[tasksCount] < retryAmount)
                            {
                                defaultWWW = new WWW(defaultUrl);
                                // Yielding on the fallback pauses this whole coroutine, so no
                                // other task is polled until it finishes.
                                yield return defaultWWW;
                                if (!string.IsNullOrEmpty(defaultWWW.error))
                                {
                                    defaultWWW = null;
                                    retryCounts[tasksCount]++;
                                    // The task is neither reported nor counted, so it keeps its
                                    // errored WWW and comes back here on the next pass, until
                                    // fallback failures reach retryAmount and it ends with null.
                                    continue;
                                }
                            }

                            // defaultWWW is null here when no fallback URL was given or the
                            // fallback kept failing.
                            completedCallback(defaultWWW, i);
                            tasks[i] = null;
                            ++finishedLoadingCount;
                        }
                    }
                }

                if (finishedLoadingCount == tasksCount)
                {
                    break;
                }

                yield return new WaitForSeconds(waitTime);
            }
    
            // Dispose.
            if (defaultWWW != null)
            {
                // Released only after the loop, once every callback that could receive it has run.
                defaultWWW.Dispose();
            }
        }

        /// <summary>
        /// Start the download file from web task
        /// 透過網頁下載網站的資料
        /// </summary>
        /// <param name="urls">resources url that need to download from this site</param>
        /// <returns>a enumeration for the coroutine in Unity Engine</returns>
        public IEnumerator StartTasks(string[] urls, Action<byte[], int> taskCompletedCallback)
        {
            // Wraps StartWWWs, turning each outcome into the downloaded bytes or null, so the
            // callback cannot tell a skipped URL from a failed one.
            yield return StartCoroutine(StartWWWs(urls, (www, i) =>
            {
                byte[] b = null;
                if (www != null && string.IsNullOrEmpty(www.error))
                {
                    b = www.bytes;
                }
                
                if (taskCompletedCallback != null)
                    taskCompletedCallback(b, i);
            }));
        }
        #endregion private method

        #region static method
        /// <summary>
        /// Start the download file from web task
        /// 透過網頁下載網站的資料
        /// </summary>
        /// <param name="urls">resources url that need to download from this site</param>
        /// <param name="wwwCompletedCallback">www callback after completed downloading</param>
        /// <returns>a enumeration for the coroutine in Unity Engine</returns>
        public IEnumerator StartWWWs(string[] urls, Action<WWW, int> wwwCompletedCallback)
        {
            // The copy only supplies the URL count; later reads use urls directly.
            List<string> waitingTasks = new List<string>(urls);

            this.CurrentTaskCount = waitingTasks.Count;
            int nextUrlIndex = 0;
            int[] slotRetryCounts = new int[this.ConcurrentCount];
            // Maps each slot to the URL index it is downloading, so callbacks and the cache report
            // the right index.
            int[] slotUrlIndices = new int[this.ConcurrentCount];
            this.CompletedTaskCount = 0;
            int count = 0;
            var slots = new List<WWW>();

            // Invalid URLs are settled at once with a null callback and take no slot. With
            // ConcurrentCount 5 and eight URLs where URL 1 is empty, slots take 0, 2, 3, 4 and 5.
            // The loop waits loopInterval after every URL it tries.
            while(count < this.ConcurrentCount && nextUrlIndex < this.CurrentTaskCount)
            {
                WWW www = null;
                if ((www = GetWWW(urls[nextUrlIndex])) != null)
                {
                    slots.Add(www);
                    slotUrlIndices[count++] = nextUrlIndex;
                }
                else
                {
                    this.CompletedTaskCount++;
                    if (wwwCompletedCallback != null)
                    {
                        wwwCompletedCallback(null, nextUrlIndex);
                    }
                }
                yield return new WaitForSeconds(this.loopInterval);
                nextUrlIndex ++;
            }

            this.ongoingProgress = 0;

            while (true)
            {
                this.ongoingProgress = 0;
                int taskCount = 0;
                for (int i = 0; i < slots.Count; ++i)
                {
                    WWW www = slots[i];
                    if (www == null)
                        continue;
                    string error = www.error;
                    bool isError = !string.IsNullOrEmpty(error);
                    if (www.isDone && !isError)
                    {
                        if (this.CacheUrl)
                        {
                            CacheManager.RegisterCache(urls[slotUrlIndices[i]], www.bytes);
                        }

                        if (wwwCompletedCallback != null)
                        {
                            wwwCompletedCallback(www, slotUrlIndices[i]);
                        }

                        WWW w = null;
                        // Walks forward to the next URL that yields a WWW, settling invalid ones
                        // on the way with a null callback.
                        while(nextUrlIndex < this.CurrentTaskCount)
                        {
                            if((w = GetWWW(urls[nextUrlIndex])) != null)
                            {
                                break;
                            }
                            else
                            {
                                if (wwwCompletedCallback != null)
                                {
                                    wwwCompletedCallback(null, nextUrlIndex);
                                }

                                this.CompletedTaskCount++;
                            }
                            nextUrlIndex++;
                        }
                            
                        // A null slot is skipped from then on. Once the queue is empty,
                        // nextUrlIndex runs past the end and the index kept for that slot is
                        // never read again.
                        slots[i] = w;//if w == null, then task over!
                        slotRetryCounts[i] = 0;
                        slotUrlIndices[i] = nextUrlIndex++;
                        // Counts the download that just succeeded; the refill loop counted any
                        // skipped URLs itself.
                        this.CompletedTaskCount++;
                    }
                    else if (isError)
                    {
                        LogManager.Log(string.Format("{0} Fail :{1}", www.url, error), Level.Error);
                        // With RetryAmount 3, a slot is requested again after each of its first
                        // three errors and given up on the fourth.
                        if (slotRetryCounts[i]++ < this.RetryAmount)
                        {
                            slots[i] = GetWWW(www.url);
                        }
                        else
                        {
                            // The failed request is released and reported as null, then the slot
                            // is refilled the same way as after a success.
                            www.Dispose();
                            if (wwwCompletedCallback != null)
                            {
                                wwwCompletedCallback(null, slotUrlIndices[i]);
                            }

                            WWW w = null;
                            while (nextUrlIndex < this.CurrentTaskCount)
                            {
                                if ((w = GetWWW(urls[nextUrlIndex])) != null)
                                {
                                    break;
                                }
                                else
                                {
                                    if (wwwCompletedCallback != null)
                                    {
                                        wwwCompletedCallback(null, nextUrlIndex);
                                    }
                                    this.CompletedTaskCount++;
                                }
                                nextUrlIndex++;
                            }
                            slots[i] = w;//if w == null, then task over!
                            slotRetryCounts[i] = 0;
                            slotUrlIndices[i] = nextUrlIndex++;
                            this.CompletedTaskCount++;
                        }
                    }
                    else
                    {
                        this.ongoingProgress += www.progress;
                    }
                    // Slots that succeeded or failed in this pass are counted too, but only
                    // in-progress ones add progress; four live slots with three at 0.5 give 1.5 /
                    // 4 = 0.375.
                    ++taskCount;
                }
                if (taskCount != 0)
                {
                    this.ongoingProgress /= taskCount;
                }
                // Every URL, whether skipped, failed or downloaded, adds exactly one to
                // CompletedTaskCount, so equality means the batch is over.
                if (this.CompletedTaskCount == this.CurrentTaskCount)
                {
                    break;
                }

                yield return new WaitForSeconds(this.loopInterval);
            }
        }

        /// <summary>
        /// Same polling as the IList overload but with no coroutine: each pass is a step handed to
        /// ContinuationManager. Because nothing can be awaited, each task gets its own fallback
        /// WWW, which is put into its entry and polled like the others. If a task already has its
        /// fallback and errors again, it ends and that fallback goes to the callback.
        /// </summary>
        public static void StartTasks_EDITOR_NOTRUN(IList<WWW> tasks, DownloadManager.DownloadComplete completedCallback, Action wakeupEditor = null, 
                                        bool calcPercentage = defaultCalcPercentage, string defaultUrl = null, int retryAmount = defaultRetryAmount, 
                                        float waitTime = defaultWaitTime, bool showError = defaultShowError)
        {                     
            int tasksCount = tasks.Count;
            int[] retryCounts = new int[tasksCount + 1];
            WWW[] defaultWWWs = new WWW[tasksCount];
            bool allComplete = false;
            // allComplete is captured by the first lambda, so setting it inside the step is what
            // that lambda reports.
            ContinuationManager.Add(() => allComplete, () => { }, () =>
            {
                var finishedLoadingCount = 0;
                for (int i = 0; i < tasksCount; ++i)
                {
                    WWW www = tasks[i];
                    if (www == null)
                    {
                        finishedLoadingCount++;
                        continue;
                    }

                    string error = www.error;
                    bool isError = !string.IsNullOrEmpty(error);
                    if (www.isDone && !isError)
                    {
                        completedCallback(www, i);
                        tasks[i] = null;
                        ++finishedLoadingCount;
                    }
                    else if (isError)
                    {
                        if (showError)
                        {
                            Debug.LogError(error);
                        }

                        if (retryCounts[i]++ < retryAmount)
                        {
                            www = new WWW(www.url);
                            tasks[i] = www;
                        }
                        else
                        {
                            var defaultWWW = defaultWWWs[i];
                            if (defaultUrl != null && null == defaultWWW && retryCounts[tasksCount] < retryAmount)
                            {
                                defaultWWWs[i] = new WWW(defaultUrl);
                                // The fallback replaces the task's entry only if it shows no error
                                // yet, and only then is the shared fallback count raised.
                                if (string.IsNullOrEmpty(defaultWWWs[i].error))
                                {
                                    tasks[i] = defaultWWWs[i];
                                    retryCounts[tasksCount]++;
                                }
                            }
                            else
                            {
                                completedCallback(defaultWWW, i);
                                tasks[i] = null;
                                ++finishedLoadingCount;
                            }
                        }
                    }
                }

                if (finishedLoadingCount == tasksCount)
                {
                    allComplete = true;
                    // Fallbacks are released once every task has finished.
                    foreach (var w in defaultWWWs)
                    {
                        if (w != null)
                        {
                            w.Dispose();
                        }
                    }
                }

                // Called after every step, finished or not.
                if (wakeupEditor != null)
                    wakeupEditor();

            }, waitTime);

        }
        #endregion static method
	}
}
