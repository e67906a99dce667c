using System;
using System.IO;
using commun;

namespace traitement
{
	/// <summary>
	/// Description résumée de OSauvegarde.
	/// </summary>
	public class OSauvegarde : QUATEVIAZipLib64
	{
		private string sNomSauvIn;
		private string sNomSauvOut;
		private string ParamTrait;
		private string Param;
		private string sDossSauv;

		public OSauvegarde()
		{
		}

		public void MajParam(String sDirCur, String sParametres)
		{
			string sDateHeure;
			sDateHeure = CalcDateHeurTt();
     
			//sauvegarde du traitement
			String sPHeure;
			sPHeure = sParametres + "." + sDateHeure; // le nom avec heure
     
			sNomSauvIn =  "\\" + sPHeure + ".in.zip";
			sNomSauvOut = "\\" + sPHeure + ".out.zip";
			ParamTrait = sPHeure;
			Param = sParametres;
			
			// The folder name carries a timestamp to the second; two calls with the same parameter
			// in the same second share one folder.
			sDossSauv = sDirCur + "\\" + ParamTrait ;
                      
			//crea dossier de sauvegarde des fichiers - on sauvegarde aussi les fic. date de mod.
			if (! Directory.Exists(sDossSauv) )  // si il n'existe pas
			{
				Directory.CreateDirectory (sDossSauv);
			}
		}


		private string CalcDateHeurTt()
		{
			DateTime now = DateTime.Now;
			char[] sep = new char[2];
			sep[0] = '/';
			sep[1] = ':';
			// day/month/year with slashes, whatever the machine's culture
			string sdat = now.Date.ToString("dd'/'MM'/'yyyy");
			string[] sdatsp = sdat.Split(sep);
			string sdatann = sdatsp[0].PadLeft(2 , '0') + sdatsp[1].PadLeft(2 , '0') + sdatsp[2].PadLeft(4 , '0');

			string sheure = now.Hour.ToString().PadLeft(2 , '0') + now.Minute.ToString().PadLeft(2 , '0') + now.Second.ToString().PadLeft(2 , '0');

			// Result is ddMMyyyy followed by HHmmss on a 24-hour clock, 14 digits in all.
			return sdatann + sheure;
		}

		/// <summary>
		/// Uses paths built by MajParam, which must run first.
		/// </summary>
		public void CreaSauvegarde()
		{
			try
			{
				//archivage des dossiers in et out
				ArchiverDossier (sDossSauv + "\\in" , sDossSauv + "\\" + sNomSauvIn);
				ArchiverDossier (sDossSauv + "\\out" , sDossSauv + "\\" + sNomSauvOut);
			}
			catch (Exception ex)
			{
				throw new Exception("Sauvegarde" + Environment.NewLine + ex.Message );
			}
		}

		public void AjoutZipIn(String sFicIn)
		{
			FileInfo fi_in = new FileInfo(sFicIn);
			
			string sPath = sDossSauv + "\\in";
			if (! Directory.Exists(sPath) )  // si il n'existe pas
			{
				Directory.CreateDirectory ( sPath );
			}
			// File.Copy does not overwrite, so copying a file with the same name twice throws.
			File.Copy(sFicIn, sPath + "\\" + Param + "." + fi_in.Name);   
		}

		public void AjoutZipOut( string sFicOut , bool bRenommage)
		{
			FileInfo fi_out = new FileInfo(sFicOut);

			string sPath = sDossSauv + "\\out";

			if (! Directory.Exists(sPath) )  // si il n'existe pas
			{
				Directory.CreateDirectory ( sPath );
			}
			
			// The comparison is case-sensitive: ".zip" files are not copied, while ".ZIP" files
			// are.
			if (fi_out.Extension != ".zip")  // fichiers txt - on ajoute le param pour la structure ds le tab
			{
				if (bRenommage)
				{
					File.Copy(sFicOut, sPath + "\\" + Param + "." + fi_out.Name);   
				}
				else
				{
					File.Copy(sFicOut, sPath + "\\" + fi_out.Name);   
				}
			}
		}

		/// <summary>
		/// Removes only files directly inside in and out before deleting those folders; the
		/// archives in sDossSauv stay. Fields are cleared, so MajParam is needed before reuse.
		/// </summary>
		public void Dispose()
		{
			sNomSauvIn = null;
			sNomSauvOut = null;
			ParamTrait = null;
			Param = null;

			//suppression fichiers in et out

			if ( Directory.Exists(sDossSauv + "\\out") )
			{
				string[] afileout = Directory.GetFiles(sDossSauv + "\\out");
           
				foreach ( string fileout in afileout)
				{
					File.Delete(fileout);
				}
				Directory.Delete ( sDossSauv + "\\out" );
			}

			if ( Directory.Exists(sDossSauv + "\\in") )
			{
				string[] afilein = Directory.GetFiles(sDossSauv + "\\in");
           
				foreach ( string filein in afilein)
				{
					File.Delete(filein);
				}
				Directory.Delete ( sDossSauv + "\\in" );
			}
			sDossSauv = null;
		}
	}
}
