using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UtilPOP
{
	/// <summary>
	/// Contrôle d'intégrité des fichiers : empreinte MD5 d'un fichier, signature d'une liste
	/// de fichiers.
	/// </summary>
	public class ControlIntegrite
	{
		public ControlIntegrite()
		{
		}

		/// <summary>
		/// Retourne l'empreinte MD5 du fichier en 32 caractères hexadécimaux.
		/// </summary>
		public string CalculHashFile(string sFilePath)
		{
			using (FileStream fs = new FileStream(sFilePath, FileMode.Open, FileAccess.Read))
			{
				return EnHexa(new MD5CryptoServiceProvider().ComputeHash(fs));
			}
		}

		/// <summary>
		/// Retourne une signature unique des fichiers de la liste, pris dans leur ordre : MD5 de
		/// la suite de leurs empreintes. Les cases vides de la liste sont ignorées ; un fichier
		/// listé mais absent est une erreur (l'ouverture du fichier échoue).
		/// </summary>
		public static string CalculVersion(string[] aFichiers)
		{
			ControlIntegrite oCtlInt = new ControlIntegrite();
			StringBuilder sb = new StringBuilder();
			foreach (string sFichier in aFichiers)
			{
				if (sFichier == null || sFichier.Length == 0)
					continue;
				sb.Append(oCtlInt.CalculHashFile(sFichier));
			}
			return EnHexa(new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(sb.ToString())));
		}

		private static string EnHexa(byte[] tOctets)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in tOctets)
			{
				sb.Append(b.ToString("X2"));
			}
			return sb.ToString();
		}
	}
}
