// Stand-in for the maker's vcglock.common library, which can't be had: one part of a multipart/form-data body.
namespace vcglock.common.http
{
	public class HTTPUploadContent
	{
		internal readonly byte[] Datos;
		internal readonly string NombreArchivo;
		internal readonly string Campo;

		/// <summary>
		/// Un campo de formulario cuando nombreArchivo es null, si no un archivo con ese nombre.
		/// </summary>
		public HTTPUploadContent(byte[] datos, string nombreArchivo, string campo)
		{
			this.Datos = datos;
			this.NombreArchivo = nombreArchivo;
			this.Campo = campo;
		}
	}
}
