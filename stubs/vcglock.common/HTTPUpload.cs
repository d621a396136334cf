// Stand-in for the maker's vcglock.common library, which can't be had: the multipart/form-data POST that ClienteFirmante calls.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace vcglock.common.http
{
	public class HTTPUpload
	{
		public static HttpWebResponse UploadData(string url, HTTPUploadContent[] partes, ICredentials credenciales, Cookie cookie, string authorization)
		{
			string limite = "----" + Guid.NewGuid().ToString("N");
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "multipart/form-data; boundary=" + limite;
			request.Credentials = credenciales;
			if (cookie != null)
			{
				request.CookieContainer = new CookieContainer();
				request.CookieContainer.Add(request.RequestUri, cookie);
			}
			if (!String.IsNullOrEmpty(authorization))
			{
				request.Headers[HttpRequestHeader.Authorization] = authorization;
			}

			MemoryStream cuerpo = new MemoryStream();
			foreach (HTTPUploadContent parte in partes)
			{
				string cabecera = "--" + limite + "\r\nContent-Disposition: form-data; name=\"" + parte.Campo + "\"";
				if (parte.NombreArchivo != null)
				{
					cabecera += "; filename=\"" + parte.NombreArchivo + "\"\r\nContent-Type: application/octet-stream";
				}
				Escribir(cuerpo, cabecera + "\r\n\r\n");
				cuerpo.Write(parte.Datos, 0, parte.Datos.Length);
				Escribir(cuerpo, "\r\n");
			}
			Escribir(cuerpo, "--" + limite + "--\r\n");

			request.ContentLength = cuerpo.Length;
			using (Stream salida = request.GetRequestStream())
			{
				cuerpo.WriteTo(salida);
			}
			return (HttpWebResponse)request.GetResponse();
		}

		private static void Escribir(Stream destino, string texto)
		{
			byte[] datos = Encoding.UTF8.GetBytes(texto);
			destino.Write(datos, 0, datos.Length);
		}
	}
}
