/*
 * A fixed-size dialog showing the application name and working folder; the caller sets NomAppli
 * and DossInst, then calls Initialise before showing it, since the labels are filled only there.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace commun
{
	/// <summary>
	/// Boîte "A propos" : nom et version de l'application, dossier de travail.
	/// </summary>
	public class Apropos : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblNomAppli;
		private System.Windows.Forms.Label lblDossInst;
		private System.Windows.Forms.Button btnOK;

		/// <summary>
		/// Read only by Initialise, so later changes are not shown.
		/// </summary>
		public string DossInst;
		public string NomAppli;

		public Apropos()
		{
			InitializeComponent();
		}

		#region Code généré par le Concepteur Windows Form
		private void InitializeComponent()
		{
			this.lblNomAppli = new System.Windows.Forms.Label();
			this.lblDossInst = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblNomAppli
			// 
			this.lblNomAppli.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblNomAppli.ForeColor = System.Drawing.Color.Purple;
			this.lblNomAppli.Location = new System.Drawing.Point(16, 16);
			this.lblNomAppli.Name = "lblNomAppli";
			this.lblNomAppli.Size = new System.Drawing.Size(352, 24);
			this.lblNomAppli.TabIndex = 0;
			// 
			// lblDossInst
			// 
			this.lblDossInst.Location = new System.Drawing.Point(16, 48);
			this.lblDossInst.Name = "lblDossInst";
			this.lblDossInst.Size = new System.Drawing.Size(352, 40);
			this.lblDossInst.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOK.ForeColor = System.Drawing.Color.Purple;
			this.btnOK.Location = new System.Drawing.Point(296, 96);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			// 
			// Apropos
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(251)), ((System.Byte)(230)), ((System.Byte)(149)));
			this.ClientSize = new System.Drawing.Size(384, 131);
			this.Controls.Add(this.lblNomAppli);
			this.Controls.Add(this.lblDossInst);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Apropos";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "A propos";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Affiche le nom de l'application et le dossier de travail.
		/// </summary>
		public void Initialise()
		{
			this.lblNomAppli.Text = NomAppli;
			this.lblDossInst.Text = "Dossier de travail : " + DossInst;
		}
	}
}
