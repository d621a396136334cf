// Stand-in for the maker's vcglock.common library, which can't be had: the XML-DSig signing that ClienteFirmante calls.
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace vcglock.common.firmas
{
	public class VerificadorFirmas
	{
		/// <summary>
		/// Firma el elemento cuyo Id es id, y las credenciales cuando las hay; null si el documento no tiene ese elemento.
		/// </summary>
		public static XmlDocument FirmarDocumento(XmlDocument documento, X509Certificate2 certificado, string id, XmlDocument credXml)
		{
			SignedXml firma = new SignedXml(documento);
			if (firma.GetIdElement(documento, id) == null)
			{
				return null;
			}
			firma.SigningKey = certificado.PrivateKey;

			Reference referencia = new Reference("#" + id);
			referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
			firma.AddReference(referencia);

			if (credXml != null)
			{
				firma.AddObject(new DataObject("Credenciales", null, null, credXml.DocumentElement));
				firma.AddReference(new Reference("#Credenciales"));
			}

			KeyInfo keyInfo = new KeyInfo();
			keyInfo.AddClause(new KeyInfoX509Data(certificado));
			firma.KeyInfo = keyInfo;

			firma.ComputeSignature();
			documento.DocumentElement.AppendChild(documento.ImportNode(firma.GetXml(), true));
			return documento;
		}
	}
}
