using System;
using System.IO;
using System.Text;

namespace QUATEVIA.API.PP.PSY.PIVOINE
{
	/// <summary>
	/// Transcodage du code postal en code géographique PMSI.
	/// </summary>
	public class CodeGeo
	{
		// Code géographique des codes postaux absents de la table : jamais le code postal lui-même.
		private const string CODE_INCONNU = "99999";

		public CodeGeo()
		{
		}

		/// <summary>
		/// Retourne le code géographique (5 caractères) du code postal, lu dans le fichier de
		/// référence : une ligne par code postal, le code postal (5) suivi du code géographique (5).
		/// </summary>
		public string CodePost2CodeGeo(string sCodePostal, string sFicRef)
		{
			StreamReader sr = new StreamReader(sFicRef, Encoding.Default);
			try
			{
				string sLigne;
				while ((sLigne = sr.ReadLine()) != null)
				{
					if (sLigne.Length >= 10 && sLigne.Substring(0, 5) == sCodePostal)
						return sLigne.Substring(5, 5);
				}
				return CODE_INCONNU;
			}
			finally
			{
				sr.Close();
			}
		}
	}
}
