/*
 * Blocks the calling thread until a WWW request reports isDone, by draining an enumerator that
 * yields for as long as the request is still running.
 */
using UnityEngine;
using System.Collections;

namespace Brateza.Extension.Unity
{
    public static class WWWExtension
    {
        public static void Request(this WWW www)
        {
            IEnumerator e = WaitDone(www);
            while (e.MoveNext()) ;
        }

        private static IEnumerator WaitDone(WWW www)
        {
            while (!www.isDone)
                yield return null;
        }
    }
}
