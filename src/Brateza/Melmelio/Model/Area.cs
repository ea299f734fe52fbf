/*
 * Serializable location record of province, city and county strings, used as Apartment.Area; it
 * has no logic.
 */
using System;

namespace Brateza.Melmelio.Model
{
    [Serializable]
    public class Area
    {

        #region Public Properties (3) 

        public string City { get; set; }

        public string County { get; set; }

        public string Province { get; set; }

        #endregion Public Properties 

    }
}
