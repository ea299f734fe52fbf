/*
 * Web log entry that ties a UnityLogType and a message to a scene ID; it has no logic.
 */
using Brateza.Melmelio.Enum;

namespace Brateza.Melmelio.Model
{
    /// <summary>
    /// web日志
    /// </summary>
    public class UnityLog
    {
        #region Public Properties (3) 

        public UnityLogType LogType { get; set; }

        public string SceneID { get; set; }

        public string Message { get; set; }

        #endregion Public Properties 
    }
}
