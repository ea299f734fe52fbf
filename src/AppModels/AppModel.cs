using UnityEngine;
using System.Collections.Generic;

namespace AppModels {
	/// <summary>
	/// string消息 库。
	/// </summary>
	public class KeyMsg
	{
		public string key;
		public string msg;
	};

	/// <summary>
	/// Reply body that carries only an error flag and a message.
	/// </summary>
	public class EmptyJsonModel {
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="AppModels.EmptyJsonModel"/> is error.
		/// </summary>
		/// <value><c>true</c> if is error; otherwise, <c>false</c>.</value>
        public bool IsError { get; set; }
		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		/// <value>The message.</value>
        public string Message { get; set; }
	};

	/// <summary>
	/// App page result.
	/// </summary>
	public class AppPageResult<T> {
		public List<T> Item;
		public int PageIndex;
		public int TotalCount;
	};

	public class Preferences{
        public Preferences()
        {
        }
		/// <summary>
		/// Gets or sets the furniture base.
		/// </summary>
		/// <value>The furniture base.</value>
        public string FurnitureBase { get; set; }
		/// <summary>
		/// Gets or sets the server page base.
		/// </summary>
		/// <value>The server page base.</value>
        public string ServerPageBase { get; set; }
		/// <summary>
		/// Gets or sets the addi unity file base.
		/// </summary>
		/// <value>The addi unity file base.</value>
		public string AddiUnityFileBase { get; set; }
		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		/// <value>The version.</value>
        public string Version { get; set; }
		/// <summary>
		/// Gets or sets the furniture preview base.
		/// </summary>
		/// <value>The furniture preview base.</value>
        public string FurniturePreviewBase { get; set; }

    }
	public class UnityLoginModel{
        /// <summary>
        /// Preferences is created here, so it is not null on a new login model.
        /// </summary>
        public UnityLoginModel(){
            Preferences = new Preferences();
        }
        public string key { get; set; }
        public Preferences Preferences { get; set; }
        public int ShoppingCartCount { get; set; }
        public string MemberNickId { get; set; }
    }

}
