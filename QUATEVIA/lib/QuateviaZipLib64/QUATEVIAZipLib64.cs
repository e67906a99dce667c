using System;
using System.IO;
using QUATEVIA.API.PP.UTILS;

namespace commun
{
	/// <summary>
	/// Archivage d'un dossier complet dans un fichier zip.
	/// </summary>
	public class QUATEVIAZipLib64
	{
		public QUATEVIAZipLib64()
		{
		}

		/// <summary>
		/// Archive les fichiers du dossier sDossier dans l'archive sZipPath.
		/// </summary>
		public void ArchiverDossier(string sDossier, string sZipPath)
		{
			string[] aFichiers = Directory.GetFiles(sDossier);
			new QuateviaZipLib().ZipLOF(sZipPath, String.Join("\n", aFichiers));
		}
	}
}
