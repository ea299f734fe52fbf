using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Tools_Path
{

    private static string pathPrefix;   // end with '/'
    static Tools_Path()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            pathPrefix = Application.dataPath;

            // 去掉根目录下的 Assets/ 目录
            for (int i = 0; i < 2; i++)
                pathPrefix = Path.GetDirectoryName(pathPrefix);

            pathPrefix += "/";
        }
    }

    public static string genPathDependonPlatform(string prefabRelPath)
    {
        string assetBundlePlatform = string.Empty;
#if UNITY_ANDROID
        assetBundlePlatform = "android";
#else
        assetBundlePlatform = string.Empty;
#endif
        if (assetBundlePlatform == string.Empty)
        {
            return prefabRelPath;
        }
        //每个实个预设的相对路径
        var segmentsInRelPath = prefabRelPath.Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
        return string.Format("{0}/{1}/{2}/{3}", segmentsInRelPath[0], assetBundlePlatform, segmentsInRelPath[1], segmentsInRelPath[2]);
    }

    /// <summary>
    /// 场景文件的URL
    /// </summary>
    public static string  getURL(string relativeURL)
    {
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            relativeURL = relativeURL.Replace("\\", "/");
            if (relativeURL.StartsWith("http://") || relativeURL.StartsWith("https://") || relativeURL.StartsWith("ftp://"))
                return relativeURL;

            if (relativeURL.StartsWith("http:/"))
            {
                return relativeURL.Insert("http:/".Length, "/");
            }
            
            string url;

            if (relativeURL.Contains(":"))
            {
                url = "file:///" + relativeURL;
            }
            else
            {
                url = "file:///" + pathPrefix + relativeURL;
              
            }

            

            return url;
        }
        
        return relativeURL; 
    }
    public static string getLocalFilePath(string relativeURL)
    {
        string path;
        if (relativeURL.Contains(":"))
        {
            path = relativeURL;
        }
        else
        {
            path = pathPrefix + relativeURL;
            path = path.Replace("//", "/");
            path = path.Replace("\\\\", "/");
        }
        return path;  
    }

    public static string[] GetFiles(string dir, string pattern)
    {
        List<string> files = new List<string>();
        List<string> dirs = new List<string>();
        dirs.Add(dir);
        for (int i = 0; i < dirs.Count; i++)
        {
            string nextdir = dirs[i];
            try
            {
                dirs.AddRange(Directory.GetDirectories(nextdir));
                files.AddRange(Directory.GetFiles(nextdir, pattern));
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }
        return files.ToArray();
    } 
}
