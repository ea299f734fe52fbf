/*
 * Serializable data record for one apartment: identifiers, version, location through a nested
 * Area, plan state and layout text; every member is an auto-property with no logic.
 */
using System;

namespace Brateza.Melmelio.Model
{
    [Serializable]
    public class Apartment
    {

        #region Public Properties (10) 

        public string ApartmentId { get; set; }

        public string ApartmentType { get; set; }

        public int ApartmentVersion { get; set; }

        /// <summary>
        /// Null until assigned, so check it before reading City, County or Province.
        /// </summary>
        public Area Area { get; set; }

        public string RefuseReason { get; set; }

        public int PlanState { get; set; }

        public string ApartmentUrl { get; set; }

        public string Floor { get; set; }

        public string Gallery { get; set; }

        /// <summary>
        /// .elp方式的物件ID
        /// </summary>
        public string ID { get; set; }

        public string RoomNum { get; set; }

        public string Size { get; set; }

        public string Street { get; set; }

        #endregion Public Properties 

    }
}
