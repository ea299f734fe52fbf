/*
 * Small string helpers: joining values with a separator through a generated format string, and
 * splitting key-value text such as a query string into a dictionary in which a later duplicate key
 * overwrites the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Brateza.Extension {

	public static class StringExtension {

		/// <summary>
		/// 将各个值依次以分隔符连接
		/// </summary>
		public static string Format( object[] values , string separator ) {
			StringBuilder sb = new StringBuilder();
			for( int i = 0; i < values.Length; i++ ) {
				// One placeholder plus separator is added per value, so three values with ',' give
				// the format {0},{1},{2}, and the result also ends with the separator, e.g. 1,2,3,
				// here.
				sb.Append( "{" + i + "}" );
				sb.Append( separator );
			}
			return string.Format( sb.ToString() , values );
		}

		/// <summary>
		/// 将查询字符串 a=1&b=2 解析为字典
		/// </summary>
		public static Dictionary<string , string> ToDict( this string str ) {
			return ToDict( str , new[] { '&' } , new[] { '=' } );
		}

		/// <summary>
		/// 将键值对字符串解析为字典
		/// </summary>
		public static Dictionary<string , string> ToDict( this string str , char[] pairSeparator , char[] keyValueSeparator ) {
			return ToDict( str , pairSeparator , keyValueSeparator , false );
		}

		/// <summary>
		/// 将键值对字符串解析为字典, 重复的键取最后一个值
		/// </summary>
		public static Dictionary<string , string> ToDict( this string str , char[] pairSeparator , char[] keyValueSeparator , bool forceUpperCaseKey ) {
			Dictionary<string , string> dict = new Dictionary<string , string>();
			// Empty pieces are dropped, so a=1&&b=2 still yields two pairs; a piece that does not
			// split into exactly two parts, such as a= or a=1=2, is skipped.
			string[] pairs = str.Split( pairSeparator , StringSplitOptions.RemoveEmptyEntries );
			for( int i = 0; i < pairs.Length; i++ ) {
				string[] keyValue = pairs[ i ].Split( keyValueSeparator , StringSplitOptions.RemoveEmptyEntries );
				if( keyValue.Length == 2 ) {
					string key = keyValue[ 0 ];
					if( forceUpperCaseKey ) {
						key = key.ToUpper();
					}
					dict[ key ] = keyValue[ 1 ];
				}
			}
			return dict;
		}
	}
}
