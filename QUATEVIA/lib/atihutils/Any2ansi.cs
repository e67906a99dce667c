using System;
using System.IO;
using System.Text;

namespace QUATEVIA.API.PP.UTILS
{
	/// <summary>
	/// Réécriture d'un fichier texte dans le jeu de caractères ANSI de la machine.
	/// </summary>
	public class Any2ansi
	{
		public Any2ansi()
		{
		}

		/// <summary>
		/// Lit le fichier source dans son propre encodage (marque d'ordre d'octets, sinon ANSI)
		/// et l'écrit dans le fichier de sortie en Encoding.Default.
		/// </summary>
		/// <param name="sFicEntree">Fichier à convertir</param>
		/// <param name="sFicSortie">Fichier converti</param>
		/// <param name="bEcraser">Remplace un fichier de sortie existant</param>
		/// <returns>0 si la conversion a réussi, 1 sinon</returns>
		public int any2ansi(string sFicEntree, string sFicSortie, bool bEcraser)
		{
			StreamReader sr = null;
			StreamWriter sw = null;
			try
			{
				if (File.Exists(sFicSortie) && !bEcraser)
				{
					return 1;
				}
				sr = new StreamReader(sFicEntree, Encoding.Default, true);
				sw = new StreamWriter(sFicSortie, false, Encoding.Default);
				string sLigne;
				while ((sLigne = sr.ReadLine()) != null)
				{
					sw.WriteLine(sLigne);
				}
				return 0;
			}
			catch
			{
				return 1;
			}
			finally
			{
				if (sw != null) sw.Close();
				if (sr != null) sr.Close();
			}
		}
	}
}
