/*
 * Appends progress lines to suivi.txt in the startup folder. Each line carries a title, a phase
 * and the minutes elapsed since the previous mark, which is kept in Moteur.TempsCalcule.
 */
using System;
using System.Windows.Forms ;
using System.IO ;
using System.Text ;

namespace PIVOINE.Utils
{
	/// <summary>
	/// Description résumée de SuiviTraitement.
	/// </summary>
	public class Suivi
	{
		static private string Demarrage = System.Windows.Forms.Application.StartupPath + "\\";

		public Suivi()
		{
		}

		public static void Renseigne(string etape , string titre)
		{
			//fichier de sortie - mode append
			StreamWriter sw = null ;
			System.Windows.Forms.Application.DoEvents() ;	
			try
			{
				sw = new StreamWriter  ( Demarrage + "suivi.txt" ,  true  , Encoding.Default );
				// Both values are seconds from TickCount. For example, 7300 - 7000 = 300 seconds,
				// which gives 5 minutes.
				int totalMin = (System.Environment.TickCount/1000-Moteur.TempsCalcule)/60;
				// Resetting the mark here means the next entry measures only the next phase.
				Moteur.TempsCalcule = System.Environment.TickCount/1000;
				string lng = "Titre : " +titre+ " - Phase : " +etape+ " - Durée : " +totalMin ;
				sw.WriteLine( lng );
			}
			catch (Exception ex)
			{
				MessageBox.Show("Pb pour renseigner le suivi : " + ex.Message);
			}
			finally
			{
				//fermeture des flux de données
				if (sw != null)
					sw.Close();
			}

		}

		public static void RenseigneDureeTraitement(int tempsCalcule)
		{
			//fichier de sortie - mode append
			StreamWriter sw = null ;
			System.Windows.Forms.Application.DoEvents() ;	
			// The writer is opened outside the try, so a failure to open the file propagates
			// instead of showing a message.
			sw = new StreamWriter  ( Demarrage + "suivi.txt" ,  true  , Encoding.Default );
			try
			{
				sw.WriteLine( "Durée de traitement : " + tempsCalcule.ToString() + " minutes" );
			}
			catch (Exception ex)
			{
				MessageBox.Show("Pb pour renseigner le suivi : " + ex.Message);
			}
			finally
			{
				//fermeture des flux de données
				if (sw != null)
					sw.Close();
			}

		}




	}
}
