/*
 * Tests drive FormCodificar by reflection: each one gets a new shown form and a fresh temp folder,
 * writes small BMP images there, sets private fields or text boxes, calls private handlers and
 * helpers, and then reads fields and picture boxes back. The helpers replay the loading handlers
 * without their file dialogs, write minutiae files, and move the step counter "paso" forward with
 * GO clicks. That is how later-step tests reach their state. The assertions cover the step
 * sequence, the checks on the key and the a, c and m variables, how candidates are generated and
 * removed, and how the mark is embedded.
 */
namespace Practica.Tests
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;
	using Xunit;

	// The form's members are private: the tests reach them by reflection. Its dialogs and message boxes are modal, so the
	// tests follow the handlers past the file dialogs, and test the paths that end in a message through the methods they call.
	public class FormCodificarTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test has its own form and folder,
		/// and Dispose removes both.
		/// </summary>
		private readonly FormCodificar form = new FormCodificar();
		private readonly string carpeta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public FormCodificarTests()
		{
			Directory.CreateDirectory(carpeta);
			// Shown so that Visible reads true, which the first test checks.
			form.Show();
		}

		public void Dispose()
		{
			form.Dispose();
			Directory.Delete(carpeta, true);
		}

		private T Campo<T>(string nombre)
		{
			// GetField returns null for a misspelt name, so a typo shows up as a
			// NullReferenceException here, not as a failed assertion.
			return (T) typeof(FormCodificar).GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		private void Pon(string nombre, object valor)
		{
			typeof(FormCodificar).GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, valor);
		}

		private object Llama(string nombre, params object[] argumentos)
		{
			// Looked up by name alone; any exception the method throws arrives wrapped in a
			// TargetInvocationException.
			return typeof(FormCodificar).GetMethod(nombre, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, argumentos);
		}

		private TextBox Texto(string nombre)
		{
			return Campo<TextBox>(nombre);
		}

		private void GO()
		{
			// The form is passed as the sender, the way a click would pass it.
			Llama("buttonGO_Click", form, EventArgs.Empty);
		}

		private string Guarda(Bitmap imagen, string nombre)
		{
			// Written as BMP under the test folder, and the path is returned because the form
			// loads images from files.
			string ruta = Path.Combine(carpeta, nombre);
			imagen.Save(ruta, ImageFormat.Bmp);
			return ruta;
		}

		// Horizontal ridges, 3 dark rows in every 8, cut from column 45 to 55 between rows 24 and 75: each cut ridge ends
		// near column 44 and near column 56, the first at row 25. No pixel is black, so every bit can be marked.
		private string Huella()
		{
			Bitmap huella = new Bitmap(100, 100);
			for (int i = 0; i < 100; i++)
				for (int j = 0; j < 100; j++)
				{
					bool cresta = i % 8 < 3 && !(j >= 45 && j <= 55 && i >= 24 && i < 76);
					// Both greys are well clear of black, and the image mean lies strictly between
					// 60 and 200, so the stub's mean threshold treats exactly the darker pixels as
					// ridge.
					huella.SetPixel(j, i, cresta ? Color.FromArgb(60, 60, 60) : Color.FromArgb(200, 200, 200));
				}
			return Guarda(huella, "huella.bmp");
		}

		private string Marca()
		{
			Bitmap marca = new Bitmap(8, 4);
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 8; j++)
					marca.SetPixel(j, i, (i + j) % 3 == 0 ? Color.White : Color.Black);
			return Guarda(marca, "marca.bmp");
		}

		// buttonFinger_Click past its dialog, in its order.
		private void CargaHuella(string ruta)
		{
			// STOP comes first so that "paso" goes back to 0 even if a test had moved it forward.
			Llama("buttonSTOP_Click", form, EventArgs.Empty);
			Texto("textC").Text = "";
			Texto("textA").Text = "";
			Texto("textM").Text = "";
			Texto("textFinger").Text = ruta;
			Bitmap huella = new Bitmap(ruta);
			Pon("bFinger", huella);
			Campo<PictureBox>("pictureFinger").Image = huella;
			Pon("tFinger", Llama("PasaTablaFinger"));
			Pon("G", Llama("Gradiente"));
			Pon("B", Llama("MaxGradiente"));
		}

		// buttonWater_Click past its dialog, before step 3.
		private void CargaMarca(string ruta)
		{
			Texto("textWater").Text = ruta;
			Bitmap marca = new Bitmap(ruta);
			Pon("bWater", marca);
			Campo<PictureBox>("pictureWater").Image = marca;
			Pon("tWater", Llama("PasaTablaWater"));
			Texto("textAnchoW").Text = marca.Width.ToString();
			Texto("textAltoW").Text = marca.Height.ToString();
		}

		private void LeeMinucias(params string[] lineas)
		{
			// A random name lets one test read several minutiae files without overwriting any of
			// them.
			string ruta = Path.Combine(carpeta, Path.GetRandomFileName());
			File.WriteAllLines(ruta, lineas);
			// Lines are "column row" like the stub's output, and the tests expect each stored
			// point as [row, column].
			Pon("tPuntosS", Llama("leeFicheroMinucias", ruta));
		}

		// Both images loaded, two minutiae read from a file, then GO at step 2 and at step 3 with these values.
		private void HastaPaso3(string p, string a, string c, string m)
		{
			CargaHuella(Huella());
			CargaMarca(Marca());
			// These are the two cut ridge ends on row 25 that Huella describes.
			LeeMinucias("44 25", "56 25");
			// Setting step 2 skips the extractor; the first GO runs step 2, the values are typed
			// in, and the second GO runs step 3.
			Pon("paso", 2);
			GO();
			Texto("textP").Text = p;
			Texto("textA").Text = a;
			Texto("textC").Text = c;
			Texto("textM").Text = m;
			GO();
		}

		private static int ColorEn(Bitmap imagen, int[] punto)
		{
			// Points are [row, column], while GetPixel takes column first.
			return imagen.GetPixel(punto[1], punto[0]).ToArgb();
		}

		[Fact]
		public void AlArrancarSeAbreLaVentanaConLasImagenesDeSusBotones()
		{
			Assert.True(form.Visible);
			Assert.Equal("Codificar", form.Text);
			Assert.Equal(4, form.Controls.OfType<GroupBox>().Count());
			foreach (string boton in new[] { "buttonFinger", "buttonWater", "buttonGuardar" })
				Assert.NotNull(Campo<Button>(boton).Image);
		}

		[Fact]
		public void CargarUnaHuellaReiniciaElProcesoYCalculaGrisesYGradiente()
		{
			// The state is moved forward first so the load can be seen resetting it.
			Pon("paso", 4);
			Texto("textA").Text = "5";
			Bitmap huella = new Bitmap(100, 100);
			for (int i = 0; i < 100; i++)
				for (int j = 0; j < 100; j++)
					huella.SetPixel(j, i, j < 50 ? Color.FromArgb(100, 100, 100) : Color.FromArgb(200, 100, 0));
			CargaHuella(Guarda(huella, "borde.bmp"));

			Assert.Equal(0, Campo<int>("paso"));
			Assert.Equal("", Texto("textA").Text);
			Assert.NotNull(Campo<PictureBox>("pictureFinger").Image);
			int[][] gris = Campo<int[][]>("tFinger");
			Assert.Equal(100, gris[10][10]);
			// (200,100,0) gives 115 where the plain channel mean would be 100, so the table is not
			// that mean.
			Assert.Equal(115, gris[10][60]);
			int[][] gradiente = Campo<int[][]>("G");
			Assert.Equal(0, gradiente[10][10]);
			// Columns 49 and 50 each straddle the edge: with weights 1, 2 and 1, one side sums to
			// 4×115=460 and the other to 4×100=400.
			Assert.Equal(460 - 400, gradiente[10][49]);
			Assert.Equal(460 - 400, gradiente[10][50]);
			// The top-left corner's one-sided sums, 2*100+100 twice, are the largest of all.
			Assert.Equal(600, Campo<int>("B"));
		}

		[Fact]
		public void CargarUnaMarcaDaSusMedidasYUnBitPorPixelDeRojo255()
		{
			Bitmap marca = new Bitmap(3, 2);
			marca.SetPixel(0, 0, Color.White);
			marca.SetPixel(1, 0, Color.FromArgb(254, 255, 255));
			marca.SetPixel(2, 0, Color.Red);
			marca.SetPixel(0, 1, Color.Black);
			marca.SetPixel(1, 1, Color.White);
			marca.SetPixel(2, 1, Color.Black);
			CargaMarca(Guarda(marca, "marca.bmp"));

			Assert.Equal("3", Texto("textAnchoW").Text);
			Assert.Equal("2", Texto("textAltoW").Text);
			// Only a red channel of exactly 255 gives 1: white and pure red do, (254,255,255) and
			// black do not.
			Assert.Equal(new[] { new[] { 1, 0, 1 }, new[] { 0, 1, 0 } }, Campo<int[][]>("tWater"));
		}

		[Fact]
		public void GoBuscaLasMinuciasConElAyudanteLasMuestraYLasSenalaEnRojo()
		{
			CargaHuella(Huella());
			CargaMarca(Marca());
			// Deleted first so that a file left by an earlier run cannot be read as this run's
			// output.
			string texto = Path.Combine(Application.StartupPath, "Minucias", "salida0.txt");
			File.Delete(texto);
			GO();
			// Step 0 launches the extractor and enables STOP; the next two clicks run steps 1 and
			// 2.
			Assert.True(Campo<Button>("buttonSTOP").Enabled);
			GO();
			GO();

			Assert.Equal(new Size(100, 100), Campo<PictureBox>("picture1").Image.Size);
			int n = Campo<int>("numMinucias");
			int[][] minucias = Campo<int[][]>("tPuntosS");
			Bitmap senaladas = (Bitmap) Campo<PictureBox>("picture2").Image;
			Assert.InRange(n, 1, 100);
			for (int k = 0; k < n; k++)
			{
				// The stub ignores a 10-pixel border, so on a 100-pixel image both coordinates lie
				// in 10..89.
				Assert.InRange(minucias[k][0], 10, 89);
				Assert.InRange(minucias[k][1], 10, 89);
				Assert.Equal(Color.Red.ToArgb(), ColorEn(senaladas, minucias[k]));
			}
			// At least one minutia lies within 3 pixels of row 25, column 44, where the first cut
			// ridge ends.
			Assert.Contains(minucias.Take(n), x => Math.Abs(x[0] - 25) <= 3 && Math.Abs(x[1] - 44) <= 3);
			Assert.Equal(3, Campo<int>("paso"));
		}

		[Theory]
		[InlineData(1234)]
		[InlineData(1)]
		public void Paso3ConSoloLaClaveGeneraLasVariablesYSenalaLosCandidatosEnAzul(int p)
		{
			HastaPaso3(p.ToString(), "", "", "");

			int a = Campo<int>("a"), c = Campo<int>("c"), m = Campo<int>("m");
			Assert.Equal(new[] { a.ToString(), c.ToString(), m.ToString() }, new[] { Texto("textA").Text, Texto("textC").Text, Texto("textM").Text });
			Assert.True((bool) Llama("ValidaAux"));
			Assert.False(Texto("textP").Enabled || Texto("textA").Enabled || Texto("textC").Enabled || Texto("textM").Enabled);
			int[][] puntos = Campo<int[][]>("tPuntos");
			// Worked example: if t1 were 200, the point would be [200/96+2, 200%96+2] = [4, 10],
			// inside the 96×96 interior 2..97.
			int t1 = (a * p + c) % (m + 1);
			Assert.Equal(new[] { t1 / 96 + 2, t1 % 96 + 2 }, puntos[1]);
			Bitmap candidatos = (Bitmap) Campo<PictureBox>("picture2").Image;
			for (int k = 0; k < m; k++)
			{
				Assert.InRange(puntos[k][0], 2, 97);
				Assert.InRange(puntos[k][1], 2, 97);
				Assert.Equal(Color.Blue.ToArgb(), ColorEn(candidatos, puntos[k]));
			}
			Assert.Equal(4, Campo<int>("paso"));
		}

		[Fact]
		public void Paso3ConTodasLasVariablesValidasLasUsa()
		{
			HastaPaso3("1234", "5", "3", "9001");

			Assert.Equal(9001, Campo<int>("m"));
			Assert.Equal("5", Texto("textA").Text);
			Assert.False(Texto("textM").Enabled);
			// m+1 entries for m=9001.
			Assert.Equal(9002, Campo<int[][]>("tPuntos").Length);
			Assert.Equal(4, Campo<int>("paso"));
		}

		[Fact]
		public void Paso4QuitaLosCandidatosSobreMinuciasYSenalaEnVerdeLosQueSeCambian()
		{
			HastaPaso3("1234", "5", "3", "9001");
			int[][] puntos = Campo<int[][]>("tPuntos");
			int[][] antes = puntos.Select(x => (int[]) x.Clone()).ToArray();
			int[][] sobre = antes.Where(x => x[0] >= 10 && x[1] >= 10).Take(2).ToArray();
			// Written back column first, which is the file's order.
			LeeMinucias(sobre.Select(x => x[1] + " " + x[0]).ToArray());
			GO();

			for (int i = 0; i < 9001; i++)
				Assert.Equal(sobre.Any(x => x.SequenceEqual(antes[i])), puntos[i][0] == -1);
			Bitmap cambian = (Bitmap) Campo<PictureBox>("picture3").Image;
			// Only the first 32 entries are checked, matching the 32 mark pixels.
			for (int k = 0; k < 32; k++)
				if (puntos[k][0] != -1)
					Assert.Equal(Color.Green.ToArgb(), ColorEn(cambian, puntos[k]));
			Assert.Equal(5, Campo<int>("paso"));
		}

		[Fact]
		public void Paso5MeteLaMarcaYCadaBitSeLeeContraSusCuatroVecinos()
		{
			HastaPaso3("1234", "5", "3", "9001");
			GO();
			GO();

			Bitmap marcada = (Bitmap) Campo<PictureBox>("picture4").Image;
			int[][] puntos = Campo<int[][]>("tPuntos");
			int[][] bits = Campo<int[][]>("tWater");
			int conta = 0;
			// Candidates are taken in order, skipping removed ones, one for each mark bit in
			// row-major order.
			for (int k = 0; k < 4; k++)
				for (int l = 0; l < 8; l++)
				{
					while (puntos[conta][0] == -1)
						conta++;
					int x = puntos[conta][0], y = puntos[conta][1];
					conta++;
					int vecinos = marcada.GetPixel(y, x - 1).R + marcada.GetPixel(y, x + 1).R + marcada.GetPixel(y - 1, x).R + marcada.GetPixel(y + 1, x).R;
					// Integer division of the four-neighbour red sum. A bit 1 must leave the pixel
					// no darker than that mean, and a bit 0 no brighter.
					int r = marcada.GetPixel(y, x).R - vecinos / 4;
					Assert.True(bits[k][l] == 1 ? r >= 0 : r <= 0);
				}
			Assert.InRange(Convert.ToDouble(Texto("textQ").Text), 0.1, 49.9);
			Assert.True(Campo<PictureBox>("picture4").Visible);
			Assert.True(Campo<Button>("buttonGuardar").Enabled);
			Assert.False(Campo<Button>("buttonGO").Enabled);
		}

		[Fact]
		public void MeteMarcaFallaCuandoUnBitUnoCaeEnUnPixelNegro()
		{
			HastaPaso3("1234", "5", "3", "9001");
			// This GO runs step 4, so embedding has not happened yet.
			GO();
			int[][] puntos = Campo<int[][]>("tPuntos");
			// The first candidate's grey is forced to 0, and the copy in tFW is refreshed so
			// MeteMarca sees it.
			Campo<int[][]>("tFinger")[puntos[0][0]][puntos[0][1]] = 0;
			Pon("tFW", Llama("CopiaMatriz", Campo<int[][]>("tFinger"), 100, 100));

			Assert.Equal(1, Campo<int[][]>("tWater")[0][0]);
			Assert.False((bool) Llama("MeteMarca"));
		}

		[Fact]
		public void StopVuelveAlPaso0()
		{
			// The form is put into a late-step state first, so each assertion shows STOP changing
			// something.
			Pon("paso", 5);
			Llama("CambiaVisibilidadVariables", false);
			Campo<Button>("buttonGuardar").Enabled = true;
			Campo<Button>("buttonGO").Enabled = false;
			Campo<Button>("buttonSTOP").Enabled = true;
			Llama("buttonSTOP_Click", form, EventArgs.Empty);

			Assert.Equal(0, Campo<int>("paso"));
			foreach (string imagen in new[] { "picture1", "picture2", "picture3", "picture4" })
				Assert.False(Campo<PictureBox>(imagen).Visible);
			Assert.True(Texto("textP").Enabled && Texto("textA").Enabled && Texto("textC").Enabled && Texto("textM").Enabled);
			Assert.False(Campo<Button>("buttonGuardar").Enabled);
			Assert.True(Campo<Button>("buttonGO").Enabled);
			Assert.False(Campo<Button>("buttonSTOP").Enabled);
		}

		[Fact]
		public void SobreGoUnaEtiquetaDiceElSiguientePaso()
		{
			string[] textos = { "Buscar las minucias de la huella", "Visualizar las minucias encontradas", "Señalar las minucias en la huella",
				"Señalar pixeles candidatos", "Señalar pixeles que se van a modificar", "Mostrar la huella con la marca de agua", "Ya se han realizado todos los pasos" };
			Label etiqueta = Campo<Label>("label");
			// Each step value from 0 to 6 has its own text, and the last one is the text for all
			// steps done.
			for (int paso = 0; paso < textos.Length; paso++)
			{
				Pon("paso", paso);
				Llama("buttonGO_MouseHover", form, EventArgs.Empty);
				Assert.True(etiqueta.Visible);
				Assert.Equal(textos[paso], etiqueta.Text);
				Llama("buttonGO_MouseLeave", form, EventArgs.Empty);
				Assert.False(etiqueta.Visible);
			}
		}

		[Theory]
		[InlineData("0", false)]
		[InlineData("1", true)]
		[InlineData("9214", true)]
		[InlineData("9215", false)]
		[InlineData("x", false)]
		public void LaClaveVaDeUnoAlTamanoInteriorMenosDos(string p, bool valida)
		{
			CargaHuella(Huella());
			Texto("textP").Text = p;
			Assert.Equal(valida, (bool) Llama("validaP"));
		}

		[Theory]
		[InlineData("1234", "", "", "", 0)]
		[InlineData("1234", "5", "", "", 1)]
		[InlineData("1234", "5", "3", "9001", 3)]
		[InlineData("1234", "5", "3", "9003", -1)]   // c divides m
		[InlineData("7", "5", "3", "9002", -1)]      // the prime key divides m, but not a-1
		[InlineData("1234", "6", "3", "9004", -1)]   // 4 divides m, but not a-1
		[InlineData("1234", "9002", "3", "9001", -1)] // a not below m
		[InlineData("1234", "5", "x", "9001", -1)]
		public void LasVariablesSeDanTodasYValidasONinguna(string p, string a, string c, string m, int resultado)
		{
			CargaHuella(Huella());
			Texto("textP").Text = p;
			Texto("textA").Text = a;
			Texto("textC").Text = c;
			Texto("textM").Text = m;
			// validaP runs first so the key is parsed before ValidaVariables uses it.
			Llama("validaP");
			Assert.Equal(resultado, (int) Llama("ValidaVariables"));
			// The text boxes are locked only when all the variables are accepted.
			Assert.Equal(resultado != 3, Texto("textA").Enabled);
		}

		[Fact]
		public void CalculaPuntosFallaConUnaMDemasiadoGrandeParaLaHuella()
		{
			CargaHuella(Huella());
			Pon("p", 1234);
			Pon("a", 5);
			Pon("c", 3);
			// 20001 is more than the 9216 interior pixels of a 100×100 fingerprint.
			Pon("m", 20001);
			Assert.False((bool) Llama("CalculaPuntos"));
		}

		[Fact]
		public void QuitaPuntosSingularesFallaConMenosCandidatosLibresQuePixelesDeMarca()
		{
			Pon("bWater", new Bitmap(2, 1));
			Pon("m", 3);
			Pon("tPuntos", new[] { new[] { 5, 5 }, new[] { 6, 6 }, new[] { 7, 7 }, new[] { 8, 8 } });
			Pon("tPuntosS", new[] { new[] { 5, 5 }, new[] { 6, 6 } });
			Pon("numMinucias", 2);
			// Of the first three entries, two lie on minutiae, which leaves one free candidate for
			// a 2-pixel mark.
			Assert.False((bool) Llama("QuitaPuntosSingulares"));
			Assert.Equal(new[] { -1, -1, 7 }, Campo<int[][]>("tPuntos").Take(3).Select(x => x[0]));
		}

		[Fact]
		public void UnoNoEsPrimo()
		{
			// 0 and 1 count as not prime; 97 checks a prime with no small factors.
			Assert.Equal(new[] { false, false, true, true, false, true }, new[] { 0, 1, 2, 3, 4, 97 }.Select(n => (bool) Llama("esPrimo", n)));
		}
	}
}
