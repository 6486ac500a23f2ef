/*
 * Category loggers: each LogWriter prefixes its category and writes through the engine's Debug log.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.Framework.Logger
{
	/// <summary>
	/// Log sends Warning to LogWarning and Critical to LogError; Debug, Info and Custom all go to
	/// Debug.Log.
	/// </summary>
	public enum LogLevel
	{
		Debug,
		Info,
		Warning,
		Critical,
		Custom
	}

	public static class LogCatagories
	{
		public const string Global = "Global";
	}

	public static class GGLogger
	{
		public const string DEFAULT_MOCK_LOG_COLOR = "grey";

		/// <summary>
		/// Holds one writer per category, shared by every caller that asks for it; guarded by the
		/// lock in GetLogWriter.
		/// </summary>
		private static readonly Dictionary<string, LogWriter> writers = new Dictionary<string, LogWriter>();

		public static LogWriter GetLogWriter(string category)
		{
			// The lock makes lookup and insert one step, so two threads asking for the same new
			// category get the same writer.
			lock (writers)
			{
				LogWriter writer;
				if (!writers.TryGetValue(category, out writer))
				{
					writer = new LogWriter(category);
					writers[category] = writer;
				}
				return writer;
			}
		}

		public static LogWriter GetLogWriter(Type type)
		{
			// Keys by the short type name only, so same-named types in different namespaces share
			// one writer.
			return GetLogWriter(type.Name);
		}
	}

	public class LogWriter
	{
		private readonly string category;

		public LogWriter(string category)
		{
			this.category = category;
		}

		public void Debug(string message) { Log(LogLevel.Debug, message, null); }
		public void Info(string message) { Log(LogLevel.Info, message, null); }
		public void Warning(string message) { Log(LogLevel.Warning, message, null); }
		public void Critical(string message) { Log(LogLevel.Critical, message, null); }

		public void Log(LogLevel level, string message, string color)
		{
			string line = "[" + category + "] " + message;
			// The color tag wraps the whole line, category included: category "Ads", message "x",
			// color "grey" gives "<color=grey>[Ads] x</color>".
			if (color != null)
			{
				line = "<color=" + color + ">" + line + "</color>";
			}
			switch (level)
			{
				case LogLevel.Warning:
					UnityEngine.Debug.LogWarning(line);
					break;
				case LogLevel.Critical:
					UnityEngine.Debug.LogError(line);
					break;
				default:
					UnityEngine.Debug.Log(line);
					break;
			}
		}
	}
}
