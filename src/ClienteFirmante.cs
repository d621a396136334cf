/*
 * A Windows Forms control that lists the current user's personal certificates, shows the details
 * of the one picked, and signs a server-supplied XML document with it. On load it fills the
 * certificate list, filtered by expiry and, optionally, by a revocation check. Selecting an item
 * fills the key/value detail list. The host sets the URL, credential, cookie and Authorization
 * properties before calling executeFirmar. That call fetches the XML by POST, optionally fetches
 * signing credentials, signs the document and uploads the result, reporting any failure in a
 * message box and returning false.
 */
using System;

using System.Reflection;

using System.Text;

using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Xml.Schema;
using System.Security.Cryptography;
 
 

using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Xml;

using  vcglock.common.xml;

namespace telvevel.cliente
{
	/// <summary>
	/// Summary description for ClienteFirmante.
	/// </summary>
	public class ClienteFirmante : System.Windows.Forms.UserControl
	{
	
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView lstCertificados;
		private System.Windows.Forms.ListView lstDatosCertificado;
		private System.Windows.Forms.ColumnHeader Clave;
		private System.Windows.Forms.ColumnHeader Valor;
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Endpoint that getXMLFirmar posts the certificate issuer to; the XML to be signed comes
		/// back in the response.
		/// </summary>
		private string _xmlUrl = "";
		private string _uploadUrl = "";
		private string _credencialUrl = null;
		/// <summary>
		/// Passed unchanged to FirmarDocumento as the identifier of what to sign; it defaults to
		/// "DocFirmar" when the host never sets it.
		/// </summary>
		private string _idAFirmar = "DocFirmar";
		/// <summary>
		/// Base64 of ASCII text of the form "user=...;psw=...;dom=...", decoded by getCredenciales;
		/// null or empty means the process's default credentials are used.
		/// </summary>
		private string _Credenciales = null;
		
		/// <summary>
		/// The four cookie parts are combined into a single Cookie in HandleFirmar, and only when
		/// CookieName is not null.
		/// </summary>
		private string _CookieName = null;
		private string _CookieValue = null;
		private string _CookiePath = null;
		private string _CookieDomain = null;
		
		/// <summary>
		/// Only the exact, case-sensitive string "yes" turns on the chain and revocation check in
		/// ValidarCRL; any other value, including null, accepts every certificate.
		/// </summary>
		private string _VerifyCRL = null;

		/// <summary>
		/// Rebuilt at the start of every HandleFirmar call, so a cookie from an earlier signing
		/// never carries over.
		/// </summary>
		private System.Net.Cookie cookie = null;

        public string XmlUrl
        {
            get => _xmlUrl;
            set => _xmlUrl = value;
        }

        public string UploadUrl
        {
            get => _uploadUrl;
            set => _uploadUrl = value;
        }

        public string CredencialUrl
        {
            get => _credencialUrl;
            set => _credencialUrl = value;
        }


        public string IdAFirmar
        {
            get => _idAFirmar;
            set => _idAFirmar = value;
        }

        public string Credenciales
        {
            get => _Credenciales;
            set => _Credenciales = value;
        }

        public string CookieName
        {
            get => _CookieName;
            set => _CookieName = value;
        }

        public string CookieValue
        {
            get => _CookieValue;
            set => _CookieValue = value;
        }

        public string CookiePath
        {
            get => _CookiePath;
            set => _CookiePath = value;
        }

        public string CookieDomain
        {
            get => _CookieDomain;
            set => _CookieDomain = value;
        }

        public string VerifyCRL
        {
            get => _VerifyCRL;
            set => _VerifyCRL = value;
        }

		/// <summary>
		/// Passed as-is to every HTTPUpload.UploadData call: the document fetch, the credential
		/// fetch and the upload.
		/// </summary>
		private string _Authorization = null;
        public string Authorization
        {
            get => _Authorization;
            set => _Authorization = value;
        }

        public ClienteFirmante()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		 
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
 
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClienteFirmante));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.lstCertificados = new System.Windows.Forms.ListView();
			this.label1 = new System.Windows.Forms.Label();
			this.lstDatosCertificado = new System.Windows.Forms.ListView();
			this.Clave = new System.Windows.Forms.ColumnHeader();
			this.Valor = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			// 
			// lstCertificados
			// 
			this.lstCertificados.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lstCertificados.LargeImageList = this.imageList1;
			this.lstCertificados.Location = new System.Drawing.Point(16, 32);
			this.lstCertificados.MultiSelect = false;
			this.lstCertificados.Name = "lstCertificados";
			this.lstCertificados.Size = new System.Drawing.Size(568, 128);
			this.lstCertificados.TabIndex = 0;
			this.lstCertificados.UseCompatibleStateImageBehavior = false;
			this.lstCertificados.SelectedIndexChanged += new System.EventHandler(this.lstCertificados_SelectedChanged);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.DarkGreen;
			this.label1.Location = new System.Drawing.Point(16, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(568, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Seleccione un Certificado de la siguiente Lista el cual será utilizado para Firma" +
    "r el Documento";
			// 
			// lstDatosCertificado
			// 
			this.lstDatosCertificado.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Clave,
            this.Valor});
			this.lstDatosCertificado.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lstDatosCertificado.FullRowSelect = true;
			this.lstDatosCertificado.GridLines = true;
			this.lstDatosCertificado.Location = new System.Drawing.Point(16, 160);
			this.lstDatosCertificado.Name = "lstDatosCertificado";
			this.lstDatosCertificado.Size = new System.Drawing.Size(568, 128);
			this.lstDatosCertificado.TabIndex = 2;
			this.lstDatosCertificado.UseCompatibleStateImageBehavior = false;
			this.lstDatosCertificado.View = System.Windows.Forms.View.Details;
			// 
			// Clave
			// 
			this.Clave.Text = "Key";
			this.Clave.Width = 125;
			// 
			// Valor
			// 
			this.Valor.Text = "Value";
			this.Valor.Width = 439;
			// 
			// ClienteFirmante
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lstDatosCertificado);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lstCertificados);
			this.Name = "ClienteFirmante";
			this.Size = new System.Drawing.Size(600, 296);
			this.Load += new System.EventHandler(this.ClienteFirmante_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Asserts an unrestricted permission set so that reading the certificate store runs under
		/// it, then reverts the assertion once the list is filled.
		/// </summary>
		private void ClienteFirmante_Load(object sender, System.EventArgs e)
		{
			// Define an object with every user permission.
			PermissionSet ps = new PermissionSet(PermissionState.Unrestricted);
			ps.AddPermission(new ReflectionPermission( ReflectionPermissionFlag.MemberAccess ) );
			ps.AddPermission(new SecurityPermission( SecurityPermissionFlag.AllFlags ) );

			// Specify that anyone that calls into this code is granted the above permissions (e.g. full permissions).
		    ps.Assert();
			populizaListaCertificados();
			// Revert back to the original permissions.
			CodeAccessPermission.RevertAll();
		}

		/// <summary>
		/// Opens the CurrentUser "My" store and adds an item for each certificate whose subject is
		/// non-empty and whose NotAfter is still in the future. ValidarCRL must also accept it,
		/// which it always does unless VerifyCRL is "yes".
		/// </summary>
		private void populizaListaCertificados()
		{
			// Define and configure the store in which the certificate
			// will be located.
			X509Store store = new X509Store(StoreName.My, 
				StoreLocation.CurrentUser);

			// Open the store to retrieve existing certificates.
			store.Open(OpenFlags.OpenExistingOnly);

			// Add each valid certificate to the list.
			for( int i=0; store.Certificates != null && i < store.Certificates.Count; i++)
			{
				X509Certificate2 certificado = store.Certificates[i];
				string nombre = certificado.Subject;

				// ValidarCRL runs first, so when VerifyCRL is "yes" every certificate in the store
				// goes through a chain build, even one that then fails the subject or expiry test.
				if(ValidarCRL(certificado) && nombre.Length > 0 && DateTime.Now.CompareTo(certificado.NotAfter)<0)
				{
					// The display name is the first comma-separated part that starts with "CN="
					// after trimming: for example "CN=Firma Uno, O=Org" shows as "Firma Uno". When
					// no part matches, the full subject string is shown.
					string[] partes = nombre.Split(',');
					for(int c = 0; c < partes.Length; c++)
					{
						string cadena = partes[c];	
						if(cadena != null && cadena.Trim().StartsWith("CN=", StringComparison.Ordinal))
						{
							nombre = cadena.Trim().Substring(3);
							break;
						}
					}
					ListViewItem item = new ListViewItem();
					item.Text = nombre;
					// The certificate itself is kept in Tag, which is where GetCertificado reads
					// it back from.
					item.Tag = certificado;
					item.ImageIndex = 0;
					item.StateImageIndex = 0;
					this.lstCertificados.Items.Add(item);
				}
			}
			store.Close();
		}
		/// <summary>
		/// Returns the certificate of the first selected item, or null when nothing is selected;
		/// MultiSelect is off, so at most one item can be selected.
		/// </summary>
		private X509Certificate2 GetCertificado()
		{
			X509Certificate2 certificado = null;
			if(lstCertificados.SelectedItems != null && 
				lstCertificados.SelectedItems.Count > 0)
			{
				certificado = (X509Certificate2)
					lstCertificados.SelectedItems[0].Tag;
				
			}
			return certificado;
		}

		/// <summary>
		/// Returns true straight away unless VerifyCRL is "yes". Otherwise result starts false and
		/// is set in the loop over chain elements. When the chain reports no status entries, each
		/// pass sets result to certificado.Verify(). When it reports any status, result is only
		/// ever set to false, so the method returns false in that case.
		/// </summary>
		private bool ValidarCRL(X509Certificate2 certificado)
		{
			if(VerifyCRL!="yes") return true;	// no validar
			bool result = false;
			X509Chain chain = new X509Chain();

			chain.Build(certificado);

			chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
			chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
			chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 30);
			chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
			// The policy values are set on the chain after Build has already run on it.
			chain.ChainPolicy.VerificationTime = new DateTime(1999, 1, 1);

			foreach (X509ChainElement element in chain.ChainElements)
			{
				if (chain.ChainStatus.Length != 0)
				{
					for (int index = 0; index < element.ChainElementStatus.Length; index++)
					{
						var stats = String.Format("{0}", element.ChainElementStatus[index].Status);
						if (stats == "Revoked" || stats == "NotTimeValid" || stats == "RevocationStatusUnknown")
						{
							result = false;
							break;
						}
					}
				}
				else
				{
					result = certificado.Verify();
				}
			}

			return result;
		}

		/// <summary>
		/// Refreshes the detail list only while an item is selected; when the selection is cleared,
		/// the old details stay on screen.
		/// </summary>
		private void lstCertificados_SelectedChanged(Object sender, System.EventArgs e)
		{
			if(lstCertificados.SelectedItems != null && 
				lstCertificados.SelectedItems.Count > 0)
			{
				X509Certificate2 certificado = GetCertificado();
				DatosCertificado(certificado);
			}
		}

		/// <summary>
		/// Clears the list and adds five rows in a fixed order, so the indices 0 to 4 used for the
		/// SubItems must match the order of the Add calls above them.
		/// </summary>
		private void DatosCertificado(X509Certificate2 certificado)
		{
			lstDatosCertificado.Items.Clear();

			lstDatosCertificado.Items.Add("Serie");
			lstDatosCertificado.Items[0].SubItems.Add(certificado.GetSerialNumberString());
			lstDatosCertificado.Items[0].Font = this.lstDatosCertificado.Font;

			lstDatosCertificado.Items.Add("Sujeto");
			lstDatosCertificado.Items[1].SubItems.Add(certificado.Subject);

			lstDatosCertificado.Items.Add("Emisor");
			lstDatosCertificado.Items[2].SubItems.Add(certificado.Issuer);

			lstDatosCertificado.Items.Add("Fecha Emisión");
			lstDatosCertificado.Items[3].SubItems.Add(certificado.GetEffectiveDateString());

			lstDatosCertificado.Items.Add("Fecha Expiración");
			lstDatosCertificado.Items[4].SubItems.Add(certificado.GetExpirationDateString());
		}

		/// <summary>
		/// With no credential string, returns the process default credentials. Otherwise it
		/// Base64-decodes it as ASCII and splits it on ';', then splits each pair on its first '='
		/// only. Keys are trimmed and compared case-insensitively, values are kept as they are. For
		/// example "user=u1;psw=a=b;dom=D" gives user "u1", password "a=b" and domain "D". Missing
		/// keys stay "". A failure, including empty decoded text, is rethrown wrapped with the
		/// message "Error al desencriptar credenciales".
		/// </summary>
		private ICredentials getCredenciales(string url)
		{
			if(Credenciales == null || Credenciales.Equals(""))
			{
				return System.Net.CredentialCache.DefaultCredentials;
			}
			else
			{
				try
				{
					byte[] valorDecodificado = Convert.FromBase64String(Credenciales);
					string valoresCadena =  System.Text.Encoding.ASCII.GetString(valorDecodificado);
					string user = "", password= "", domain="";
					if(valoresCadena != null && !valoresCadena.Equals(""))
					{
						string[] pares = valoresCadena.Split(';');
						for(int i=0;pares != null && i < pares.Length; i++)
						{
							string par = pares[i];
							if(par != null)
							{
								// The limit of 2 keeps any further '=' characters inside the value
								// instead of splitting on them.
								string[] valor = par.Split(new char[]{'='}, 2);
								if(valor != null && valor.Length > 1)
								{
									if(valor[0] != null && valor[0].Trim().ToLower().Equals("dom"))
									{
										domain = valor[1];
									}
									if(valor[0] != null && valor[0].Trim().ToLower().Equals("user"))
									{
										user = valor[1];
									}
									if(valor[0] != null && valor[0].Trim().ToLower().Equals("psw"))
									{
										password = valor[1];
									}
								}
							}
						}
						return new NetworkCredential(user, password, domain);
					}
					else
					{
						throw new System.Exception("Error al desencriptar credenciales, datos vacios");
					}
				}
				catch(System.Exception ex)
				{
					throw new System.Exception("Error al desencriptar credenciales" ,ex);
				}
			}
		}

		
		/*
		 * Este metodo hace una solicitud mediante GET
		 */
		private XmlDocument getXMLFirmarOld(X509Certificate2 certificado, System.Net.Cookie cookie)
		{
			XmlDocument xmlDoc;
			string url = XmlUrl;
			// Adds issuer as a query parameter, using '&' when the URL already has a '?' and '?'
			// otherwise: "x?a=1" becomes "x?a=1&issuer=...", while "x" becomes "x?issuer=...".
			if(url != null && url.IndexOf("?")>-1)
			{
				url = url + "&issuer=" + certificado.Issuer;
			}
			else
			{
				url = url + "?issuer=" + certificado.Issuer;
			}
			try
			{
				xmlDoc = vcglock.common.xml.XMLUtils.ReadXmlDocument(new System.Uri(url), getCredenciales(url));
			}
			catch(XmlException)
			{
				xmlDoc = null;
				// An XML parse error is reported as an invalid certificate authority for the
				// selected certificate.
				throw new System.Exception("El CA del certificado seleccionado no es valido.");
			}
			return xmlDoc;
		}

		/*
		 * Este metodo hace una solicitud mediante POST
		 */
		private XmlDocument getXMLFirmar(X509Certificate2 certificado, System.Net.Cookie cookie)
		{
			XmlDocument ret = null;
			System.Net.HttpWebResponse response = null;
			string url = XmlUrl;
			vcglock.common.http.HTTPUploadContent parmIssuer;
			// A request always carries one part: the issuer under the name "issuer", or a fixed
			// placeholder part named "otroparam" when the issuer is blank.
			if (certificado.Issuer != null && certificado.Issuer.Trim() != "")
			{
				byte[] issuer = vcglock.common.xml.XMLUtils.GetBytes(certificado.Issuer);
				parmIssuer = new vcglock.common.http.HTTPUploadContent(issuer, null, "issuer");
			}
            else
            {
				byte[] valor = vcglock.common.xml.XMLUtils.GetBytes("valorparam");
				parmIssuer = new vcglock.common.http.HTTPUploadContent(valor, null, "otroparam");
			}
			try
			{
				response = vcglock.common.http.HTTPUpload.UploadData(url, new vcglock.common.http.HTTPUploadContent[]{parmIssuer}, 
					getCredenciales(url), cookie, Authorization);
				// A status other than OK leaves ret null without throwing; HandleFirmar turns that
				// null into a communication error.
				if(response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					ret = vcglock.common.xml.XMLUtils.ReadXmlDocument(	response.GetResponseStream());
				}
			}
			catch(System.Exception e)
			{
				// Every failure, network errors included, is rethrown under the invalid-CA
				// message, with the original exception as the inner exception.
				throw new System.Exception("El CA del certificado seleccionado no es valido." ,e);
			}
			finally
			{
				// The response is closed in finally, both after it has been read and when reading
				// throws.
				if(response != null)
				{
					response.Close();
				}
			}
			
			return ret;
		}


		/*
		 * Este metodo hace una solicitud mediante POST al servicio 
		 * de descarga de credenciales
		 */
		private XmlDocument GetXMLCredenciales(X509Certificate2 certificado, System.Net.Cookie cookie)
		{
			XmlDocument ret = null;
			System.Net.HttpWebResponse response = null;
			try
			{
				string url = CredencialUrl;
				// Posts an empty part list, so only the credentials, the cookie and the
				// Authorization value identify the request.
				response = vcglock.common.http.HTTPUpload.UploadData(url, 
					new vcglock.common.http.HTTPUploadContent[]{}, getCredenciales(url), cookie, Authorization);
				if(response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					ret = vcglock.common.xml.XMLUtils.ReadXmlDocument(response.GetResponseStream());
				}
			}
			catch(System.Exception ex)
			{
				throw new System.Exception("Error al obtener credenciales" ,ex);
			}
			finally
			{
				if(response != null)
				{
					response.Close();
				}
			}
			return ret;
		}

		private XmlDocument Firmar(XmlDocument xmlDoc, 
			X509Certificate2 certificado, XmlDocument credXml)
		{
			return vcglock.common.firmas.VerificadorFirmas.FirmarDocumento(xmlDoc,certificado, IdAFirmar, credXml);
		}

		private void UploadDocumento(XmlDocument xmlDoc, 
			Cookie cookie)
		{
			HttpWebResponse response = null;
			vcglock.common.http.HTTPUploadContent[] files = new vcglock.common.http.HTTPUploadContent[1];
			
			byte[] b = vcglock.common.xml.XMLUtils.GetBytes(xmlDoc);
			// The signed XML goes as a single file part named "uploaded.xml" in the form field
			// "xmlFile".
			files[0] = new vcglock.common.http.HTTPUploadContent(b, "uploaded.xml","xmlFile");

			try
			{
				response = vcglock.common.http.HTTPUpload.UploadData(UploadUrl, files, getCredenciales(UploadUrl), cookie, Authorization);
				// Anything other than OK counts as a failed upload and throws, so executeFirmar
				// returns false.
				if(response.StatusCode != System.Net.HttpStatusCode.OK) 
				{
					throw new System.Exception("Error al subir el archivo firmado");
				}
			}
			catch(System.Exception e)
			{
				throw e;
			}
			finally
			{
				if(response != null)
				{
					response.Close();
				}
			}
		}

		/// <summary>
		/// The steps run in a fixed order: pick the certificate, build the cookie, fetch the XML,
		/// check for Error elements, fetch credentials when CredencialUrl is set, sign, then
		/// upload. Each step uses the output of the one before it, and a failure at any point stops
		/// the rest. The progress dialog is closed in finally whatever the outcome.
		/// </summary>
		private void HandleFirmar()
		{

			ProgresoDialog progresoDialog = null;
			
			try
			{
				progresoDialog = new ProgresoDialog();
				progresoDialog.SetMessage("Obteniendo XML a Firmar...");
				progresoDialog.Show();
				progresoDialog.Refresh();
				X509Certificate2 certificado = GetCertificado();
				if(certificado == null)
				{
					throw new System.Exception("Se debe seleccionar un certifcado");
				}

				cookie = null;
				if (CookieName != null) cookie = new Cookie(CookieName, CookieValue, CookiePath, CookieDomain);

				XmlDocument xmlDoc = getXMLFirmar(certificado, cookie);
				if(xmlDoc != null)
				{
					// The server reports problems inside the returned XML, so the text of the
					// first Error element is raised as the exception message.
					XmlNodeList errores = xmlDoc.GetElementsByTagName("Error");
					if(errores != null && errores.Count > 0)
					{
						throw new System.Exception(errores[0].InnerText);
					}
					
					// Stays null when no CredencialUrl is set, and the signer then receives null
					// credentials.
					XmlDocument xmlcredenciales = null;
					if(CredencialUrl != null)
					{
						xmlcredenciales = this.GetXMLCredenciales(certificado, cookie);
					}

					progresoDialog.SetMessage("Firmando Documento XML...");
					xmlDoc = Firmar(xmlDoc, certificado, xmlcredenciales);

					if(xmlDoc != null)
					{
						progresoDialog.SetMessage("Subiendo XML Firmado...");
						UploadDocumento(xmlDoc, cookie);
					}
					else
                    {
						throw new System.Exception("Documento a firmar no es valido");

					}
				}
				else
				{
					throw new System.Exception("Error de comunicacion al obtener Xml");
				}
			}
			catch(System.Exception ex)
			{
				throw ex;
			}
			finally
			{
				progresoDialog?.Close();
			}
		}


		/// <summary>
		/// The public entry point for the host. It asserts full permissions around HandleFirmar and
		/// catches every exception. The message box shows the exception text together with the
		/// assembly version, and the method returns false; on success it returns true.
		/// </summary>
		public bool executeFirmar() 
		{
			try
			{
				// Define an object with every user permission.
				PermissionSet permissionSet = new PermissionSet(PermissionState.Unrestricted);
				permissionSet.AddPermission(new ReflectionPermission( ReflectionPermissionFlag.MemberAccess ) );
				permissionSet.AddPermission(new SecurityPermission( SecurityPermissionFlag.AllFlags ) );

				// Specify that anyone that calls into this code is granted the above permissions (e.g. full permissions).
				permissionSet.Assert();
				HandleFirmar();
				// Revert back to the original permissions.
				CodeAccessPermission.RevertAll();
			}
			catch(System.Exception ex)
			{
				MessageBox.Show(ex.ToString() + ", " + this.GetType().Assembly.GetName().Version, "Error al firmar Documento");
				return false;
			}
			return true;
		}
	}
}
