using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using QUATEVIA.API.PP.COMMUN.MAGIC;

namespace PIVOINE.Tests
{
	/// <summary>
	/// Input files written by the tests, and a working folder laid out as InitDir lays it.
	/// </summary>
	static class Donnees
	{
		public const string EJ = "750000011", GEO = "750000029";
		public static readonly string Installation = AppDomain.CurrentDomain.BaseDirectory;

		public static string DossierTravail()
		{
			string dir = Path.Combine(Path.GetTempPath(), "pivoine-tests", Guid.NewGuid().ToString("N"));
			foreach (string s in new[] { "ref", "bd", "wks", "log" })
				Directory.CreateDirectory(Path.Combine(dir, s));
			foreach (string f in Directory.GetFiles(Path.Combine(Installation, "ref")))
				File.Copy(f, Path.Combine(dir, "ref", Path.GetFileName(f)));
			File.Copy(Path.Combine(Installation, "bd", "pivoine.mdb"), Path.Combine(dir, "bd", "pivoine.mdb"));
			return dir;
		}

		public static string Ecrire(string dir, string name, params string[] lines)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllLines(path, lines);
			return path;
		}

		/// <summary>An RPS line (P05): 150 characters and 8 per diagnosis.</summary>
		public static string Rps(string ipp, string nosej, string datent, string datsor, string debseq, string finseq, string dp, params string[] diags)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(EJ).Append(GEO).Append("P05").Append(ipp.PadRight(20)).Append("15061970").Append('1').Append("75001").Append("01")
			  .Append(nosej.PadRight(20)).Append(datent).Append("8 ").Append(datsor.PadRight(8)).Append(datsor.Trim().Length == 0 ? "  " : "8 ")
			  .Append("0001").Append("75G01").Append("1 ").Append(debseq).Append(finseq).Append("010000000").Append("1111110")
			  .Append(dp.PadRight(8)).Append(diags.Length.ToString("00"));
			foreach (string d in diags)
				sb.Append(d.PadRight(8));
			return sb.ToString();
		}

		/// <summary>An RPA line (P06): 90 characters and 8 per diagnosis.</summary>
		public static string Rpa(string ipp, string datact, string dp, params string[] diags)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(EJ).Append(GEO).Append("P06").Append(ipp.PadRight(20)).Append("15061970").Append('2').Append("13001").Append("01")
			  .Append("0001").Append("75G01").Append(datact).Append("E").Append("L01").Append("M").Append("1").Append("0")
			  .Append(dp.PadRight(8)).Append(diags.Length);
			foreach (string d in diags)
				sb.Append(d.PadRight(8));
			return sb.ToString();
		}

		/// <summary>An ANO-HOSP line of the older layout (102 characters), keyed by MagicSign.</summary>
		public static string AnoHosp102(string idano, string idadmin)
		{
			string zone = "0000" + idano.PadRight(17) + idadmin.PadRight(20);
			string varstc = "1".PadRight(53, '0');
			StringBuilder cle = new StringBuilder(), cle2 = new StringBuilder();
			ushort crc = 0;
			MagicSign.CalcCRC16(zone, 41, ref crc, cle);
			MagicSign.CalcCRC16_cle2(varstc, 53, ref crc, cle2);
			return cle + zone + cle2 + varstc;
		}

		/// <summary>An ANO-HOSP line of the 133-character layout, signed at 8-15.</summary>
		public static string AnoHosp133(string idano, string idadmin)
		{
			string corps = "0000" + idano.PadRight(17) + idadmin.PadRight(20) + "".PadRight(76, '0');
			return "ANOHOSP1" + MagicSign.MagicSign_8(corps) + corps;
		}
	}

	/// <summary>
	/// Answers the program's dialog boxes while a test drives the window: records the text of
	/// each one and answers Yes (OK), or accepts a folder dialog as preset; a file dialog gets the
	/// next name of FichiersAChoisir.
	/// </summary>
	sealed class Dialogues : IDisposable
	{
		public readonly List<string> Messages = new List<string>();
		public readonly Queue<string> FichiersAChoisir = new Queue<string>();
		private readonly Timer timer = new Timer { Interval = 200 };
		private readonly Form principale;

		public Dialogues(Form principale)
		{
			this.principale = principale;
			timer.Tick += delegate { Repondre(); };
			timer.Start();
		}

		private void Repondre()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
			{
				if (f == principale || !f.Visible)
					continue;
				ComboBox nom = Controles(f).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
				if (nom != null && FichiersAChoisir.Count > 0)
				{
					nom.Text = FichiersAChoisir.Dequeue();
					((IButtonControl)f.AcceptButton).PerformClick();
					continue;
				}
				// a message box paints its text itself: read it from the form (Mono's msgbox_text)
				FieldInfo texte = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				Messages.Add(texte != null ? (string)texte.GetValue(f) : f.Text);
				if (texte == null && f.AcceptButton != null)
					f.AcceptButton.PerformClick();
				else
					f.DialogResult = DialogResult.Yes;
			}
		}

		private static IEnumerable<Control> Controles(Control c)
		{
			foreach (Control enfant in c.Controls)
			{
				yield return enfant;
				foreach (Control petit in Controles(enfant))
					yield return petit;
			}
		}

		public void Dispose()
		{
			timer.Dispose();
		}
	}
}
