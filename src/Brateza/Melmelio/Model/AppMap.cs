/*
 * Plain holder that pairs a map base path with its version string; it has no logic.
 */
using System;


namespace Brateza.Melmelio.Model
{
    public class AppMap
    {

        #region Public Properties (2) 

        public string MapBase { get; set; }

        public string Version { get; set; }

        #endregion Public Properties 

    }
}
