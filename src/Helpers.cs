/*
 * Gathers static helpers that read the caller's username and WS-Addressing message id from a SOAP
 * context, fetch or drop error strings kept in the ASP.NET cache, and send text over HTTP.
 * Routing, ReplyTo and FaultTo all go through one UTF-8 POST that returns the response body.
 */
using System;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Configuration;
using Microsoft.Web.Services2;
using Microsoft.Web.Services2.Security.Tokens;

namespace TelteRo.WSE.InternalTools.Helpers {
	public class SecurityHelper {
		public static string GetUsername(SoapContext context) {
			// Returns the username of the first UsernameToken in token order and skips other token
			// types; gives null when there is none.
			foreach (SecurityToken token in context.Security.Tokens) {
				if (token is UsernameToken)
					return ((UsernameToken) token).Username;
			}
			return null;
		}

		public static string GetUniqueId(SoapContext context) {
			return context.Addressing.MessageID == null ? null : context.Addressing.MessageID.Value.ToString();
		}

		// a null id throws, as HttpRuntime.Cache does on .NET
		public static string GetError(string id) {
			if (id == null)
				throw new ArgumentNullException("id");
			return (string) HttpRuntime.Cache.Get(id);
		}

		public static void RemoveError(string id) {
			if (id != null)
				HttpRuntime.Cache.Remove(id);
		}
	}

	public class RoutingHelper {
		public static string RouteMessage(string username, string targetDomain, string payload) {
			string url = WebConfigurationManager.AppSettings[targetDomain];
			if (url == null)
				throw new ArgumentException("No service is configured for target domain " + targetDomain);
			return Post(url + "?username=" + Uri.EscapeDataString(username), payload);
		}

		internal static string Post(string url, string text) {
			WebClient client = new WebClient();
			client.Encoding = Encoding.UTF8;
			return client.UploadString(url, text);
		}
	}

	public class AddressingHelper {
		public static void HandleReplyTo(SoapContext context, string result) {
			// Requires a ReplyTo header; without one, ReplyTo is null and this throws before
			// anything is posted.
			RoutingHelper.Post(context.Addressing.ReplyTo.Address.Value.ToString(), result);
		}

		public static void HandleFaultTo(SoapContext context, string error) {
			RoutingHelper.Post(context.Addressing.FaultTo.Address.Value.ToString(), error);
		}
	}
}
