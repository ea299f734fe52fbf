using UnityEngine;

namespace Brateza.Attributes {
	/// <summary>
	/// ReadOnly PropertyAttribute
	/// </summary>
	public class ReadOnlyAttribute : PropertyAttribute {
	} 

}
