/*
 * Hides a binary watermark in a grayscale fingerprint image, one step per click of GO. Loading the
 * fingerprint turns it into a luminance table and a Sobel-style gradient map, and loading the
 * watermark turns its red channel into bits. The paso field drives buttonGO_Click through its
 * steps: an external helper writes the minutiae, which are read back and drawn; a linear
 * congruential sequence seeded with the secret key p yields candidate pixels; candidates lying on
 * minutiae are dropped; and MeteMarca raises or lowers each kept pixel with a growing strength q
 * until every bit reads back against its neighbours. All state between clicks lives in the fields,
 * so the steps must run in order.
 */
namespace Practica
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	
	
	public class FormCodificar : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureFinger;
		private System.Windows.Forms.Button buttonFinger;
		private System.Windows.Forms.TextBox textFinger;
		private System.Windows.Forms.OpenFileDialog dialogoAbrirImagen;
		private System.Windows.Forms.Button buttonWater;
		private System.Windows.Forms.TextBox textWater;
		private System.Windows.Forms.PictureBox pictureWater;
		private System.Windows.Forms.TextBox textFW;
		private System.Windows.Forms.SaveFileDialog dialogoGuardarImagen;
		private System.Windows.Forms.Label labelP;
		private System.Windows.Forms.Label labelA;
		private System.Windows.Forms.Label labelC;
		private System.Windows.Forms.Label labelM;
		private System.Windows.Forms.TextBox textP;
		private System.Windows.Forms.TextBox textA;
		private System.Windows.Forms.TextBox textC;
		private System.Windows.Forms.TextBox textM;
		private System.Windows.Forms.Label labelQ;
		private System.Windows.Forms.TextBox textQ;
		private System.Windows.Forms.Button buttonGuardar;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textAnchoW;
		private System.Windows.Forms.TextBox textAltoW;
		private System.Windows.Forms.PictureBox picture1;
		private System.Windows.Forms.PictureBox picture2;
		private System.Windows.Forms.PictureBox picture3;
		private System.Windows.Forms.Button buttonGO;
		private System.Windows.Forms.Button buttonSTOP;
		private System.Windows.Forms.PictureBox picture4;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label label;

		/// <summary>
		/// bAux holds the last overlay drawn by RedondeaPixeles, and bFW holds the marked image
		/// built from tFW.
		/// </summary>
		private Bitmap bFinger, bWater, bFW, bMinucias, bAux;
		
		/// <summary>
		/// Index of the step that the next GO click runs, from 0 to 6. At 6 all steps are done and
		/// GO does nothing.
		/// </summary>
		private int paso = 0;
		private int contador = 0;
		/// <summary>
		/// All tables are indexed [row][column]: tFinger holds luminance from 0 to 255, tWater
		/// holds 0 or 1 per watermark pixel, G holds the gradient magnitude, and tFW holds the
		/// marked luminance.
		/// </summary>
		private int[][] tFinger, tWater, G, tFW;
		/// <summary>
		/// B is the largest gradient found by MaxGradiente. In CalculaPuntos, a, c and p are the
		/// multiplier, increment and seed of the sequence, and m+1 is its modulus.
		/// </summary>
		private int B, a, c, m, p;
		/// <summary>
		/// Both tables store pixels as {row, column}. A dropped candidate in tPuntos has its row
		/// set to -1. Only the first numMinucias rows of tPuntosS are filled.
		/// </summary>
		private int[][] tPuntos, tPuntosS;
		private String MinExe, MinSalTex, MinSalImg;
		/// <summary>
		/// Started in step 0 and waited on in step 1.
		/// </summary>
		private System.Diagnostics.Process procesoMinucias;
		private int numMinucias; 

		public FormCodificar()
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
			// Managed components are released only on an explicit Dispose call, not from a
			// finalizer; the base call runs in both cases.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormCodificar));
			this.pictureFinger = new System.Windows.Forms.PictureBox();
			this.buttonFinger = new System.Windows.Forms.Button();
			this.textFinger = new System.Windows.Forms.TextBox();
			this.dialogoAbrirImagen = new System.Windows.Forms.OpenFileDialog();
			this.buttonWater = new System.Windows.Forms.Button();
			this.pictureWater = new System.Windows.Forms.PictureBox();
			this.textWater = new System.Windows.Forms.TextBox();
			this.textFW = new System.Windows.Forms.TextBox();
			this.labelP = new System.Windows.Forms.Label();
			this.labelA = new System.Windows.Forms.Label();
			this.labelC = new System.Windows.Forms.Label();
			this.labelM = new System.Windows.Forms.Label();
			this.textP = new System.Windows.Forms.TextBox();
			this.textA = new System.Windows.Forms.TextBox();
			this.textC = new System.Windows.Forms.TextBox();
			this.textM = new System.Windows.Forms.TextBox();
			this.dialogoGuardarImagen = new System.Windows.Forms.SaveFileDialog();
			this.labelQ = new System.Windows.Forms.Label();
			this.textQ = new System.Windows.Forms.TextBox();
			this.buttonGuardar = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.textAnchoW = new System.Windows.Forms.TextBox();
			this.textAltoW = new System.Windows.Forms.TextBox();
			this.picture1 = new System.Windows.Forms.PictureBox();
			this.picture2 = new System.Windows.Forms.PictureBox();
			this.picture3 = new System.Windows.Forms.PictureBox();
			this.picture4 = new System.Windows.Forms.PictureBox();
			this.buttonGO = new System.Windows.Forms.Button();
			this.buttonSTOP = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.label = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureFinger
			// 
			this.pictureFinger.Location = new System.Drawing.Point(40, 40);
			this.pictureFinger.Name = "pictureFinger";
			this.pictureFinger.Size = new System.Drawing.Size(136, 128);
			this.pictureFinger.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureFinger.TabIndex = 0;
			this.pictureFinger.TabStop = false;
			// 
			// buttonFinger
			// 
			this.buttonFinger.Image = ((System.Drawing.Image)(resources.GetObject("buttonFinger.Image")));
			this.buttonFinger.Location = new System.Drawing.Point(272, 16);
			this.buttonFinger.Name = "buttonFinger";
			this.buttonFinger.Size = new System.Drawing.Size(24, 24);
			this.buttonFinger.TabIndex = 1;
			this.buttonFinger.Click += new System.EventHandler(this.buttonFinger_Click);
			// 
			// textFinger
			// 
			this.textFinger.Location = new System.Drawing.Point(952, 8);
			this.textFinger.Name = "textFinger";
			this.textFinger.Size = new System.Drawing.Size(16, 20);
			this.textFinger.TabIndex = 25;
			this.textFinger.Text = "";
			this.textFinger.Visible = false;
			// 
			// dialogoAbrirImagen
			// 
			this.dialogoAbrirImagen.DefaultExt = "bmp";
			this.dialogoAbrirImagen.Filter = "Archivos de imagen(*.BMP;*.JPG;*.TIFF)|*.bmp;*.jpg;*.tiff";
			this.dialogoAbrirImagen.Title = "Seleccione una imagen";
			// 
			// buttonWater
			// 
			this.buttonWater.Image = ((System.Drawing.Image)(resources.GetObject("buttonWater.Image")));
			this.buttonWater.Location = new System.Drawing.Point(216, 24);
			this.buttonWater.Name = "buttonWater";
			this.buttonWater.Size = new System.Drawing.Size(24, 24);
			this.buttonWater.TabIndex = 2;
			this.buttonWater.Click += new System.EventHandler(this.buttonWater_Click);
			// 
			// pictureWater
			// 
			this.pictureWater.Location = new System.Drawing.Point(400, 40);
			this.pictureWater.Name = "pictureWater";
			this.pictureWater.Size = new System.Drawing.Size(144, 80);
			this.pictureWater.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureWater.TabIndex = 5;
			this.pictureWater.TabStop = false;
			// 
			// textWater
			// 
			this.textWater.Location = new System.Drawing.Point(952, 56);
			this.textWater.Name = "textWater";
			this.textWater.Size = new System.Drawing.Size(16, 20);
			this.textWater.TabIndex = 26;
			this.textWater.Text = "";
			this.textWater.Visible = false;
			// 
			// textFW
			// 
			this.textFW.Location = new System.Drawing.Point(952, 32);
			this.textFW.Name = "textFW";
			this.textFW.Size = new System.Drawing.Size(16, 20);
			this.textFW.TabIndex = 29;
			this.textFW.Text = "";
			this.textFW.Visible = false;
			// 
			// labelP
			// 
			this.labelP.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelP.ForeColor = System.Drawing.SystemColors.Highlight;
			this.labelP.Location = new System.Drawing.Point(16, 40);
			this.labelP.Name = "labelP";
			this.labelP.Size = new System.Drawing.Size(96, 16);
			this.labelP.TabIndex = 10;
			this.labelP.Text = "Clave Secreta (p):";
			// 
			// labelA
			// 
			this.labelA.ForeColor = System.Drawing.SystemColors.Highlight;
			this.labelA.Location = new System.Drawing.Point(736, 80);
			this.labelA.Name = "labelA";
			this.labelA.Size = new System.Drawing.Size(16, 16);
			this.labelA.TabIndex = 11;
			this.labelA.Text = "a";
			// 
			// labelC
			// 
			this.labelC.ForeColor = System.Drawing.SystemColors.Highlight;
			this.labelC.Location = new System.Drawing.Point(736, 112);
			this.labelC.Name = "labelC";
			this.labelC.Size = new System.Drawing.Size(16, 16);
			this.labelC.TabIndex = 12;
			this.labelC.Text = "c";
			// 
			// labelM
			// 
			this.labelM.ForeColor = System.Drawing.SystemColors.Highlight;
			this.labelM.Location = new System.Drawing.Point(736, 144);
			this.labelM.Name = "labelM";
			this.labelM.Size = new System.Drawing.Size(24, 16);
			this.labelM.TabIndex = 13;
			this.labelM.Text = "m";
			// 
			// textP
			// 
			this.textP.Location = new System.Drawing.Point(120, 32);
			this.textP.Name = "textP";
			this.textP.Size = new System.Drawing.Size(56, 20);
			this.textP.TabIndex = 3;
			this.textP.Text = "";
			// 
			// textA
			// 
			this.textA.Location = new System.Drawing.Point(800, 80);
			this.textA.Name = "textA";
			this.textA.Size = new System.Drawing.Size(56, 20);
			this.textA.TabIndex = 4;
			this.textA.Text = "";
			// 
			// textC
			// 
			this.textC.Location = new System.Drawing.Point(800, 112);
			this.textC.Name = "textC";
			this.textC.Size = new System.Drawing.Size(56, 20);
			this.textC.TabIndex = 5;
			this.textC.Text = "";
			// 
			// textM
			// 
			this.textM.Location = new System.Drawing.Point(800, 144);
			this.textM.Name = "textM";
			this.textM.Size = new System.Drawing.Size(56, 20);
			this.textM.TabIndex = 6;
			this.textM.Text = "";
			// 
			// dialogoGuardarImagen
			// 
			this.dialogoGuardarImagen.DefaultExt = "jpg";
			this.dialogoGuardarImagen.Title = "Indique donde desea guardar la imagen marcada";
			// 
			// labelQ
			// 
			this.labelQ.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelQ.ForeColor = System.Drawing.SystemColors.Highlight;
			this.labelQ.Location = new System.Drawing.Point(696, 32);
			this.labelQ.Name = "labelQ";
			this.labelQ.Size = new System.Drawing.Size(112, 32);
			this.labelQ.TabIndex = 18;
			this.labelQ.Text = " Fuerza de empotramiento (q)";
			// 
			// textQ
			// 
			this.textQ.Enabled = false;
			this.textQ.Location = new System.Drawing.Point(816, 32);
			this.textQ.Name = "textQ";
			this.textQ.Size = new System.Drawing.Size(88, 20);
			this.textQ.TabIndex = 19;
			this.textQ.Text = "";
			// 
			// buttonGuardar
			// 
			this.buttonGuardar.Enabled = false;
			this.buttonGuardar.Image = ((System.Drawing.Image)(resources.GetObject("buttonGuardar.Image")));
			this.buttonGuardar.Location = new System.Drawing.Point(912, 416);
			this.buttonGuardar.Name = "buttonGuardar";
			this.buttonGuardar.Size = new System.Drawing.Size(32, 24);
			this.buttonGuardar.TabIndex = 20;
			this.buttonGuardar.Click += new System.EventHandler(this.buttonGuardar_Click);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label1.Location = new System.Drawing.Point(16, 176);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 22;
			this.label1.Text = "Ancho";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.ForeColor = System.Drawing.SystemColors.Highlight;
			this.label2.Location = new System.Drawing.Point(16, 200);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(24, 16);
			this.label2.TabIndex = 23;
			this.label2.Text = "Alto";
			// 
			// textAnchoW
			// 
			this.textAnchoW.Enabled = false;
			this.textAnchoW.Location = new System.Drawing.Point(64, 176);
			this.textAnchoW.Name = "textAnchoW";
			this.textAnchoW.Size = new System.Drawing.Size(40, 20);
			this.textAnchoW.TabIndex = 24;
			this.textAnchoW.Text = "";
			// 
			// textAltoW
			// 
			this.textAltoW.Enabled = false;
			this.textAltoW.Location = new System.Drawing.Point(64, 200);
			this.textAltoW.Name = "textAltoW";
			this.textAltoW.Size = new System.Drawing.Size(40, 20);
			this.textAltoW.TabIndex = 25;
			this.textAltoW.Text = "";
			// 
			// picture1
			// 
			this.picture1.Location = new System.Drawing.Point(64, 384);
			this.picture1.Name = "picture1";
			this.picture1.Size = new System.Drawing.Size(152, 144);
			this.picture1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picture1.TabIndex = 28;
			this.picture1.TabStop = false;
			// 
			// picture2
			// 
			this.picture2.Location = new System.Drawing.Point(288, 384);
			this.picture2.Name = "picture2";
			this.picture2.Size = new System.Drawing.Size(152, 144);
			this.picture2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picture2.TabIndex = 29;
			this.picture2.TabStop = false;
			// 
			// picture3
			// 
			this.picture3.Location = new System.Drawing.Point(504, 384);
			this.picture3.Name = "picture3";
			this.picture3.Size = new System.Drawing.Size(152, 144);
			this.picture3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picture3.TabIndex = 30;
			this.picture3.TabStop = false;
			// 
			// picture4
			// 
			this.picture4.Location = new System.Drawing.Point(728, 384);
			this.picture4.Name = "picture4";
			this.picture4.Size = new System.Drawing.Size(152, 144);
			this.picture4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picture4.TabIndex = 31;
			this.picture4.TabStop = false;
			// 
			// buttonGO
			// 
			this.buttonGO.Location = new System.Drawing.Point(48, 40);
			this.buttonGO.Name = "buttonGO";
			this.buttonGO.Size = new System.Drawing.Size(88, 24);
			this.buttonGO.TabIndex = 7;
			this.buttonGO.Text = "GO!";
			this.buttonGO.Click += new System.EventHandler(this.buttonGO_Click);
			this.buttonGO.MouseHover += new System.EventHandler(this.buttonGO_MouseHover);
			this.buttonGO.MouseLeave += new System.EventHandler(this.buttonGO_MouseLeave);
			// 
			// buttonSTOP
			// 
			this.buttonSTOP.Enabled = false;
			this.buttonSTOP.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonSTOP.ForeColor = System.Drawing.Color.Red;
			this.buttonSTOP.Location = new System.Drawing.Point(496, 32);
			this.buttonSTOP.Name = "buttonSTOP";
			this.buttonSTOP.Size = new System.Drawing.Size(88, 24);
			this.buttonSTOP.TabIndex = 8;
			this.buttonSTOP.Text = "STOP";
			this.buttonSTOP.Click += new System.EventHandler(this.buttonSTOP_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.buttonFinger);
			this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox1.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(304, 248);
			this.groupBox1.TabIndex = 34;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Huella digital";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.textAltoW);
			this.groupBox2.Controls.Add(this.textAnchoW);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.buttonWater);
			this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox2.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.groupBox2.Location = new System.Drawing.Point(360, 8);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(280, 248);
			this.groupBox2.TabIndex = 35;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Marca de agua";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.textP);
			this.groupBox3.Controls.Add(this.labelP);
			this.groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox3.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.groupBox3.Location = new System.Drawing.Point(680, 8);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(280, 248);
			this.groupBox3.TabIndex = 36;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Especificación de codificación";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.label);
			this.groupBox4.Controls.Add(this.buttonGO);
			this.groupBox4.Controls.Add(this.buttonSTOP);
			this.groupBox4.Controls.Add(this.textQ);
			this.groupBox4.Controls.Add(this.labelQ);
			this.groupBox4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox4.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.groupBox4.Location = new System.Drawing.Point(8, 264);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(952, 336);
			this.groupBox4.TabIndex = 37;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Proceso de Codificación";
			// 
			// label
			// 
			this.label.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label.Location = new System.Drawing.Point(192, 40);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(248, 24);
			this.label.TabIndex = 34;
			this.label.Visible = false;
			// 
			// FormCodificar
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(976, 606);
			this.Controls.Add(this.picture4);
			this.Controls.Add(this.picture3);
			this.Controls.Add(this.picture2);
			this.Controls.Add(this.picture1);
			this.Controls.Add(this.buttonGuardar);
			this.Controls.Add(this.textM);
			this.Controls.Add(this.textC);
			this.Controls.Add(this.textA);
			this.Controls.Add(this.labelM);
			this.Controls.Add(this.labelC);
			this.Controls.Add(this.labelA);
			this.Controls.Add(this.textFW);
			this.Controls.Add(this.textWater);
			this.Controls.Add(this.pictureWater);
			this.Controls.Add(this.textFinger);
			this.Controls.Add(this.pictureFinger);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox4);
			this.Name = "FormCodificar";
			this.Text = "Codificar";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Windows Forms needs a single-threaded apartment for its dialogs, such as the open and
		/// save file dialogs used here.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new FormCodificar());
		}

		/// <summary>
		/// If the dialog returns OK with an empty name, it asks again until a name is given or the
		/// user cancels. A new fingerprint restarts the process at step 0 and clears a, c and m,
		/// because m is derived from the image size.
		/// </summary>
		private void buttonFinger_Click(object sender, System.EventArgs e)
		{
			bool flag = false;
			if (dialogoAbrirImagen.ShowDialog(this) == DialogResult.OK)
			{
				textFinger.Text = dialogoAbrirImagen.FileName; 
				while (textFinger.Text == "" && !flag)
				{
					MessageBox.Show ("No ha elegido ningun fichero. Por favor seleccione uno");
					flag = (dialogoAbrirImagen.ShowDialog(this) != DialogResult.OK);
				}
				if (!flag)
				{
					buttonSTOP_Click(sender, e);
					textC.Text = "";
					textA.Text = "";
					textM.Text = "";
					textFinger.Text = dialogoAbrirImagen.FileName; 

					bFinger = new Bitmap (textFinger.Text);
					pictureFinger.Image= bFinger;
					// The order matters: Gradiente reads tFinger, and MaxGradiente reads the G
					// that the line before builds.
					tFinger = PasaTablaFinger();
					G = Gradiente();
					B = MaxGradiente();
				}	
			}
		}

		/// <summary>
		/// When paso is above 2, it returns to step 2 and clears a, c and m, so the candidate steps
		/// run again against the new watermark size. Minutiae stay valid because the fingerprint is
		/// unchanged.
		/// </summary>
		private void buttonWater_Click(object sender, System.EventArgs e)
		{
			bool flag = false;
			if (dialogoAbrirImagen.ShowDialog(this) == DialogResult.OK)
			{		
				textWater.Text = dialogoAbrirImagen.FileName; 
				while (textWater.Text == "" && !flag)
				{
					MessageBox.Show ("No ha elegido ningun fichero. Por favor seleccione uno");
					flag = (dialogoAbrirImagen.ShowDialog(this) != DialogResult.OK);
				}
				if (!flag)
				{
					if (paso > 2)
					{
						paso = 2;
						textC.Text = "";
						textA.Text = "";
						textM.Text = "";
						picture2.Visible = false;
						picture3.Visible = false;
						picture4.Visible = false;
						buttonGO.Enabled = true;
						CambiaVisibilidadVariables(true);
					}
					textWater.Text = dialogoAbrirImagen.FileName; 
					bWater = new Bitmap (textWater.Text);
					pictureWater.Image= bWater;
					tWater = PasaTablaWater();
					textAnchoW.Text = bWater.Width.ToString();
					textAltoW.Text = bWater.Height.ToString();
				}					
			}
		}

		/// <summary>
		/// Saves bFW, which only step 5 builds. The button is enabled only after that step succeeds
		/// and is disabled again by STOP.
		/// </summary>
		private void buttonGuardar_Click(object sender, System.EventArgs e)
		{
			bool flag = false;
			if (dialogoGuardarImagen.ShowDialog(this) == DialogResult.OK)
			{		
				textFW.Text = dialogoAbrirImagen.FileName; 
				while (textFW.Text == "" && !flag)
				{
					MessageBox.Show ("Por favor seleccione un fichero donde desea guardar la imagen");
					flag = (dialogoAbrirImagen.ShowDialog(this) != DialogResult.OK);
				}
				if (!flag)
				{
					textFW.Text = dialogoGuardarImagen.FileName; 
					bFW.Save(textFW.Text);
				}					
			}
		}
		
		/// <summary>
		/// Runs one step per click, chosen by paso. A failing step shows a message and either
		/// leaves paso unchanged or moves it back, so the next click repeats an earlier step.
		/// </summary>
		private void buttonGO_Click(object sender, System.EventArgs e)
		{
			switch(paso)
			{
				case 0:
				{
					if (pictureFinger.Image == null)
					{
						MessageBox.Show(this, "Por favor, carge una huella digital");
						buttonFinger.Focus();
						break;
					}
					if (pictureWater.Image == null)
					{
						MessageBox.Show(this, "Por favor, carge una marca de agua");
						buttonWater.Focus();
						break;
					}
					// The helper is started and not waited for here: step 1 waits for it before
					// reading its output files. contador gives each run its own file names.
					MinExe = Path.Combine(Application.StartupPath, "Minucias", "Minucias.exe");
					MinSalImg = Path.Combine(Application.StartupPath, "Minucias", "salida" + contador.ToString() + ".bmp");
					MinSalTex = Path.Combine(Application.StartupPath, "Minucias", "salida" + contador.ToString() + ".txt");

					// Each path is wrapped in double quotes so that a path with spaces reaches the
					// helper as one argument. The arguments come in this order: fingerprint,
					// output image, output text.
					procesoMinucias = System.Diagnostics.Process.Start (MinExe, "\"" + textFinger.Text + "\" \"" + MinSalImg + "\" \"" + MinSalTex + "\"");

					paso++;
					contador++;
					buttonSTOP.Enabled = true;
					break;
				}
				case 1:
				{
					// Opening these files throws if the helper has failed.
					procesoMinucias.WaitForExit();
					bMinucias = new Bitmap (MinSalImg);
					picture1.Image = bMinucias;
					picture1.Visible = true;	
					tPuntosS = leeFicheroMinucias(MinSalTex); 
					paso++;
					break;
				}
				case 2:
				{ 
					// Draws the minutiae in red on a copy of the fingerprint. That copy stays in
					// bAux for step 3.
					RedondeaPixeles(Color.Red, picture2, bFinger, tPuntosS, numMinucias);
					picture2.Visible = true;
					paso++;
					break;
				}
				case 3:
				{
					// The key p is required. The variables a, c and m are either all typed in or
					// all generated.
					if (textP.Text == "")
					{
						MessageBox.Show(this, "Debe de especificar un valor para la clave secreta");
						textP.Focus();
					}
					else
					{
						if (!validaP())
						{
							MessageBox.Show(this, "El valor de la clave secreta debe mayor que cero y menor que el tamaño de la huella digital seleccionada. Este valor es de: " + ((bFinger.Width-4)*(bFinger.Height-4) - 1).ToString());
							textP.Focus();
						}		
						else
						{
							// With 0, GenerarVariablesPuntos picks a, c and m and writes them into
							// the boxes. With 3, the typed values, already parsed into the fields,
							// are used.
							int v = ValidaVariables();
							if (v == 0)
							{
								if (!GenerarVariablesPuntos())
								{
									MessageBox.Show(this, "Por favor, especifique otra clave secreta. No se puede encontrar los valores correspondientes de las variables para generar los píxeles donde irá la marca de agua");
									break;
								}
							}
							else
							{
								if (v == 1)
								{
									MessageBox.Show(this, "Debe de especificar el valor de todas las variables o de ninguna. Excepto la clave secreta que es obligatorio");
									break;
								}
								if (v == -1)
								{
									MessageBox.Show(this, "El valor especificado de las variables no es correcto. Recuerde las propiedades que tienen que cumplir dichas variables");
									break;
								}
							}
							// The inputs are locked while the candidates are in use, and unlocked
							// whenever a later failure sends the user back to change them.
							CambiaVisibilidadVariables(false);
							
							if (!CalculaPuntos())
							{
								MessageBox.Show(this, "Error al calcular los pixeles donde se insertará la marca de agua. Indique, al menos, un nuevo valor para la clave secreta");
								CambiaVisibilidadVariables(true);
								break;
							}
							RedondeaPixeles(Color.Blue, picture2, bAux, tPuntos, m);
							paso++;
						}
					}
					break;
				}
				case 4:
				{
					// On failure paso drops back to 3, so the next click asks again for key and
					// variables and rebuilds tPuntos.
					if (!QuitaPuntosSingulares())
					{
						MessageBox.Show(this, "No existen suficientes pixeles para meter la marca de agua. Vuelva a introducir valor para las variables");
						paso--;
						CambiaVisibilidadVariables(true);
					}
					else
					{
						// MeteMarca skips the removed candidates, so n reaches past them to the last
						// pixel that it changes.
						int n = bWater.Height*bWater.Width;
						for (int k = 0; k < n; k++)
							if (tPuntos[k][0] == -1)
								n++;
						// Green squares are drawn on a fresh copy of the fingerprint, so only the
						// pixels about to be changed show.
						RedondeaPixeles(Color.Green, picture3, bFinger, tPuntos, n);
						picture3.Visible = true;
						paso++;
					}
					break;
				}
				case 5:
				{
					// MeteMarca writes into tFW, so each attempt starts from an unmarked copy of
					// the luminance.
					tFW = CopiaMatriz(tFinger, bFinger.Height, bFinger.Width);

					// Returning to step 2 means the next clicks redraw the minutiae and ask for
					// new variables before another attempt.
					if (!MeteMarca())
					{
						MessageBox.Show(this, "El nivel de empotramiento para esta imagen es demasiado alto. Por favor, indique otros valores para las variables");
						textQ.Text = "50";
						paso = 2;
						picture3.Visible = false;
						CambiaVisibilidadVariables(true);
					}
					else
					{
						bFW = CreaBitmapFW();
						picture4.Image = bFW;
						picture4.Visible = true;
						buttonGuardar.Enabled = true;
						// GO stays disabled at paso 6 until STOP or a new fingerprint re-enables
						// it.
						buttonGO.Enabled = false;
						paso++;
					}				
					break;
				}
				default:
				{
					break;
				}
			}
		}

		/// <summary>
		/// Shows, for the current paso, what the next GO click will do.
		/// </summary>
		private void buttonGO_MouseHover(object sender, System.EventArgs e)
		{
			string t;
			if (paso == 0)
				t = "Buscar las minucias de la huella";
			else
				if (paso == 1)
					t = "Visualizar las minucias encontradas";
				else
					if (paso == 2)
						t = "Señalar las minucias en la huella";
					else
						if (paso == 3)
							t = "Señalar pixeles candidatos";
						else
							if (paso == 4)
								t = "Señalar pixeles que se van a modificar";
							else
								if (paso == 5)
									t = "Mostrar la huella con la marca de agua";
								else
									t = "Ya se han realizado todos los pasos";
			label.Visible = true;
			label.Text = t;
		}


		private void buttonGO_MouseLeave(object sender, System.EventArgs e)
		{
			label.Visible = false;
		}
		
		
		/// <summary>
		/// Returns to step 0 without touching the loaded images or tables. buttonFinger_Click also
		/// calls it to reset for a new fingerprint.
		/// </summary>
		private void buttonSTOP_Click(object sender, System.EventArgs e)
		{
			paso = 0;
			picture1.Visible = false;
			picture2.Visible = false;
			picture3.Visible = false;
			picture4.Visible = false;
			CambiaVisibilidadVariables(true);
			buttonGuardar.Enabled = false;
			buttonGO.Enabled = true;
			buttonSTOP.Enabled = false;
		}
		
		/// <summary>
		/// The weights 0.30, 0.55 and 0.15 sum to 1, so results stay within 0 to 255, and the cast
		/// truncates. For example, (R, G, B) = (100, 200, 50) gives 30 + 110 + 7.5 = 147.5, which
		/// is stored as 147. GetPixel takes column then row.
		/// </summary>
		private int[][] PasaTablaFinger()
		{
			int i, j, aux;
			int [][] temp = new int [bFinger.Height][];
			for (i = 0; i < bFinger.Height; i++)
				temp[i] = new int[bFinger.Width];
			for (i=0; i < bFinger.Height; i++)
			{
				for (j=0; j < bFinger.Width; j++)
				{
					Color c = bFinger.GetPixel(j,i);
					aux = (int) (0.30*c.R + 0.55*c.G + 0.15*c.B);
					temp[i][j] = aux;
				}
			}
			return temp;
		}
		/// <summary>
		/// Only the red channel is read: a red value of exactly 255 becomes bit 1, and any other
		/// value becomes 0.
		/// </summary>
		private int[][] PasaTablaWater()
		{
			int i, j;
			int [][] temp = new int [bWater.Height][];
			for (i = 0; i < bWater.Height; i++)
				temp[i] = new int[bWater.Width];
			for (i=0; i < bWater.Height; i++)
			{
				for (j=0; j < bWater.Width; j++)
				{
					if (bWater.GetPixel(j,i).R == 255)
						temp[i][j] = 1;
					else
						temp[i][j] = 0;
				}
			}
			return temp;
		}

		/// <summary>
		/// Sobel-style magnitude: the absolute weighted difference (1, 2, 1) between the row below
		/// and the row above, plus the same between the right and left columns. At the borders,
		/// missing neighbours are left out, and the image needs at least 2 rows and 2 columns. For
		/// example, an interior pixel with 100 in every pixel above, 200 in every pixel below and
		/// equal columns gets 400 + 0 = 400.
		/// </summary>
		private int[][] Gradiente()
		{
			int i, j;
			int [][] temp = new int [bFinger.Height][];
			for (i = 0; i < bFinger.Height; i++)
				temp[i] = new int[bFinger.Width];

			for (i = 0; i < bFinger.Height; i++)
			{
				for (j = 0; j < bFinger.Width; j ++)
				{
					if (i == 0 && j == 0)
						temp[i][j] =  Math.Abs(2*tFinger[i+1][j]+tFinger[i+1][j+1])
						+Math.Abs(2*tFinger[i][j+1] + tFinger[i+1][j+1]);
					else
						if (i == 0 && j == (bFinger.Width - 1))
							temp[i][j] =  Math.Abs(2*tFinger[i+1][j] + tFinger[i+1][j-1])
							+ Math.Abs(-2*tFinger[i][j-1] -tFinger[i+1][j-1]);
						else
							if (j == 0 && i == (bFinger.Height - 1))
								temp[i][j] = Math.Abs(-2*tFinger[i-1][j]-tFinger[i-1][j+1])
								+ Math.Abs(2*tFinger[i][j+1] + tFinger[i-1][j+1]);
							else
								if(i == (bFinger.Height-1) && j == (bFinger.Width-1))
									temp[i][j] = Math.Abs(-tFinger[i-1][j-1] - 2*tFinger[i-1][j])
									+ Math.Abs(-tFinger[i-1][j-1] -  2*tFinger[i][j-1]);
								else
									if (i == 0)
										temp[i][j] = Math.Abs(2*tFinger[i+1][j]+tFinger[i+1][j+1]+tFinger[i+1][j-1])
										+ Math.Abs(2*tFinger[i][j+1] + tFinger[i+1][j+1] + (-2)*tFinger[i][j-1] - tFinger[i+1][j-1]);
									else
										if (i == (bFinger.Height-1))
											temp[i][j] = Math.Abs(-tFinger[i-1][j-1]-2*tFinger[i-1][j]-tFinger[i-1][j+1])
											+ Math.Abs(-tFinger[i-1][j-1]-2*tFinger[i][j-1] + tFinger[i-1][j+1] + 2*tFinger[i][j+1]);
										else
											if (j == 0)
												temp[i][j] = Math.Abs(-2*tFinger[i-1][j]-tFinger[i-1][j+1]+tFinger[i+1][j+1]+2*tFinger[i+1][j])
												+ Math.Abs(2*tFinger[i][j+1]+tFinger[i+1][j+1]+tFinger[i-1][j+1]);
											else
												if (j == (bFinger.Width-1))
													temp[i][j] = Math.Abs(-tFinger[i-1][j-1]-2*tFinger[i-1][j]+tFinger[i+1][j-1]+2*tFinger[i+1][j])
													+ Math.Abs(-tFinger[i-1][j-1] - 2*tFinger[i][j-1] - tFinger[i+1][j-1]);
												else
													temp[i][j] = Math.Abs(-tFinger[i-1][j-1]-2*tFinger[i-1][j]-tFinger[i-1][j+1]
													+tFinger[i+1][j-1]+2*tFinger[i+1][j]+tFinger[i+1][j+1])
													+ Math.Abs(-tFinger[i-1][j-1]-2*tFinger[i][j-1] - tFinger[i+1][j-1]+tFinger[i-1][j+1]
													+2*tFinger[i][j+1]+tFinger[i+1][j+1]);
				}
			}
			return temp;
		}

		/// <summary>
		/// Scans rows 0 to Height-2 and columns 0 to Width-2. MeteMarca divides by the result.
		/// </summary>
		private int MaxGradiente() 
		{
			int mx = 0;
			for (int i = 0;i<bFinger.Height-1;i++)
			{
				for (int j = 0;j<bFinger.Width-1;j++)
					if (G[i][j] > mx)
						mx = G[i][j];
			}
			return mx;
		}

		private int ValidaVariables()
		{
			int cont = 0;
			if (textA.Text != "")
				cont++;
			if (textC.Text != "")
				cont++;
			if (textM.Text != "")
				cont++;
			// The result is 0 when no variables are given, 1 when only some are given, 3 when all
			// are given and valid, and -1 when all are given but invalid. A value that is not a
			// number reads as 0, which ValidaAux refuses.
			if (cont == 0)
				return 0;
			else
				if (cont < 3)
					return 1;
				else
				{
					int.TryParse(textA.Text, out a);
					int.TryParse(textC.Text, out c);
					int.TryParse(textM.Text, out m);
					if (ValidaAux())
					{
						CambiaVisibilidadVariables(false);
						return 3;
					}
					else
						return -1;
				}	
		}

		/// <summary>
		/// Accepts when m and c share no prime factor, when a-1 is a multiple of p whenever p is
		/// prime and divides m, when a-1 is a multiple of 4 whenever m is, and when a and c both
		/// lie strictly between 0 and m.
		/// </summary>
		private bool ValidaAux()
		{
			if (coprimo(m,c))
				if (!esPrimo(p) || m%p!=0 || (a-1)%p==0)
					if (m%4 !=0 || (a-1)%4==0)
						if (a < m && a > 0 && c < m && c > 0)
							return true;
			return false;
		}
		
		/// <summary>
		/// Equal inputs, including 1 and 1, return false. Otherwise every prime from 2 up to the
		/// smaller value is tried as a common divisor. For example, (15, 9) fails on 3, while (8,
		/// 15) passes.
		/// </summary>
		private bool coprimo(int a, int b)
		{
			int x, y;
			if (a > b)
			{
				x = a;
				y = b;
			}
			else
				if (a < b)
				{
					x = b;
					y = a;
				}
			else
					return false;
			for (int x2 = 2; x2 <= y; x2++)
			{
				if (esPrimo(x2) && (a%x2 == 0) && (b%x2 == 0))
					return false;
			}
			return true;
		}

		private bool GenerarVariablesPuntos()
		{
			// m starts at the interior pixel count minus one and is lowered until it is not
			// divisible by c, p (when above 1, which divides every m) or 4. This keeps m+1 no
			// larger than the number of interior positions.
			m = (bFinger.Width-4)*(bFinger.Height-4) - 1;
			System.Random r = new Random();
			c = GeneraPrimo();
			bool flag = true;
			while (flag)
			{
				if (m % c == 0 || (p > 1 && m % p == 0) || m % 4 == 0)
					m--;
				else
					flag = false;
			}
			// While c or p is not below m, m starts over from the full count with a new random
			// prime c.
			while ((c >= m || m <= 0 || p >= m) && m > 0)
			{
				m = (bFinger.Width-4)*(bFinger.Height-4) - 1;
				c = GeneraPrimo();
				flag = true;
				while (flag)
				{
					if (m % c == 0 || (p > 1 && m % p == 0) || m % 4 == 0)
						m--;
					else
						flag = false;
				}
			}
			if (m == 0)
				return false;
			else
			{
				// The value a is drawn from 1 to 99 and redrawn while it exceeds m.
				a = r.Next(1, 100);
				while (a > m)
					a = r.Next(1, 100);
				textM.Text = m.ToString();
				textA.Text = a.ToString();
				textC.Text = c.ToString();
				return true;
			}
		}

		/// <summary>
		/// Produces m+1 values starting from the seed p. It stops with false as soon as a value
		/// maps outside the allowed rows, which can only happen when m+1 exceeds the interior
		/// count, as typed values may allow.
		/// </summary>
		private bool CalculaPuntos()
		{
			bool flag = true;
			int i = 1;
			int[] t = new int[m+1];
			t[0] = p;
			while (i < (m+1) && flag != false)
			{
				// For example, with a 10x10 image the modulus can be 36. With p = 5, a = 13 and c
				// = 7, the next value is 72 % 36 = 0, giving pixel (2, 2), and then 7, giving row
				// 7/6+2 = 3 and column 7%6+2 = 3.
				t[i] = (a*t[i-1] + c) % (m+1);
				if ((t[i] / (bFinger.Width-4) + 2) >= (bFinger.Height-2) ||
					(t[i] % (bFinger.Width-4)) >= (bFinger.Width-2))
					flag = false;
				else
					i++;
			}
			tPuntos = ConvierteCoordenadasPuntos(t, (m+1));
			return flag;
		}

		/// <summary>
		/// Each index becomes a row and a column offset by 2. This keeps every candidate two pixels
		/// from the edge, so the ±1 neighbours used by MeteMarca and RedondeaPixeles stay inside
		/// the image.
		/// </summary>
		private int[][] ConvierteCoordenadasPuntos(int[] t, int tam)
		{
			int i = 0;
			int[][] tCoord = new int[tam][];
			for (i = 0; i < tam; i++)
			{
				tCoord[i] = new int[2];
				tCoord[i][0] = t[i] / (bFinger.Width - 4) + 2;
				tCoord[i][1] = t[i] % (bFinger.Width - 4) + 2;
			}
			return tCoord;
		}

		/// <summary>
		/// Checks the first m candidates and returns false when fewer of them remain than there are
		/// watermark pixels, because MeteMarca needs one pixel per bit.
		/// </summary>
		private bool QuitaPuntosSingulares()
		{
			int cont = 0;
			for (int i = 0; i < m; i++)
			{
				// Any candidate that lands exactly on a minutia is flagged by setting its row to -1.
				if (BuscaEnPuntosS(tPuntos[i][0], tPuntos[i][1]) == true)
				{
					tPuntos[i][0] = -1;
					cont ++;
				}
			}
			if ((m-cont)<bWater.Height*bWater.Width)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Linear search over the first numMinucias minutiae for an exact {row, column} match.
		/// </summary>
		private bool BuscaEnPuntosS(int i, int j)
		{
			bool flag = false;
			for (int k = 0; (!flag && k<numMinucias); k++)
				if (tPuntosS[k][0] == i && tPuntosS[k][1] == j)
					flag = true;
			return flag;
		}

		/// <summary>
		/// For 0 to 3 the loop body never runs: of those, only 2 and 3 are prime.
		/// </summary>
		private bool esPrimo(int n)
		{
			// Trial division up to n/2. For 9 the loop stops at 3.
			for (int i=2; i<=n/2; ++i)
				if(n%i==0)
					return false;
			return n > 1;
		}

		private int GeneraPrimo()
		{
			System.Random r = new Random();
			// The value is drawn from 1 to 99 until it is prime.
			int x = r.Next(1,100);
			while (!esPrimo(x))
				x = r.Next(1,100);
			return x;
		}

		/// <summary>
		/// Enables or disables the key box and the three variable boxes together.
		/// </summary>
		private void CambiaVisibilidadVariables (bool visibilidad)
		{
			textM.Enabled = visibilidad;
			textA.Enabled = visibilidad;
			textC.Enabled = visibilidad;
			textP.Enabled = visibilidad;
		}

		/// <summary>
		/// Copies x rows of y columns into new arrays. Inside this method the parameter m hides the
		/// field m.
		/// </summary>
		private int[][] CopiaMatriz(int[][] m, int x, int y)
		{
			int i, j;
			int[][] aux = new int[x][];
			for (i = 0; i < x; i++)
			{
				aux[i] = new int[y];
				for (j = 0; j < y; j ++)
					aux[i][j] = m[i][j];
			}
			return aux;
		}

		/// <summary>
		/// Raises q in steps of 0.1, rewrites every watermark pixel from tFinger at that strength,
		/// then checks each against its neighbours. It stops at the first q where all checks pass,
		/// or returns false once q reaches 50.
		/// </summary>
		private bool MeteMarca()
		{
			double q = 0;
			bool flag = false;
			int x, y, k, l, r;
			int [][] tFW1 = new int [bWater.Height][];
			for (k = 0; k<bWater.Height; k++) 
				tFW1[k] = new int[bWater.Width];
			while (!flag && q < 50)
			{
				flag = true;
				int conta = 0;
				q = q + 0.1;
				for (k = 0; k<bWater.Height; k++)
				{
					for (l = 0; l < bWater.Width; l++)
					{
						x = tPuntos[conta][0];
						y = tPuntos[conta][1];
						if (x != -1)
						{							
							// The factor 2w-1 is +1 for bit 1 and -1 for bit 0. For example,
							// luminance 100 at q = 0.1 with a gradient factor of 1 becomes 110 for
							// bit 1 or 90 for bit 0. A pixel of luminance 0 cannot move at any q.
							tFW[x][y] = (int) (tFinger[x][y] + (2*tWater[k][l] - 1) * tFinger[x][y] * q * (1+G[x][y]/B));
							if (tFW[x][y] > 255)
								tFW[x][y] = 255;
							else
								if (tFW[x][y] < 0)
									tFW[x][y] = 0;
						}
						else
							l--;
						// A dropped candidate still advances conta, while the l-- above keeps the
						// same watermark bit for the next candidate.
						conta++;
					}
				}
				conta = 0;
				for (k = 0; k<bWater.Height && flag != false; k++)
				{
					for (l = 0; l < bWater.Width && flag != false; l++)
					{
						x = tPuntos[conta][0];
						y = tPuntos[conta][1];
						if (x != -1)
						{
							// The neighbours may themselves be marked pixels. Bit 0 needs the
							// pixel not above their mean, and bit 1 needs it not below.
							tFW1[k][l] = (tFW[x-1][y]+tFW[x+1][y]+tFW[x][y-1]+tFW[x][y+1]) / 4;
							r = tFW[x][y] - tFW1[k][l];
							if (((r > 0) && (tWater[k][l] == 0)) || ((r < 0) && (tWater[k][l] == 1)))
								flag = false;
						}
						else
							l--;
						conta++;
					}
				}
			}
			// Shows the strength reached. A value of 50 or more means no q passed.
			textQ.Text = q.ToString();
			return (q<50);
		}

		/// <summary>
		/// Builds a gray image with R = G = B = tFW. FromArgb needs values from 0 to 255, which the
		/// luminance range and the clamping in MeteMarca keep.
		/// </summary>
		private Bitmap CreaBitmapFW()
		{
			Bitmap B;
			Color C = new Color();
			B = new Bitmap(bFinger.Width, bFinger.Height);
			for (int i = 0; i < bFinger.Height;i++)
			{
				for (int j = 0; j < bFinger.Width; j++)
				{
					C = Color.FromArgb(tFW[i][j], tFW[i][j], tFW[i][j]);
					B.SetPixel(j, i, C);
				}
			}
			return B;
		}

		/// <summary>
		/// Reads one minutia per line until end of file. The table is sized to the pixel count of
		/// the fingerprint.
		/// </summary>
		private int[][] leeFicheroMinucias(String s)
		{
			int i;
			int[][] minucias = new int[bFinger.Height*bFinger.Width][];
			for (i=0; i<bFinger.Height*bFinger.Width; i++)
				minucias[i] = new int[2];
			String tMin;
			StreamReader fichero = new StreamReader (s);
			numMinucias = 0;			
			tMin = fichero.ReadLine();
			while (tMin != null)
			{
				// The text before the first space is the column, and the rest of the line is the
				// row. A line with no space makes Substring throw.
				minucias[numMinucias][1] = Convert.ToInt32(tMin.Substring(0, tMin.IndexOf(" ")));
				minucias[numMinucias][0] = Convert.ToInt32(tMin.Substring(tMin.IndexOf(" ")));
				tMin = fichero.ReadLine();					
				numMinucias ++;
			}
			fichero.Close();
			return minucias;
		}

		private void RedondeaPixeles(Color c, PictureBox p, Bitmap b, int[][] t, int tam)
		{
			// Drawing goes onto a copy, which bAux then holds. Step 3 passes bAux so that the blue
			// candidates are drawn over the red minutiae. The 3x3 marker touches neighbours at ±1, so
			// points must be at least one pixel from the edge.
			bAux = new Bitmap(b);
			for (int k = 0; k < tam;k++)
				if (t[k][0] != -1)
				{
					// SetPixel takes x then y, so the column t[k][1] comes first.
					bAux.SetPixel(t[k][1]-1,t[k][0]-1, c);
					bAux.SetPixel(t[k][1]-1, t[k][0], c);
					bAux.SetPixel(t[k][1]-1, t[k][0]+1, c);
					bAux.SetPixel(t[k][1], t[k][0]-1, c);
					bAux.SetPixel(t[k][1]+1, t[k][0]-1, c);
					bAux.SetPixel(t[k][1], t[k][0], c);
					bAux.SetPixel(t[k][1], t[k][0]+1, c);
					bAux.SetPixel(t[k][1]+1, t[k][0], c);
					bAux.SetPixel(t[k][1]+1, t[k][0]+1, c);
				}
			p.Image = bAux;

		}

		/// <summary>
		/// The key must lie from 1 up to the interior pixel count minus 2. For a 100x100 image that
		/// is 1 to 9214.
		/// </summary>
		private bool validaP()
		{
			// A key that is not a number reads as 0, and is refused.
			int.TryParse(textP.Text, out p);
			if(p < (bFinger.Width-4)*(bFinger.Height-4) - 1 && p > 0)
				return (true);
			else
				return false;
		}
		private void Form1_Load(object sender, System.EventArgs e)
		{
		}
	}
}
