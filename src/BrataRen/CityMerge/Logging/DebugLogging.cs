/*
 * Writes a message at debug level to the Global log writer.
 */
using UnityEngine;
using BrataRen.Framework.Logger;

namespace BrataRen.CityMerge.Logging{
	public class DebugLogging {
		public DebugLogging (){}

		public static void DebugFormat(string log){
			GGLogger.GetLogWriter ("Global").Debug (log);
		}
	}
}
