/*
 * Drives the frmPIVOINE window as a user would, through reflection: Champ reads private fields by
 * name, Clic calls private click handlers, and Dialogues answers each pop-up and feeds queued file
 * names to file dialogs. Each test sets its own XDG_CONFIG_HOME before building the window, so its
 * working folder, pivoine.ini and ouverts.txt are kept apart from other tests. A fake xdg-open put
 * first on PATH appends every opened path to ouverts.txt. The tests then check the title, the ini
 * values, the dialog texts and the zips written under export and sauvegarde.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PIVOINE.Tests
{
	/// <summary>
	/// The window's jobs, driven as a user drives them, from a copy of the built install folder;
	/// the working folder lives under a temporary XDG_CONFIG_HOME.
	/// </summary>
	public class FenetreTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a fresh home.
		/// </summary>
		private readonly string home = Path.Combine(Path.GetTempPath(), "pivoine-tests", Guid.NewGuid().ToString("N"));
		private readonly string trav;
		private readonly frmPIVOINE fenetre;
		private readonly Dialogues dialogues;

		// the desktop's xdg-open, first on PATH: records each file handed to it in the test's folder
		static FenetreTests()
		{
			// The static constructor runs once, so all tests share this bin folder.
			string bin = Path.Combine(Path.GetTempPath(), "pivoine-tests", "bin");
			Directory.CreateDirectory(bin);
			// The script reads XDG_CONFIG_HOME when it runs, and the launched process inherits the
			// value the current test set, so each path lands in that test's ouverts.txt.
			File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> \"$XDG_CONFIG_HOME/ouverts.txt\"\n");
			// WriteAllText creates the file without the execute bit; WaitForExit ensures the
			// script can run before any test needs it.
			System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
			// Uses Unix PATH syntax with ':' separators; putting bin first makes this script win
			// over a system xdg-open.
			Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
		}

		public FenetreTests()
		{
			// This must be set before frmPIVOINE is constructed, because the window resolves its
			// working folder from it, giving home/QUATEVIA/PIVOINE.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
			trav = Path.Combine(home, "QUATEVIA", "PIVOINE");
			Directory.CreateDirectory(trav);
			// Trimestre=3, Annee=2007 and Statut=1 are what the first test expects to see restored
			// as "Trimestres 1, 2 et 3", 2007 and stateDGF.
			File.WriteAllText(Path.Combine(trav, "pivoine.ini"), "[Traitements]\nTrimestre=3\nAnnee=2007\nStatut=1\n");
			fenetre = new frmPIVOINE();
			// The timer is started before any handler runs, so it also ticks inside the modal
			// loops of dialogs the window opens and can close them.
			dialogues = new Dialogues(fenetre);
			fenetre.Show();
			// Processes the messages queued by Show before a test reads or changes the window.
			Application.DoEvents();
		}

		public void Dispose()
		{
			dialogues.Dispose();
			fenetre.Dispose();
		}

		private T Champ<T>(string nom)
		{
			// GetField returns null for an unknown name, which ends in a NullReferenceException; a
			// wrong T throws InvalidCastException.
			return (T)typeof(frmPIVOINE).GetField(nom, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fenetre);
		}

		private void Clic(string methode)
		{
			// The sender is null and the button's enabled state is bypassed. An exception from the
			// handler arrives wrapped in TargetInvocationException.
			typeof(frmPIVOINE).GetMethod(methode, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fenetre, new object[] { null, EventArgs.Empty });
		}

		/// <summary>The files handed to xdg-open, once it has had the time to record n of them.</summary>
		private string[] Ouverts(int n)
		{
			string f = Path.Combine(home, "ouverts.txt");
			// xdg-open runs as a separate process, so this polls up to 50 times at 100 ms (about 5
			// s) until n lines exist. After the timeout it returns whatever was recorded, and an
			// empty array if nothing was.
			for (int i = 0; i < 50 && (!File.Exists(f) || File.ReadAllLines(f).Length < n); i++)
				System.Threading.Thread.Sleep(100);
			return File.Exists(f) ? File.ReadAllLines(f) : new string[0];
		}

		private string Ini(string cle)
		{
			// Opens the ini anew on each call, so it sees what the window has just written.
			return new Ini.IniFile(Path.Combine(trav, "pivoine.ini")).IniReadValue("Traitements", cle);
		}

		[Fact]
		public void Window_restores_period_and_status_from_pivoine_ini_and_saves_them_on_close()
		{
			Assert.Equal("PIVOINE 1.0.0", fenetre.Text);
			Assert.Equal("Trimestres 1, 2 et 3", Champ<ComboBox>("cbTrimestre").Text);
			Assert.Equal("2007", Champ<ComboBox>("cbAnnee").Text);
			Assert.True(Champ<RadioButton>("stateDGF").Checked);
			Assert.True(File.Exists(Path.Combine(trav, "doc", "pivoine.pdf")));

			// Per the asserts below, quarter index 4 is saved as Trimestre 0, year index 2 as
			// 2008, and stateOQN as Statut 2.
			Champ<ComboBox>("cbTrimestre").SelectedIndex = 4;
			Champ<ComboBox>("cbAnnee").SelectedIndex = 2;
			Champ<RadioButton>("stateOQN").Checked = true;
			// Closing the window is what writes the selections to pivoine.ini.
			fenetre.Close();

			Assert.Equal("0", Ini("Trimestre"));
			Assert.Equal("2008", Ini("Annee"));
			Assert.Equal("2", Ini("Statut"));
		}

		[Fact]
		public void Choosing_an_RPS_file_reads_its_FINESS_and_refuses_a_file_without_one()
		{
			string dir = Donnees.DossierTravail();
			string bon = Donnees.Ecrire(dir, "rps.txt", Donnees.Rps("IPP1", "S1", "10012008", "", "10012008", "31012008", "F200"));
			// The X in the first nine characters makes the FINESS fail its format check.
			string mauvais = Donnees.Ecrire(dir, "autre.txt", "7500000X1" + Donnees.GEO + "P05");

			dialogues.FichiersAChoisir.Enqueue(bon);
			Clic("btnRPS_Click");
			Assert.Equal(bon, Champ<TextBox>("edtFicRPS").Text);
			Assert.Equal("PIVOINE 1.0.0  [" + Donnees.EJ + "]", fenetre.Text);
			// The FINESS_GEO value is taken from the nine characters after the EJ.
			Assert.Equal(Donnees.GEO, Ini("FINESS_GEO"));

			dialogues.FichiersAChoisir.Enqueue(mauvais);
			// The bad file goes through the RPA button: it is refused, and the title keeps the EJ
			// read from the RPS file.
			Clic("btnFicRPA_Click");
			Assert.Equal("", Champ<TextBox>("edtFicRPA").Text);
			Assert.Contains(dialogues.Messages, m => m.Contains("Format du FINESS [7500000X1] incorrect"));
			Assert.Equal("PIVOINE 1.0.0  [" + Donnees.EJ + "]", fenetre.Text);

			// Clearing the RPS file removes the FINESS from the title and empties FINESS_EJ.
			Clic("btnEffRPS_Click");
			Assert.Equal("PIVOINE 1.0.0", fenetre.Text);
			Assert.Equal("", Ini("FINESS_EJ"));
		}

		[Fact]
		public void Traiter_builds_the_verified_archive_of_the_run_and_its_backup()
		{
			string dir = Donnees.DossierTravail();
			// The first stay is still open (empty exit date); the second has ended.
			string rps = Donnees.Ecrire(dir, "rps.txt",
				Donnees.Rps("IPP0001", "S1", "10012008", "", "10012008", "31012008", "F200"),
				Donnees.Rps("IPP0002", "S2", "05022008", "20022008", "05022008", "20022008", "F322"));
			string rpa = Donnees.Ecrire(dir, "rpa.txt", Donnees.Rpa("IPP0001", "15012008", "F200"));
			// no HOSP-PMSI file: the window offers to generate it from the RPS, and the stay
			// numbers then stand as administrative numbers
			string ah = Donnees.Ecrire(dir, "ah.txt", Donnees.AnoHosp102("ANO1ANO1ANO1ANO1A", "S1"), Donnees.AnoHosp133("ANO2ANO2ANO2ANO2A", "S2"));
			// Each file dialog dequeues the next name, so the queue order must match the order of
			// the three clicks below.
			foreach (string f in new[] { rps, rpa, ah })
				dialogues.FichiersAChoisir.Enqueue(f);
			Clic("btnRPS_Click");
			Clic("btnFicRPA_Click");
			Clic("btnANOHOSP_Click");
			// These choices produce the prefix EJ.2008.1 and the Periode 03 checked below.
			Champ<ComboBox>("cbTrimestre").SelectedIndex = 0;
			Champ<ComboBox>("cbAnnee").SelectedIndex = 2;

			Clic("BtnTraiter_Click");

			// Dialogues answers Yes to this offer, so the HOSP-PMSI file is generated from the
			// RPS.
			Assert.Contains(dialogues.Messages, m => m.StartsWith("Vous n'avez pas indiqué de fichier HOSP-PMSI"));
			Assert.DoesNotContain(dialogues.Messages, m => m.StartsWith("Problème"));
			Assert.Equal("Traitement terminé", dialogues.Messages.Last());
			// the reports of both file types are then opened with the desktop's program
			Assert.Equal(new[] { "verif_RPS.log.txt", "rps.ctl.log.txt", "chainage.log.txt", "verif_RPS.ctl.txt", "verif_RPA.log.txt", "rpa.ctl.log.txt", "verif_RPA.ctl.txt" }
				.Select(r => Path.Combine(trav, "log", r)).OrderBy(r => r), Ouverts(7).OrderBy(r => r));
			string seeker = Donnees.EJ + ".2008.1";
			// Exactly one file, the archive of this run, must be in export.
			Assert.Equal(new[] { seeker + ".rimp.zip" }, Directory.GetFiles(Path.Combine(trav, "export")).Select(Path.GetFileName));
			using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(trav, "export", seeker + ".rimp.zip")))
			{
				Assert.Equal(new[] { "data.zip", "data.mnf", "desc.xml", "desc.mnf" }, archive.Entries.Select(e => e.Name));
				string desc = new StreamReader(archive.GetEntry("desc.xml").Open()).ReadToEnd();
				Assert.Contains("<Statut><![CDATA[dgf]]></Statut>", desc);
				Assert.Contains("<Periode><![CDATA[03]]></Periode>", desc);
				using (ZipArchive data = new ZipArchive(archive.GetEntry("data.zip").Open()))
				{
					// RPS outputs come before RPA outputs, with the ANO file between them.
					Assert.Equal(new[] { ".rpsa", ".ctls", ".ano", ".r3a", ".ctla" }.Select(e => seeker + e), data.Entries.Select(e => e.Name));
					string ano = new StreamReader(data.GetEntry(seeker + ".ano").Open()).ReadToEnd();
					Assert.Contains("ANO1ANO1ANO1ANO1A", ano);
					Assert.Contains("ANO2ANO2ANO2ANO2A", ano);
				}
			}
			// Single requires exactly one backup folder, holding exactly one input zip and one
			// output zip.
			string sauvegarde = Directory.GetDirectories(Path.Combine(trav, "sauvegarde")).Single();
			using (ZipArchive entree = ZipFile.OpenRead(Directory.GetFiles(sauvegarde, "*.in.zip").Single()))
				Assert.Contains(seeker + ".hosp_pmsi.autogen.txt", entree.Entries.Select(e => e.Name));
			using (ZipArchive sortie = ZipFile.OpenRead(Directory.GetFiles(sauvegarde, "*.out.zip").Single()))
				Assert.Contains(seeker + ".chainage.log.txt", sortie.Entries.Select(e => e.Name));
		}

		[Fact]
		public void A_run_whose_backup_fails_is_refused_by_both_export_buttons()
		{
			// RPS and RPA files of the same name: the second copy into the backup's "in" folder fails
			string dir = Donnees.DossierTravail();
			// The two subfolders let both files share the name psy.txt.
			Directory.CreateDirectory(Path.Combine(dir, "rps"));
			Directory.CreateDirectory(Path.Combine(dir, "rpa"));
			dialogues.FichiersAChoisir.Enqueue(Donnees.Ecrire(dir, "rps/psy.txt", Donnees.Rps("IPP0001", "S1", "10012008", "", "10012008", "31012008", "F200")));
			dialogues.FichiersAChoisir.Enqueue(Donnees.Ecrire(dir, "rpa/psy.txt", Donnees.Rpa("IPP0001", "15012008", "F200")));
			dialogues.FichiersAChoisir.Enqueue(Donnees.Ecrire(dir, "ah.txt", Donnees.AnoHosp102("ANO1ANO1ANO1ANO1A", "S1")));
			Clic("btnRPS_Click");
			Clic("btnFicRPA_Click");
			Clic("btnANOHOSP_Click");
			Champ<ComboBox>("cbTrimestre").SelectedIndex = 0;
			Champ<ComboBox>("cbAnnee").SelectedIndex = 2;
			// The folder dialog is accepted as preset, so it returns dir.
			Champ<FolderBrowserDialog>("folderbrowserdialog1").SelectedPath = dir;

			// Traiter fails during the backup, and each export button then refuses with its own
			// message.
			Clic("BtnTraiter_Click");
			Clic("btnExporter_Click");
			Clic("btnAjePOP_Click");

			Assert.Contains(dialogues.Messages, m => m.StartsWith("Problème lors du traitement" + Environment.NewLine + "Sauvegarde"));
			Assert.Contains("Traitement erroné", dialogues.Messages);
			Assert.Contains("Voux ne pouvez faire d'export, il n'a pas été effectué de traitement valide", dialogues.Messages);
			Assert.Contains("Vous ne pouvez faire d'export, il n'a pas été fait de traitement valide avec ces paramètres.", dialogues.Messages);
		}

		[Fact]
		public void Visualiser_menu_and_manual_open_their_files_with_the_desktop_s_program()
		{
			// Only chainage.log.txt exists, so one report item shows the "not generated" message
			// while the other and the manual are opened.
			File.WriteAllText(Path.Combine(trav, "log", "chainage.log.txt"), "");

			Champ<MenuItem>("mniLogAno").PerformClick();
			Champ<MenuItem>("mniLogAnoAnoh").PerformClick();
			Champ<MenuItem>("mniManuel").PerformClick();

			Assert.Equal(new[] { "Rapport non généré, ce fichier ne peut s'afficher" }, dialogues.Messages);
			Assert.Equal(new[] { Path.Combine(trav, "doc", "pivoine.pdf"), Path.Combine(trav, "log", "chainage.log.txt") }, Ouverts(2).OrderBy(r => r));
			Assert.True(fenetre.Visible);
		}

		[Fact]
		public void Adding_to_the_e_POP_basket_hands_the_archive_over_and_remembers_where_e_POP_is()
		{
			// Points at an e-POP folder next to the install folder.
			string epop = Path.GetFullPath(Path.Combine(Donnees.Installation, "..", "e-POP"));
			string archive = Donnees.EJ + ".2008.1.rimp.zip";
			File.WriteAllText(Path.Combine(trav, "export", archive), "");
			// Setting bTt_Valid marks a valid run without calling Traiter, so the export check
			// passes.
			typeof(frmPIVOINE).GetField("bTt_Valid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fenetre, true);
			Champ<FolderBrowserDialog>("fbdSvExp").SelectedPath = epop;

			// The second click raises no second "not in the default folder" message, because the
			// chosen e-POP location was remembered.
			Clic("btnAjePOP_Click");
			Clic("btnAjePOP_Click");

			Assert.Single(dialogues.Messages, m => m.StartsWith("L'application e-POP ne se trouve pas dans le répertoire par défaut"));
			// epop.ini's nomfic must point at the archive in the export folder.
			Assert.EndsWith("\\export\\" + archive, new Ini.IniFile(Path.Combine(epop, "epop.ini")).IniReadValue("export", "nomfic"));
		}
	}
}
