using System;
using System.Collections;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace QUATEVIA.API.PP.UTILS.BD
{
	/// <summary>
	/// Accès à la base de travail : requêtes action et import de fichiers texte.
	/// </summary>
	public class BDLib
	{
		private string cnxstr;

		public BDLib(string sConnectionString)
		{
			cnxstr = sConnectionString;
		}

		/// <summary>
		/// Exécute une requête action sur sa propre connexion. Les appelants suppriment des tables
		/// ou des index qui peuvent ne pas exister et créent des index qui peuvent déjà exister :
		/// une requête en échec est ignorée.
		/// </summary>
		public void doREQ_ACT(string sRequete)
		{
			OleDbConnection cnx = new OleDbConnection(cnxstr);
			try
			{
				cnx.Open();
				OleDbCommand cmd = new OleDbCommand(sRequete, cnx);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch
			{
			}
			finally
			{
				cnx.Close();
				cnx.Dispose();
			}
		}

		/// <summary>
		/// Charge un fichier texte dans la table, comme un import texte : la description est la
		/// section du schema.ini du dossier du fichier qui porte le nom du fichier (format
		/// FixedLength ou Delimited(x), colonnes ColN=NOM Integer|Text [Width n]). Les valeurs sont
		/// débarrassées de leurs blancs, un champ vide donne NULL. En mode 1, la table est
		/// remplacée par le contenu du fichier.
		/// </summary>
		public void ImporterFichier(string sFichier, string sTable, int iMode)
		{
			int iSep = Math.Max(sFichier.LastIndexOf('\\'), sFichier.LastIndexOf('/'));
			string sNomFic = sFichier.Substring(iSep + 1);
			string sSchema = sFichier.Substring(0, iSep + 1) + "schema.ini";

			// lecture de la section du fichier dans schema.ini
			string sFormat = "FixedLength";
			ArrayList aNoms = new ArrayList();
			ArrayList aTypes = new ArrayList();
			ArrayList aTailles = new ArrayList();
			bool bSection = false;
			foreach (string sLigneIni in File.ReadAllLines(sSchema, Encoding.Default))
			{
				string sLigne = sLigneIni.Trim();
				if (sLigne.StartsWith("["))
				{
					bSection = String.Compare(sLigne, "[" + sNomFic + "]", true) == 0;
					continue;
				}
				int iEgal = sLigne.IndexOf('=');
				if (!bSection || iEgal < 0)
					continue;
				string sCle = sLigne.Substring(0, iEgal).Trim();
				string sValeur = sLigne.Substring(iEgal + 1).Trim();
				if (String.Compare(sCle, "Format", true) == 0)
					sFormat = sValeur;
				else if (Regex.IsMatch(sCle, @"^Col\d+$", RegexOptions.IgnoreCase))
				{
					Match m = Regex.Match(sValeur, @"^(\S+)\s+(\S+)(?:\s+Width\s+(\d+))?", RegexOptions.IgnoreCase);
					if (!m.Success)
						throw new Exception("schema.ini : colonne mal décrite [" + sLigne + "]");
					aNoms.Add(m.Groups[1].Value);
					aTypes.Add(m.Groups[2].Value.ToUpper());
					aTailles.Add(m.Groups[3].Success ? Convert.ToInt32(m.Groups[3].Value) : 255);
				}
			}
			if (aNoms.Count == 0)
				throw new Exception("schema.ini : pas de description pour le fichier " + sNomFic);

			// création de la table
			StringBuilder sbCreation = new StringBuilder();
			StringBuilder sbInsertion = new StringBuilder();
			for (int i = 0; i < aNoms.Count; i++)
			{
				sbCreation.Append(i == 0 ? "" : ",").Append(aNoms[i]).Append(' ');
				if (EstEntier((string)aTypes[i]))
					sbCreation.Append("INTEGER");
				else
					sbCreation.Append("TEXT(").Append(Math.Min((int)aTailles[i], 255)).Append(')');
				sbInsertion.Append(i == 0 ? "?" : ",?");
			}
			if (iMode == 1)
			{
				doREQ_ACT("DROP TABLE " + sTable);
			}
			doREQ_ACT("CREATE TABLE " + sTable + " (" + sbCreation + ")");

			// chargement des lignes
			bool bFixe = String.Compare(sFormat, "FixedLength", true) == 0;
			char cDelim = bFixe ? ' ' : sFormat[sFormat.IndexOf('(') + 1];
			string sInsertion = "INSERT INTO " + sTable + " (" + String.Join(",", (string[])aNoms.ToArray(typeof(string))) + ") VALUES (" + sbInsertion + ")";
			OleDbConnection cnx = new OleDbConnection(cnxstr);
			StreamReader sr = new StreamReader(sFichier, Encoding.Default);
			try
			{
				cnx.Open();
				string sLigne;
				while ((sLigne = sr.ReadLine()) != null)
				{
					if (sLigne.Length == 0)
						continue;
					string[] tChamps = bFixe ? null : sLigne.Split(cDelim);
					int iPos = 0;
					OleDbCommand cmd = new OleDbCommand(sInsertion, cnx);
					for (int i = 0; i < aNoms.Count; i++)
					{
						string sChamp = string.Empty;
						if (bFixe)
						{
							int iTaille = (int)aTailles[i];
							if (iPos < sLigne.Length)
								sChamp = sLigne.Substring(iPos, Math.Min(iTaille, sLigne.Length - iPos));
							iPos += iTaille;
						}
						else if (i < tChamps.Length)
						{
							sChamp = tChamps[i];
						}
						sChamp = sChamp.Trim();
						object oValeur = DBNull.Value;
						if (sChamp.Length > 0)
							oValeur = EstEntier((string)aTypes[i]) ? (object)Convert.ToInt64(sChamp) : sChamp;
						cmd.Parameters.AddWithValue("?", oValeur);
					}
					cmd.ExecuteNonQuery();
					cmd.Dispose();
				}
			}
			catch (Exception e)
			{
				throw new Exception("Import du fichier " + sFichier + " dans " + sTable + Environment.NewLine + e.Message, e);
			}
			finally
			{
				sr.Close();
				cnx.Close();
				cnx.Dispose();
			}
		}

		private static bool EstEntier(string sType)
		{
			return sType == "INTEGER" || sType == "LONG";
		}
	}
}
