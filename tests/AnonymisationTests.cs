/*
 * Drives AnoPsy and ChainagePsy end to end: each test writes its input lines with the Donnees
 * helpers into the working folder, sets the object's paths under that folder, runs one step, then
 * reads back the files it wrote under wks and log and compares their exact text. The ctls and ctla
 * files use semicolon fields: FINESS EJ, FINESS GEO, quarter, year, stay or record number, then
 * the error count and codes (the RPS form also holds the sequence number).
 */
using System;
using System.IO;
using System.Linq;
using QUATEVIA.API.PP.PSY.PIVOINE;
using Xunit;

namespace PIVOINE.Tests
{
	/// <summary>
	/// The checks, the anonymisation and the linking, through AnoPsy and ChainagePsy as the
	/// window calls them, on the Jet stand-in and the ref/ files.
	/// </summary>
	public class AnonymisationTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so DossierTravail is called once per test.
		/// </summary>
		private readonly string dir = Donnees.DossierTravail();

		/// <summary>
		/// Quarter 1 of 2008 and the paths, written with backslashes as a Windows caller would, are
		/// the same in every test; only the input file changes.
		/// </summary>
		private AnoPsy Ano(string fichier)
		{
			AnoPsy ano = new AnoPsy();
			ano.Trimestre = "1";
			ano.Annee = "2008";
			ano.FINESS_EJ = Donnees.EJ;
			ano.FINESS_GEO = Donnees.GEO;
			ano.ConnectionString = "Provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + dir + "\\bd\\pivoine.mdb";
			ano.FileToProcess = fichier;
			ano.LogFile = dir + "\\log\\verif.log.txt";
			ano.LogFileCTL = dir + "\\log\\verif_RPS.ctl.txt";
			ano.LogFileCTLA = dir + "\\log\\verif_RPA.ctl.txt";
			ano.OutputDir = dir + "\\wks";
			ano.ReferenceDir = dir + "\\ref";
			return ano;
		}

		/// <summary>
		/// Takes a path relative to the working folder, with forward slashes.
		/// </summary>
		private string[] Lire(string nom)
		{
			return File.ReadAllLines(Path.Combine(dir, nom));
		}

		[Fact]
		public void AnonymiserRPS_writes_anonymous_sequences_and_their_rule_errors()
		{
			string rps = Donnees.Ecrire(dir, "rps.txt",
				Donnees.Rps("IPP0001", "S1", "10012008", "", "10012008", "31012008", "F200", "F321"),
				Donnees.Rps("IPP0001", "S1", "10012008", "", "01022008", "29022008", "F200"),
				Donnees.Rps("IPP0002", "S2", "05022008", "20022008", "01022008", "20022008", "F322"));

			Ano(rps).AnonymiserRPS();

			string[] rpsa = Lire("wks/rps.rpsa");
			Assert.Equal(3, rpsa.Length);
			Assert.All(rpsa, l => Assert.DoesNotContain("IPP000", l));
			Assert.All(rpsa, l => Assert.StartsWith(Donnees.EJ + "P25P05" + Donnees.GEO, l));
			// stay S1 gets number 000001 with sequences 001 and 002; S2 is 000002 / 001
			Assert.Contains("000001", rpsa[0]);
			Assert.EndsWith("F200  01F321  ", rpsa[0]);
			Assert.EndsWith("F200  00", rpsa[1]);
			// S2's sequence starts before its entry date: error 102 on stay 2, sequence 1
			Assert.Equal(new[] { Donnees.EJ + ";" + Donnees.GEO + ";1;2008;000002;001;1;102" }, Lire("wks/rps.ctls"));
			// Error 102 reaches only the ctls file: the RPS control log holds nothing but its
			// header row.
			Assert.Equal(new[] { "[CODE ERREUR];[VARIABLE INCRIMINEE];[N° DE SEJOUR];[N° DU RPS]" }, Lire("log/verif_RPS.ctl.txt"));
		}

		[Fact]
		public void AnonymiserRPS_reports_unknown_diagnoses_and_drops_lines_too_short_for_their_count()
		{
			string courte = Donnees.Rps("IPP0003", "S3", "10012008", "", "10012008", "31012008", "F200", "F321");
			// Dropping the last four characters gives a line of 154 where 158 are expected, so it
			// is left out of rpsa and counted as a format error.
			string rps = Donnees.Ecrire(dir, "rps.txt",
				Donnees.Rps("IPP0001", "S1", "10012008", "", "10012008", "31012008", "W999", "X000"),
				courte.Substring(0, courte.Length - 4));

			Ano(rps).AnonymiserRPS();

			Assert.Single(Lire("wks/rps.rpsa"));
			// Only S1 remains, with two errors: 30 for the unknown main diagnosis W999 and 32 for
			// the associated X000.
			Assert.Equal(new[] { Donnees.EJ + ";" + Donnees.GEO + ";1;2008;000001;001;2;30;32" }, Lire("wks/rps.ctls"));
			string[] log = Lire("log/verif_RPS.ctl.txt");
			Assert.Contains(log, l => l.StartsWith("30;[DIAG PP") && l.EndsWith(";S1;1"));
			Assert.Contains(log, l => l.StartsWith("32;[DIAG ASSOCIE]") && l.EndsWith(";S1;1"));
			string decoup = File.ReadAllText(Path.Combine(dir, "wks/decoup.rps.log.txt"));
			Assert.Contains("longueur incorrecte ( 158 attendue - 154 trouvée)", decoup);
			Assert.Contains("NB RPS ERRONES (ERREURS FORMAT) : 1", File.ReadAllText(Path.Combine(dir, "log/verif.log.txt")));
		}

		[Fact]
		public void AnonymiserRPA_writes_r3a_and_the_control_file_of_the_records_it_keeps()
		{
			// The third record has the impossible date 31/02/2008 and is the one left out of r3a;
			// the fourth has no IPP.
			string rpa = Donnees.Ecrire(dir, "rpa.txt",
				Donnees.Rpa("IPP0001", "15012008", "F200", "F321"),
				Donnees.Rpa("IPP0002", "16012008", "W999", "X000"),
				Donnees.Rpa("IPP0003", "31022008", "F200"),
				Donnees.Rpa("", "17012008", "F200"));

			Ano(rpa).AnonymiserRPA();

			string[] r3a = Lire("wks/rpa.r3a");
			Assert.Equal(3, r3a.Length);
			// born 15/06/1970: 37 years old, with or without an IPP
			Assert.All(r3a, l => Assert.Equal("037   ", l.Substring(44, 6)));
			Assert.All(r3a, l => Assert.DoesNotContain("IPP000", l));
			Assert.All(r3a, l => Assert.StartsWith(Donnees.EJ + "P26P06" + Donnees.GEO, l));
			// The ten characters starting 47 from the end are removed before the tail is compared.
			Assert.EndsWith("00000001" + "012008" + "EL01M10" + "F200  1F321  ", r3a[0].Replace(r3a[0].Substring(r3a[0].Length - 47, 10), ""));
			Assert.Equal(new[] { Donnees.EJ + ";" + Donnees.GEO + ";1;2008;00000002;2;17;19" }, Lire("wks/rpa.ctla"));
			string[] log = Lire("log/verif_RPA.ctl.txt");
			// RPA log lines name the IPP where RPS ones name the stay.
			Assert.Contains("17;[DIAG PP\\MODE DE PRISE EN CHARGE PP];IPP0002", log);
			Assert.Contains("19;[DIAG ASSOCIE]                      ;IPP0002", log);
		}

		[Fact]
		public void AnonymiserRPA_writes_empty_files_when_no_record_passes_the_format_check()
		{
			string rpa = Donnees.Ecrire(dir, "rpa.txt", Donnees.Rpa("IPP0003", "31022008", "F200"));

			Ano(rpa).AnonymiserRPA();

			Assert.Empty(Lire("wks/rpa.r3a"));
			Assert.Empty(Lire("wks/rpa.ctla"));
		}

		[Fact]
		public void Creer_ANO_links_stays_through_both_ano_hosp_layouts_and_falls_back_to_999922()
		{
			string rps = Donnees.Ecrire(dir, "rps.txt",
				Donnees.Rps("IPP0001", "S1", "10012008", "", "10012008", "31012008", "F200"),
				Donnees.Rps("IPP0002", "S2", "05022008", "", "05022008", "29022008", "F322"),
				Donnees.Rps("IPP0003", "S3", "07032008", "", "07032008", "31032008", "F209"),
				Donnees.Rps("IPP0004", "S4", "10012026", "", "10012026", "31012026", "F200"));
			// AnonymiserRPS runs first, on the same database and working folder that Creer_ANO
			// then uses.
			Ano(rps).AnonymiserRPS();
			// This ADM3 record, with its first four characters overwritten by zeros, is rejected
			// into anohosp.ko.txt, so S3 is left without a link.
			string faux = Donnees.AnoHosp102("ANO3ANO3ANO3ANO3A", "ADM3");
			// Each line pairs an admission number, padded to 20 characters, with its stay.
			string hp = Donnees.Ecrire(dir, "hp.txt", "ADM1".PadRight(20) + "S1", "ADM2".PadRight(20) + "S2", "ADM3".PadRight(20) + "S3", "ADM4".PadRight(20) + "S4");
			// ADM1 and ADM4 carry the same anonymous number, so S1 and S4 share it.
			string ah = Donnees.Ecrire(dir, "ah.txt",
				Donnees.AnoHosp102("ANO1ANO1ANO1ANO1A", "ADM1"),
				Donnees.AnoHosp102("ANO1ANO1ANO1ANO1A", "ADM4"),
				Donnees.AnoHosp133("ANO2ANO2ANO2ANO2A", "ADM2"),
				"0000" + faux.Substring(4));

			ChainagePsy chainage = new ChainagePsy();
			chainage.Annee = "2008";
			chainage.Trimestre = "1";
			chainage.FINESS_EJ = Donnees.EJ;
			chainage.FINESS_GEO = Donnees.GEO;
			chainage.ConnectionString = "Provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + dir + "\\bd\\pivoine.mdb";
			chainage.OutputDir = dir + "\\wks";
			chainage.LogFile = dir + "\\log\\chainage.log.txt";
			chainage.ReferenceDir = dir + "\\ref";
			chainage.ResultFile = dir + "\\wks\\chainage.ano.txt";
			chainage.AnoHosp_File = ah;
			chainage.HospPMSI_File = hp;
			chainage.Creer_ANO();

			string[] ano = Lire("wks/chainage.ano.txt");
			Assert.Equal(4, ano.Length);
			string debut = Donnees.EJ + Donnees.GEO;
			Assert.StartsWith(debut + "012008" + "000000" + "0" + "ANO1ANO1ANO1ANO1A", ano[0]);
			Assert.StartsWith(debut + "022008" + "000000" + "0" + "ANO2ANO2ANO2ANO2A", ano[1]);
			// Without a link, S3 gets the code 999922 and an anonymous number of X.
			Assert.StartsWith(debut + "032008" + "999922" + "0" + "XXXXXXXXXXXXXXXXX", ano[2]);
			Assert.EndsWith("000001" + "1".PadRight(53, '0'), ano[0]);
			Assert.EndsWith("000003", ano[2]);
			// S4 enters 10781 days after ANO1's pseudo-date (05/07/1996): the key keeps four digits
			Assert.StartsWith(debut + "012026" + "000000" + "0" + "ANO1ANO1ANO1ANO1A" + "0781" + "000004", ano[3]);
			Assert.Equal(new[] { "0000" + faux.Substring(4) }, Lire("wks/anohosp.ko.txt"));
		}
	}
}
