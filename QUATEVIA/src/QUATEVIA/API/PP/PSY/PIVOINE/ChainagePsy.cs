/*
 * Links hospital stays to anonymous patient identifiers and writes the result as a fixed-width
 * file. Creer_ANO runs the phases in a fixed order. It checks and imports the HOSP-PMSI and
 * ANO-HOSP files into database tables, removes ambiguous links, then joins the tables into
 * ANO_PMSI and ANO_FINAL and writes one line per stay sequence. Each phase reads tables built by
 * the one before it, and HOSP_PMSI is filtered against TABCOR, a table this class reads but never
 * fills. All phases share one log writer, which is closed when the run ends. Rejected lines go to
 * .ko.txt files in OutputDir, and accepted lines pass through temporary files.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Windows.Forms;
using QUATEVIA.API.PP.UTILS.BD;
using QUATEVIA.API.PP.COMMUN.MAGIC;
using QUATEVIA.API.PP.UTILS;


namespace QUATEVIA.API.PP.PSY.PIVOINE
{
	/// <summary>
	/// All settings come through the public properties and must be set before Creer_ANO is called,
	/// because each phase reads them directly.
	/// </summary>
	public class ChainagePsy
	{
		#region ATTRIBUTS

		private string ficanohosp;
		private string fichosppmsi;
		/// <summary>
		/// The same string opens both the BDLib helper and the raw OleDbConnection readers, so both
		/// must point to the same database.
		/// </summary>
		private string cnxstr;
		private string logfile;
		/// <summary>
		/// Receives the rejected-line files anohosp.ko.txt and hosp_pmsi.ko.txt, which the log
		/// points the user to.
		/// </summary>
		private string outputdir;
		/// <summary>
		/// Must hold ano_hosp.sch and hosp_pmsi.sch; each import throws if its file is absent.
		/// </summary>
		private string refdir;
		private string resultfile;
		private string trimestre;
		private string annee;
		/// <summary>
		/// Written at the start of every result line, padded right to 9 characters; a null value
		/// makes the export throw.
		/// </summary>
		private string finessej;
		private string finessgeo;

		#endregion


		#region PROPRIETES

		public string Trimestre
		{
			get {return(trimestre);}
			set {trimestre = value;}
		}
		public string Annee
		{
			get {return(annee);}
			set {annee = value;}
		}
		public string FINESS_EJ
		{
			get { return(finessej); }
			set { finessej = value; }
		}
		public string FINESS_GEO
		{
			get { return(finessgeo); }
			set { finessgeo = value; }
		}
		public string ReferenceDir
		{
			get { return(refdir); }
			set { refdir = value; }
		}
		public string LogFile
		{
			get {return(logfile);}
			set {logfile=value;}
		}
		public string OutputDir
		{
			get {return(outputdir);}
			set {outputdir=value;}
		}
		public string AnoHosp_File
		{
			get {return(ficanohosp);}
			set {ficanohosp=value;}
		}
		public string HospPMSI_File
		{
			get {return(fichosppmsi);}
			set {fichosppmsi=value;}
		}
		public string ConnectionString
		{
			get {return(cnxstr);}
			set {cnxstr=value;}
		}
		public string ResultFile
		{
			get {return(resultfile);}
			set {resultfile=value;}
		}

		#endregion


		#region OUTILS

        /// <summary>
        /// Chooses the check by line length. A 133-character line passes when MagicSign_8 of the
        /// text from index 16 equals characters 8 to 15. Any other line needs a CRC16 over the text
        /// from index 4 that matches its first 4 characters. A 102-character line also needs a
        /// second key over the text from index 49 that matches characters 45 to 48.
        /// </summary>
        private Boolean VerifCRC( String buf){
            
           if (buf.Length == 133){
                //Test pour fichier ANO_HOSP nouveau format
                return MagicSign.MagicSign_8(buf.Substring(16)) == buf.Substring(8, 8);
            }else {
                //Test pour fichier ANO_HOSP ancien format
                // A line too short to hold the CRC is an error line, like any other bad line.
                if (buf.Length < 4) return false;
                // CalcCRC16 writes its key into buf2, and that key must equal the line's first 4
                // characters.
                StringBuilder buf2 = new StringBuilder("00000");
                String buf3 = buf.Substring(4);
                UInt16 l = 41;
                UInt16 crc = 0;
                MagicSign.CalcCRC16(buf3, l, ref crc,buf2);
                if (buf2.ToString() != buf.Substring(0,4)) return false;

                // Only 102-character lines carry the second key, so lines of other lengths are
                // accepted on the first check alone.
                if (buf.Length == 102)  {
                StringBuilder cle2 = new StringBuilder("00000");
                String zone = buf.Substring(49);
                UInt16 longueur = 53;
                UInt16 valCRC = 0;
                MagicSign.CalcCRC16_cle2(zone, longueur, ref valCRC, cle2);
                if (cle2.ToString() != buf.Substring(45,4)) return false;
                }

            };
            return(true);
        }

		#endregion


		/// <summary>
		/// Controle du fichier ANO-HOSP.
		/// </summary>
		private Boolean ANO_HOSP_IsOK(String anohosp)
		{
            return VerifCRC(anohosp);
		}
	

		/// <summary>
		/// Import du fichier ANO-HOSP en table ANO_HOSP.
		/// </summary>
		private void Importer_ANO_HOSP(StreamWriter Log)
		{
			// This check is outside the try, so a missing file reaches the caller as a
			// FileNotFoundException rather than a PIVOINEException.
			if (!File.Exists(AnoHosp_File))
			{
				throw new FileNotFoundException("Fichier ANO-HOSP introuvable",AnoHosp_File);
			}
			try
			{
				string tmpdir = Path.GetTempPath();
				Log.WriteLine("*** PHASE 2 : contrôle de format du fichier ANO-HOSP");
				Log.WriteLine();
				// Accepted lines go to the temp folder, where the schema file is copied before
				// import; rejected lines stay in OutputDir so they can be viewed later.
				string ficok = tmpdir + "\\anohosp.ok.txt";
				string ficko = OutputDir + "\\anohosp.ko.txt";
				// Leftovers from an earlier run are removed first, so the ko file lists only this
				// run's errors.
				File.Delete(ficok);
				File.Delete(ficko);
				StreamWriter ok = new StreamWriter(ficok,false,Encoding.Default);
				StreamWriter ko = new StreamWriter(ficko,false,Encoding.Default);
				StreamReader input = new StreamReader(AnoHosp_File,Encoding.Default);
				string tmp = string.Empty;
				// Every line read increments exactly one of the other three counters, so LU = OK +
				// ERREUR + VIDE.
				int tmpLU = 0, tmpOK = 0, tmpERREUR = 0, tmpVIDE =0 ;
				while ((tmp = input.ReadLine()) != null)
				{
					tmpLU++;
					if (tmp.Length == 0)
					{
						//Ligne vide => ignorée
						tmpVIDE ++;
					}
					else if (ANO_HOSP_IsOK(tmp))
					{
						//Ligne correcte => import
						tmpOK++;
                        // MappingCodeRet must run before MappingFmt, because it reads flag
                        // positions 16 to 18 of the 133-character layout that MappingFmt then cuts
                        // down.
                        if (tmp.Length == 133)
                        {
                            //format de l'année 2007
                            tmp = MappingCodeRet(tmp);
                            tmp = MappingFmt(tmp);
                        }
						// The first 4 characters of every accepted line are dropped; VerifCRC has
						// already rejected lines shorter than 4.
						ok.WriteLine(tmp.Substring(4));
					}
					else
					{
						tmpERREUR++;
						ko.WriteLine(tmp);
					}
                }
                Log.WriteLine("NB LIGNES LUES              : {0}", tmpLU);
                Log.WriteLine("NB LIGNES CORRECTES         : {0}", tmpOK);
                Log.WriteLine("NB LIGNES ERRONEES          : {0}", tmpERREUR);
                if (tmpERREUR > 0) {
                    Log.WriteLine("   => Vous pouvez visualiser la liste des erreurs");
                    Log.WriteLine("      en utilisant le menu {Visualiser | Erreurs ANO-HOSP}");
                }
                Log.WriteLine("NB LIGNES IGNOREES (VIDES)  : {0}", tmpVIDE);
                Log.WriteLine("----------------------------------------------------");
                                

				// The writers are closed before the import so their content is flushed and the ok
				// file can be read.
				ko.Close();
				ok.Close();
				input.Close();
				// A file with no valid line stops the run here, before any table is changed.
				if (tmpOK == 0)
				{
					throw new PIVOINEException("Importer_ANO_HOSP" + Environment.NewLine + "Le fichier ANO-HOSP ne contient aucun enregistrement correct");
				}

				//intégration des données
				BDLib bd = new BDLib(ConnectionString);
				if (!File.Exists( ReferenceDir + "\\ano_hosp.sch"))
				{
					throw new FileNotFoundException();
				}
				// schema.ini is placed next to anohosp.ok.txt for the import, then deleted along
				// with the data file.
				File.Delete( tmpdir + "\\schema.ini");
                File.Copy( ReferenceDir + "\\ano_hosp.sch", tmpdir + "\\schema.ini", true);
				bd.ImporterFichier(tmpdir + "\\anohosp.ok.txt","ANO_HOSP",1);
				File.Delete(tmpdir + "\\schema.ini");
				File.Delete(tmpdir + "\\anohosp.ok.txt");
				// Trimming IDADMIN lets the joins with HOSP_PMSI, which is trimmed the same way,
				// match on exact text.
				bd.doREQ_ACT("UPDATE ANO_HOSP SET IDADMIN=TRIM(IDADMIN)");
				bd.doREQ_ACT("UPDATE ANO_HOSP SET CI_VAR_STC='' WHERE CI_VAR_STC IS NULL");
                bd.doREQ_ACT("UPDATE ANO_HOSP SET VAR_STC='' WHERE VAR_STC IS NULL");
				// Removes anonymous records whose IDADMIN has no stay in HOSP_PMSI, so HOSP_PMSI
				// must already be imported; this is why Creer_ANO runs phase 1 first.
				bd.doREQ_ACT("DELETE * FROM ANO_HOSP WHERE IDADMIN IN (SELECT ANO_HOSP.IDADMIN FROM ANO_HOSP LEFT JOIN HOSP_PMSI ON ANO_HOSP.IDADMIN = HOSP_PMSI.IDADMIN WHERE (HOSP_PMSI.NOSEJ Is Null))");
				
			}
			catch (Exception e)
			{
				throw new PIVOINEException("Importer_ANO_HOSP" + Environment.NewLine + e.Message, e.InnerException);
			}
		}

        /// <summary>
        /// Conversion d'une ligne ANO-HOSP au format de l'année 2007 vers le format d'import
        /// </summary>
        private String MappingFmt(string ANO_HOSPCurr)
        {
            // Removes from the highest index down so that earlier positions stay valid. A
            // 133-character line becomes 133-15-2-4-1-1+4-12 = 102 characters, the length of the
            // older format. The four spaces are inserted at 57, in place of the single character
            // removed there.
            StringBuilder refactoStr = new StringBuilder(ANO_HOSPCurr);
            refactoStr.Remove(118, 15);
            refactoStr.Remove(77, 2);
            refactoStr.Remove(69, 4);
            refactoStr.Remove(61, 1);
            refactoStr.Remove(57, 1);
            refactoStr.Insert(57, " ", 4);
            refactoStr.Remove(0, 12);

            ANO_HOSPCurr = refactoStr.ToString();

            // Clearing the builder does not affect the returned string, which was already copied
            // out.
            refactoStr.Remove(0, refactoStr.Length);
            return ANO_HOSPCurr;
        }

        /// <summary>
        /// Rewrites single-digit flags in a 133-character line: position 16 changes 3 to 4,
        /// position 17 changes 1 to 4, and position 18 swaps 1 and 2.
        /// </summary>
        private String MappingCodeRet(string ANO_HOSPCurr)
        {
            //code retour 11-12
            if (ANO_HOSPCurr.Substring(16, 1) == "3")
            {
                //retrait d'attestation de frais de séjour des établissements non facturés.
                ANO_HOSPCurr = ANO_HOSPCurr.Remove(16, 1);
                ANO_HOSPCurr = ANO_HOSPCurr.Insert(16, "4");
            }

            if (ANO_HOSPCurr.Substring(17, 1) == "1")
            {
                //retrait des sejours pour nouveau-nés (sortie de mère ou nouveau-nés)
                ANO_HOSPCurr = ANO_HOSPCurr.Remove(17, 1);
                ANO_HOSPCurr = ANO_HOSPCurr.Insert(17, "4");
            }

            if (ANO_HOSPCurr.Substring(18, 1) == "1")
            {
                //seances non rattachées => no seance
                ANO_HOSPCurr = ANO_HOSPCurr.Remove(18, 1);
                ANO_HOSPCurr = ANO_HOSPCurr.Insert(18, "2");
            }
            else if (ANO_HOSPCurr.Substring(18, 1) == "2")
            {
                //seances rattachées => erreur
                ANO_HOSPCurr = ANO_HOSPCurr.Remove(18, 1);
                ANO_HOSPCurr = ANO_HOSPCurr.Insert(18, "1");
            }
            return ANO_HOSPCurr;
        }

		/// <summary>
		/// Import du fichier HOSP_PMSI en table HOSP_PMSI.
		/// </summary>
		private void Importer_HOSP_PMSI(StreamWriter Log)
		{
			// Works like Importer_ANO_HOSP but with a length test instead of a key check, and it
			// is filtered against TABCOR instead of against another import.
			if (!File.Exists(HospPMSI_File))
			{
				throw new FileNotFoundException("Fichier HOSP-PMSI introuvable",HospPMSI_File);
			}
			try
			{
				string tmpdir = Path.GetTempPath();
				Log.WriteLine("*** PHASE 1 : contrôle de format du fichier HOSP-PMSI");
				Log.WriteLine();
                string ficok = Path.GetTempPath() + "\\hosp_pmsi.ok.txt";
 				string ficko = OutputDir + "\\hosp_pmsi.ko.txt";
				File.Delete(ficok);
				File.Delete(ficko);
				StreamWriter ok = new StreamWriter(ficok,false,Encoding.Default);
				StreamWriter ko = new StreamWriter(ficko,false,Encoding.Default);
				StreamReader input = new StreamReader(HospPMSI_File,Encoding.Default);
				string tmp = string.Empty;
				int tmpLU = 0, tmpOK = 0, tmpERREUR = 0, tmpVIDE = 0;
				while ((tmp = input.ReadLine()) != null)
				{
					tmpLU ++;
					if (tmp.Length == 0)
					{
						//Ligne vide => ignorée
						tmpVIDE ++;
					}
					else if (tmp.Length > 20 && tmp.Length < 41)
					{
						//Ligne correcte => import
						tmpOK ++;
						// Lines of 21 to 40 characters are accepted and padded to 40, so every
						// record has the same width; a 25-character line gets 15 trailing spaces.
						ok.WriteLine(tmp.PadRight(40));
					}
					else
					{
						tmpERREUR ++;
						ko.WriteLine(tmp);
					}
				}
				Log.WriteLine("NB LIGNES LUES              : {0}",tmpLU);
                Log.WriteLine("NB LIGNES CORRECTES         : {0}", tmpOK);
                Log.WriteLine("NB LIGNES ERRONEES          : {0}", tmpERREUR);
                if (tmpERREUR > 0)
                {
                    Log.WriteLine("   => Vous pouvez visualiser la liste des erreurs");
                    Log.WriteLine("      en utilisant le menu {Visualiser | Erreurs HOSP-PMSI}");
                }
				Log.WriteLine("NB LIGNES IGNOREES (VIDES)  : {0}",tmpVIDE);
				Log.WriteLine("----------------------------------------------------");

				ko.Close();
				ok.Close();
				input.Close();
				if (tmpOK == 0)
				{
                    throw new PIVOINEException("Importer_HOSP_PMSI" + Environment.NewLine + "Le fichier HOSP-PMSI ne contient aucun enregistrement correct");
				}

                //intégration des données
                BDLib bd = new BDLib(ConnectionString);
				if (!File.Exists( ReferenceDir + "\\hosp_pmsi.sch"))
				{
					throw new FileNotFoundException();
				}
                File.Delete(tmpdir + "\\schema.ini");
				File.Copy( ReferenceDir + "\\hosp_pmsi.sch", tmpdir + "\\schema.ini", true);
				bd.ImporterFichier(tmpdir + "\\hosp_pmsi.ok.txt","HOSP_PMSI",1);
				File.Delete(tmpdir + "\\schema.ini");
				File.Delete(tmpdir + "\\hosp_pmsi.ok.txt");
				bd.doREQ_ACT("UPDATE HOSP_PMSI SET IDADMIN=TRIM(IDADMIN)");
				bd.doREQ_ACT("UPDATE HOSP_PMSI SET NOSEJ=TRIM(NOSEJ)");
				// Stays whose NOSEJ is not found in TABCOR are removed, so TABCOR must already be
				// filled when this runs.
				bd.doREQ_ACT("DELETE * FROM HOSP_PMSI WHERE NOSEJ IN(SELECT HOSP_PMSI.NOSEJ FROM HOSP_PMSI LEFT JOIN TABCOR ON HOSP_PMSI.NOSEJ = TABCOR.NOSEJ WHERE (TABCOR.NOBS Is Null))");
			}
			catch (Exception e)
			{
				throw new PIVOINEException("Importer_HOSP_PMSI" + Environment.NewLine + e.Message, e.InnerException);
			}
		}


		/// <summary>
		/// Retourne le mois de la date d'entrée du séjour sous la forme MMAAAA à partir d'une date sous la forme DDMMAAAA.
		/// </summary>
		private string MoisAnDateEnt(string datent)
		{
			// Example: "01032007" becomes "01/03/2007", is checked by DateTime.Parse, and "032007"
			// is returned.
			string r = string.Empty;
			try
			{
				string lib = datent;
				lib = lib.PadLeft(8);
				lib = lib.Substring(0,2) + "/" + lib.Substring(2,2) + "/" + lib.Substring(4,4);
				DateTime.Parse(lib);
				r = lib.Substring(3,2) + lib.Substring(6,4);
			}
			catch
			{
				// Six spaces keep the field width of the result line when the date does not parse.
				r = "".PadLeft(6);
			}
			return(r);
		}


		/// <summary>
		/// Returns 5 characters: 4 digits of day distance and a status digit. The character codes
		/// of all IPP characters except the last are summed to build a pseudo-date. Example: a sum
		/// of 1000 gives day 1000%27+1=2, month 1000%11+1=11 and year 1990+10=2000. A reference
		/// date of 02/11/2001 is then 365 days away, giving "03650".
		/// </summary>
		private string calcidsej(string IPP, string DateRef)
		{
			string r;
			try
			{
				string lib = DateRef.Substring(0,2) + "/" + DateRef.Substring(2,2) + "/" + DateRef.Substring(4,4);
				DateTime dref = DateTime.Parse(lib);
				// Reference dates before 1990 give status 2 with no day count.
				if (dref.Year < 1990) return("XXXX2");
				int cumulIPP = 0;
				for (int i =0;i < IPP.Length - 1; i++)
				{
					cumulIPP += IPP[i];
				}
				int jour = cumulIPP % 27 + 1;
				int mois = cumulIPP % 11 + 1;
				int annee = 1990 + cumulIPP % 11;
				DateTime dif = DateTime.Parse(jour.ToString().PadLeft(2,'0') + "/" + mois.ToString().PadLeft(2,'0') + "/" + annee.ToString().PadLeft(4,'0'));
				TimeSpan ts = dref.Subtract(dif);
				// The absolute number of days keeps its last 4 digits, padded to 4, so that the
				// status digit stays in fifth place for stays 10000 days or more after the pseudo-date.
				r = (ts.Duration().TotalDays % 10000).ToString().PadLeft(4,'0') + "0";
			}
			catch
			{
				// Any parse or date failure, including an invalid pseudo-date, gives status 1.
				r="XXXX1";
			}
			return(r);
		}


		/// <summary>
		/// Calcul la cle de séjour anonymisée en fonction de l'IPP et de la date d'entrée du séjour
		/// </summary>
		private string CalcIDSejCR(string IPP, string DateRef)
		{
			try
			{
				// PadLeft then Substring forces exactly 5 characters whatever calcidsej returns.
				return(calcidsej(IPP,DateRef).PadLeft(5).Substring(0,5));
			}
			catch (Exception e)
			{
                throw new PIVOINEException("CalcIDSejCR" + Environment.NewLine + e.Message, e.InnerException);
			}
		}

		/// <summary>
		/// Export du fichier résultat (ANO) à partir de la table ANO_FINAL
		/// </summary>
		private void Exporter_ANO()
		{
			// The writer is opened outside the try so the finally block can always close it, even
			// when the export fails.
			File.Delete( ResultFile);
			StreamWriter output = new StreamWriter(ResultFile,false,Encoding.Default);
			try
			{
				BDLib bd = new BDLib(ConnectionString);
				bd.doREQ_ACT("DROP TABLE ANO_FINAL");
				bd.doREQ_ACT("CREATE INDEX idx_INFOSEJ_NOSEJ ON INFOSEJ(NOSEJ)");
				bd.doREQ_ACT("CREATE INDEX idx_ANO_PMSI_NOSEJ ON ANO_PMSI(NOSEJ)");
				bd.doREQ_ACT("CREATE TABLE ANO_FINAL (NOSEQSEJ INTEGER,DATENTSEJ TEXT(8),IDANO TEXT(17),CODERET TEXT(6),VAR_STC TEXT(53))");
				// The 4-character CODESRET gets "00" appended to fill the 6-character CODERET.
				bd.doREQ_ACT("INSERT INTO ANO_FINAL SELECT DISTINCT INFOSEJ.NOSEQSEJ, INFOSEJ.DATENTSEJ, ANO_PMSI.IDANO,ANO_PMSI.CODESRET + '00' AS CODERET, ANO_PMSI.VAR_STC FROM INFOSEJ INNER JOIN ANO_PMSI ON INFOSEJ.NOSEJ = ANO_PMSI.NOSEJ");
				// Each TABCOR stay sequence still missing from ANO_FINAL gets one row with 17 X
				// characters as IDANO and code 999922, so every sequence appears in the output.
				bd.doREQ_ACT("INSERT INTO ANO_FINAL SELECT TABCOR.NOSEQSEJ, FIRST(TABCOR.DATENTSEJ) AS DATENTSEJ,STRING(17,'X') AS IDANO,'999922' AS CODERET FROM TABCOR LEFT JOIN ANO_FINAL ON TABCOR.NOSEQSEJ = ANO_FINAL.NOSEQSEJ GROUP BY TABCOR.NOSEQSEJ, ANO_FINAL.NOSEQSEJ HAVING (ANO_FINAL.NOSEQSEJ IS NULL)");
				bd.doREQ_ACT("CREATE INDEX idxanofin ON ANO_FINAL(NOSEQSEJ)");
				OleDbConnection cnx = new OleDbConnection(ConnectionString);
				cnx.Open();
				OleDbCommand cmd = new OleDbCommand();
				cmd.Connection = cnx;
				cmd.CommandText = "SELECT * FROM ANO_FINAL ORDER BY NOSEQSEJ";
				OleDbDataReader dr = cmd.ExecuteReader();
				string tmp = string.Empty;
				while (dr.Read())
				{
					// The 5-character result is computed once per row and then split: characters 0
					// to 3 hold the day count and character 4 holds the status.
					tmp = CalcIDSejCR(dr["IDANO"].ToString().PadLeft(17),dr["DATENTSEJ"].ToString().PadLeft(8));
					// Fixed part of each line: 9+9+6+6+1+17+4+6 = 58 characters (FINESS EJ, FINESS
					// geo, month and year, return code, status, IDANO, day count, zero-padded
					// NOSEQSEJ), followed by VAR_STC of variable length.
					output.WriteLine("{0}{1}{2}{3}{4}{5}{6}{7}{8}",
                        FINESS_EJ.PadRight(9),
                        FINESS_GEO.PadRight(9),
						MoisAnDateEnt(dr["DATENTSEJ"].ToString()),
						dr["CODERET"].ToString().PadLeft(6),tmp.Substring(4,1),
						dr["IDANO"].ToString().PadLeft(17),tmp.Substring(0,4).PadLeft(4),
						dr["NOSEQSEJ"].ToString().PadLeft(6,'0'),
						dr["VAR_STC"].ToString());
				}
				dr.Close();
				cmd.Dispose();
				cnx.Dispose();
			}
			catch (Exception e)
			{
                throw new PIVOINEException("Exporter_ANO" + Environment.NewLine + e.Message, e.InnerException);
			}
			finally
			{
				output.Close();
			}
		}

		/// <summary>
		/// Supprime les doublons dans ANO_HOSP et HOSP_PMSI
		/// </summary>
		private void Supprimer_Doublons(StreamWriter Log)
		{
			// Three checks: stays with several entry dates, admin numbers with several anonymous
			// ids, and stays with several admin numbers. Each one is logged and then removed, from
			// INFOSEJ, ANO_HOSP or HOSP_PMSI; TABCOR itself is not changed.
			int nbenr=0;
			try
			{
				Log.WriteLine("*** PHASE 3 : détection et suppression des informations ambiguës");
				Log.WriteLine();
				BDLib bd = new BDLib(ConnectionString);
				bd.doREQ_ACT("DROP TABLE INFOSEJ");
				bd.doREQ_ACT("CREATE TABLE INFOSEJ (NOSEJ TEXT(20),NOSEQSEJ INTEGER,DATENTSEJ TEXT(8))");
				bd.doREQ_ACT("INSERT INTO INFOSEJ SELECT NOSEJ,NOSEQSEJ,DATENTSEJ FROM TABCOR");
				bd.doREQ_ACT("CREATE INDEX idxinfosej ON INFOSEJ(NOSEJ)");
				bd.doREQ_ACT("DROP TABLE TMPTABCOR");
				bd.doREQ_ACT("CREATE TABLE TMPTABCOR (NOSEJ TEXT(20))");
				// The inner DISTINCT makes the count show dates, not rows: (A,01012007) twice plus
				// (A,02012007) flags A, while B listed twice with one date is not flagged.
				bd.doREQ_ACT("INSERT INTO TMPTABCOR SELECT NOSEJ FROM (SELECT DISTINCT NOSEJ, DATENTSEJ FROM TABCOR) GROUP BY NOSEJ HAVING COUNT(*)>1");
				bd.doREQ_ACT("CREATE INDEX idx_TMPTABCOR_NOSEJ ON TMPTABCOR(NOSEJ)");
				bd.doREQ_ACT("DELETE * FROM INFOSEJ WHERE NOSEJ IN (SELECT NOSEJ FROM TMPTABCOR)");
				OleDbConnection cnx = new OleDbConnection(ConnectionString);
				cnx.Open();
				OleDbCommand cmd = new OleDbCommand();
				cmd.Connection = cnx;
				cmd.CommandText = "SELECT NOSEJ FROM (SELECT DISTINCT NOSEJ,DATENTSEJ FROM TABCOR) GROUP BY NOSEJ HAVING COUNT(*)>1 ORDER BY NOSEJ";
				OleDbDataReader dr = cmd.ExecuteReader();
				Log.WriteLine("   - [RPS] : même n° de séjour mais dates d'entrée différentes");
				Log.WriteLine();
				while (dr.Read())
				{
					nbenr++;
					Log.WriteLine("     {0}",dr["NOSEJ"].ToString());
				}
				if (nbenr==0)
				{
					Log.WriteLine("     => Aucune erreur à signaler");
				}
				// The counter is reset so each check reports "no error" on its own.
				nbenr=0;
				Log.WriteLine();
				dr.Close();
				cmd.CommandText = "SELECT IDADMIN FROM (SELECT DISTINCT IDADMIN, IDANO FROM ANO_HOSP) GROUP BY IDADMIN HAVING COUNT(*)>1 ORDER BY IDADMIN";
				dr = cmd.ExecuteReader();
				Log.WriteLine("   - [ANO-HOSP] : même n° admin mais patients différents");
				Log.WriteLine();
				while (dr.Read())
				{
					nbenr++;
					Log.WriteLine("     {0}",dr["IDADMIN"].ToString());
				}
				dr.Close();
				bd.doREQ_ACT("CREATE INDEX idx_HOSP_PMSI_IDAMIN ON HOSP_PMSI(IDADMIN)");
				bd.doREQ_ACT("CREATE INDEX idx_HOSP_PMSI_NOSEJ ON HOSP_PMSI(NOSEJ)");
				// Deleting after listing means the log shows the removed admin numbers.
				bd.doREQ_ACT("DELETE * FROM ANO_HOSP WHERE IDADMIN IN (SELECT IDADMIN FROM (SELECT DISTINCT IDADMIN, IDANO FROM ANO_HOSP) GROUP BY IDADMIN HAVING COUNT(*)>1)");
				if (nbenr==0)
				{
					Log.WriteLine("     => Aucune erreur à signaler");
				}
				nbenr=0;
				Log.WriteLine();
				cmd.CommandText = "SELECT NOSEJ FROM (SELECT DISTINCT NOSEJ, IDADMIN  FROM HOSP_PMSI) GROUP BY NOSEJ HAVING COUNT(*)>1 ORDER BY NOSEJ";
				dr = cmd.ExecuteReader();
				Log.WriteLine("   - [HOSP-PMSI] : même n° de séjour mais n° admin différents");
				Log.WriteLine();
				while (dr.Read())
				{
					nbenr++;
					Log.WriteLine("     {0}",dr["NOSEJ"].ToString());
				}
				// dr is still open on cnx, so the same query runs again on a second connection to
				// drive the per-stay deletes.
				OleDbConnection cnx1 = new OleDbConnection(ConnectionString);
				cnx1.Open();
				OleDbCommand cmd1 = new OleDbCommand();
				cmd1.Connection = cnx1;
				cmd1.CommandText = "SELECT NOSEJ FROM (SELECT DISTINCT NOSEJ, IDADMIN  FROM HOSP_PMSI) GROUP BY NOSEJ HAVING COUNT(*)>1 ORDER BY NOSEJ";
				OleDbDataReader dr1 = cmd1.ExecuteReader();
				while (dr1.Read())
				{
					// Single quotes are doubled so a NOSEJ that contains a quote stays one SQL
					// literal.
					bd.doREQ_ACT("DELETE FROM HOSP_PMSI WHERE NOSEJ = '" + dr1["NOSEJ"].ToString().Replace("'", "''") + "'");
				}
				dr1.Close();
				cmd1.Dispose();
				if (nbenr==0)
				{
					Log.WriteLine("     => Aucune erreur à signaler");
				}
				nbenr=0;
				Log.WriteLine();
				dr.Close();
				cmd.Dispose();
				cnx.Dispose();
				cnx1.Close();
				cnx1.Dispose();
			}
			catch (Exception e)
			{
                throw new PIVOINEException("Supprimer_Doublons" + Environment.NewLine + e.Message, e.InnerException);
			}
		}

		/// <summary>
		/// Création de la table ANO_PMSI (table intermédiaire finale)
		/// </summary>
		/// <param name="swLog">Journal du traitement</param>
		private void Creer_ANO_PMSI(StreamWriter swLog)
		{
			// Links anonymous ids to stays through IDADMIN into ANO_PMSI, then only logs HOSP_PMSI
			// admin numbers with no ANO_HOSP row; nothing is deleted here. Their stay sequences
			// get the X placeholder at export unless another stay in the same sequence was linked.
			int tmpERREUR=0;
			try
			{
				swLog.WriteLine("----------------------------------------------------");
				swLog.WriteLine("*** PHASE 4 : détection des n° administratifs de séjour non présents dans le fichier ANO-HOSP");
				swLog.WriteLine();
				BDLib bd = new BDLib(ConnectionString);
				bd.doREQ_ACT("DROP TABLE ANO_PMSI");
				bd.doREQ_ACT("CREATE TABLE ANO_PMSI (IDANO TEXT(17),NOSEJ TEXT(20),CODESRET TEXT(4),VAR_STC TEXT(53))");
				bd.doREQ_ACT("CREATE INDEX idx_ANO_HOSP_IDAMIN ON ANO_HOSP(IDADMIN)");
				bd.doREQ_ACT("INSERT INTO ANO_PMSI SELECT DISTINCT ANO_HOSP.IDANO, HOSP_PMSI.NOSEJ, ANO_HOSP.CODESRET, ANO_HOSP.VAR_STC FROM ANO_HOSP INNER JOIN HOSP_PMSI ON ANO_HOSP.IDADMIN = HOSP_PMSI.IDADMIN");
				OleDbConnection cnx = new OleDbConnection(ConnectionString);
				cnx.Open();
				OleDbCommand cmd = new OleDbCommand();
				cmd.Connection = cnx;
				// Grouping with a null ANO_HOSP.IDADMIN lists each unmatched admin number once.
				cmd.CommandText = "SELECT HOSP_PMSI.IDADMIN AS IDADMIN, ANO_HOSP.IDADMIN AS IDADMIN1 FROM HOSP_PMSI LEFT JOIN ANO_HOSP ON ANO_HOSP.IDADMIN = HOSP_PMSI.IDADMIN GROUP BY HOSP_PMSI.IDADMIN, ANO_HOSP.IDADMIN HAVING (ANO_HOSP.IDADMIN IS NULL)";
				OleDbDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					tmpERREUR++;
					swLog.WriteLine("     {0}",dr["IDADMIN"].ToString());
				}
				if (tmpERREUR==0)
				{
					swLog.WriteLine("     => Aucune erreur à signaler");
				}
				dr.Close();
				cmd.Dispose();
				cnx.Dispose();
			}
			catch (Exception e)
			{
                throw new PIVOINEException("Creer_ANO_PMSI" + Environment.NewLine + e.Message, e.InnerException);
			}
		}

		/// <summary>
		/// Suppression des tables intermédiaires (filtrage, etc.)
		/// </summary>
		private void Clean_All()
		{
			// Drops every intermediate table, including TABCOR and the RIM tables that this class
			// never builds.
			try
			{
				BDLib bd = new BDLib(ConnectionString);
				bd.doREQ_ACT("DROP TABLE ANO_FINAL");
				bd.doREQ_ACT("DROP TABLE ANO_HOSP");
				bd.doREQ_ACT("DROP TABLE ANO_PMSI");
				bd.doREQ_ACT("DROP TABLE HOSP_PMSI");
				bd.doREQ_ACT("DROP TABLE INFOSEJ");
				bd.doREQ_ACT("DROP TABLE RIM_FIX");
				bd.doREQ_ACT("DROP TABLE RIM_FIX_ERR");
				bd.doREQ_ACT("DROP TABLE RIM_VAR");
				bd.doREQ_ACT("DROP TABLE RIM_VAR_ERR");
				bd.doREQ_ACT("DROP TABLE TABCOR");
				bd.doREQ_ACT("DROP TABLE TMPTABCOR");
			}
			catch (Exception e)
			{
                throw new PIVOINEException("Clean_All" + Environment.NewLine + e.Message, e.InnerException);
			}
		}


		/// <summary>
		/// Créer le fichier ANO_FINAL à partir de HOSP_PMSI et ANO_HOSP
		/// </summary>
		public void Creer_ANO()
		{
			// The log file is overwritten on each run and closed in finally, even after a failure.
			StreamWriter tmpLog = new StreamWriter(LogFile,false,Encoding.Default);
			try
			{
				tmpLog.WriteLine("------------------------------------------------------------");
				tmpLog.WriteLine("                    CHAINAGE DES SEJOURS                    ");
				tmpLog.WriteLine();
				tmpLog.WriteLine("DATE DE TRAITEMENT : {0}",DateTime.Now.ToString());
				tmpLog.WriteLine("------------------------------------------------------------");
				// HOSP_PMSI is imported first because the ANO_HOSP import filters against it.
				// INFOSEJ and ANO_PMSI must exist before Exporter_ANO joins them. Clean_All runs
				// only if every earlier step succeeds, so after a failure the tables are left in
				// place.
				Importer_HOSP_PMSI(tmpLog);
				Importer_ANO_HOSP(tmpLog);
				Supprimer_Doublons(tmpLog);
				Creer_ANO_PMSI(tmpLog);
				Exporter_ANO();
				Clean_All();
			}
			catch (Exception ex)
			{
				// Each step's PIVOINEException is wrapped again, so the message starts with
				// Creer_ANO followed by the step name.
				throw new PIVOINEException("Creer_ANO" + Environment.NewLine + ex.Message, ex.InnerException);
			}
			finally
			{
				tmpLog.Close();
			}
		}
	}
}
