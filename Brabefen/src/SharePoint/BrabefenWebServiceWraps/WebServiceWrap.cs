using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;

namespace Brabefen.SharePoint.BrabefenWebServiceWraps
{
	/// <summary>
	/// One SharePoint web service (<c>&lt;web&gt;/_vti_bin/&lt;Service&gt;.asmx</c>) called over SOAP 1.1
	/// (document/literal) with the credentials of a SiteContext. Each wrapper names its operations and
	/// their parameters; this class writes the envelope, posts it and reads the answer or the fault.
	/// </summary>
	public abstract partial class WebServiceWrap
	{
		public const string SoapNamespace = "http://schemas.microsoft.com/sharepoint/soap/";
		private const string EnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		private SiteContext m_context;
		private string m_sNamespace;

		protected WebServiceWrap( SiteContext context, string sAsmx, string sNamespace )
		{
			m_context = context;
			m_sNamespace = sNamespace;
			Url = context.Address + "/_vti_bin/" + sAsmx;
		}

		/// <summary>
		/// The service address; by default the service of the context's web.
		/// </summary>
		public string Url { get; set; }

		public SiteContext SiteContext
		{
			get { return m_context; }
		}

		/// <summary>
		/// Calls an operation and returns what its &lt;…Result&gt; element holds: its first element when
		/// it has one (an XML answer), else the Result element itself (a plain value).
		/// </summary>
		protected XmlNode InvokeResult( string sMethod, params object[] nameValuePairs )
		{
			XmlElement response = Invoke( sMethod, nameValuePairs );
			XmlElement result = Child( response, sMethod + "Result" );
			if ( result == null ) return null;
			foreach ( XmlNode child in result.ChildNodes )
			{
				if ( child is XmlElement ) return child;
			}
			return result;
		}

		/// <summary>
		/// Calls an operation with parameters given as name, value pairs (a null value is left out, an
		/// XmlNode is sent as the parameter's content, anything else as its text) and returns the
		/// &lt;…Response&gt; element. A SOAP fault is thrown as a SoapException carrying its detail.
		/// </summary>
		protected XmlElement Invoke( string sMethod, params object[] nameValuePairs )
		{
			XmlDocument envelope = new XmlDocument();
			XmlElement root = envelope.CreateElement( "soap", "Envelope", EnvelopeNamespace );
			envelope.AppendChild( root );
			XmlElement body = envelope.CreateElement( "soap", "Body", EnvelopeNamespace );
			root.AppendChild( body );
			XmlElement call = envelope.CreateElement( sMethod, m_sNamespace );
			body.AppendChild( call );
			for ( int i = 0; i + 1 < nameValuePairs.Length; i += 2 )
			{
				object value = nameValuePairs[i + 1];
				if ( value == null ) continue;
				XmlElement parameter = envelope.CreateElement( (string)nameValuePairs[i], m_sNamespace );
				if ( value is XmlNode ) parameter.AppendChild( envelope.ImportNode( (XmlNode)value, true ) );
				else if ( value is bool ) parameter.InnerText = ( (bool)value ) ? "true" : "false";
				else parameter.InnerText = Convert.ToString( value, System.Globalization.CultureInfo.InvariantCulture );
				call.AppendChild( parameter );
			}

			HttpWebRequest request = m_context.CreateRequest( Url );
			request.Method = "POST";
			request.ContentType = "text/xml; charset=utf-8";
			request.Headers.Add( "SOAPAction", "\"" + m_sNamespace + sMethod + "\"" );
			byte[] content = new UTF8Encoding( false ).GetBytes( envelope.OuterXml );
			request.ContentLength = content.Length;
			using ( Stream stream = request.GetRequestStream() )
			{
				stream.Write( content, 0, content.Length );
			}

			XmlDocument answer = new XmlDocument();
			try
			{
				using ( HttpWebResponse response = (HttpWebResponse)request.GetResponse() )
				{
					m_context.ReadResponse( response );
					using ( Stream stream = response.GetResponseStream() ) answer.Load( stream );
				}
			}
			catch ( WebException ex )
			{
				HttpWebResponse response = ex.Response as HttpWebResponse;
				if ( response == null || response.StatusCode != HttpStatusCode.InternalServerError ) throw;
				using ( Stream stream = response.GetResponseStream() ) answer.Load( stream );
				response.Close();
			}

			XmlElement answerBody = Child( answer.DocumentElement, "Body" );
			XmlElement fault = Child( answerBody, "Fault" );
			if ( fault != null )
			{
				XmlElement faultString = Child( fault, "faultstring" );
				XmlElement detail = Child( fault, "detail" );
				XmlElement faultCode = Child( fault, "faultcode" );
				throw new SoapException( faultString != null ? faultString.InnerText : "SOAP fault",
					new XmlQualifiedName( faultCode != null ? faultCode.InnerText : "Server" ), Url, detail );
			}
			return Child( answerBody, sMethod + "Response" );
		}

		/// <summary>
		/// The first child element with that local name, or null.
		/// </summary>
		protected static XmlElement Child( XmlNode parent, string sLocalName )
		{
			if ( parent == null ) return null;
			foreach ( XmlNode child in parent.ChildNodes )
			{
				if ( child is XmlElement && child.LocalName == sLocalName ) return (XmlElement)child;
			}
			return null;
		}

		/// <summary>
		/// An XML parameter from its text (e.g. a CAML query), or null for an empty text.
		/// </summary>
		protected static XmlNode Xml( string sXml )
		{
			if ( String.IsNullOrEmpty( sXml ) ) return null;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml( sXml );
			return doc.DocumentElement;
		}
	}
}
