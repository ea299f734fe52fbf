/*
 * Turns a delimited path string into a chain of nested transforms under root, reusing ones that
 * already exist at each level and creating the rest, and returns the deepest.
 */
using UnityEngine;
using System.Text;
using Brateza.Extension.Unity;

namespace Brateza.Helper {
public class TransformHelper {

	public TransformHelper ()
	{
	}
		
	public static Transform SplitToHierarchy( string hierarchyString , string [] splitOperators , Transform root )
	{
		string [] strCols = hierarchyString.Split( splitOperators , System.StringSplitOptions.RemoveEmptyEntries );
		
		int columnCount = strCols.Length;
		Transform last = null;
		
		if( null != root )
		{
			last = root;
		}	
		
		StringBuilder path = new StringBuilder();
		for( int i = 0 ; i < columnCount ; ++i )
		{
			string part = strCols[ i ];
			path.Append( part );
	
			Transform trans = null;
			if( null != root )
			{
				// The accumulated path, such as "a/b", uses Transform.Find path syntax, so
				// existing nodes are reused; with a null root nothing is found and every level is
				// new, the first one at the scene root.
				trans = root.Find( path.ToString() );
			}
			if( null == trans )
			{
				trans = (new GameObject()).transform;
			}
			
			path.Append( "/" );
			
			trans.name = part;
			trans.parent = last;
			
			trans.Reset();
			last = trans;
		}
		// For "a|b|c" split on "|", this returns c under root/a/b; an input with no names returns
		// root.
		return last;
		
	}	
	
}
}
