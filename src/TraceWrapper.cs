/*
 * Passes error messages straight to Trace.TraceError, so configured trace listeners receive them.
 */
using System.Diagnostics;

namespace TelteRo.Util.Tracing {
	public class TraceWrapper {
		public static void TraceError(string message) {
			Trace.TraceError(message);
		}
	}
}
