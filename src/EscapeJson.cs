/*
 * Escapes a string character by character into a StringBuilder so it can sit inside a JSON string
 * literal.
 */
using UnityEngine;
using System.Text;

public class EscapeJson : MonoBehaviour {

	public static string CleanForJSON(string s) {
		// Null and empty input both return an empty string.
		if (s == null || s.Length == 0) {
			return "";
		}

		char c = '\0';
		int i;
		int len = s.Length;
		StringBuilder sb = new StringBuilder (len + 4);
		for (i = 0; i < len; i++) {			
			c = s [i];
			switch (c) {
			case '\"':
			case '\\':			
				sb.Append ('\\');
				sb.Append (c);
				break;
			// The forward slash is escaped too, giving \/.
			case '/':
				sb.Append ('\\');
				sb.Append (c);
				break;
			case '\b':
				sb.Append ("\\b");
				break;
			case '\t':
				sb.Append ("\\t");
				break;
			case '\n':
				sb.Append ("\\n");
				break;
			case '\f':
				sb.Append ("\\f");
				break;
			case '\r':
				sb.Append ("\\r");
				break;
			default:
				if (c < ' ') {
					string t = "000" + ((int)c).ToString ("X");
					sb.Append ("\\u" + t.Substring (t.Length - 4));
				} else {
					sb.Append (c);
				}
				break;
			}
		}
		return sb.ToString ();
	}
}
