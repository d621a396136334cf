/*
 * Tests the signing control by driving the example window rather than the control alone. The
 * static constructor builds a private certificate store in a temporary folder once, before any
 * test runs. Ventana builds the window from Nombre=Valor arguments and selects a certificate.
 * Firmar calls executeFirmar while a timer closes any dialog it opens. Servidor runs
 * stubs/servidor.py on a free loopback port, serving the document, keeping uploads as
 * firmado-*.xml and collecting its output lines. Every test shares Carpeta and its store, and the
 * assembly attribute keeps the tests from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using telvevel.cliente;
using telvevel.ejemplo;
using Xunit;

// Windows Forms bajo Mono no admite pruebas en paralelo
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace telvevel.pruebas
{
	public class ClienteFirmantePruebas
	{
		/// <summary>
		/// The element with Id="DocFirmar" is the one the tests expect to see signed; the reference
		/// "#DocFirmar" is asserted further down.
		/// </summary>
		const string Documento = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Documento>\n  <Datos Id=\"DocFirmar\">\n    <Importe>100</Importe>\n  </Datos>\n</Documento>\n";
		/// <summary>
		/// Four folders above the test output directory, where stubs/servidor.py is looked up.
		/// </summary>
		static readonly string Raiz = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		/// <summary>
		/// A new GUID for each run, so stores and uploads from earlier runs are never seen.
		/// </summary>
		static readonly string Carpeta = Path.Combine(Path.GetTempPath(), "firmante-" + Guid.NewGuid().ToString("N"));

		// Un almacen de certificados propio, lleno antes de abrir el primer X509Store
		static ClienteFirmantePruebas()
		{
			Directory.CreateDirectory(Carpeta);
			// Set in this process's environment so the certmgr calls in the script inherit it and
			// write to the same store this process opens later.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Carpeta, "config"));
			// Uno and Dos are self-signed, valid for 30 days and imported with their keys under
			// the password CLAVE. Caducado is made for one day in 2020, so it is already expired,
			// and is added without a key. The loop keeps making keys until the hex-digit counts
			// are large enough: a 2048-bit key has a 256-byte private exponent, or 512 hex digits,
			// and a leading zero byte brings that below 512.
			File.WriteAllText(Path.Combine(Carpeta, "almacen.sh"), @"set -e
for n in Uno Dos; do
	# Mono drops a private key whose private exponent, exponent1, exponent2 or coefficient has a leading zero byte: make another
	until openssl req -x509 -newkey rsa:2048 -nodes -keyout $n.key -out $n.pem -days 30 -subj ""/CN=Firmante $n"" &&
		openssl rsa -in $n.key -noout -text | awk '/^[a-z]/{f=$1} /^ /{gsub(/[^0-9a-f]/,""""); l[f]+=length}
			END{exit !(l[""privateExponent:""]>=512 && l[""exponent1:""]>=256 && l[""exponent2:""]>=256 && l[""coefficient:""]>=256)}'; do :; done
	openssl x509 -in $n.pem -outform DER -out $n.cer
	openssl pkcs12 -export -in $n.pem -inkey $n.key -out $n.pfx -passout pass:CLAVE -legacy
	certmgr -add -c -p CLAVE My $n.pfx
	certmgr -importKey -c -p CLAVE My $n.pfx
done
faketime 2020-01-01 openssl req -x509 -newkey rsa:2048 -nodes -keyout Caducado.key -out Caducado.pem -days 1 -subj ""/CN=Firmante Caducado""
openssl x509 -in Caducado.pem -outform DER -out Caducado.cer
certmgr -add -c My Caducado.cer
");
			ProcessStartInfo inicio = new ProcessStartInfo("bash", "almacen.sh");
			inicio.WorkingDirectory = Carpeta;
			inicio.UseShellExecute = false;
			inicio.RedirectStandardOutput = true;
			inicio.RedirectStandardError = true;
			Process proceso = Process.Start(inicio);
			// Standard output is read asynchronously while standard error is read directly, so
			// neither pipe can fill and block the script. A failure throws here, which makes the
			// type initializer fail and therefore every test.
			string salida = proceso.StandardOutput.ReadToEndAsync().Result + proceso.StandardError.ReadToEnd();
			proceso.WaitForExit();
			if (proceso.ExitCode != 0)
			{
				throw new Exception(salida);
			}
		}

		// La ventana del ejemplo, con el certificado de ese nombre seleccionado
		static Form Ventana(string certificado, params string[] argumentos)
		{
			Form ventana = Ejemplo.CrearVentana(argumentos);
			ventana.Show();
			// Lets the new window handle its pending messages before its lists are read.
			Application.DoEvents();
			if (certificado != null)
			{
				// First throws when no certificate is listed under that name.
				Lista(ventana, "lstCertificados").First(i => i.Text == certificado).Selected = true;
				Application.DoEvents();
			}
			return ventana;
		}

		static ListViewItem[] Lista(Form ventana, string nombre)
		{
			// Find searches nested controls; [0] throws when no control has that name.
			return ((ListView)ventana.Controls.Find(nombre, true)[0]).Items.Cast<ListViewItem>().ToArray();
		}

		// executeFirmar muestra un MessageBox al fallar: un Timer lo cierra
		static bool Firmar(Form ventana)
		{
			System.Windows.Forms.Timer cierre = new System.Windows.Forms.Timer();
			// A Windows Forms timer ticks on the UI thread, and a modal dialog's message loop
			// still delivers those ticks, so it can close the dialog while executeFirmar waits on
			// it.
			cierre.Interval = 200;
			cierre.Tick += delegate
			{
				foreach (Form abierta in Application.OpenForms.Cast<Form>().ToList())
				{
					if (abierta != ventana)
					{
						abierta.Close();
					}
				}
			};
			cierre.Start();
			try
			{
				return ((ClienteFirmante)ventana.Controls.Find("ClienteFirmante", true)[0]).executeFirmar();
			}
			finally
			{
				cierre.Stop();
				ventana.Close();
			}
		}

		static string Base64(string texto)
		{
			// For example, "dom=;user=firmante;psw=clave" turns into the Base64 text passed as the
			// Credenciales argument.
			return Convert.ToBase64String(Encoding.ASCII.GetBytes(texto));
		}

		class Servidor : IDisposable
		{
			/// <summary>
			/// A separate folder for each server, so Firmados counts only this server's uploads.
			/// </summary>
			public readonly string Salida = Path.Combine(Carpeta, Guid.NewGuid().ToString("N"));
			public readonly List<string> Lineas = new List<string>();
			public readonly string Url;
			readonly Process proceso = new Process();

			public Servidor(string documento, params string[] opciones)
			{
				Directory.CreateDirectory(Salida);
				File.WriteAllText(Path.Combine(Salida, "documento.xml"), documento);
				// Port 0 lets the system choose a free port; the listener is stopped so that
				// python3 can bind it.
				TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
				libre.Start();
				int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
				libre.Stop();
				this.Url = "http://127.0.0.1:" + puerto + "/";
				// Each option is quoted, so "CN=Firmante Dos" reaches the script as one argument.
				string argumentos = Path.Combine(Raiz, "stubs/servidor.py") + " " + puerto + " documento.xml" + string.Concat(opciones.Select(o => " \"" + o + "\""));
				this.proceso.StartInfo = new ProcessStartInfo("python3", argumentos);
				this.proceso.StartInfo.WorkingDirectory = Salida;
				this.proceso.StartInfo.UseShellExecute = false;
				this.proceso.StartInfo.RedirectStandardOutput = true;
				// Output arrives on another thread, hence the lock; null Data marks the end of the
				// stream.
				this.proceso.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Lineas) Lineas.Add(e.Data); };
				this.proceso.Start();
				this.proceso.BeginOutputReadLine();
				// Connects until the server answers. Failures 0 to 49 sleep for 100 ms each, about
				// 5 s in all; the 51st failure is not caught and is thrown.
				for (int intento = 0; ; intento++)
				{
					try
					{
						new TcpClient("127.0.0.1", puerto).Close();
						break;
					}
					catch (SocketException) when (intento < 50)
					{
						Thread.Sleep(100);
					}
				}
			}

			public Form Ventana(string certificado, params string[] argumentos)
			{
				// XmlUrl and UploadUrl come first and the test's own arguments follow.
				return ClienteFirmantePruebas.Ventana(certificado, new[] { "XmlUrl=" + Url + "xml", "UploadUrl=" + Url + "subir" }.Concat(argumentos).ToArray());
			}

			public string[] Firmados
			{
				get { return Directory.GetFiles(Salida, "firmado-*.xml"); }
			}

			public void Dispose()
			{
				// WaitForExit with no timeout also waits for redirected output to be fully read,
				// so Lineas is complete once Dispose returns.
				this.proceso.Kill();
				this.proceso.WaitForExit();
			}
		}

		[Fact]
		public void ListaLosCertificadosValidosPorSuCN()
		{
			Form ventana = Ventana(null);
			string[] listados = Lista(ventana, "lstCertificados").Select(i => i.Text).ToArray();
			ventana.Close();
			Assert.Contains("Firmante Uno", listados);
			Assert.Contains("Firmante Dos", listados);
			Assert.DoesNotContain("Firmante Caducado", listados);

			// With VerifyCRL=yes the self-signed Uno, which has no CRL, is expected to drop out of
			// the list.
			ventana = Ventana(null, "VerifyCRL=yes");
			Assert.DoesNotContain("Firmante Uno", Lista(ventana, "lstCertificados").Select(i => i.Text));
			ventana.Close();
		}

		[Fact]
		public void MuestraLosDatosDelCertificadoSeleccionado()
		{
			// Read from the .cer file so that the serial and dates are formatted the same way the
			// control shows them.
			X509Certificate2 dos = new X509Certificate2(Path.Combine(Carpeta, "Dos.cer"));
			Form ventana = Ventana("Firmante Dos");
			string[] datos = Lista(ventana, "lstDatosCertificado").Select(i => i.Text + "=" + i.SubItems[1].Text).ToArray();
			ventana.Close();
			Assert.Equal(new[] { "Serie=" + dos.GetSerialNumberString(), "Sujeto=CN=Firmante Dos", "Emisor=CN=Firmante Dos",
				"Fecha Emisión=" + dos.GetEffectiveDateString(), "Fecha Expiración=" + dos.GetExpirationDateString() }, datos);
		}

		[Fact]
		public void FirmaElDocumentoConLasCredenciales()
		{
			File.WriteAllText(Path.Combine(Carpeta, "credenciales.xml"), "<Credencial><Usuario>firmante</Usuario></Credencial>");
			using (Servidor servidor = new Servidor(Documento, "--credenciales", Path.Combine(Carpeta, "credenciales.xml")))
			{
				Form ventana = servidor.Ventana("Firmante Uno", "CredencialUrl=" + servidor.Url + "credenciales");
				// The selected item's Tag holds the certificate, which is then used to check the
				// signature.
				X509Certificate2 certificado = (X509Certificate2)Lista(ventana, "lstCertificados").First(i => i.Selected).Tag;
				Assert.True(Firmar(ventana));

				XmlDocument firmado = new XmlDocument();
				firmado.PreserveWhitespace = true;
				firmado.Load(servidor.Firmados.Single());
				SignedXml firma = new SignedXml(firmado);
				firma.LoadXml((XmlElement)firmado.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
				// With true, only the signature is checked and not the certificate chain.
				Assert.True(firma.CheckSignature(certificado, true));
				// The document reference comes first and the credentials object second.
				Assert.Equal(new[] { "#DocFirmar", "#Credenciales" }, firma.SignedInfo.References.Cast<Reference>().Select(r => r.Uri));
				Assert.Equal("firmante", firma.GetIdElement(firmado, "Credenciales").InnerText);

				// Sin las credenciales no firma
				Assert.False(Firmar(servidor.Ventana("Firmante Uno", "CredencialUrl=" + servidor.Url + "noexiste")));
				// The failed call uploaded nothing, so the first upload is still the only one.
				Assert.Single(servidor.Firmados);
			}
		}

		[Fact]
		public void NoFirmaSinCertificadoNiElementoAFirmar()
		{
			using (Servidor servidor = new Servidor(Documento))
			{
				// Fails both with no certificate selected and when the Id to sign is not in the
				// document.
				Assert.False(Firmar(servidor.Ventana(null)));
				Assert.False(Firmar(servidor.Ventana("Firmante Uno", "IdAFirmar=NoExiste")));
				Assert.Empty(servidor.Firmados);
			}
		}

		[Fact]
		public void SoloFirmaCuandoElServidorAceptaElEmisor()
		{
			// The server accepts only certificates whose issuer is CN=Firmante Dos.
			using (Servidor servidor = new Servidor(Documento, "--emisor", "CN=Firmante Dos"))
			{
				Assert.False(Firmar(servidor.Ventana("Firmante Uno")));
				Assert.Empty(servidor.Firmados);
				Assert.True(Firmar(servidor.Ventana("Firmante Dos")));
				Assert.Single(servidor.Firmados);
			}
		}

		[Fact]
		public void ResponderAlServidorConLasCredenciales()
		{
			using (Servidor servidor = new Servidor(Documento, "--usuario", "firmante:clave"))
			{
				Assert.True(Firmar(servidor.Ventana("Firmante Uno", "Credenciales=" + Base64("dom=;user=firmante;psw=clave"))));
				// A wrong password and text that is not Base64 both fail, so only the first call
				// uploads.
				Assert.False(Firmar(servidor.Ventana("Firmante Uno", "Credenciales=" + Base64("dom=;user=firmante;psw=otra"))));
				Assert.False(Firmar(servidor.Ventana("Firmante Uno", "Credenciales=%no base64%")));
				Assert.Single(servidor.Firmados);
			}
		}

		[Fact]
		public void EnviaLaCookieYAuthorizationEnCadaPeticion()
		{
			// Declared outside the using block so that Lineas can be read after Dispose has
			// stopped the server.
			Servidor servidor = new Servidor(Documento);
			using (servidor)
			{
				Assert.True(Firmar(servidor.Ventana("Firmante Uno", "CookieName=sesion", "CookieValue=abc", "CookiePath=/",
					"CookieDomain=127.0.0.1", "Authorization=Bearer xyz")));
			}
			// Both requests, the document fetch and the upload, must carry the same cookie and
			// Authorization header, in that order.
			Assert.Equal(new[] { "POST /xml 200", "POST /subir 200" }.Select(l => l + " Cookie: sesion=abc Authorization: Bearer xyz"), servidor.Lineas);
		}
	}
}
