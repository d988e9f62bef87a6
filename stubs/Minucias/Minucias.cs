// Stand-in for the outside minutiae extractor that FormCodificar starts in step 0; the real one is not part of the project.
// Minucias huella imagenSalida textoSalida: the ridges (darker than the mean grey) are thinned to a one-pixel skeleton
// (Zhang-Suen); a skeleton pixel with crossing number 1 (ridge ending) or 3 (bifurcation) more than 10 pixels from the
// border is a minutia. The text gets one a line, "column row"; the image is the skeleton with the minutiae in red.
namespace Practica
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;

	public class Minucias
	{
		static void Main(string[] args)
		{
			File.Delete(args[2]);
			Bitmap huella = new Bitmap(args[0]);
			int alto = huella.Height, ancho = huella.Width;
			int[,] gris = new int[alto, ancho];
			long suma = 0;
			for (int i = 0; i < alto; i++)
				for (int j = 0; j < ancho; j++)
				{
					Color c = huella.GetPixel(j, i);
					gris[i, j] = (c.R + c.G + c.B) / 3;
					suma += gris[i, j];
				}
			long umbral = suma / (alto * ancho);
			bool[,] cresta = new bool[alto, ancho];
			for (int i = 1; i < alto - 1; i++)
				for (int j = 1; j < ancho - 1; j++)
					cresta[i, j] = gris[i, j] < umbral;
			Adelgaza(cresta, alto, ancho);

			Bitmap salida = new Bitmap(ancho, alto);
			for (int i = 0; i < alto; i++)
				for (int j = 0; j < ancho; j++)
					salida.SetPixel(j, i, cresta[i, j] ? Color.Black : Color.White);
			StringWriter texto = new StringWriter();
			for (int i = 10; i < alto - 10; i++)
				for (int j = 10; j < ancho - 10; j++)
				{
					int cruces = cresta[i, j] ? Transiciones(Vecinos(cresta, i, j)) : 0;
					if (cruces == 1 || cruces == 3)
					{
						texto.WriteLine(j + " " + i);
						for (int x = -1; x <= 1; x++)
							for (int y = -1; y <= 1; y++)
								salida.SetPixel(j + y, i + x, Color.Red);
					}
				}
			salida.Save(args[1], ImageFormat.Bmp);
			// The text is written last and appears whole, so that whoever waits for it finds the image finished.
			File.WriteAllText(args[2] + ".tmp", texto.ToString());
			File.Move(args[2] + ".tmp", args[2]);
		}

		// Zhang-Suen: two sub-passes, repeated until no pixel is removed.
		private static void Adelgaza(bool[,] cresta, int alto, int ancho)
		{
			bool cambio = true;
			while (cambio)
			{
				cambio = false;
				for (int pasada = 0; pasada < 2; pasada++)
				{
					List<Point> borrar = new List<Point>();
					for (int i = 1; i < alto - 1; i++)
						for (int j = 1; j < ancho - 1; j++)
						{
							if (!cresta[i, j])
								continue;
							int[] v = Vecinos(cresta, i, j);
							int n = v[0] + v[1] + v[2] + v[3] + v[4] + v[5] + v[6] + v[7];
							bool lado = pasada == 0 ? v[0] * v[2] * v[4] == 0 && v[2] * v[4] * v[6] == 0
								: v[0] * v[2] * v[6] == 0 && v[0] * v[4] * v[6] == 0;
							if (n >= 2 && n <= 6 && Transiciones(v) == 1 && lado)
								borrar.Add(new Point(j, i));
						}
					foreach (Point b in borrar)
						cresta[b.Y, b.X] = false;
					cambio |= borrar.Count > 0;
				}
			}
		}

		// The eight neighbours clockwise from the one above.
		private static int[] Vecinos(bool[,] cresta, int i, int j)
		{
			bool[] v = { cresta[i-1, j], cresta[i-1, j+1], cresta[i, j+1], cresta[i+1, j+1],
				cresta[i+1, j], cresta[i+1, j-1], cresta[i, j-1], cresta[i-1, j-1] };
			return Array.ConvertAll(v, x => x ? 1 : 0);
		}

		// The 0-to-1 steps around the neighbours: Zhang-Suen's A(P), and the crossing number.
		private static int Transiciones(int[] v)
		{
			int t = 0;
			for (int k = 0; k < 8; k++)
				if (v[k] == 0 && v[(k + 1) % 8] == 1)
					t++;
			return t;
		}
	}
}
