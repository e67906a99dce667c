using System.IO;
using QUATEVIA.API.PP.PSY.PIVOINE;
using Xunit;

namespace PIVOINE.Tests
{
	/// <summary>
	/// The format check that ControlRIM runs over each split file (CCtrlFmtFicSep), with its
	/// look-ups in the reference folder and in the CIM-10 table (CustomFunction).
	/// </summary>
	public class ControleFormatTests
	{
		private readonly string dir = Donnees.DossierTravail();

		private static string Champ(string libelle, int taille, string typectl, string refctl)
		{
			return "<champ libelle=\"" + libelle + "\"><taille>" + taille + "</taille><typectl optionnel=\"false\">" + typectl
				+ "</typectl>" + refctl + "<cadrage>exact</cadrage></champ>";
		}

		private CCtrlFmtFicSep Controle(string fmt, params string[] lignes)
		{
			CCtrlFmtFicSep ctl = new CCtrlFmtFicSep(Donnees.Ecrire(dir, "ref/test.fmt", "<format libelle=\"test\" code=\"test\">" + fmt + "</format>"));
			ctl.ReferenceDir = dir + "\\ref";
			ctl.FileToProcess = Donnees.Ecrire(dir, "wks/test.txt", lignes);
			ctl.ResultFile = dir + "\\wks\\test.rtt.txt";
			ctl.ErrorFile = dir + "\\wks\\test.err.txt";
			return ctl;
		}

		[Fact]
		public void ValidFic_reads_a_description_without_whitespace_and_looks_ref_codes_up_in_the_reference_folder()
		{
			File.WriteAllText(Path.Combine(dir, "ref", "codes.xml"), "<codes><code>A1</code><code>B22</code></codes>");
			CCtrlFmtFicSep ctl = Controle(Champ("NOBS", 8, "natif", "<refctl>any</refctl>") + Champ("CODE", 4, "ref", "<refctl taillectl=\"3\">codes.xml</refctl>"),
				"00000001A1  ", "00000002B22X", "00000003C33 ");

			Assert.False(ctl.ValidFic());

			// "A1 " has a blank inside the control size and is still found
			Assert.Equal(new[] { "00000001A1  ", "00000002B22X" }, File.ReadAllLines(ctl.ResultFile));
			Assert.Equal(new[] { "00000003|1" }, File.ReadAllLines(ctl.ErrorFile));
		}

		[Fact]
		public void Diagnoses_are_looked_up_by_several_readers_of_the_table_and_again_after_FreeRes()
		{
			// ControlDiag reads the table through the control's own reader, custom ExistDiag through a new one a record
			CCtrlFmtFicSep ctl = Controle(Champ("NOBS", 8, "natif", "<refctl>any</refctl>")
				+ Champ("DP", 6, "ControlDiag", "<refctl taillectl=\"6\">cim10.tab</refctl>")
				+ Champ("DA", 6, "custom", "<refctl taillectl=\"6\">ExistDiag|cim10.tab</refctl>"),
				"00000001F200  F321  ", "00000002F322  W999  ");

			for (int passage = 0; passage < 2; passage++)
			{
				Assert.False(ctl.ValidFic());
				Assert.Equal(new[] { "00000001F200  F321  " }, File.ReadAllLines(ctl.ResultFile));
				Assert.Equal(new[] { "00000002|2" }, File.ReadAllLines(ctl.ErrorFile));
				ctl.FreeRes();
			}
		}
	}
}
