/*
 * Runs a quarterly processing chain over up to four input files the user picks, then packages and
 * backs up the results. The user chooses files, a period and a status. BtnTraiter_Click empties
 * the working folders and saves the period and status to pivoine.ini. It then runs the RPS chain
 * (preliminary control, anonymisation, chaining) and the RPA chain (preliminary control,
 * anonymisation), and finally builds an archive and a backup and moves the logs. Most settings
 * pass through pivoine.ini in RepTrav rather than through fields, so SaveParams must run before
 * the Lire* readers return current values. The export buttons act only after a run that left
 * bTt_Valid true.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using traitement;
using QUATEVIA.API.PP.PSY.PIVOINE;
using UtilPOP;

namespace PIVOINE
{
	/// <summary>
	/// The picked file paths live only in the read-only text boxes, the period and status live in
	/// the combos and radios, and the folder roots are set by InitDir during Load.
	/// </summary>
	public class frmPIVOINE : System.Windows.Forms.Form
	{
		// variable de classe
		#region Déclaration des variables du système
			private System.Windows.Forms.FolderBrowserDialog folderbrowserdialog1;
			private System.Windows.Forms.OpenFileDialog openFileDialog1;
			private System.Windows.Forms.Button BtnTraiter;
			private System.Windows.Forms.Button btnExporter;
			private System.Windows.Forms.Button btnQuitter;
			private System.Windows.Forms.ToolTip toolTip1;
			private System.Windows.Forms.GroupBox groupBox1;
			private System.Windows.Forms.Label label1;
			private System.Windows.Forms.GroupBox groupBox2;
			private System.Windows.Forms.Label label8;
			private System.Windows.Forms.TextBox edtFicRPS;
			private System.Windows.Forms.GroupBox groupBox3;
			private System.Windows.Forms.Label label2;
			private System.Windows.Forms.Label label3;
			private System.Windows.Forms.Button btnAjePOP;
		#endregion

		#region Déclaration des variables locales
			private System.ComponentModel.IContainer components;
			/// <summary>
			/// Folder of the running executable; InitDir copies the doc, sys, ref and bd files from
			/// it, and CalcCtlVersion hashes files from it.
			/// </summary>
			private string RepInst;
			/// <summary>
			/// Per-user working root under ApplicationData; it holds pivoine.ini and the wks, log,
			/// export, sauvegarde, doc, sys, ref and bd subfolders that every step reads or writes.
			/// </summary>
			private string RepTrav;
			/// <summary>
			/// Set false on Load, set true at the start of each run and cleared by any failing
			/// step; btnExporter_Click and btnAjePOP_Click refuse to act unless it is true.
			/// </summary>
			private bool bTt_Valid;
			/// <summary>
			/// Archive builder reused across runs; GenExp fills it and always calls razArchive in
			/// its finally block.
			/// </summary>
			private GestionArchivePop.ePOPArchive OArchive;
		#endregion

		private System.Windows.Forms.Button btnEffRPS;
		private System.Windows.Forms.Button btnRPS;
		private System.Windows.Forms.TextBox edtFicRPA;
		private System.Windows.Forms.Button btnEffRPA;
		private System.Windows.Forms.Button btnFicRPA;
		private System.Windows.Forms.Button btnEffANOHOSP;
		private System.Windows.Forms.Button btnANOHOSP;
		private System.Windows.Forms.TextBox edtFicANOHOSP;
		private System.Windows.Forms.Button btnEffHP;
		private System.Windows.Forms.Button btnHP;
		private System.Windows.Forms.TextBox edtHP;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.RadioButton stateDGF;
		private System.Windows.Forms.RadioButton stateOQN;
		private System.Windows.Forms.ComboBox cbTrimestre;
		private System.Windows.Forms.ComboBox cbAnnee;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem mniLogAno;
		private System.Windows.Forms.MenuItem mniLogAnoAnoh;
		private System.Windows.Forms.MenuItem mniLogAnoHospp;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem mniLogCtrlRPS;
		private System.Windows.Forms.MenuItem mniLogCtrlRPSerr;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem mniLogFmtRPS;
		private System.Windows.Forms.MenuItem mniLogFmtRPSerr;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem mniLogCtrlRPA;
		private System.Windows.Forms.MenuItem mniLogCtrlRPAerr;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem mniLogFmtRPA;
		private System.Windows.Forms.MenuItem mniLogFmtRPAerr;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem mniApps;
		private System.Windows.Forms.MenuItem mniManuel;
		
		/// <summary>
		/// Backup builder created once in the constructor; GestFicSauv disposes it at the end of
		/// each call.
		/// </summary>
		private OSauvegarde OSauv;
		private FolderBrowserDialog fbdSvExp;
		private MenuItem mniLogCTLS;
		private MenuItem mniLogCTLA;
		/// <summary>
		/// Path of the archive the export button copies, rebuilt from ReturnParams on each click.
		/// </summary>
		private string sNomZipArchive = string.Empty;

		public frmPIVOINE()
		{
			//
			// Requis pour la prise en charge du concepteur Windows Forms
			//
			InitializeComponent();
			// Both helpers are created once here and shared by every later run of this form.
			OArchive = new GestionArchivePop.ePOPArchive();
			OSauv = new OSauvegarde();
            // Info bulle
            toolTip1.AutoPopDelay = 500;
            toolTip1.InitialDelay = 500;
            toolTip1.ReshowDelay = 100;
            toolTip1.ShowAlways = true;
            // Tooltips start empty; the MouseMove handlers replace them with the full path, so
            // long paths in the narrow boxes can still be read.
            toolTip1.SetToolTip(edtFicANOHOSP,"");
            toolTip1.SetToolTip(edtFicRPA,"");
            toolTip1.SetToolTip(edtFicRPS,"");
            toolTip1.SetToolTip(edtHP,"");
		}

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit Dispose, not on the finalizer
			// path.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmPIVOINE));
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.folderbrowserdialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.BtnTraiter = new System.Windows.Forms.Button();
			this.btnExporter = new System.Windows.Forms.Button();
			this.btnQuitter = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnEffRPS = new System.Windows.Forms.Button();
			this.btnRPS = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.edtFicRPS = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.btnEffRPA = new System.Windows.Forms.Button();
			this.btnFicRPA = new System.Windows.Forms.Button();
			this.label8 = new System.Windows.Forms.Label();
			this.edtFicRPA = new System.Windows.Forms.TextBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.btnEffHP = new System.Windows.Forms.Button();
			this.btnHP = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.edtHP = new System.Windows.Forms.TextBox();
			this.btnEffANOHOSP = new System.Windows.Forms.Button();
			this.btnANOHOSP = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.edtFicANOHOSP = new System.Windows.Forms.TextBox();
			this.btnAjePOP = new System.Windows.Forms.Button();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.stateOQN = new System.Windows.Forms.RadioButton();
			this.stateDGF = new System.Windows.Forms.RadioButton();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.cbAnnee = new System.Windows.Forms.ComboBox();
			this.cbTrimestre = new System.Windows.Forms.ComboBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mniLogAno = new System.Windows.Forms.MenuItem();
			this.mniLogAnoAnoh = new System.Windows.Forms.MenuItem();
			this.mniLogAnoHospp = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.mniLogCtrlRPS = new System.Windows.Forms.MenuItem();
			this.mniLogCtrlRPSerr = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.mniLogFmtRPS = new System.Windows.Forms.MenuItem();
			this.mniLogFmtRPSerr = new System.Windows.Forms.MenuItem();
			this.mniLogCTLS = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.mniLogCtrlRPA = new System.Windows.Forms.MenuItem();
			this.mniLogCtrlRPAerr = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.mniLogFmtRPA = new System.Windows.Forms.MenuItem();
			this.mniLogFmtRPAerr = new System.Windows.Forms.MenuItem();
			this.mniLogCTLA = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.mniApps = new System.Windows.Forms.MenuItem();
			this.mniManuel = new System.Windows.Forms.MenuItem();
			this.fbdSvExp = new System.Windows.Forms.FolderBrowserDialog();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.SuspendLayout();
			// 
			// BtnTraiter
			// 
			this.BtnTraiter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.BtnTraiter.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.BtnTraiter.ForeColor = System.Drawing.Color.Purple;
			this.BtnTraiter.Location = new System.Drawing.Point(16, 427);
			this.BtnTraiter.Name = "BtnTraiter";
			this.BtnTraiter.TabIndex = 3;
			this.BtnTraiter.Text = "Traiter";
			this.BtnTraiter.Click += new System.EventHandler(this.BtnTraiter_Click);
			// 
			// btnExporter
			// 
			this.btnExporter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnExporter.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnExporter.ForeColor = System.Drawing.Color.Purple;
			this.btnExporter.Location = new System.Drawing.Point(124, 427);
			this.btnExporter.Name = "btnExporter";
			this.btnExporter.TabIndex = 5;
			this.btnExporter.Text = "Exporter";
			this.btnExporter.Click += new System.EventHandler(this.btnExporter_Click);
			// 
			// btnQuitter
			// 
			this.btnQuitter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnQuitter.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnQuitter.ForeColor = System.Drawing.Color.Purple;
			this.btnQuitter.Location = new System.Drawing.Point(490, 427);
			this.btnQuitter.Name = "btnQuitter";
			this.btnQuitter.Size = new System.Drawing.Size(72, 23);
			this.btnQuitter.TabIndex = 6;
			this.btnQuitter.Text = "Quitter";
			this.btnQuitter.Click += new System.EventHandler(this.btnQuitter_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnEffRPS);
			this.groupBox1.Controls.Add(this.btnRPS);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.edtFicRPS);
			this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox1.ForeColor = System.Drawing.Color.Purple;
			this.groupBox1.Location = new System.Drawing.Point(10, 112);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(558, 88);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Hospitalisation";
			// 
			// btnEffRPS
			// 
			this.btnEffRPS.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnEffRPS.Image = ((System.Drawing.Image)(resources.GetObject("btnEffRPS.Image")));
			this.btnEffRPS.Location = new System.Drawing.Point(520, 40);
			this.btnEffRPS.Name = "btnEffRPS";
			this.btnEffRPS.Size = new System.Drawing.Size(26, 26);
			this.btnEffRPS.TabIndex = 2;
			this.btnEffRPS.TabStop = false;
			this.btnEffRPS.Click += new System.EventHandler(this.btnEffRPS_Click);
			// 
			// btnRPS
			// 
			this.btnRPS.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnRPS.Image = ((System.Drawing.Image)(resources.GetObject("btnRPS.Image")));
			this.btnRPS.Location = new System.Drawing.Point(488, 40);
			this.btnRPS.Name = "btnRPS";
			this.btnRPS.Size = new System.Drawing.Size(26, 26);
			this.btnRPS.TabIndex = 0;
			this.btnRPS.Click += new System.EventHandler(this.btnRPS_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.Purple;
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(83, 16);
			this.label1.TabIndex = 12;
			this.label1.Text = "Fichier de RPS";
			// 
			// edtFicRPS
			// 
			this.edtFicRPS.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.edtFicRPS.Location = new System.Drawing.Point(16, 40);
			this.edtFicRPS.Name = "edtFicRPS";
			this.edtFicRPS.ReadOnly = true;
			this.edtFicRPS.Size = new System.Drawing.Size(468, 20);
			this.edtFicRPS.TabIndex = 4;
			this.edtFicRPS.TabStop = false;
			this.edtFicRPS.Text = "";
			this.edtFicRPS.MouseMove += new System.Windows.Forms.MouseEventHandler(this.edtFicRPS_MouseMove);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.btnEffRPA);
			this.groupBox2.Controls.Add(this.btnFicRPA);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.edtFicRPA);
			this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox2.ForeColor = System.Drawing.Color.Purple;
			this.groupBox2.Location = new System.Drawing.Point(10, 200);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(558, 80);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Activité ambulatoire";
			// 
			// btnEffRPA
			// 
			this.btnEffRPA.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnEffRPA.Image = ((System.Drawing.Image)(resources.GetObject("btnEffRPA.Image")));
			this.btnEffRPA.Location = new System.Drawing.Point(520, 34);
			this.btnEffRPA.Name = "btnEffRPA";
			this.btnEffRPA.Size = new System.Drawing.Size(26, 26);
			this.btnEffRPA.TabIndex = 0;
			this.btnEffRPA.TabStop = false;
			this.btnEffRPA.Click += new System.EventHandler(this.btnEffRPA_Click);
			// 
			// btnFicRPA
			// 
			this.btnFicRPA.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnFicRPA.Image = ((System.Drawing.Image)(resources.GetObject("btnFicRPA.Image")));
			this.btnFicRPA.Location = new System.Drawing.Point(488, 34);
			this.btnFicRPA.Name = "btnFicRPA";
			this.btnFicRPA.Size = new System.Drawing.Size(26, 26);
			this.btnFicRPA.TabIndex = 1;
			this.btnFicRPA.Click += new System.EventHandler(this.btnFicRPA_Click);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.BackColor = System.Drawing.Color.Transparent;
			this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label8.ForeColor = System.Drawing.Color.Purple;
			this.label8.Location = new System.Drawing.Point(16, 18);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(83, 16);
			this.label8.TabIndex = 12;
			this.label8.Text = "Fichier de RPA";
			// 
			// edtFicRPA
			// 
			this.edtFicRPA.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.edtFicRPA.Location = new System.Drawing.Point(16, 34);
			this.edtFicRPA.Name = "edtFicRPA";
			this.edtFicRPA.ReadOnly = true;
			this.edtFicRPA.Size = new System.Drawing.Size(468, 20);
			this.edtFicRPA.TabIndex = 11;
			this.edtFicRPA.TabStop = false;
			this.edtFicRPA.Text = "";
			this.edtFicRPA.MouseMove += new System.Windows.Forms.MouseEventHandler(this.edtFicRPA_MouseMove);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.btnEffHP);
			this.groupBox3.Controls.Add(this.btnHP);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Controls.Add(this.edtHP);
			this.groupBox3.Controls.Add(this.btnEffANOHOSP);
			this.groupBox3.Controls.Add(this.btnANOHOSP);
			this.groupBox3.Controls.Add(this.label2);
			this.groupBox3.Controls.Add(this.edtFicANOHOSP);
			this.groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox3.ForeColor = System.Drawing.Color.Purple;
			this.groupBox3.Location = new System.Drawing.Point(10, 280);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(558, 128);
			this.groupBox3.TabIndex = 2;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Chaînage";
			// 
			// btnEffHP
			// 
			this.btnEffHP.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnEffHP.Image = ((System.Drawing.Image)(resources.GetObject("btnEffHP.Image")));
			this.btnEffHP.Location = new System.Drawing.Point(520, 80);
			this.btnEffHP.Name = "btnEffHP";
			this.btnEffHP.Size = new System.Drawing.Size(26, 26);
			this.btnEffHP.TabIndex = 32;
			this.btnEffHP.TabStop = false;
			this.btnEffHP.Click += new System.EventHandler(this.btnEffHP_Click);
			// 
			// btnHP
			// 
			this.btnHP.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnHP.Image = ((System.Drawing.Image)(resources.GetObject("btnHP.Image")));
			this.btnHP.Location = new System.Drawing.Point(488, 80);
			this.btnHP.Name = "btnHP";
			this.btnHP.Size = new System.Drawing.Size(26, 26);
			this.btnHP.TabIndex = 3;
			this.btnHP.Click += new System.EventHandler(this.btnHP_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.ForeColor = System.Drawing.Color.Purple;
			this.label3.Location = new System.Drawing.Point(16, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(109, 16);
			this.label3.TabIndex = 31;
			this.label3.Text = "Fichier HOSP-PMSI";
			// 
			// edtHP
			// 
			this.edtHP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.edtHP.Location = new System.Drawing.Point(16, 80);
			this.edtHP.Name = "edtHP";
			this.edtHP.ReadOnly = true;
			this.edtHP.Size = new System.Drawing.Size(468, 20);
			this.edtHP.TabIndex = 30;
			this.edtHP.TabStop = false;
			this.edtHP.Text = "";
			this.edtHP.MouseMove += new System.Windows.Forms.MouseEventHandler(this.edtHP_MouseMove);
			// 
			// btnEffANOHOSP
			// 
			this.btnEffANOHOSP.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnEffANOHOSP.Image = ((System.Drawing.Image)(resources.GetObject("btnEffANOHOSP.Image")));
			this.btnEffANOHOSP.Location = new System.Drawing.Point(520, 34);
			this.btnEffANOHOSP.Name = "btnEffANOHOSP";
			this.btnEffANOHOSP.Size = new System.Drawing.Size(26, 26);
			this.btnEffANOHOSP.TabIndex = 28;
			this.btnEffANOHOSP.TabStop = false;
			this.btnEffANOHOSP.Click += new System.EventHandler(this.btnEffANOHOSP_Click);
			// 
			// btnANOHOSP
			// 
			this.btnANOHOSP.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnANOHOSP.Image = ((System.Drawing.Image)(resources.GetObject("btnANOHOSP.Image")));
			this.btnANOHOSP.Location = new System.Drawing.Point(488, 34);
			this.btnANOHOSP.Name = "btnANOHOSP";
			this.btnANOHOSP.Size = new System.Drawing.Size(26, 26);
			this.btnANOHOSP.TabIndex = 2;
			this.btnANOHOSP.Click += new System.EventHandler(this.btnANOHOSP_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.ForeColor = System.Drawing.Color.Purple;
			this.label2.Location = new System.Drawing.Point(16, 18);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(105, 16);
			this.label2.TabIndex = 12;
			this.label2.Text = "Fichier ANO-HOSP";
			// 
			// edtFicANOHOSP
			// 
			this.edtFicANOHOSP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.edtFicANOHOSP.Location = new System.Drawing.Point(16, 34);
			this.edtFicANOHOSP.Name = "edtFicANOHOSP";
			this.edtFicANOHOSP.ReadOnly = true;
			this.edtFicANOHOSP.Size = new System.Drawing.Size(468, 20);
			this.edtFicANOHOSP.TabIndex = 11;
			this.edtFicANOHOSP.TabStop = false;
			this.edtFicANOHOSP.Text = "";
			this.edtFicANOHOSP.MouseMove += new System.Windows.Forms.MouseEventHandler(this.edtFicANOHOSP_MouseMove);
			// 
			// btnAjePOP
			// 
			this.btnAjePOP.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnAjePOP.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnAjePOP.ForeColor = System.Drawing.Color.Purple;
			this.btnAjePOP.Location = new System.Drawing.Point(232, 427);
			this.btnAjePOP.Name = "btnAjePOP";
			this.btnAjePOP.Size = new System.Drawing.Size(192, 23);
			this.btnAjePOP.TabIndex = 4;
			this.btnAjePOP.Text = "Ajouter dans le panier d\'e-POP";
			this.btnAjePOP.Click += new System.EventHandler(this.btnAjePOP_Click);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.stateOQN);
			this.groupBox4.Controls.Add(this.stateDGF);
			this.groupBox4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox4.ForeColor = System.Drawing.Color.Purple;
			this.groupBox4.Location = new System.Drawing.Point(10, 0);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(214, 112);
			this.groupBox4.TabIndex = 8;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Statut";
			// 
			// stateOQN
			// 
			this.stateOQN.Location = new System.Drawing.Point(32, 72);
			this.stateOQN.Name = "stateOQN";
			this.stateOQN.Size = new System.Drawing.Size(144, 24);
			this.stateOQN.TabIndex = 1;
			this.stateOQN.Text = "ex-OQN";
			this.stateOQN.CheckedChanged += new System.EventHandler(this.stateOQN_CheckedChanged);
			// 
			// stateDGF
			// 
			this.stateDGF.Checked = true;
			this.stateDGF.Location = new System.Drawing.Point(32, 32);
			this.stateDGF.Name = "stateDGF";
			this.stateDGF.TabIndex = 0;
			this.stateDGF.TabStop = true;
			this.stateDGF.Text = "ex-DGF";
			this.stateDGF.CheckedChanged += new System.EventHandler(this.stateDGF_CheckedChanged);
			// 
			// groupBox5
			// 
			this.groupBox5.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(251)), ((System.Byte)(230)), ((System.Byte)(149)));
			this.groupBox5.Controls.Add(this.cbAnnee);
			this.groupBox5.Controls.Add(this.cbTrimestre);
			this.groupBox5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox5.ForeColor = System.Drawing.Color.Purple;
			this.groupBox5.Location = new System.Drawing.Point(232, 0);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(336, 112);
			this.groupBox5.TabIndex = 0;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Période de traitement";
			// 
			// cbAnnee
			// 
			this.cbAnnee.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAnnee.Items.AddRange(new object[] {
														 "2006",
														 "2007",
														 "2008"});
			this.cbAnnee.Location = new System.Drawing.Point(224, 48);
			this.cbAnnee.Name = "cbAnnee";
			this.cbAnnee.Size = new System.Drawing.Size(96, 21);
			this.cbAnnee.TabIndex = 1;
			// 
			// cbTrimestre
			// 
			this.cbTrimestre.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTrimestre.Items.AddRange(new object[] {
															 "Trimestre 1",
															 "Trimestres 1 et 2",
															 "Trimestres 1, 2 et 3",
															 "Trimestres 1, 2, 3 et 4",
															 "Trimestre de test"});
			this.cbTrimestre.Location = new System.Drawing.Point(16, 48);
			this.cbTrimestre.Name = "cbTrimestre";
			this.cbTrimestre.Size = new System.Drawing.Size(200, 21);
			this.cbTrimestre.TabIndex = 0;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1,
																					  this.menuItem5});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem2,
																					  this.menuItem3,
																					  this.menuItem6,
																					  this.menuItem10,
																					  this.mniLogCTLS,
																					  this.menuItem4,
																					  this.menuItem8,
																					  this.menuItem11,
																					  this.mniLogCTLA});
			this.menuItem1.Text = "Visualiser";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 0;
			this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mniLogAno,
																					  this.mniLogAnoAnoh,
																					  this.mniLogAnoHospp});
			this.menuItem2.Text = "Chaînage des séjours";
			// 
			// mniLogAno
			// 
			this.mniLogAno.Index = 0;
			this.mniLogAno.Text = "Rapport";
			this.mniLogAno.Click += new System.EventHandler(this.mniLogAno_Click);
			// 
			// mniLogAnoAnoh
			// 
			this.mniLogAnoAnoh.Index = 1;
			this.mniLogAnoAnoh.Text = "Erreurs ANO-HOSP";
			this.mniLogAnoAnoh.Click += new System.EventHandler(this.mniLogAnoAnoh_Click);
			// 
			// mniLogAnoHospp
			// 
			this.mniLogAnoHospp.Index = 2;
			this.mniLogAnoHospp.Text = "Erreurs HOSP-PMSI";
			this.mniLogAnoHospp.Click += new System.EventHandler(this.mniLogAnoHospp_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.Text = "-";
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 2;
			this.menuItem6.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mniLogCtrlRPS,
																					  this.mniLogCtrlRPSerr});
			this.menuItem6.Text = "Contrôle préliminaire des RPS";
			// 
			// mniLogCtrlRPS
			// 
			this.mniLogCtrlRPS.Index = 0;
			this.mniLogCtrlRPS.Text = "Rapport";
			this.mniLogCtrlRPS.Click += new System.EventHandler(this.mniLogCtrlRPS_Click);
			// 
			// mniLogCtrlRPSerr
			// 
			this.mniLogCtrlRPSerr.Index = 1;
			this.mniLogCtrlRPSerr.Text = "Liste des enregistrements en erreur";
			this.mniLogCtrlRPSerr.Click += new System.EventHandler(this.mniLogCtrlRPSerr_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 3;
			this.menuItem10.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mniLogFmtRPS,
																					   this.mniLogFmtRPSerr});
			this.menuItem10.Text = "Contrôle de format des RPS";
			// 
			// mniLogFmtRPS
			// 
			this.mniLogFmtRPS.Index = 0;
			this.mniLogFmtRPS.Text = "Rapport";
			this.mniLogFmtRPS.Click += new System.EventHandler(this.mniLogFmtRPS_Click);
			// 
			// mniLogFmtRPSerr
			// 
			this.mniLogFmtRPSerr.Index = 1;
			this.mniLogFmtRPSerr.Text = "Liste des enregistrements en erreur";
			this.mniLogFmtRPSerr.Click += new System.EventHandler(this.mniLogFmtRPSerr_Click);
			// 
			// mniLogCTLS
			// 
			this.mniLogCTLS.Index = 4;
			this.mniLogCTLS.Text = "Contrôles par séquences CTLS";
			this.mniLogCTLS.Click += new System.EventHandler(this.mniLogCTLS_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 5;
			this.menuItem4.Text = "-";
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 6;
			this.menuItem8.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mniLogCtrlRPA,
																					  this.mniLogCtrlRPAerr});
			this.menuItem8.Text = "Contrôle préliminaire des RPA";
			// 
			// mniLogCtrlRPA
			// 
			this.mniLogCtrlRPA.Index = 0;
			this.mniLogCtrlRPA.Text = "Rapport";
			this.mniLogCtrlRPA.Click += new System.EventHandler(this.mniLogCtrlRPA_Click);
			// 
			// mniLogCtrlRPAerr
			// 
			this.mniLogCtrlRPAerr.Index = 1;
			this.mniLogCtrlRPAerr.Text = "Liste des enregistrements en erreur";
			this.mniLogCtrlRPAerr.Click += new System.EventHandler(this.mniLogCtrlRPAerr_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 7;
			this.menuItem11.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mniLogFmtRPA,
																					   this.mniLogFmtRPAerr});
			this.menuItem11.Text = "Contrôle de format des RPA";
			// 
			// mniLogFmtRPA
			// 
			this.mniLogFmtRPA.Index = 0;
			this.mniLogFmtRPA.Text = "Rapport";
			this.mniLogFmtRPA.Click += new System.EventHandler(this.mniLogFmtRPA_Click);
			// 
			// mniLogFmtRPAerr
			// 
			this.mniLogFmtRPAerr.Index = 1;
			this.mniLogFmtRPAerr.Text = "Liste des enregistrements en erreur";
			this.mniLogFmtRPAerr.Click += new System.EventHandler(this.mniLogFmtRPAerr_Click);
			// 
			// mniLogCTLA
			// 
			this.mniLogCTLA.Index = 8;
			this.mniLogCTLA.Text = "Contrôles par actes CTLA";
			this.mniLogCTLA.Click += new System.EventHandler(this.mniLogCTLA_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 1;
			this.menuItem5.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mniApps,
																					  this.mniManuel});
			this.menuItem5.Text = "?";
			// 
			// mniApps
			// 
			this.mniApps.Index = 0;
			this.mniApps.Text = "A propos";
			this.mniApps.Click += new System.EventHandler(this.mniApps_Click);
			// 
			// mniManuel
			// 
			this.mniManuel.Index = 1;
			this.mniManuel.Text = "Manuel d\'utilisation";
			this.mniManuel.Click += new System.EventHandler(this.mniManuel_Click);
			// 
			// frmPIVOINE
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(251)), ((System.Byte)(230)), ((System.Byte)(149)));
			this.ClientSize = new System.Drawing.Size(578, 463);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.btnAjePOP);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnQuitter);
			this.Controls.Add(this.btnExporter);
			this.Controls.Add(this.BtnTraiter);
			this.Controls.Add(this.groupBox5);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ForeColor = System.Drawing.Color.Navy;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.Name = "frmPIVOINE";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PIVOINE";
			this.Load += new System.EventHandler(this.frmPIVOINE_Load);
			this.Closed += new System.EventHandler(this.frmPIVOINE_Closed);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Point d'entrée principal de l'application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Blocks until the form closes; the STAThread attribute above is needed for the file
			// and folder dialogs.
			Application.Run(new frmPIVOINE());
		}
		
		/// <summary>
		/// Runs the preliminary RPS control with the period, status and FINESS, and writes the
		/// filtered records to wks\rps.ctrl.txt for tt_RPS to pass on. Errors are rewrapped with
		/// the method name, so nested calls build a message such as "Traitement des RPS", then
		/// "Tt_Preli_RPS", then the original text, one per line.
		/// </summary>
		private void Tt_Preli_RPS(string FicRPS)
		{
			try
			{
				TraitementPreli OTP = new TraitementPreli();
				// Indexing with SelectedIndex throws if no year is selected; InitParams selects
				// one at load.
				OTP.Annee		= ((string)cbAnnee.Items[cbAnnee.SelectedIndex]);

				int iNoTrimestre;
				CalcNoTrimestre(out iNoTrimestre);
				OTP.Trimestre	= iNoTrimestre.ToString();
				OTP.FINESS		= LireFINESS();
				OTP.FileToProcess = FicRPS;
				OTP.LogFile		= RepTrav+"\\log\\rps.ctl.log.txt";
				OTP.ErrorFile	= RepTrav+"\\log\\rps.ctl.err.txt";
				OTP.ResultFile  = RepTrav+"\\wks\\rps.ctrl.txt";
				// Status code "1" for the ex-DGF radio and "2" otherwise, the same codes
				// SaveParams stores in pivoine.ini.
				if(stateDGF.Checked)
					OTP.Statut = "1";
				else
					OTP.Statut = "2";
				// Record length bounds handed to the control object; the RPA variant passes 90 and
				// 162 instead.
				OTP.MinLength = 150;
				OTP.MaxLength = 942;

				OTP.ControlePreliminaires_RPS();
				OTP = null;
			}
			catch(Exception e2)
			{
				throw new PIVOINEException("Tt_Preli_RPS"+Environment.NewLine+e2.Message);
			}
		}

		/// <summary>
		/// Same steps as Tt_Preli_RPS for the ambulatory file, with rpa.* log and result names and
		/// its own length bounds; tt_RPA anonymises the result wks\rpa.ctrl.txt.
		/// </summary>
		private void Tt_Preli_RPA(string FicRPA)
		{
			try
			{
				TraitementPreli OTP = new TraitementPreli();
				OTP.Annee		= ((string)cbAnnee.Items[cbAnnee.SelectedIndex]);

				int iNoTrimestre;
				CalcNoTrimestre(out iNoTrimestre);
				OTP.Trimestre	= iNoTrimestre.ToString();
				OTP.FINESS		= LireFINESS();
				OTP.FileToProcess = FicRPA;
				OTP.LogFile		= RepTrav+"\\log\\rpa.ctl.log.txt";
				OTP.ErrorFile	= RepTrav+"\\log\\rpa.ctl.err.txt";
				OTP.ResultFile  = RepTrav+"\\wks\\rpa.ctrl.txt";
				if(stateDGF.Checked)
					OTP.Statut = "1";
				else
					OTP.Statut = "2";
				OTP.MinLength = 90;
				OTP.MaxLength = 162;

				OTP.ControlePreliminaires_RPA();
				OTP = null;
			}
			catch(Exception e2)
			{
				throw new PIVOINEException("Tt_Preli_RPA"+Environment.NewLine+e2.Message);
			}
		}

		private void btnQuitter_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Anonymises the controlled RPS file using the database that InitDir copies into
		/// RepTrav\bd and the files in RepTrav\ref, and writes to wks. The CTL log named here is
		/// the file the CTLS menu entry opens.
		/// </summary>
		private void Anonymiser_RPS(string ficRPS)
		{
			try
			{
				int iNoTrimestre;
				CalcNoTrimestre(out iNoTrimestre);
				AnoPsy OAnoPsy = new AnoPsy();
				OAnoPsy.Trimestre		= iNoTrimestre.ToString();
				OAnoPsy.Annee			= ((string)cbAnnee.Items[cbAnnee.SelectedIndex]);
				OAnoPsy.FINESS_EJ		= LireFINESS_EJ();
				OAnoPsy.FINESS_GEO		= LireFINESS_GEO();
				OAnoPsy.ConnectionString = "Provider = Microsoft.Jet.OLEDB.4.0;Data Source="+RepTrav+"\\bd\\pivoine.mdb";
				OAnoPsy.FileToProcess	= ficRPS;
				OAnoPsy.LogFile			= RepTrav+"\\log\\verif_RPS.log.txt";
				OAnoPsy.LogFileCTL		= RepTrav+"\\log\\verif_RPS.ctl.txt";
				// Removes the previous format log so a report from an older run is not shown if
				// this run writes none; File.Delete does not throw when the file is absent.
				System.IO.File.Delete(OAnoPsy.LogFile);
				OAnoPsy.OutputDir		= RepTrav+"\\wks";
				OAnoPsy.ReferenceDir    = RepTrav+"\\ref";
				OAnoPsy.AnonymiserRPS();
			}
			catch(Exception e2)
			{
				throw new PIVOINEException("Anonymiser_RPS"+Environment.NewLine+e2.Message);
			}
		}
		/// <summary>
		/// Mirror of Anonymiser_RPS for the RPA file; the LogFileCTLA path is the file the CTLA
		/// menu entry opens.
		/// </summary>
		private void Anonymiser_RPA(string ficRPA)
		{
			try
			{
				int iNoTrimestre;
				CalcNoTrimestre(out iNoTrimestre);
				AnoPsy OAnoPsy = new AnoPsy();
				OAnoPsy.Trimestre		= iNoTrimestre.ToString();
				OAnoPsy.Annee			= ((string)cbAnnee.Items[cbAnnee.SelectedIndex]);
				OAnoPsy.FINESS_EJ		= LireFINESS_EJ();
				OAnoPsy.FINESS_GEO		= LireFINESS_GEO();
				OAnoPsy.ConnectionString = "Provider = Microsoft.Jet.OLEDB.4.0;Data Source="+RepTrav+"\\bd\\pivoine.mdb";
				OAnoPsy.FileToProcess	= ficRPA;
				OAnoPsy.LogFile			= RepTrav+"\\log\\verif_RPA.log.txt";
				OAnoPsy.LogFileCTLA		= RepTrav+"\\log\\verif_RPA.ctl.txt";
				System.IO.File.Delete(OAnoPsy.LogFile);
				OAnoPsy.OutputDir		= RepTrav+"\\wks";
				OAnoPsy.ReferenceDir    = RepTrav+"\\ref";
				OAnoPsy.AnonymiserRPA();
			}
			catch(Exception e2)
			{
				throw new PIVOINEException("Anonymiser_RPA"+Environment.NewLine+e2.Message);
			}
		}
		
		/// <summary>
		/// Produces wks\chainage.ano.txt from the ANO-HOSP file and the HOSP-PMSI file, whether
		/// chosen or generated; GenExp later exports this result with an .ano extension.
		/// </summary>
		private void Chainer_RPS(string ficAH, string ficHP)
		{
			try
			{
				ChainagePsy OCP = new ChainagePsy();

				OCP.Annee		= ((string)cbAnnee.Items[cbAnnee.SelectedIndex]);

				int iNoTrimestre;
				CalcNoTrimestre(out iNoTrimestre);
				OCP.Trimestre	= iNoTrimestre.ToString();
				OCP.FINESS_EJ		= LireFINESS_EJ();
				OCP.FINESS_GEO		= LireFINESS_GEO();
				OCP.ConnectionString = "Provider = Microsoft.Jet.OLEDB.4.0;Data Source="+RepTrav+"\\bd\\pivoine.mdb";
				OCP.OutputDir	= RepTrav+"\\wks";
				OCP.LogFile		= RepTrav+"\\log\\chainage.log.txt";
				OCP.ReferenceDir = RepTrav+"\\ref";
				OCP.ResultFile	= RepTrav+"\\wks\\chainage.ano.txt";
				OCP.AnoHosp_File = ficAH;
				OCP.HospPMSI_File = ficHP;
				OCP.Creer_ANO();
				OCP = null;
			}
			catch (Exception e2)
			{
				throw new PIVOINEException("Chainer_RPS"+Environment.NewLine+e2.Message);
			}
		}

		/// <summary>
		/// Does nothing, without error, unless the RPS box names an existing file. The preliminary
		/// control must run first because both HOSP-PMSI generation and anonymisation read the
		/// rps.ctrl.txt file it writes.
		/// </summary>
		private void tt_RPS()
		{
			try
			{
				if(System.IO.File.Exists(edtFicRPS.Text))
				{
					//  fichier ANO-HOSP requi
					if(!System.IO.File.Exists(edtFicANOHOSP.Text))
						throw new System.IO.FileNotFoundException("Le fichier ANO-HOSP est introuvable");

					string ficHP = string.Empty;
					Tt_Preli_RPS(edtFicRPS.Text);
					string ficRPS = RepTrav+"\\wks\\rps.ctrl.txt";
					// With no HOSP-PMSI file the user may have one generated from the controlled
					// RPS. Answering No throws, which BtnTraiter_Click reports and which marks the
					// run invalid.
					if(!System.IO.File.Exists(edtHP.Text))
					{
						if(MessageBox.Show("Vous n'avez pas indiqué de fichier HOSP-PMSI, " +
										"souhaitez-vous que PIVOINE le génère automatiquement " +
										"à partir du fichier de RPS ?",
										"Confirmation opération automatique",
										MessageBoxButtons.YesNo,
										MessageBoxIcon.Question)==DialogResult.Yes)
						{
							Creer_HOSP_PMSI(ficRPS);
							ficHP =RepTrav+"\\wks\\hosp_pmsi.autogen.txt";
							// Putting the generated path in the box makes GestFicSauv add it to
							// the backup sources.
							edtHP.Text = RepTrav+"\\wks\\hosp_pmsi.autogen.txt";
						}
						else
							throw new PIVOINEException("Traitement annulé");
					}
					else
						ficHP = edtHP.Text;
					Anonymiser_RPS(ficRPS);
					Chainer_RPS(edtFicANOHOSP.Text,ficHP);
				}
			}
			catch (Exception e2)
			{
				throw new PIVOINEException("Traitement des RPS"+Environment.NewLine+e2.Message);
			}
		}
		/// <summary>
		/// Writes one line per RPS line, made of the 20 characters starting at offset 57 written
		/// twice, so each output line is 40 characters long. An input line shorter than 77
		/// characters makes Substring throw, which surfaces as a PIVOINEException; the finally
		/// block closes both streams either way.
		/// </summary>
		private void Creer_HOSP_PMSI(string RPS)
		{
			System.IO.File.Delete(RepTrav+"\\wks\\hosp_pmsi.autogen.txt");
			System.IO.StreamReader FichierRPS = new System.IO.StreamReader(RPS, System.Text.Encoding.Default);
			System.IO.StreamWriter FicHOSP = new System.IO.StreamWriter (RepTrav+"\\wks\\hosp_pmsi.autogen.txt", false, System.Text.Encoding.Default);
			try
			{
				string sLigne = string.Empty;
				while((sLigne=FichierRPS.ReadLine())!=null)
					FicHOSP.WriteLine("{0}{1}",sLigne.Substring(57,20),sLigne.Substring(57,20));
			}
			catch (Exception e2)
			{
				throw new PIVOINEException("Creer_HOSP_PMSI"+Environment.NewLine+e2.Message);
			}
			finally
			{
				FicHOSP.Close();
				FichierRPS.Close();
			}

		}

		/// <summary>
		/// Like tt_RPS without the chaining step; skipped silently when the RPA box does not name
		/// an existing file.
		/// </summary>
		private void tt_RPA()
		{
			try
			{
				if(System.IO.File.Exists(edtFicRPA.Text))
				{
					Tt_Preli_RPA(edtFicRPA.Text);
					string ficRPA = RepTrav+"\\wks\\rpa.ctrl.txt";
					Anonymiser_RPA(ficRPA);
				}
			}
			catch (Exception e)
			{
				throw new PIVOINEException("Traitement des RPA"+Environment.NewLine+e.Message);
			}
		}

		/// <summary>
		/// Runs the whole pipeline. The RPS and RPA chains are tried separately, so a failure in
		/// one still lets the other run, but any failure clears bTt_Valid and skips the archive and
		/// backup. The finally block always moves the logs, strips the export folder down to .zip
		/// files and opens the reports for whichever input boxes are filled.
		/// </summary>
		private void BtnTraiter_Click(object sender, System.EventArgs e)
		{
			int iTp = 0;
			string sMsgResu = "Traitement terminé";
			
			// Suppression des fichiers dans les répertoires log, wks, export
			Clean_All();

			// Saves the current period and status to pivoine.ini before LireANNEE, LireTRIMESTRE
			// and LireFINESS read them back later in this run.
			MAJ_Params();
			bTt_Valid = true;
			
			
			this.Cursor = Cursors.AppStarting;

			// Both values are whole seconds since system start; iTp later becomes elapsed minutes,
			// e.g. a start at 300 s and an end at 450 s give (450-300)/60 = 2.
			Moteur.TempsCalcule = Environment.TickCount/1000;
			iTp = Environment.TickCount/1000;
			// ************************
			// Traitement des RPS
			// ************************
			try
			{
				
				tt_RPS();
			}
			catch(Exception e1)
			{
				MessageBox.Show("Problème lors du traitement" +
					System.Environment.NewLine+e1.Message, "Information",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
				sMsgResu = "Traitement erroné";
				bTt_Valid = false;
			}
			// ************************
			// Traitement des RPA
			// ************************
			try
			{
				tt_RPA();
			}
			catch(Exception e2)
			{
				MessageBox.Show("Problème lors du traitement" +
					System.Environment.NewLine+e2.Message, "Information",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
				sMsgResu = "Traitement erroné";
				bTt_Valid = false;
			}
			// ************************
			// Génération de l'export, sauvegarde, logs et visu
			// ************************

			try
			{
				// GenExp must come before GestFicSauv, because the backup collects whatever GenExp
				// leaves in the export folder.
				if(bTt_Valid)
				{
					//log
					GestLogGen();
					// Export
					GenExp();
					// Sauvegarde
					GestFicSauv();
				}
			}
			catch(Exception e4)
			{
				MessageBox.Show("Problème lors du traitement" +System.Environment.NewLine+
					e4.Message, "Information",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
				sMsgResu = "Traitement erroné";
				bTt_Valid = false;
			}
			finally
			{
				// Runs again here so the logs are moved even after a failure; each move first
				// checks that its source exists, so a second call does nothing.
				GestLogGen();
				// Leaves only the .zip archive in the export folder, which is the file the export
				// buttons look for.
				SupprFicExp();
				// PerformClick reuses the menu handlers, so a report this run did not produce
				// shows the "not generated" message instead of opening.
				if (edtFicRPS.Text.Trim()!= "") 
				{
					//ouvre les fichiers des erreurs format des RPS
					this.mniLogFmtRPS.PerformClick();
					//Ouvre le fichier du contrôle préliminaire des RPS
					this.mniLogCtrlRPS.PerformClick();
					//Ouvre le fichier de rapport des chaînages
					this.mniLogAno.PerformClick();
					//Ouvre le fichier des contrôles par séquence des RPS
					this.mniLogCTLS.PerformClick();
				}
				if (edtFicRPA.Text.Trim()!= "")
				{
					//ouvre les fichiers des erreurs format des RPA
					this.mniLogFmtRPA.PerformClick();
					//Ouvre le fichier du contrôle préliminaire des RPA
					this.mniLogCtrlRPA.PerformClick();
					//Ouvre le fichier des contrôles par actes des RPA
					this.mniLogCTLA.PerformClick();
				}
			}

			iTp = (Environment.TickCount/1000 - iTp)/60;
			MessageBox.Show(sMsgResu,"Information",MessageBoxButtons.OK, MessageBoxIcon.Information);
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Moves the known result files from wks to the export folder under a common name from
		/// ReturnParams and registers each with OArchive. It then computes an identifier over the
		/// moved files and builds and verifies &lt;params&gt;.rimp.zip. Files absent from wks are
		/// skipped without error, and because they are moved rather than copied, wks no longer
		/// holds them afterwards.
		/// </summary>
		private void GenExp()
		{
			string sStrSeeker = ReturnParams();
			string sPathIn = "";
			string sPathOut = "";
			string[] sTabFic;
			sTabFic = new string[]{
									"rps.rpsa",
									"rps.ctls",
									"chainage.ano.txt",
									"rpa.r3a",
									"rpa.ctla"};
			string sZipFileArchive;
			// Must match the name btnExporter_Click rebuilds; params "<FINESS>.2007.2" give
			// "<FINESS>.2007.2.rimp.zip".
			sZipFileArchive = RepTrav+"\\export\\"+sStrSeeker+".rimp.zip";			// renommé par paquet
			string sStatut;
			string sType;
			// Stays dgf when neither radio is checked.
			sStatut = "dgf";
			sType = "rimp";
			if (this.stateDGF.Checked)
				sStatut = "dgf";
			else
				if (this.stateOQN.Checked)
					sStatut = "oqn";
			try
			{
				// Nettoyer le dossier d'export
				Clean_Dossier(RepTrav+"\\export");
				// Génération des fichiers d'export et de l'archive
				// Construction de l'objet OArchive
				OArchive.Annee					= LireANNEE();
				OArchive.Finess					= LireFINESS();
				// The stored quarter becomes a two-digit end month: 1 gives "03", 4 gives "12",
				// and the test value 0 gives "00". An empty value makes Convert.ToInt32 throw,
				// which is reported as an archive error.
				int iPeriode	= Convert.ToInt32(LireTRIMESTRE());
				OArchive.Periode = Convert.ToString(iPeriode*3).PadLeft(2,'0');
				OArchive.ArchiveFilePath		= sZipFileArchive;
				OArchive.Statut					= sStatut;
				OArchive.ApplicationCible		= "mat2a";
				OArchive.ChampPMSI				= "psy";
				OArchive.TypeArchive			= sType;
				OArchive.ApplicationGeneratrice	= System.Windows.Forms.Application.ProductName+" "+System.Configuration.ConfigurationSettings.AppSettings["ProductVersion"];
				// Signature over the installed binaries and reference files; see CalcCtlVersion.
				OArchive.SignatureApplicationGeneratrice = CalcCtlVersion();
				OArchive.NbPartiesArchive		= "1";
				OArchive.NumeroArchive			= "0";
				OArchive.DatafileName			= "Data.zip";// Nom du fichier zip interne à l'archive (fixé)

				ArrayList aFicPaquet = new ArrayList(sTabFic.Length);
				// Recopie de l'export dans le répertoire export
				int iNbFic = 0;
				foreach (string FicEX in sTabFic)
				{
					string sExtension = "";
					// Pour chaque fichier d'export :
					// Gestion du nom en sortie
					// Calcul des chemins source et destination :
					// source : wks
					// Destination := export
					// Selon le nom du fichier, on obtient l'extension 
					sPathOut = "";
					System.IO.FileInfo FicInfo = new System.IO.FileInfo(FicEX);
					sPathIn = RepTrav+"\\wks\\"+FicEX;
					if(System.IO.File.Exists(sPathIn))
					{
						// Only the chaining result has a .txt extension, and it becomes .ano; the
						// others keep theirs, so "rps.rpsa" becomes "<params>.rpsa" and
						// "chainage.ano.txt" becomes "<params>.ano".
						if(FicInfo.Extension == ".txt")
						{
							sExtension = ".ano";
						}
						else
						{
							sExtension = FicInfo.Extension;
						}
						sPathOut = RepTrav+"\\export\\"+sStrSeeker+sExtension;
						// Constitution de la liste des fichiers (avec le chemin complet)
						System.IO.File.Move(sPathIn,sPathOut);
						aFicPaquet.Add(sPathOut);
						iNbFic++;
						OArchive.ajoutFichier(sPathOut);
					}
				}
				aFicPaquet.TrimToSize();
				// The array holds only the files actually found, in sTabFic order, as
				// CalculVersion takes a string array.
				string[] sTabFicPaquet = new String[aFicPaquet.Count];
				int i = 0;
				foreach (string sItem in aFicPaquet)
				{
					sTabFicPaquet[i] = sItem;
					i++;
				}
				aFicPaquet.Clear();
				
				OArchive.ArchiveID = UtilPOP.ControlIntegrite.CalculVersion(sTabFicPaquet);
				// The archive is built, then checked, and reset in finally, even when this fails:
				// razArchive clears OArchive so that the files added in this run do not carry over
				// into the next run, which reuses the same object.
				OArchive.construitArchive();
				OArchive.verifieArchive(sZipFileArchive);
			}
			catch(Exception e)
			{
				throw new PIVOINEException("Création de l'archive"+Environment.NewLine+e.Message);
			}
			finally
			{
				OArchive.razArchive();
				sStrSeeker = null;
				sPathIn	= null;
				sPathOut = null;
				sTabFic = null;
			}
		}

		/// <summary>
		/// Writes the signature from CalcCtlVersion as a single line, replacing any existing
		/// content of the file.
		/// </summary>
		private void CreaCtlVersion(string sFileCtl)
		{
			System.IO.StreamWriter sWr = new System.IO.StreamWriter(sFileCtl, false, System.Text.Encoding.Default);
			sWr.WriteLine(CalcCtlVersion());
			sWr.Close();
		}

		/// <summary>
		/// Hashes sFicASigner through a ControlIntegrite instance and writes the hash as a single
		/// line to sFicManif, overwriting it.
		/// </summary>
		public void CreaSignManif(string sFicASigner, string sFicManif)
		{
			ControlIntegrite oCtlInt = new ControlIntegrite();
			string sSigManif = oCtlInt.CalculHashFile(sFicASigner);
			System.IO.StreamWriter sWr = new System.IO.StreamWriter(sFicManif, false, System.Text.Encoding.Default);
			sWr.WriteLine(sSigManif);
			sWr.Close();
		}
			
		/// <summary>
		/// Builds a version signature from nine fixed files in the install folder plus every file
		/// in the install ref folder, not the copy in RepTrav. With 26 slots, at most 17 reference
		/// files fit; an 18th throws IndexOutOfRangeException, which is reported as a signature
		/// error. With fewer files the unused slots stay null when the array is handed to
		/// CalculVersion.
		/// </summary>
		private string CalcCtlVersion()
		{
			string[] sTabFicCalc = new string[26];
			int i = 0;
			string sSigVersion;
			try
			{
				sTabFicCalc[i++] = RepInst+"\\atihutils.dll";
				sTabFicCalc[i++] = RepInst+"\\QuateviaZipLib64.dll";
				sTabFicCalc[i++] = RepInst+"\\ControlIntegrite.dll";
				sTabFicCalc[i++] = RepInst+"\\crcmagic.dll";
				sTabFicCalc[i++] = RepInst+"\\GestionArchivePOP.dll";
				sTabFicCalc[i++] = RepInst+"\\pivoine.exe";
				sTabFicCalc[i++] = RepInst+"\\PIVOINE.exe.config";
				sTabFicCalc[i++] = RepInst+"\\verifCRC.dll";
				sTabFicCalc[i++] = RepInst+"\\ZipLib64.dll";

				// Fichiers de référence
				foreach( string sNom in System.IO.Directory.GetFiles(RepInst+"\\ref"))
				{
					sTabFicCalc[i++] = sNom;
				}

				sSigVersion = ControlIntegrite.CalculVersion(sTabFicCalc);

				return sSigVersion;
			}
			catch (Exception e)
			{
				throw new PIVOINEException("Signature de l'application"+Environment.NewLine+e.Message);
			}
			finally
			{
				sTabFicCalc = null;
			}
		}

		/// <summary>
		/// Moves four side logs from wks to log, where VisuLog and the backup look for them.
		/// File.Move throws if the destination already exists, and the log folder is emptied at the
		/// start of each run.
		/// </summary>
		private void GestLogGen()
		{
			if(System.IO.File.Exists(RepTrav+"\\wks\\anohosp.ko.txt"))
			{
				System.IO.File.Move(RepTrav+"\\wks\\anohosp.ko.txt", RepTrav+"\\log\\anohosp.ko.txt");
			}
			if(System.IO.File.Exists(RepTrav+"\\wks\\hosp_pmsi.ko.txt"))
			{
				System.IO.File.Move(RepTrav+"\\wks\\hosp_pmsi.ko.txt", RepTrav+"\\log\\hosp_pmsi.ko.txt");
			}
			if(System.IO.File.Exists(RepTrav+"\\wks\\decoup.rpa.log.txt"))
			{
				System.IO.File.Move(RepTrav+"\\wks\\decoup.rpa.log.txt", RepTrav+"\\log\\decoup.rpa.log.txt");
			}
			if(System.IO.File.Exists(RepTrav+"\\wks\\decoup.rps.log.txt"))
			{
				System.IO.File.Move(RepTrav+"\\wks\\decoup.rps.log.txt", RepTrav+"\\log\\decoup.rps.log.txt");
			}
		}

		/// <summary>
		/// Builds a backup in RepTrav\sauvegarde named from ReturnParams. Existing source and
		/// intermediate files go in as inputs, export files other than .sig go in as outputs with
		/// flag false, and every log goes in with flag true. The finally block disposes OSauv and
		/// deletes the intermediate wks files whether or not the backup succeeded.
		/// </summary>
		private void GestFicSauv()
		{
			try
			{
				// Paramétrage de la sauvegarde
				OSauv.MajParam(RepTrav+"\\sauvegarde", ReturnParams());
				// Sources du traitement
				if (System.IO.File.Exists(edtFicRPS.Text))
				{
					OSauv.AjoutZipIn(edtFicRPS.Text);
				}
				if (System.IO.File.Exists(edtFicRPA.Text))
				{
					OSauv.AjoutZipIn(edtFicRPA.Text);
				}
				if (System.IO.File.Exists(edtFicANOHOSP.Text))
				{
					OSauv.AjoutZipIn(edtFicANOHOSP.Text);
				}
				if (System.IO.File.Exists(edtHP.Text))
				{
					OSauv.AjoutZipIn(edtHP.Text);
				}
				if (System.IO.File.Exists(RepTrav+"\\wks\\hosp_psmi.autogen.txt"))
				{
					OSauv.AjoutZipIn(RepTrav+"\\wks\\hosp_psmi.autogen.txt");
				}
				if (System.IO.File.Exists(RepTrav+"\\wks\\rps.ctrl.txt"))
				{
					OSauv.AjoutZipIn(RepTrav+"\\wks\\rps.ctrl.txt");
				}
				if (System.IO.File.Exists(RepTrav+"\\wks\\rpa.ctrl.txt"))
				{
					OSauv.AjoutZipIn(RepTrav+"\\wks\\rpa.ctrl.txt");
				}

				// Résultats du traitement
				foreach( string sNom in System.IO.Directory.GetFiles(RepTrav+"\\export"))
				{
					if(!sNom.EndsWith(".sig"))
						OSauv.AjoutZipOut(sNom, false);
				}
			
				// Logs
				foreach( string sNom in System.IO.Directory.GetFiles(RepTrav+"\\log"))
				{
					OSauv.AjoutZipOut(sNom, true);
				}
			
				OSauv.CreaSauvegarde();
			}
			catch(Exception e)
			{
				throw new PIVOINEException("Sauvegarde"+Environment.NewLine+e.Message);
			}
			finally
			{
				OSauv.Dispose();
				if(System.IO.File.Exists(RepTrav+"\\wks\\hosp_pmsi.autogen.txt"))
					System.IO.File.Delete(RepTrav+"\\wks\\hosp_pmsi.autogen.txt");
				if(System.IO.File.Exists(RepTrav+"\\wks\\rps.ctrl.txt"))
					System.IO.File.Delete(RepTrav+"\\wks\\rps.ctrl.txt");
				if(System.IO.File.Exists(RepTrav+"\\wks\\rpa.ctrl.txt"))
					System.IO.File.Delete(RepTrav+"\\wks\\rpa.ctrl.txt");
			}
		}

		private void SupprFicExp()
		{
			foreach( string sNom in System.IO.Directory.GetFiles(RepTrav+"\\export"))
			{
				System.IO.FileInfo FileInfo = new System.IO.FileInfo(sNom);
				// Everything except the archive is removed, including the files GenExp moved in.
				if(FileInfo.Extension!=".zip")
					System.IO.File.Delete(sNom);
			}
		}

		/// <summary>
		/// Copies the archive from the last valid run to a folder the user picks. It refuses the
		/// install folder and any path beginning with it, and overwrites an existing file of the
		/// same name only after the user confirms.
		/// </summary>
		private void btnExporter_Click(object sender, System.EventArgs e)
		{
			sNomZipArchive = RepTrav+"\\export\\"+ReturnParams()+".rimp.zip";
			try
			{
				if (bTt_Valid)
				{
					System.IO.FileInfo FicInfo = new System.IO.FileInfo(sNomZipArchive);
					folderbrowserdialog1.Description = "Enregistrement du fichier d'export à transmettre à la plate-forme e-PMSI";
					switch (this.folderbrowserdialog1.ShowDialog(this))
					{
						case DialogResult.Cancel:
							MessageBox.Show("Exportation annulée");
							return;
						case DialogResult.OK:
							string sRepExp = folderbrowserdialog1.SelectedPath;
							if(sRepExp.StartsWith(RepInst))
							{
								MessageBox.Show("Vous ne pouvez enregistrer des fichiers dans le répertoire d'installation","Information",
									MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}
							if(System.IO.File.Exists(sRepExp+"\\"+FicInfo.Name))
							{
								if(MessageBox.Show("Vous avez déjà un fichier d'export dans ce répertoire, voulez-vous le remplacer ?","Export",
									MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
									return;
							}
							// Overwrite is allowed here because any existing file was confirmed
							// for replacement just above.
							System.IO.File.Copy(sNomZipArchive, sRepExp+"\\"+FicInfo.Name, true);
							MessageBox.Show("L'export a réussi et l'archive RIMP a été enregistrée sous le nom "+FicInfo.Name+" dans le dossier "+sRepExp,
								"Export",
								MessageBoxButtons.OK, MessageBoxIcon.Information);
							break;
					}
				}
				else
				{
					MessageBox.Show("Voux ne pouvez faire d'export, il n'a pas été effectué de traitement valide","Avertissement",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				MessageBox.Show("Exportation terminée","Information",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception e1)
			{
				MessageBox.Show("Problème lors de l'exportation" +
					System.Environment.NewLine+e1.Message, "Information",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// FINESS keys are cleared only when the RPA box no longer names an existing file, because
		/// that file may still supply the FINESS.
		/// </summary>
		private void btnEffRPS_Click(object sender, System.EventArgs e)
		{
			edtFicRPS.Clear();
			if(!System.IO.File.Exists(edtFicRPA.Text))
			{
				RAZ_FINESS();
			}
		}

		/// <summary>
		/// Shows the stored FINESS in brackets after the product name and version, or only the name
		/// and version when the key is blank.
		/// </summary>
		private void MAJ_InfoTitre()
		{
			Ini.IniFile _ini = new Ini.IniFile(RepTrav+"\\pivoine.ini");
			string finess = _ini.IniReadValue("Traitements","FINESS");
			if (finess.Trim()=="" || finess ==null) 
				this.Text = System.Windows.Forms.Application.ProductName+" "+System.Configuration.ConfigurationSettings.AppSettings["ProductVersion"];
			else
				this.Text = System.Windows.Forms.Application.ProductName+" "+System.Configuration.ConfigurationSettings.AppSettings["ProductVersion"]+"  ["+finess+"]";

		}

		/// <summary>
		/// Reads the first line of an input file: characters 0-8 are stored as FINESS_EJ and
		/// characters 9-17 as FINESS_GEO. The active FINESS is the EJ value under ex-DGF and the
		/// GEO value otherwise, and it must pass the pattern check before any key is written.
		/// </summary>
		private void GetFINESS(string FileName)
		{
			Ini.IniFile _ini = new Ini.IniFile(this.RepTrav+"\\pivoine.ini");
			// On lit le premier ENR du fichier pour lire les FINESS
			try				
			{
				System.IO.StreamReader FichierE = new System.IO.StreamReader(FileName, System.Text.Encoding.Default);
				string sLigne = FichierE.ReadLine();
				FichierE.Close();
				string sFiness;
				// An empty file gives a null line and a line under 18 characters is too short, so
				// both throw here and end in the generic "Détermination du FINESS impossible"
				// message.
				string sFinessEJ = sLigne.Substring(0,9);
				string sFinessGeo = sLigne.Substring(9,9);
				if (this.stateDGF.Checked)
					sFiness  = sFinessEJ;
				else
					sFiness = sFinessGeo;
				// Accepts two digits, or "2A" or "2B", followed by seven digits; "2A1234567"
				// passes while "2C1234567" or an eight-character value fails.
				Regex reg = new Regex(@"^(\d{2}|[2][AB])\d{7}$");
				if(!reg.IsMatch(sFiness))
					throw new PIVOINEException("Format du FINESS ["+sFiness+"] incorrect dans le fichier : "+System.Environment.NewLine+FileName);
				_ini.IniWriteValue("Traitements","FINESS",sFiness);
				_ini.IniWriteValue("Traitements","FINESS_EJ",sFinessEJ);
				_ini.IniWriteValue("Traitements","FINESS_GEO",sFinessGeo);
				MAJ_InfoTitre();
			}
			catch (PIVOINEException e1)
			{
				// Rewraps as a plain Exception that keeps the detail; callers show Message and
				// clear the path box.
				throw new Exception("Détermination du FINESS impossible"+ Environment.NewLine + e1.Message);
			}
			catch
			{
				throw new Exception("Détermination du FINESS impossible");
			}
		}
		


		/// <summary>
		/// If the FINESS cannot be read the path is cleared, so a file that failed this check never
		/// reaches processing.
		/// </summary>
		private void btnRPS_Click(object sender, System.EventArgs e)
		{
			if(this.openFileDialog1.ShowDialog()==System.Windows.Forms.DialogResult.OK)
			{
				try
				{	
					edtFicRPS.Text = openFileDialog1.FileName;
					GetFINESS(edtFicRPS.Text);

				}
				catch (Exception e1)
				{
					edtFicRPS.Clear();
					System.Windows.Forms.MessageBox.Show(e1.Message,"Avertissement",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		private void btnFicRPA_Click(object sender, System.EventArgs e)
		{
			if(this.openFileDialog1.ShowDialog()==System.Windows.Forms.DialogResult.OK)
			{
				try
				{	
					edtFicRPA.Text = openFileDialog1.FileName;
					GetFINESS(edtFicRPA.Text);

				}
				catch (Exception e1)
				{
					edtFicRPA.Clear();
					System.Windows.Forms.MessageBox.Show(e1.Message,"Avertissement",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		private void btnEffRPA_Click(object sender, System.EventArgs e)
		{
			edtFicRPA.Clear();
			if(!System.IO.File.Exists(edtFicRPS.Text))
			{
				RAZ_FINESS();
			}
		}

		/// <summary>
		/// The ANO-HOSP and HOSP-PMSI pickers store only the path; no FINESS is read from these
		/// files.
		/// </summary>
		private void btnANOHOSP_Click(object sender, System.EventArgs e)
		{
			if(this.openFileDialog1.ShowDialog()==System.Windows.Forms.DialogResult.OK)
			{
				edtFicANOHOSP.Text = openFileDialog1.FileName;
			}
		}

		private void btnEffANOHOSP_Click(object sender, System.EventArgs e)
		{
			edtFicANOHOSP.Clear();
		}

		private void btnHP_Click(object sender, System.EventArgs e)
		{
			if(this.openFileDialog1.ShowDialog()==System.Windows.Forms.DialogResult.OK)
			{
				edtHP.Text = openFileDialog1.FileName;
			}
		}

		private void btnEffHP_Click(object sender, System.EventArgs e)
		{
			edtHP.Clear();

		}

		private void edtFicRPS_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			toolTip1.SetToolTip(edtFicRPS,edtFicRPS.Text);
		}

		private void edtFicRPA_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			toolTip1.SetToolTip(edtFicRPA,edtFicRPA.Text);
		}

		private void edtFicANOHOSP_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			toolTip1.SetToolTip(edtFicANOHOSP,edtFicANOHOSP.Text);
		}

		private void edtHP_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			toolTip1.SetToolTip(edtHP,edtHP.Text);
		}

		/// <summary>
		/// PadRight(9) then Substring(0,9) always yields exactly nine characters: an empty key
		/// gives nine spaces and a longer value is cut.
		/// </summary>
		private string LireFINESS() 
		{
			Ini.IniFile _ini= new Ini.IniFile(RepTrav+"\\pivoine.ini");
			return _ini.IniReadValue("Traitements","FINESS").PadRight(9).Substring(0,9);
		}

		private string LireFINESS_EJ() 
		{
			Ini.IniFile _ini= new Ini.IniFile(RepTrav+"\\pivoine.ini");
			return _ini.IniReadValue("Traitements","FINESS_EJ").PadRight(9).Substring(0,9);
		}
		
		private string LireFINESS_GEO() 
		{
			Ini.IniFile _ini= new Ini.IniFile(RepTrav+"\\pivoine.ini");
			return _ini.IniReadValue("Traitements","FINESS_GEO").PadRight(9).Substring(0,9);
		}
		
		private string LireANNEE() 
		{
			Ini.IniFile _ini = new Ini.IniFile(RepTrav+"\\pivoine.ini");
			return _ini.IniReadValue("Traitements","Annee");
		}

		private string LireTRIMESTRE() 
		{
			Ini.IniFile _ini= new Ini.IniFile(RepTrav+"\\pivoine.ini");
			return _ini.IniReadValue("Traitements","Trimestre");
		}

		/// <summary>
		/// Reads the remembered folder of the external application from section Param, key RepEpop,
		/// which btnAjePOP_Click writes.
		/// </summary>
		private string LireEPOP() 
		{
			Ini.IniFile _ini= new Ini.IniFile(RepTrav+"\\pivoine.ini");
			return _ini.IniReadValue("Param","RepEpop");
		}

		/// <summary>
		/// Writes section Export, key ePOP, which is a different key from the one LireEPOP reads.
		/// </summary>
		private void EcritEPOP(string sDossier) 
		{
			Ini.IniFile _ini= new Ini.IniFile(RepTrav+"\\pivoine.ini");
			_ini.IniWriteValue("Export","ePOP",sDossier);
		}
		
		// Paramètres
		private int GetTrimestre()
		{
			// Maps the stored quarter to a combo index, the inverse of CalcNoTrimestre: 1-4 give
			// 0-3, 0 gives 4 (the test entry), and any other or unreadable value gives 0.
			int nTri = 0;
			Ini.IniFile _ini = new Ini.IniFile(RepTrav+"\\pivoine.ini");
			string trimestre = _ini.IniReadValue("Traitements","Trimestre");
			try
			{
				nTri = Convert.ToInt32(trimestre);
				if (nTri>0 && nTri<5)
				{
					nTri--;
				}
				else if (nTri==0)
				{
					nTri = 4;
				}
				else
				{
					nTri = 0;
				}
			}
			catch
			{
				nTri = 0;
			}
			return nTri;
		}

		private int GetAnnee()
		{
			// Finds the stored year among the combo items by exact string match; a missing or
			// unlisted year selects index 0.
			int iPosAnnee = 0;
			Ini.IniFile _ini = new Ini.IniFile(RepTrav+"\\pivoine.ini");
			string annee = _ini.IniReadValue("Traitements","Annee");
			try
			{
				int i=0;
				while (i<cbAnnee.Items.Count && String.Compare(annee,((string)cbAnnee.Items[i])) != 0) 
				{
					i++;
				}
				if (i<cbAnnee.Items.Count)
				{
					iPosAnnee = i;
				}
				else
				{
					iPosAnnee = 0;
				}
			}
			catch
			{
				iPosAnnee = 0;
			}
			return iPosAnnee;
		}

		private void GetStatut()
		{
			Ini.IniFile _ini = new Ini.IniFile(RepTrav+"\\pivoine.ini");
			// Only "1" selects ex-DGF; any other value, including an empty key, selects ex-OQN.
			string stat = _ini.IniReadValue("Traitements","Statut");
			try
			{
				if (String.Compare(stat,"1")==0)
				{
					stateDGF.Checked = true;
					stateOQN.Checked = false;
				}
				else
				{
					stateDGF.Checked = false;
					stateOQN.Checked = true;
				}
			}
			catch
			{
				stateDGF.Checked = true;
				stateOQN.Checked = false;
			}
		}

		/// <summary>
		/// Empties the three FINESS keys and refreshes the title so it shows no FINESS.
		/// </summary>
		private void RAZ_FINESS()
		{
			Ini.IniFile _ini = new Ini.IniFile(RepTrav+"\\pivoine.ini");
			_ini.IniWriteValue("Traitements","FINESS",String.Empty);
			_ini.IniWriteValue("Traitements","FINESS_EJ",String.Empty);
			_ini.IniWriteValue("Traitements","FINESS_GEO",String.Empty);
			MAJ_InfoTitre();
		}

		private void InitParams()
		{
			// The combos are set before GetStatut because any CheckedChanged it raises runs
			// SaveParams, which indexes cbAnnee by SelectedIndex. FINESS is cleared at every
			// start, so an input file must be picked again before a run.
			try
			{
				cbTrimestre.SelectedIndex = GetTrimestre();
				cbAnnee.SelectedIndex = GetAnnee();
				GetStatut();
				RAZ_FINESS();
				SaveParams();	
			}
			catch(Exception e)
			{
				throw new PIVOINEException("InitParams"+Environment.NewLine+e.Message);
			}
		}

		private void CalcNoTrimestre(out int noTrimestre)
		{
			try
			{
				// Remainder of (index+1)/5: indexes 0-3 give quarters 1-4 and the test entry at
				// index 4 gives 5 mod 5 = 0. With nothing selected, -1+1 = 0 also gives 0.
				Math.DivRem(this.cbTrimestre.SelectedIndex+1,5,out noTrimestre);
			}
			catch
			{
				noTrimestre = 0;
			}
		}

		private void SaveParams()
		{
			// Besides the period and status, FINESS is recomputed from the stored EJ or GEO value,
			// so switching the radio after a file is picked keeps FINESS consistent with the
			// status.
			int noTrimestre = 0;
			// modifie le fichier pivoine.ini
			Ini.IniFile _ini = new Ini.IniFile(RepTrav+"\\pivoine.ini");
			CalcNoTrimestre(out noTrimestre);
			_ini.IniWriteValue("Traitements","Trimestre",noTrimestre.ToString());
			_ini.IniWriteValue("Traitements","Annee",((string)cbAnnee.Items[cbAnnee.SelectedIndex]));
			if(this.stateDGF.Checked)
			{
				_ini.IniWriteValue("Traitements","Statut","1");
				_ini.IniWriteValue("Traitements","FINESS",LireFINESS_EJ());
			}
			else
			{
				_ini.IniWriteValue("Traitements","Statut","2");
				_ini.IniWriteValue("Traitements","FINESS",LireFINESS_GEO());
			}
		}
		private string ReturnParams()
		{
			// Common name stem "<FINESS>.<Annee>.<Trimestre>", e.g. "<FINESS>.2007.3"; FINESS is
			// always nine characters here and may be spaces if none was read.
			return this.LireFINESS()+"."+this.LireANNEE()+"."+this.LireTRIMESTRE();
		}
		private void InitDir()
		{
			// Creates the working tree under ApplicationData and copies the doc, sys and ref files
			// and the database from the install folder only where no copy exists yet, so files
			// already in RepTrav are never overwritten. Errors are shown as a warning and not
			// rethrown, so Load goes on.
			System.IO.FileInfo OFInst = new System.IO.FileInfo(System.Windows.Forms.Application.ExecutablePath);
			RepInst = OFInst.DirectoryName;
			RepTrav = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\QUATEVIA\\PIVOINE";
			try
			{
				if(!System.IO.Directory.Exists(RepTrav))
				{
					System.IO.Directory.CreateDirectory(RepTrav);
				}
				if(!System.IO.Directory.Exists(RepTrav+"\\wks"))
				{
					System.IO.Directory.CreateDirectory(RepTrav+"\\wks");
				}
				if(!System.IO.Directory.Exists(RepTrav+"\\sauvegarde"))
				{
					System.IO.Directory.CreateDirectory(RepTrav+"\\sauvegarde");
				}
				if(!System.IO.Directory.Exists(RepTrav+"\\log"))
				{
					System.IO.Directory.CreateDirectory(RepTrav+"\\log");
				}
				if(!System.IO.Directory.Exists(RepTrav+"\\export"))
				{
					System.IO.Directory.CreateDirectory(RepTrav+"\\export");
				}
				if(!System.IO.Directory.Exists(RepTrav+"\\doc"))
				{
					System.IO.Directory.CreateDirectory(RepTrav+"\\doc");
				}
				foreach(string f in System.IO.Directory.GetFiles(RepInst+"\\doc"))
				{
					System.IO.FileInfo FicInfo= new System.IO.FileInfo(f);
					if(!System.IO.File.Exists(RepTrav+"\\doc\\"+FicInfo.Name))
					{
						System.IO.File.Copy(FicInfo.FullName, RepTrav+"\\doc\\"+FicInfo.Name,true);
					}
				}
				if(!System.IO.Directory.Exists(RepTrav+"\\sys"))
				{
					System.IO.Directory.CreateDirectory(RepTrav+"\\sys");
				}
				foreach(string f in System.IO.Directory.GetFiles(RepInst+"\\sys"))
				{
					System.IO.FileInfo FicInfo= new System.IO.FileInfo(f);
					if(!System.IO.File.Exists(RepTrav+"\\sys\\"+FicInfo.Name))
					{
						System.IO.File.Copy(FicInfo.FullName, RepTrav+"\\sys\\"+FicInfo.Name,true);
					}
				}
				if(!System.IO.Directory.Exists(RepTrav+"\\ref"))
				{
					System.IO.Directory.CreateDirectory(RepTrav+"\\ref");
				}
				foreach(string f in System.IO.Directory.GetFiles(RepInst+"\\ref"))
				{
					System.IO.FileInfo FicInfo= new System.IO.FileInfo(f);
					if(!System.IO.File.Exists(RepTrav+"\\ref\\"+FicInfo.Name))
					{
						System.IO.File.Copy(FicInfo.FullName, RepTrav+"\\ref\\"+FicInfo.Name,true);
					}
				}
				if(!System.IO.Directory.Exists(RepTrav+"\\bd"))
				{
					System.IO.Directory.CreateDirectory(RepTrav+"\\bd");
				}
				if(!System.IO.File.Exists(RepTrav+"\\bd\\pivoine.mdb"))
				{
					System.IO.File.Copy(RepInst+"\\bd\\pivoine.mdb",RepTrav+"\\bd\\pivoine.mdb",true);
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, "Avertissement",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void frmPIVOINE_Load(object sender, System.EventArgs e)
		{
			// InitDir must run first because every setting reader opens pivoine.ini inside
			// RepTrav.
			bTt_Valid = false;
			InitDir();
			InitParams();
			MAJ_InfoTitre();
		}

		private void frmPIVOINE_Closed(object sender, System.EventArgs e)
		{
			// Saves the settings and then empties log, wks and export; the sauvegarde folder keeps
			// its backups.
			SaveParams();
			Clean_All();
		}

		private void Clean_All()
		{
			// Empties the three working folders; any exception from Clean_Dossier is rethrown as a
			// PIVOINEException.
			try
			{
				Clean_Dossier(RepTrav+"\\log");
				Clean_Dossier(RepTrav+"\\wks");
				Clean_Dossier(RepTrav+"\\export");
			}
			catch(Exception e)
			{
				// Ici, on n'arrive pas à nettoyer les dossiers utilisés
				// Probablement que le processus d'exportation l'est actuellement
				throw new PIVOINEException("Clean_All"+Environment.NewLine+e.Message, e.InnerException);

			}
		}
		private void Clean_Dossier(string sDir)
		{
			// GetFiles is outside the try, so a missing folder throws to the caller. A file that
			// cannot be deleted only shows a message and ends the loop, so the files after it
			// remain.
			System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(sDir);
			System.IO.FileInfo[] files = di.GetFiles();
			try
			{
				for (int i = 0; i < files.Length; i++)
				{
					files[i].Delete();
				}
			}
			catch (Exception)
			{
				MessageBox.Show("Erreur dans le rafaîchissement du dossier"+di.Name);
			}
		}

		private void stateDGF_CheckedChanged(object sender, System.EventArgs e)
		{
			// Both radios call MAJ_Params, so switching status runs it twice, once for the radio
			// being unchecked and once for the one being checked; the last call sees the final
			// state.
			MAJ_Params();
		}

		private void stateOQN_CheckedChanged(object sender, System.EventArgs e)
		{
			MAJ_Params();
		}

		private void MAJ_Params()
		{
			SaveParams();
			MAJ_InfoTitre();
		}

		/// <summary>
		/// After a valid run, hands the first *.rimp.zip in the export folder to an external
		/// executable. It locates that program, asking for its folder if needed, records the folder
		/// in the first .ini file in RepTrav, writes the archive path into the program's own
		/// epop.ini, and starts it.
		/// </summary>
		private void btnAjePOP_Click(object sender, System.EventArgs e)
		{
			// On récupère le nom du fichier zip d'export
			string CheminEpop = LireEPOP();
			string NomFicExp = string.Empty;
			try
			{
				// On teste si l'archive a bien été constituée                
				if (bTt_Valid)
				{
					// On transfère dans le panier d'e-POP
					// recherche de fichier déjà existants
					string sPathTravail	= RepTrav+"\\export";
					string[] sFiles = System.IO.Directory.GetFiles( sPathTravail, "*.rimp.zip");
					if (sFiles.Length !=0)
					{
						System.IO.FileInfo FicInfo;
						FicInfo		= new System.IO.FileInfo(sFiles[0]);
						NomFicExp	= FicInfo.Name;
						NomFicExp	= sPathTravail+"\\"+NomFicExp;
						if(!System.IO.File.Exists(NomFicExp))
						{
							MessageBox.Show("Vous ne pouvez faire d'export, le fichier d'export n'existe pas. Veuillez relancer le traitement.","Export E-pop",
								MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}
					}
					else
					{
						MessageBox.Show("Vous ne pouvez faire d'export, le fichier d'export n'existe pas. Veuillez relancer le traitement.","Export E-pop",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					// An empty setting or that one stored path falls back to the default folder.
					if(CheminEpop == string.Empty || CheminEpop == "C:\\Program Files\\POP-PSY\\e-POP\\")
						CheminEpop = "C:\\Program Files\\e-POP";
					// On teste si le fichier exécutable est dans le répertoire installé
					System.IO.FileInfo FEpop	= new System.IO.FileInfo(CheminEpop+"\\e-POP.exe");
					if(!FEpop.Exists)
					{
						MessageBox.Show("L'application e-POP ne se trouve pas dans le répertoire par défaut","Avertissement",
							MessageBoxButtons.OK, MessageBoxIcon.Warning);
						// Détermination de l'emplacement de l'application e-POP
						// on affiche la boîte de dialogue permettant de choisir le repertoire en sortie
						fbdSvExp.Description = "Emplacement de l'application e-POP";
						//On interdit la création de dossiers
						fbdSvExp.ShowNewFolderButton = false;
						if (fbdSvExp.ShowDialog() == DialogResult.Cancel)
						{
							MessageBox.Show("Exportation annulée");
							return;
						}
						else
						{ // On teste si le fichier exe est dans le répertoire de sauvegarde
							CheminEpop = fbdSvExp.SelectedPath;
							System.IO.FileInfo FEpop2	= new System.IO.FileInfo(CheminEpop+"\\e-POP.exe");
							if(!FEpop2.Exists)
							{
								MessageBox.Show("Le fichier e-Pop.exe ne se trouve pas dans le répertoire : "+CheminEpop+"","Export E-pop",
									MessageBoxButtons.OK, MessageBoxIcon.Error);
								return;
							}
						}
					}

					// Modifie le dossier de stockage de l'e-POP dans le fichier .ini
					// récupère le nom du fichier .ini
					System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(RepTrav);
					Ini.IniFile _ini;
					// Writes to the first .ini found in RepTrav, which is pivoine.ini when that is
					// the only one.
					System.IO.FileInfo[] files = di.GetFiles("*.ini");
					if (files.Length != 0)
					{
						_ini =  new Ini.IniFile(files[0].FullName);
					}
					else
					{
						_ini =  new Ini.IniFile(RepTrav+"\\pivoine.ini");
					}
					_ini.IniWriteValue("Param","RepEpop",CheminEpop);

					// Dépose le nom du fichier EPOP dans la section du fichier epop.ini
					Ini.IniFile _ini2 = new Ini.IniFile(CheminEpop+"\\epop.ini");
					// The archive path goes into section export, key nomfic, of the ini file in
					// the program's folder before the program is launched.
					_ini2.IniWriteValue("export","nomfic",NomFicExp);

					// Appel à l'Epop
					System.Diagnostics.Process.Start(CheminEpop+"\\e-POP.exe");


				}
				else
				{
					MessageBox.Show("Vous ne pouvez faire d'export, il n'a pas été fait de traitement valide avec ces paramètres.","Avertissement",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			catch (Exception e1)
			{
				MessageBox.Show("Exportation"+System.Environment.NewLine+e1.Message,"Export E-pop",
					MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		private void mniLogCtrlRPA_Click(object sender, System.EventArgs e)
		{
			VisuLog("rpa.ctl.log.txt");
		}

		private void mniLogAno_Click(object sender, System.EventArgs e)
		{
			VisuLog("chainage.log.txt");
		}

		/// <summary>
		/// Opens the named file from the log folder with the shell's default program; a missing
		/// file shows a notice instead.
		/// </summary>
		private void VisuLog(string sNomFicLog)
		{
			if(System.IO.File.Exists(RepTrav+"\\log\\"+sNomFicLog))
			{
				System.Diagnostics.Process.Start(RepTrav+"\\log\\"+sNomFicLog);
				return;
			}
			MessageBox.Show("Rapport non généré, ce fichier ne peut s'afficher", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void mniLogAnoAnoh_Click(object sender, System.EventArgs e)
		{
			VisuLog("anohosp.ko.txt");
		}

		private void mniLogAnoHospp_Click(object sender, System.EventArgs e)
		{
			VisuLog("hosp_pmsi.ko.txt");
		}

		private void mniLogCtrlRPS_Click(object sender, System.EventArgs e)
		{
			VisuLog("rps.ctl.log.txt");
		}

		private void mniLogCtrlRPSerr_Click(object sender, System.EventArgs e)
		{
			VisuLog("rps.ctl.err.txt");
		}

		private void mniLogCtrlRPAerr_Click(object sender, System.EventArgs e)
		{
			VisuLog("rpa.ctl.err.txt");
		}

		private void mniLogFmtRPS_Click(object sender, System.EventArgs e)
		{
			VisuLog("verif_RPS.log.txt");
		}

		private void mniLogFmtRPSerr_Click(object sender, System.EventArgs e)
		{
			VisuLog("decoup.rps.log.txt");
		}

		private void mniLogFmtRPA_Click(object sender, System.EventArgs e)
		{
			VisuLog("verif_RPA.log.txt");
		}

		private void mniLogFmtRPAerr_Click(object sender, System.EventArgs e)
		{
			VisuLog("decoup.rpa.log.txt");
		}

		private void mniApps_Click(object sender, System.EventArgs e)
		{
			// The about box is given RepTrav as its folder and the same product name and version
			// string as the title.
			commun.Apropos Ofrm = new commun.Apropos();
			Ofrm.DossInst = RepTrav;
			Ofrm.NomAppli = System.Windows.Forms.Application.ProductName+" "+System.Configuration.ConfigurationSettings.AppSettings["ProductVersion"];
			Ofrm.Initialise();
			Ofrm.ShowDialog(this);
			Ofrm=null;
		}

		private void mniManuel_Click(object sender, System.EventArgs e)
		{
			// Process.Start throws when no program is associated with PDF files; the catch reports
			// that as a missing viewer.
			try
			{
				if(System.IO.File.Exists(RepTrav+"\\doc\\pivoine.pdf"))
				{
					System.Diagnostics.Process.Start(RepTrav+"\\doc\\pivoine.pdf");
					return;
				}
				else
				{
					MessageBox.Show("La documentation n'est pas présente, votre installation doit être incomplète.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch
			{
				MessageBox.Show("Vous n'avez pas l'application pour visualiser le manuel d'utilisation"+Environment.NewLine+
					"Veuillez installer l'application Acrobat Reader", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void mniLogCTLS_Click(object sender, System.EventArgs e)
		{
			// Opens the CTL log that Anonymiser_RPS sets, and the CTLA entry below opens the RPA
			// one.
			VisuLog("verif_RPS.ctl.txt");
		}

		private void mniLogCTLA_Click(object sender, System.EventArgs e)
		{
			VisuLog("verif_RPA.ctl.txt");
		}
	}
}
