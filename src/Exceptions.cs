/*
 * Two Exception subclasses that only pass a message to the base class, so callers can tell
 * failures apart by type.
 */
using System;

namespace TelteRo.WSE.InternalTools.Exceptions {
	public class GPiSecurityException : Exception {
		public GPiSecurityException(string message) : base(message) {}
	}

	public class GPiRoutingException : Exception {
		public GPiRoutingException(string message) : base(message) {}
	}
}
