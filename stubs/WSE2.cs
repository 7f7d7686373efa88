// Stand-in for WSE 2.0, which no registry serves: reads the request's WS-Security 1.0 UsernameTokens and
// WS-Addressing 2004/03 headers, and checks no password.
using System;
using System.Collections;
using System.Web;
using System.Xml;
using Microsoft.Web.Services2.Security.Tokens;

namespace Microsoft.Web.Services2 {
	public class RequestSoapContext {
		public static SoapContext Current {
			get {
				HttpContext http = HttpContext.Current;
				if (http.Items["SoapContext"] == null) {
					http.Request.InputStream.Position = 0;
					XmlDocument envelope = new XmlDocument();
					envelope.Load(http.Request.InputStream);
					http.Items["SoapContext"] = new SoapContext(envelope);
				}
				return (SoapContext) http.Items["SoapContext"];
			}
		}
	}

	public class SoapContext {
		private const string WSSE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
		private const string WSA = "http://schemas.xmlsoap.org/ws/2004/03/addressing";
		public readonly Security.Security Security = new Security.Security();
		public readonly AddressingHeaders Addressing = new AddressingHeaders();

		public SoapContext(XmlDocument envelope) {
			foreach (XmlElement token in envelope.GetElementsByTagName("UsernameToken", WSSE)) {
				string id = token.GetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
				Security.Tokens.Add(new UsernameToken(token["Username", WSSE].InnerText, id != "" ? id : "SecurityToken-" + Guid.NewGuid()));
			}
			XmlElement header;
			if ((header = Header(envelope, "MessageID")) != null)
				Addressing.MessageID = new AttributedUri(header);
			if ((header = Header(envelope, "ReplyTo")) != null)
				Addressing.ReplyTo = new EndpointReference(header["Address", WSA]);
			if ((header = Header(envelope, "FaultTo")) != null)
				Addressing.FaultTo = new EndpointReference(header["Address", WSA]);
		}

		private static XmlElement Header(XmlDocument envelope, string name) {
			// Takes the first matching element anywhere in the envelope, body included, whereas
			// WSE 2.0 reads addressing headers only from the SOAP Header.
			return (XmlElement) envelope.GetElementsByTagName(name, WSA)[0];
		}
	}

	public class AddressingHeaders {
		public AttributedUri MessageID;
		public EndpointReference ReplyTo;
		public EndpointReference FaultTo;
	}

	public class AttributedUri {
		public readonly Uri Value;
		public AttributedUri(XmlElement element) { Value = new Uri(element.InnerText); }
	}

	public class EndpointReference {
		public readonly AttributedUri Address;
		public EndpointReference(XmlElement address) { Address = new AttributedUri(address); }
	}
}

namespace Microsoft.Web.Services2.Security {
	public class Security {
		/// <summary>
		/// A plain ArrayList in this stub, where WSE 2.0 exposes a typed SecurityTokenCollection.
		/// </summary>
		public readonly ArrayList Tokens = new ArrayList();
	}
}

namespace Microsoft.Web.Services2.Security.Tokens {
	public abstract class SecurityToken {
		public readonly string Id;
		protected SecurityToken(string id) { Id = id; }
	}

	public class UsernameToken : SecurityToken {
		public readonly string Username;
		public UsernameToken(string username, string id) : base(id) { Username = username; }
	}
}
