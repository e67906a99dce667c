/*
 * Builds an ePOPArchive from one small file in a fresh working folder and checks that
 * verifieArchive accepts it. It then swaps desc.xml inside the zip for one with a different FINESS
 * and expects verifieArchive to throw an error that names desc.xml.
 */
using System;
using System.IO;
using System.IO.Compression;
using GestionArchivePop;
using Xunit;

namespace PIVOINE.Tests
{
	public class ArchiveTests
	{
		[Fact]
		public void verifieArchive_accepts_the_built_archive_and_refuses_an_altered_descriptor()
		{
			string dir = Donnees.DossierTravail();
			ePOPArchive archive = new ePOPArchive();
			archive.Finess = Donnees.EJ;
			archive.Periode = "03";
			archive.ArchiveFilePath = Path.Combine(dir, "export.rimp.zip");
			archive.ajoutFichier(Donnees.Ecrire(dir, "a.rpsa", "ligne"));
			archive.construitArchive();
			archive.verifieArchive(archive.ArchiveFilePath);

			// Update mode lets the descriptor entry be deleted and recreated in place within the
			// built archive.
			using (ZipArchive zip = ZipFile.Open(archive.ArchiveFilePath, ZipArchiveMode.Update))
			{
				zip.GetEntry("desc.xml").Delete();
				using (StreamWriter sw = new StreamWriter(zip.CreateEntry("desc.xml").Open()))
					sw.Write("<ArchivePOP><Finess><![CDATA[999999999]]></Finess></ArchivePOP>");
			}
			Exception e = Assert.ThrowsAny<Exception>(() => archive.verifieArchive(archive.ArchiveFilePath));
			Assert.Contains("desc.xml", e.Message);
		}
	}
}
