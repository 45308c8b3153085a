/*
 * Filters log messages by severity and passes the ones shown to Unity's console as a log, warning
 * or error. The formatting helpers build the text from a format and its arguments, and a bad
 * format never throws: the format and the arguments are written side by side instead. The
 * namespace-free subclass at the end reuses every static member.
 */
using System;
using UnityEngine;

namespace CyteTec.Logging
{
	/// <summary>
	/// Logging with a severity threshold: a message shows when its severity reaches LogSeverity.
	/// </summary>
	public class Logging
	{
		/// <summary>
		/// ALL and All share the value 0, so either name lets every message through.
		/// </summary>
		public enum Severity { ALL = 0, All = 0, Verbose = 1, Debug = 2, Info = 3, Warning = 4, Error = 5, CRITICAL = 6, None = 7 }

		public enum Level { Log, Warning, Error }

		public static Severity LogSeverity = Severity.ALL;

		protected Logging() { }

		public static bool IsShown(Severity severity) {
			// None is never shown, even when LogSeverity is ALL, and a LogSeverity of None hides
			// every other severity too.
			return severity != Severity.None && severity >= LogSeverity;
		}

		public static void Log(string message, Level level = Level.Log, Severity severity = Severity.Info) {
			if (!IsShown(severity)) {
				return;
			}
			switch (level) {
				case Level.Error: UnityEngine.Debug.LogError(message); break;
				case Level.Warning: UnityEngine.Debug.LogWarning(message); break;
				default: UnityEngine.Debug.Log(message); break;
			}
		}

		public static void LogVerbose(string format, params object[] args) { Log(Format(format, args), Level.Log, Severity.Verbose); }

		public static void LogDebug(string format, params object[] args) { Log(Format(format, args), Level.Log, Severity.Debug); }

		public static void LogWarning(string format, params object[] args) { Log(Format(format, args), Level.Warning, Severity.Warning); }

		public static void LogError(string format, params object[] args) { Log(Format(format, args), Level.Error, Severity.Error); }

		public static void LogError(string message, Exception exception) {
			Log(exception == null ? message : message + "\n" + exception, Level.Error, Severity.Error);
		}

		private static string Format(string format, object[] args) {
			if (args == null || args.Length == 0) {
				return format;
			}
			try {
				return string.Format(format, args);
			} catch (FormatException) {
				// For example, the format "{1}" with the single argument x throws here and logs
				// "{1} x".
				return format + " " + string.Join(", ", args);
			}
		}
	}
}

/// <summary>
/// The same Logging, for the files that use it without the namespace.
/// </summary>
public class Logging : CyteTec.Logging.Logging
{
	private Logging() { }
}
