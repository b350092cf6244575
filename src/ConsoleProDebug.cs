/*
 * Writes Unity debug log lines that carry a CPAPI command string after a newline, naming a filter,
 * a watch or a search. Each method only builds the string and passes it to Debug.Log.
 */
using UnityEngine;

/**	Logs message to the filter with specified name 
*/
public static class ConsoleProDebug {
	public static void Clear() {
	}
	
	public static void LogToFilter (string inLog, string inFilterName) {
		Debug.Log (inLog + "\n" + "CPAPI:{\"cmd\":\"Filter\" \"name\":\"" + inFilterName + "\"}" );
	}
	
	public static void Watch(string inName, string inValue) {
		Debug.Log (inName + " : " + inValue + "\n" + "CPAPI:{\"cmd\":\"Watch\" \"name\":\"" + inName + "\"}" );
	}
	
	public static void Search(string inText) {
		Debug.Log ("\n" + "CPAPI:{\"cmd\":\"Search\" \"text\":\"" + inText + "\"}");
	}
}
