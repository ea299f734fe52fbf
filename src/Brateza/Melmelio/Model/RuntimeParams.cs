/*
 * Bundles per-session runtime state: token, request ID, tester flag, initial room name, and the
 * Apartment, Preferences, SceneInfo and Setting objects.
 */
namespace Brateza.Melmelio.Model
{
    public class RuntimeParams
    {
        private bool bNewComer;


        #region Public Properties (8) 

        /// <summary>
        /// Plain wrapper over bNewComer with no extra logic; it defaults to false.
        /// </summary>
        public bool BNewComer
        {
            get { return bNewComer; }
            set { bNewComer = value; }
        }

        public Apartment ApartmentForArrange { get; set; }

        public Preferences Preference { get; set; }

        public SceneInfo SceneInfo { get; set; }

        public Setting Setting { get; set; }

        public string Token { get; set; }

        public string RequestId { get; set; }

        public bool IsTester { get; set; }
        

        public string InitialRoomName { get; set; }

        #endregion Public Properties 
    }
}
