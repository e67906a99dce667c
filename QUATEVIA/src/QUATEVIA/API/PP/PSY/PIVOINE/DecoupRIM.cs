using System;
using System.IO;
using System.Text;
using System.Reflection;

namespace QUATEVIA.API.PP.PSY.PIVOINE
{
	/// <summary>
	/// Classe de gestion du découpage des RIMs PSY
	/// </summary>
	public class DecoupRIM
	{
		#region Propriétés

		/// <summary>
		/// These counters are never reset by the split methods; they add up across calls on one
		/// instance. NbLu doubles as the line number written into every output line.
		/// </summary>
		private int nblu;
		private int nbok;
		private int nbignore;
		private int nbko;
		private string ficrim ;
		private string outputdir ;
		private string logfile;
		#endregion 

		#region Constructeur
		public DecoupRIM()
		{
			FileToProcess = string.Empty;
			NbLu = NbOK = NbKO = NbIgnore = 0;
		}
		#endregion

        #region Variables statiques
        /// <summary>
        /// Each value here must match a public method named DecouperRPS_ or DecouperRPA_ plus the
        /// value, since the call is made by name through reflection.
        /// </summary>
        private string[] AUTHORIZED_RPS_FORMAT = { "P05", "PA5" };
        private string[] AUTHORIZED_RPA_FORMAT = { "P06", "PA6" };

        /// <summary>
        /// Zero-based offset: the version occupies characters 19 to 21 of the line.
        /// </summary>
        private const int POS_VER = 18;	// la version est à la position 18 dans un RIM
        private const int LG_VER = 3	; // longueur de la version
        /// <summary>
        /// Output files are written under OutputDir and deleted at the start of each split, so each
        /// run replaces the previous one.
        /// </summary>
        private const string FIX_RPS = "fix_rps.tmp.txt";
        private const string FIX_RPA = "fix_rpa.tmp.txt";
        private const string VAR_RPS = "var_rps.tmp.txt";
        private const string VAR_RPA = "var_rpa.tmp.txt";

        #endregion
		#region Getter/Setter

		public int NbLu
		{
			get{ return nblu ; }
			set{ nblu = value ; }
		}

		public int NbOK
		{
			get{ return nbok ; }
			set{ nbok = value ; }
		}

		public int NbIgnore
		{
			get{ return nbignore ; }
			set{ nbignore = value ; }
		}

		public int NbKO
		{
			get{ return nbko ; }
			set{ nbko = value ; }
		}

		public string FileToProcess
		{
			get{ return ficrim ; }
			set{ ficrim = value ; }
		}

		public string OutputDir
		{
			get{ return outputdir; }
			set{ outputdir = value ; }
		}

		public string LogFile
		{
			get{ return logfile; }
			set{ logfile = value ; }
		}
		#endregion
		#region Methodes internes
		/// <summary>
		/// Cette fonction effectue le découpage des RIMs de type RPA est injecte
		/// en sortie des lignes à longueurs fixes et des lignes à longueur variable
		/// </summary>
		private void SplitRPA()
		{
			//controler l'existence du fichier en entrée
			if( !File.Exists(FileToProcess) )
				throw new FileNotFoundException();

			//controler le dossier le dossier de travail
			if ( !Directory.Exists(OutputDir))
				throw new DirectoryNotFoundException();

			//supprimer les fichiers existants
			File.Delete(OutputDir + @"\" + FIX_RPA );
			File.Delete(OutputDir + @"\" + VAR_RPA );
			// File.Delete does not fail on a missing file. The log is recreated by both splits, so
			// sharing one LogFile between them keeps only the last run's errors.
			File.Delete(LogFile );

			//cree le fichier RPA d'enregistrements a longueur fixe
			StreamWriter swRPA = new StreamWriter(OutputDir + @"\" + FIX_RPA  , false ,Encoding.Default );
			//cree le fichier RPA d'enregistrements a longueur variable
			StreamWriter swRPA_VAR= new StreamWriter(OutputDir + @"\" + VAR_RPA  , false ,Encoding.Default );
			// creer le fichier de log en erreur
			StreamWriter swLOG= new StreamWriter(LogFile , false ,Encoding.Default );
			//lecteur !
			StreamReader sr = new StreamReader(FileToProcess, Encoding.Default);

			try
			{
				string ver = string.Empty;
				string buffer = string.Empty;
				// Every line read falls into exactly one of NbIgnore, NbKO or NbOK (the last two
				// may be set inside the called method), so NbLu equals their sum when no exception
				// occurs.
				while( (buffer= sr.ReadLine()) != null)
				{
					NbLu++;
					
					//ignorer les lignes vides
					if (buffer.Length == 0)
					{
						NbIgnore++;
						continue;
					}
					
					// The test is strict: a line of exactly 21 characters is rejected even though
					// the version would fit.
					if (buffer.Length > (LG_VER+POS_VER))
					{

						//cast sur le format
						ver = buffer.Substring(POS_VER , LG_VER).ToUpper();

						//si ce n est pas dans la liste, on ignore la ligne
						if( Array.IndexOf(AUTHORIZED_RPA_FORMAT, ver) != -1)
						{
							// An exception thrown by the called method arrives wrapped in
							// TargetInvocationException; the catch below forwards its inner
							// exception, which is the PIVOINEException built there.
							this.GetType().InvokeMember("DecouperRPA_" +ver, BindingFlags.InvokeMethod , null, this, new object[] {buffer , swRPA , swRPA_VAR , swLOG });
						}
						else
						{
							//inconnu au bataillon..
							NbKO++;
							swLOG.WriteLine("[ERREUR FORMAT RPA] : format inconnu");
							swLOG.WriteLine("[{0}][{1}]" , NbLu.ToString().PadLeft(8 ,'0') , buffer);
						}
					}
					else
					{
						NbKO++;
						swLOG.WriteLine("[ERREUR FORMAT RPA] : longueur incorrecte");
						swLOG.WriteLine("[{0}][{1}]" , NbLu.ToString().PadLeft(8 ,'0') , buffer);
					}
				}
			}
			catch (Exception ex)
			{
				// Only the message text and the inner exception are carried into PIVOINEException.
				throw new PIVOINEException ("Split RPA" + Environment.NewLine + ex.Message , ex.InnerException);
			}
			finally
			{
				sr.Close();
				swLOG.Close();
				swRPA_VAR.Close();
				swRPA.Close();
			}

		}


		/// <summary>
		/// Cette fonction effectue le découpage des RIMs de type RPS est injecte
		/// en sortie des lignes à longueurs fixes et des lignes à longueur variable
		/// </summary>
		private void SplitRPS()
		{
			//controler l'existence du fichier en entrée et le dossier le dossier de travail
			if( !File.Exists(FileToProcess) ) 
				throw new FileNotFoundException();
			if ( !Directory.Exists(OutputDir))
				throw new DirectoryNotFoundException();

			//supprimer les fichiers existants
			File.Delete(OutputDir + @"\" + FIX_RPS );
			File.Delete(OutputDir + @"\" + VAR_RPS );
			File.Delete(LogFile );

			//cree le fichier RPS d'enregistrements a longueur fixe
			StreamWriter swRPS = new StreamWriter(OutputDir + @"\" + FIX_RPS  , false ,Encoding.Default );
			//cree le fichier RPS d'enregistrements a longueur variable
			StreamWriter swRPS_VAR= new StreamWriter(OutputDir + @"\" + VAR_RPS  , false ,Encoding.Default );
			// creer le fichier de log en erreur
			StreamWriter swLOG= new StreamWriter(LogFile , false ,Encoding.Default );
			//lecteur !
			StreamReader sr = new StreamReader(FileToProcess, Encoding.Default);

			try
			{
				string ver = string.Empty;
				string buffer = string.Empty;
				while( (buffer= sr.ReadLine()) != null)
				{
					NbLu++;
					
					//ignorer les lignes vides
					if (buffer.Length == 0)
					{
						NbIgnore++;
						continue;
					}

					// Same rules as the RPA split: empty lines are ignored, lines of 21 characters
					// or fewer are rejected.
					if (buffer.Length > (LG_VER + POS_VER))
					{
						//cast sur le format
						ver = buffer.Substring(POS_VER , LG_VER).ToUpper() ;

						//si ce n est pas dans la liste, on ignore la ligne
						if( Array.IndexOf(AUTHORIZED_RPS_FORMAT, ver) != -1)
						{
							this.GetType().InvokeMember("DecouperRPS_" +ver, BindingFlags.InvokeMethod , null, this, new object[] {buffer , swRPS , swRPS_VAR , swLOG });
						}
						else
						{
							//inconnu au bataillon..
							NbKO++;
							swLOG.WriteLine("[ERREUR FORMAT RPS] : format inconnu");
							swLOG.WriteLine("[{0}][{1}]" , NbLu.ToString().PadLeft(8 ,'0') , buffer );
						}
					}
					else
					{
						NbKO++;
						swLOG.WriteLine("[ERREUR FORMAT RPS] : longueur incorrecte");
						swLOG.WriteLine("[{0}][{1}]" , NbLu.ToString().PadLeft(8 ,'0') , buffer );
					}
				}
			}
			catch ( Exception ex )
			{
				throw new PIVOINEException ( "Split RPS" + Environment.NewLine + ex.Message , ex.InnerException);
			}
			finally
			{
				sr.Close();
				swLOG.Close();
				swRPS_VAR.Close();
				swRPS.Close();
			}

		}
		#endregion
		#region Methodes de découpage
		public void DecouperRPS_P05(string rim , StreamWriter swFix , StreamWriter swVar , StreamWriter swLog)
		{
			try
			{
				// P05 layout: 150-character fixed part whose last two characters give the number
				// of 8-character items that follow. A count of 03 requires exactly 174 characters.
				if ( rim.Length >= 150 )
				{
					//lecture du y avancé du tableau variable
					int iNbY = 0;
			
					// A non-numeric count becomes 0, so the record must then be exactly 150
					// characters long.
					try	{ iNbY = Convert.ToInt32( rim.Substring(148 , 2)); } catch { iNbY = 0 ; }

					if ( rim.Length == 150 + iNbY * 8) //controle longueur d'enregistrement avec nbY 
					{
						NbOK++;
						// Fixed line: 8-digit line number then the 150 characters uppercased.
						swFix.WriteLine( "{0}{1}" , NbLu.ToString().PadLeft(8 ,'0') , rim.Substring(0 , 150).ToUpper() );
				
						for (int i = 0 ; i <iNbY ; i++)
						{
							swVar.WriteLine("{0}{1}{2}" , NbLu.ToString().PadLeft(8 ,'0') , i.ToString().PadLeft(2 , '0') , rim.Substring( 150 + i * 8 , 8 ).ToUpper());
						}
					}
					else
					{
						//longueur d'un enregistrement incorrecte
						NbKO++;
						swLog.WriteLine("[ERREUR FORMAT RPS] : longueur incorrecte ( {0} attendue - {1} trouvée)" , 150 + iNbY * 8 , rim.Length);
						swLog.WriteLine("[{0}][{1}]" , NbLu.ToString().PadLeft(8 ,'0') , rim);
					}
				}
				else
				{
					//longueur d'un enregistrement incorrecte
					NbKO++;
					swLog.WriteLine("[ERREUR FORMAT RPS] : longueur incorrecte (inférieure au minimum attendu : {0})" , 150);
					swLog.WriteLine("[{0}][{1}]" , NbLu.ToString().PadLeft(8 ,'0') , rim);
				}
			}
			catch ( Exception ex )
			{
				throw new PIVOINEException ("Découpage RPS P05" + Environment.NewLine + ex.Message , ex.InnerException);
			}
		}

		/// <summary>
		/// Traitement identique à P05
		/// </summary>
		/// <param name="rim"></param>
		/// <param name="swFix"></param>
		/// <param name="swVar"></param>
		/// <param name="swLog"></param>
		public void DecouperRPS_PA5(string rim , StreamWriter swFix , StreamWriter swVar , StreamWriter swLog)
		{
			// PA5 records share the P05 layout.
			DecouperRPS_P05(rim , swFix , swVar , swLog);
		}

				
		public void DecouperRPA_P06(string rim , StreamWriter swFix , StreamWriter swVar , StreamWriter swLog)
		{
			try
			{
				// P06 layout: 90-character fixed part whose last character is a single-digit item
				// count, so at most 9 items; a count of 2 requires exactly 106 characters.
				if ( rim.Length >= 90 )
				{
					//lecture du y avancé du tableau variable
					int iNbY = 0;
			
					try	{ iNbY = Convert.ToInt32( rim.Substring(89 , 1)); } catch { iNbY = 0 ; }

					if ( rim.Length == 90 + iNbY * 8) //controle longueur d'enregistrement avec nbY 
					{
						NbOK++;
						swFix.WriteLine( "{0}{1}" , NbLu.ToString().PadLeft(8 ,'0') , rim.Substring(0 , 90).ToUpper() );
				
						for (int i = 0 ; i <iNbY ; i++)
						{
							// PadLeft(1) leaves the index as one digit, 0 to 8, unlike the
							// two-digit index of RPS.
							swVar.WriteLine("{0}{1}{2}" , NbLu.ToString().PadLeft(8 ,'0') , i.ToString().PadLeft(1 , '0') , rim.Substring( 90 + i * 8 , 8 ).ToUpper());

						}
					}
					else
					{
						//longueur d'un enregistrement incorrecte
						NbKO++;
						swLog.WriteLine("[ERREUR FORMAT RPA] : longueur incorrecte ( {0} attendue - {1} trouvée)" , 90 + iNbY * 8 , rim.Length);
						swLog.WriteLine("[{0}][{1}]" , NbLu.ToString().PadLeft(8 ,'0') , rim);
					}
				}
				else
				{
					//longueur d'un enregistrement incorrecte
					NbKO++;
					swLog.WriteLine("[ERREUR FORMAT RPA] : longueur incorrecte (inférieure au minimum attendu : {0})" , 90);
					swLog.WriteLine("[{0}][{1}]" , NbLu.ToString().PadLeft(8 ,'0') , rim);
				}
			}
			catch (Exception ex)
			{
				throw new PIVOINEException("Découpage RPA P06" + Environment.NewLine + ex.Message , ex.InnerException);
			}
		}
		public void DecouperRPA_PA6(string rim , StreamWriter swFix , StreamWriter swVar , StreamWriter swLog)
		{
			//traitement identique à P06 dans le format actuel
			DecouperRPA_P06(rim , swFix , swVar , swLog);
		}

		#endregion
		/// <summary>
		/// Cette fonction effectue le découpage des RIMs de type RPA est injecte
		/// en sortie OutputDir des lignes à longueurs fixes et des lignes à longueur variable
		/// les fichiers produits sont nommés fix_rpa.tmp.txt et var_rpa.tmp.txt	
		/// </summary>
		public void DecoupRPA()
		{
			try
			{
				// Errors reach the caller as PIVOINEException with the messages of each level
				// stacked, one per line.
				SplitRPA();
			}
			catch(Exception ex)
			{
				throw new PIVOINEException(	"Découpage des RAA" + Environment.NewLine + ex.Message , ex.InnerException);
			}
		}

		/// <summary>
		/// Cette fonction effectue le découpage des RIMs de type RPS est injecte
		/// en sortie des lignes à longueurs fixes et des lignes à longueur variable
		/// les fichiers produits sont nommés fix_rps.tmp.txt et var_rps.tmp.txt
		/// </summary>
		public void DecoupRPS()
		{
			try
			{
				SplitRPS();
			}
			catch(Exception ex)
			{
				throw new PIVOINEException(	"Découpage des RPS" + Environment.NewLine + ex.Message , ex.InnerException);
			}
		}


	}
}
