/*
 * Public-field record of texture file names, a Guid string and bound sizes.
 */
using System;
using System.Collections.Generic;


namespace Brateza.Melmelio.Model
{
    public class FSFilesJsonInfo
    {
        public List<string> TextureFileNames;
        public string Guid;
        public double X;
        public double Y;
        public double Z;

        /// <summary>
        /// Widens the float bounds into the double fields and changes nothing else.
        /// </summary>
        public void StoreBoundSize(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
