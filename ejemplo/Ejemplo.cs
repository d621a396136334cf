// Does the part of the web page that embeds ClienteFirmante: sets its public properties from Nombre=Valor
// arguments, as the page does from its <param> tags, and calls executeFirmar() from a button.
using System;
using System.Drawing;
using System.Windows.Forms;
using telvevel.cliente;

namespace telvevel.ejemplo
{
	public class Ejemplo
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application.Run(CrearVentana(args));
		}

		public static Form CrearVentana(string[] args)
		{
			ClienteFirmante cliente = new ClienteFirmante();
			foreach (string argumento in args)
			{
				int igual = argumento.IndexOf('=');
				typeof(ClienteFirmante).GetProperty(argumento.Substring(0, igual)).SetValue(cliente, argumento.Substring(igual + 1), null);
			}
			Button firmar = new Button();
			firmar.Text = "Firmar";
			firmar.Location = new Point(16, 300);
			firmar.Click += delegate { Console.WriteLine("executeFirmar: " + cliente.executeFirmar()); };

			Form ventana = new Form();
			ventana.Text = "Ejemplo";
			ventana.ClientSize = new Size(600, 336);
			ventana.Controls.Add(cliente);
			ventana.Controls.Add(firmar);
			return ventana;
		}
	}
}
