/*
 * Static helpers for platform detection, Windows CE idle-timer and input-panel calls through
 * coredll.dll, the platform newline, and the executable's location.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace dict {
	public class Utils {
	
		public static bool isWindows() {
			switch (Environment.OSVersion.Platform) {
			case PlatformID.Win32S: case PlatformID.Win32Windows:
			case PlatformID.Win32NT:  case PlatformID.WinCE:
				return true;
			default:
				return false;
			}
		}

		public static bool isMobile() {
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return true;
			return false;
		}

		[DllImport("coredll.dll")]
		private static extern void SystemIdleTimerReset();

		/// <summary>
		/// Resets the idle timer on Windows CE only; any exception from the call is swallowed.
		/// </summary>
		public static void dontSuspend() {
			if (isMobile()) {
				try {
					Utils.SystemIdleTimerReset();
				}
				catch (Exception) {}
			}

		}

		[DllImport("coredll.dll")]
		private static extern bool SipShowIM(int status);
	
		public static void sip(bool on) {
			if (isMobile()) {
				if (on)
					Utils.SipShowIM(1);
				else
					Utils.SipShowIM(0);
			}
		}

		public static string newline {
			get {
				if (isWindows())
					return "\r\n";
				return "\n";
			}
		}

		/// <summary>
		/// CodeBase is a URI; a file URI is turned into a local path, and any other URI is returned
		/// as is.
		/// </summary>
		public static string Exepath {
			get {
				string exe = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
				Uri url = new Uri(exe);
				if (url.IsFile)
					exe = url.LocalPath;
				return exe;
			}

		}

		public static string Exedir {
			get {
				return Path.GetDirectoryName(Utils.Exepath);
			}

		}
	}
}
