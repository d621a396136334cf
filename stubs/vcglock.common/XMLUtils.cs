// Stand-in for the maker's vcglock.common library, which can't be had: the XML helpers that ClienteFirmante calls.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace vcglock.common.xml
{
	public class XMLUtils
	{
		/// <summary>
		/// Lee el documento tal como llega, con sus espacios, para que se firme lo que se sirvio.
		/// </summary>
		public static XmlDocument ReadXmlDocument(Stream stream)
		{
			XmlDocument documento = new XmlDocument();
			documento.PreserveWhitespace = true;
			documento.Load(stream);
			return documento;
		}

		public static XmlDocument ReadXmlDocument(Uri uri, ICredentials credenciales)
		{
			WebRequest request = WebRequest.Create(uri);
			request.Credentials = credenciales;
			using (WebResponse response = request.GetResponse())
			{
				return ReadXmlDocument(response.GetResponseStream());
			}
		}

		public static byte[] GetBytes(string texto)
		{
			return Encoding.UTF8.GetBytes(texto);
		}

		/// <summary>
		/// El documento tal como esta, sin volver a indentarlo, para que su firma siga valiendo.
		/// </summary>
		public static byte[] GetBytes(XmlDocument documento)
		{
			return GetBytes(documento.OuterXml);
		}
	}
}
