/*
 * Collects the files matching a pattern from several directories, either from their top level only
 * or from every level below them, walking subfolders breadth-first.
 */
using System.IO;
using System.Collections.Generic;

namespace Brateza.Helper
{
    public static class DirectoryHelper
    {
        public static string[] GetFiles(string[] directories, string pattern, SearchOption searchOption)
        {
            List<string> fileList = new List<string>();

            switch (searchOption)
            {
                case SearchOption.AllDirectories:
                    List<string> dirList = new List<string>(directories);
                    int index = 0;
                    // dirList works as a queue: index marks the next folder to visit and each
                    // visit appends that folder's subfolders, so the loop ends once no unvisited
                    // folders remain; files come out level by level, starting directories first.
                    while (dirList.Count > index)
                    {
                        string dir = dirList[index++];
                        fileList.AddRange(Directory.GetFiles(dir, pattern));
                        dirList.AddRange(Directory.GetDirectories(dir));
                    }
                    break;
                case SearchOption.TopDirectoryOnly:
                    for (int i = 0; i < directories.Length; i++)
                    {
                        fileList.AddRange(Directory.GetFiles(directories[i], pattern));
                    }
                    break;
            }

            return fileList.ToArray();
        }
    }
}
