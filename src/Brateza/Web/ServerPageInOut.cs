using System.Collections.Generic;
using UnityEngine;
using Brateza.Web.Enum;
namespace Brateza.Web
{
    /// <summary>
    /// Server in / out data structure
    /// 与 Server 交易用的资料结构
    /// </summary>
    public class ServerPageInOut
    {
        /// <summary>
        /// Default generator for param
        /// </summary>
        /// <param name="rawParam">Parm that won't be encrypted</param>
        /// <returns>params based on default generator</returns>
        public delegate string DefParamGener(string[] rawParam);

        /// <summary>
        /// Validate on response message
        /// </summary>
        /// <param name="ret">result of query</param>
        /// <returns>ServerResponse Type</returns>
        public delegate ServerResponse ValidateResponse(string ret);



        #region PROPERTY

        public ServerResponse ResponseType { get; set; }
        #endregion PROPERTY

        #region VARIABLE
        /// <summary>
        /// These fields describe a request to a server page. gener builds the parameter string from
        /// param, Validate turns the reply text in result into a ServerResponse, and WakeupEditor
        /// lets the editor keep polling.
        /// </summary>
        public string urlBase;
        public string serverPage;
        public string[] param;
        public Dictionary<string, byte[]> binaryData;
        public ServerPageInOut.DefParamGener gener;
        public ServerPageInOut.ValidateResponse Validate;

        public string result;
        #endregion
        public WWW sourceWWW;
        public System.Action WakeupEditor;
    }
}
