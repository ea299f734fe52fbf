/*
 * Describes tutorial files by base path, version and page count.
 */
using System;


namespace Brateza.Melmelio.Model
{
    public class AppTutorial
    {

        #region Public Properties (3) 

        /// <summary>
        /// Derived, not stored: it is true only when PageCount is positive, so 0 or a negative
        /// count means no files.
        /// </summary>
        public bool HasTutorialFiles { get { return PageCount > 0; } }

        public int PageCount { get; set; }

        public string TutorialBase { get; set; }

        public string Version { get; set; }

        #endregion Public Properties 

    }
}
