/*
 * Log severity levels in ascending order from DeepTrace to None, with two alias names.
 */
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Diagnostics;
using System.Text.Json;

namespace drarenix.Tools {
	[SupportedOSPlatform("windows")]
	public enum LogLevel {
		DeepTrace,
		Trace,
		Debug,
		Normal,
		Warning,
		Error,
		None,
		/// <summary>
		/// DEBUG and Warn share the values of Debug and Warning.
		/// </summary>
		DEBUG = Debug,
		Warn = Warning
	}
}
