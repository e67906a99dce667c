using System;
using System.IO;
using System.IO.Compression;

namespace QUATEVIA.API.PP.UTILS
{
	/// <summary>
	/// Construction d'archives zip à partir d'une liste de fichiers.
	/// </summary>
	public class QuateviaZipLib
	{
		public QuateviaZipLib()
		{
		}

		/// <summary>
		/// Ecrit l'archive sZipPath contenant chaque fichier de la liste (un chemin par ligne),
		/// rangé sous son propre nom. Une archive existante est remplacée.
		/// </summary>
		public void ZipLOF(string sZipPath, string sListeFichiers)
		{
			File.Delete(sZipPath);
			using (ZipArchive oZip = new ZipArchive(new FileStream(sZipPath, FileMode.CreateNew), ZipArchiveMode.Create))
			{
				foreach (string sFichier in sListeFichiers.Split(new char[] {'\n'}, StringSplitOptions.RemoveEmptyEntries))
				{
					// les chemins peuvent arriver avec des séparateurs '\' quel que soit le système
					string sNom = sFichier.Substring(Math.Max(sFichier.LastIndexOf('\\'), sFichier.LastIndexOf('/')) + 1);
					using (Stream oEntree = oZip.CreateEntry(sNom).Open())
					using (FileStream oSource = File.OpenRead(sFichier))
					{
						oSource.CopyTo(oEntree);
					}
				}
			}
		}
	}
}
