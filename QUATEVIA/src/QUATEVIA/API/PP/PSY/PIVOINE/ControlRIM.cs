/*
 * Runs a format check on an RPA or RPS file and loads the results into four database tables,
 * RIM_FIX, RIM_FIX_ERR, RIM_VAR and RIM_VAR_ERR. ControlRPA or ControlRPS first writes a log
 * header and drops those tables. It then has DecoupRIM split the input into a fixed-part file and
 * a variable-part file in OutputDir, and logs DecoupRIM's counts. ControlRIM_Fix and then
 * ControlRIM_Var check each part with CCtrlFmtFicSep and import the rows that pass and the errors,
 * each import guarded by a schema.ini copied into OutputDir from a .sch file in ReferenceDir. All
 * path and connection properties must be set before either public method is called.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Text;

namespace QUATEVIA.API.PP.PSY.PIVOINE
{
    public class ControlRIM
    {
        /// <summary>
        /// Backing fields for the properties; only refdir starts as an empty string, the others
        /// start null unless the constructor sets them.
        /// </summary>
        private string ficrim;
        private string cnxstr;
        private string filefmtfix;
        private string filefmtvar;
        private string logfile;
		private string outputdir;
		private string refdir = string.Empty;
		
        #region "Constructeurs"
    
        /// <summary>
        /// Leaves LogFile, OutputDir and FileFormatDescriptionVar null, so callers must set them
        /// before running a check.
        /// </summary>
        public ControlRIM()
        {
            this.FileToProcess=string.Empty;
            this.ConnectionString=string.Empty;
            this.FileFormatDescriptionFix=string.Empty;
        }

        #endregion

        #region "Propriétés"

		/// <summary>
		/// Deleted and rewritten from scratch by each call to ControlRPA or ControlRPS.
		/// </summary>
		public string LogFile
		{
			set { logfile=value; }
			get { return logfile; }
		}

		/// <summary>
		/// Receives DecoupRIM's part files and log, the result and error files of each check, and
		/// the schema.ini that exists only for the duration of one import.
		/// </summary>
		public string OutputDir
		{
			set { outputdir=value; }
			get { return outputdir; }
		}

        public string FileToProcess
        {
            set { ficrim=value; }
            get { return ficrim; }
        }

        public string ConnectionString
        {
            set { cnxstr=value; }
            get { return cnxstr; }
        }

        /// <summary>
        /// Passed to the CCtrlFmtFicSep constructor that checks the fixed-part file;
        /// FileFormatDescriptionVar plays the same role for the variable part.
        /// </summary>
        public string FileFormatDescriptionFix
        {
            set { filefmtfix=value; }
            get { return filefmtfix; }
        }

        public string FileFormatDescriptionVar
        {
            set { filefmtvar=value; }
            get { return filefmtvar; }
        }

		 /// <summary>
		 /// Must hold fix_X.sch and var_X.sch, plus fix_X_err.sch and var_X_err.sch when errors are
		 /// found, where X is rpa or rps.
		 /// </summary>
		 public string ReferenceDir
        {
            set { refdir=value; }
            get { return refdir; }
        }


        #endregion

		#region "Méthodes"

        /// <summary>
        /// Both pre-checks run before the log is opened, so a missing file or directory raises a
        /// bare exception, not a PIVOINEException.
        /// </summary>
        public void ControlRPA()
        {
            if (!File.Exists(this.FileToProcess))
            {
                throw new FileNotFoundException();
            }

            if (!Directory.Exists(this.ReferenceDir))
            {
                throw new DirectoryNotFoundException();
            }

			// File.Delete does not throw when the log does not exist yet, and the writer opens
			// with append set to false.
			File.Delete(this.LogFile);
			StreamWriter file = new StreamWriter(this.LogFile, false, System.Text.Encoding.Default);

            try
            {
                file.WriteLine("------------------------------------------------------------------------------");
                file.WriteLine("                      *** CONTROLE DE FORMAT DES RPA ***                      ");
                file.WriteLine("DATE DE TRAITEMENT : {0}", DateTime.Now);
                file.WriteLine("FICHIER CONTROLE   : {0}", this.FileToProcess);
                file.WriteLine("------------------------------------------------------------------------------");

                // Effectuer l'éclatement du fichier
                var mondecoup = new DecoupRIM();
                // All four tables are dropped before splitting, so each run rebuilds them and
                // nothing from a previous run survives.
                var dbl = new QUATEVIA.API.PP.UTILS.BD.BDLib(this.ConnectionString);
                dbl.doREQ_ACT("DROP TABLE RIM_FIX");
                dbl.doREQ_ACT("DROP TABLE RIM_FIX_ERR");
                dbl.doREQ_ACT("DROP TABLE RIM_VAR");
                dbl.doREQ_ACT("DROP TABLE RIM_VAR_ERR");
                mondecoup.FileToProcess = this.FileToProcess;
                mondecoup.OutputDir = this.OutputDir;
                // DecoupRIM keeps its own log in OutputDir, separate from LogFile.
                mondecoup.LogFile = this.OutputDir + "\\decoup.rpa.log.txt"; 

                mondecoup.DecoupRPA();

                file.WriteLine("*** PHASE 1 : CONTROLE DE LONGUEUR");
                file.WriteLine("NB RPA LUS                      : {0}", mondecoup.NbLu);
                file.WriteLine("NB RPA CORRECTS                 : {0}", mondecoup.NbOK);
                file.WriteLine("NB RPA ERRONES (ERREURS FORMAT) : {0}", mondecoup.NbKO);
                // The pointer to the error report is written only when at least one record failed
                // the length check.
                if (mondecoup.NbKO > 0)
                {
                    file.WriteLine("    => Veuillez consulter le rapport de traitement en utilisant " + Environment.NewLine +
                                   "       le menu {Rapport | Erreurs de format RPA}");
                }
                file.WriteLine("NB RPA IGNORES (LIGNES VIDES) : {0}", mondecoup.NbIgnore);
                file.WriteLine();

                // The part checks run only when at least one record passed the split. Otherwise
                // the thrown exception is caught below and wrapped again, so its message reads
                // "Contrôle des RPA", a newline, then "Contrôle des RPA : il n'y a aucun
                // enregistrement exploitable".
                if (mondecoup.NbOK > 0)
                {
                    // The fixed part runs before the variable part; each call deletes the
                    // temporary file it was given.
                    this.ControlRIM_Fix(mondecoup.OutputDir + "\\fix_rpa.tmp.txt", "rpa");
                    this.ControlRIM_Var(mondecoup.OutputDir + "\\var_rpa.tmp.txt", "rpa");
                }
                else
                {
                    throw new PIVOINEException("Contrôle des RPA : il n'y a aucun enregistrement exploitable");   
                }

            }
            catch (Exception e)
            {
                // Each wrapping level puts its step name on a line above the caught message, so a
                // failure in ControlRIM_Fix reaches the caller as three lines of text.
                throw new PIVOINEException("Contrôle des RPA" + Environment.NewLine + e.Message, e.InnerException);
            }
            finally
            {
                // Closes the log whether the run succeeded or threw.
                file.Close();
            }
        }

        /// <summary>
        /// Checks one split part against the fixed-part description. Rows that pass are loaded into
        /// RIM_FIX and errors into RIM_FIX_ERR. When no row passes, both tables are still created
        /// empty, RIM_FIX from the (empty) result file with the layout of the schema file.
        /// TypeRIM ("rpa" or "rps") picks the file names and the schema files in ReferenceDir.
        /// </summary>
        private void ControlRIM_Fix(string FicName, string TypeRIM)
        {
            try
            {
                var dbl = new QUATEVIA.API.PP.UTILS.BD.BDLib(this.ConnectionString);

				var oCtrlFmt=new CCtrlFmtFicSep(this.FileFormatDescriptionFix);
				oCtrlFmt.FileToProcess = FicName;
				oCtrlFmt.ErrorFile = this.OutputDir + "\\fix_" + TypeRIM + ".ctl.err.txt";
				oCtrlFmt.ReferenceDir = this.ReferenceDir;
				oCtrlFmt.ResultFile = this.OutputDir + "\\fix_" + TypeRIM + ".rtt.txt";
				// The code below reads NbOK and the length of ErrorFile, so ErrorFile must exist
				// after this call; FileInfo.Length throws FileNotFoundException when it does not.
				oCtrlFmt.ValidFic();
				
				if (oCtrlFmt.NbOK > 0)
				{
					if (!File.Exists(this.ReferenceDir + "\\fix_" + TypeRIM + ".sch"))
					{
						throw new FileNotFoundException();
					}

					// The schema file is copied into OutputDir, the folder holding ResultFile,
					// just before the import and removed right after it, so only one schema.ini is
					// ever in place.
					File.Delete(this.OutputDir + "\\schema.ini");
					// Importer le fichier des lignes correctes pour controle ultérieur
					File.Copy(this.ReferenceDir + "\\fix_" + TypeRIM + ".sch", this.OutputDir + "\\schema.ini", true);
					dbl.ImporterFichier(oCtrlFmt.ResultFile, "RIM_FIX", 1);
					File.Delete(this.OutputDir + "\\schema.ini");
	
					// S'il y a des erreurs dans cette phase, créer RIM_FIX_ERR avec le résultat, sinon, créer une RIM_FIX_ERR vide
					FileInfo fi = new FileInfo(oCtrlFmt.ErrorFile);
	
					// With a zero-length error file, RIM_FIX_ERR is created empty with the two
					// columns NOBS and ERRCOD, so the table exists for later steps either way.
					if (fi.Length > 0)
					{
						if (!File.Exists(this.ReferenceDir + "\\fix_" + TypeRIM + "_err.sch"))
						{
							throw new FileNotFoundException();
						}

						File.Delete(this.OutputDir + "\\schema.ini");
						File.Copy(this.ReferenceDir + "\\fix_" + TypeRIM + "_err.sch", this.OutputDir + "\\schema.ini", true);
						dbl.ImporterFichier(oCtrlFmt.ErrorFile, "RIM_FIX_ERR", 1);
						File.Delete(this.OutputDir + "\\schema.ini");
					}
					else
					{
						dbl.doREQ_ACT("CREATE TABLE RIM_FIX_ERR (NOBS INTEGER,ERRCOD INTEGER)");
					}
				}
				else
				{
					// In this branch the schema file is not checked first; if it is missing,
					// File.Copy throws FileNotFoundException, which the catch wraps.
					File.Copy(this.ReferenceDir + "\\fix_" + TypeRIM + ".sch", this.OutputDir + "\\schema.ini", true);
					dbl.ImporterFichier(oCtrlFmt.ResultFile, "RIM_FIX", 1);
					File.Delete(this.OutputDir + "\\schema.ini");
					dbl.doREQ_ACT("CREATE TABLE RIM_FIX_ERR (NOBS INTEGER,ERRCOD INTEGER)");
				}

				// Removes the result file, the error file and the part file that DecoupRIM
				// produced, after both imports are done.
				File.Delete(oCtrlFmt.ResultFile);
				File.Delete(oCtrlFmt.ErrorFile);
				File.Delete(FicName);
				
				oCtrlFmt.FreeRes();
            }
            catch (Exception e)
            {
                throw new PIVOINEException("ControlRIM_Fix" + Environment.NewLine + e.Message, e.InnerException);
            }
		}

        /// <summary>
        /// Follows the same steps as ControlRIM_Fix, using FileFormatDescriptionVar, the var_ file
        /// names and the RIM_VAR tables. When no row passes, RIM_VAR is created by a fixed CREATE
        /// TABLE instead of an import of the empty result file.
        /// </summary>
        private void ControlRIM_Var(string FicName, string TypeRIM)
        {
            try
            {
                var dbl = new QUATEVIA.API.PP.UTILS.BD.BDLib(this.ConnectionString);
				var oCtrlFmt=new CCtrlFmtFicSep(this.FileFormatDescriptionVar);

				oCtrlFmt.FileToProcess = FicName;
				oCtrlFmt.ErrorFile = this.OutputDir + "\\var_" + TypeRIM + ".ctl.err.txt";
				oCtrlFmt.ReferenceDir = this.ReferenceDir;
				oCtrlFmt.ResultFile = this.OutputDir + "\\var_" + TypeRIM + ".rtt.txt";
				oCtrlFmt.ValidFic();
				
				if (oCtrlFmt.NbOK > 0)
				{
					if (!File.Exists(this.ReferenceDir + "\\var_" + TypeRIM + ".sch"))
					{
						throw new FileNotFoundException();
					}

					File.Delete(this.OutputDir + "\\schema.ini");
					// Importer le fichier des lignes correctes pour controle ultérieur
					File.Copy(this.ReferenceDir + "\\var_" + TypeRIM + ".sch", this.OutputDir + "\\schema.ini", true);
					dbl.ImporterFichier(oCtrlFmt.ResultFile, "RIM_VAR", 1);
					File.Delete(this.OutputDir + "\\schema.ini");
	
					// S'il y a des erreurs dans cette phase, créer RIM_VAR_ERR avec le résultat, sinon, créer une RIM_VAR_ERR vide
					FileInfo fi = new FileInfo(oCtrlFmt.ErrorFile);
	
					if (fi.Length>0)
					{
						if (!File.Exists(this.ReferenceDir + "\\var_" + TypeRIM + "_err.sch"))
						{
							throw new FileNotFoundException();
						}

						File.Delete(this.OutputDir + "\\schema.ini");
						File.Copy(this.ReferenceDir + "\\var_" + TypeRIM + "_err.sch", this.OutputDir + "\\schema.ini", true);
						dbl.ImporterFichier(oCtrlFmt.ErrorFile, "RIM_VAR_ERR", 1);
						File.Delete(this.OutputDir + "\\schema.ini");
					}
					else
					{
						dbl.doREQ_ACT("CREATE TABLE RIM_VAR_ERR (NOBS INTEGER,ERRCOD INTEGER)");
					}
				}
				else
				{
					// The empty RIM_VAR gets three columns, NOBS, NOSEQ and an eight-character
					// DIAG.
					dbl.doREQ_ACT("CREATE TABLE RIM_VAR (NOBS INTEGER,NOSEQ INTEGER,DIAG TEXT(8))");
					dbl.doREQ_ACT("CREATE TABLE RIM_VAR_ERR (NOBS INTEGER,ERRCOD INTEGER)");
				}
				
				File.Delete(oCtrlFmt.ResultFile);
				File.Delete(oCtrlFmt.ErrorFile);
				File.Delete(FicName);
				
				oCtrlFmt.FreeRes();
            }
            catch (Exception e)
            {
                throw new PIVOINEException("ControlRIM_Var" + Environment.NewLine + e.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Same flow as ControlRPA, with DecoupRPS and rps file names, but only FileToProcess is
        /// checked up front and no phase title or blank line is written.
        /// </summary>
        public void ControlRPS()
        {
            if (!File.Exists(this.FileToProcess))
            {
                throw new FileNotFoundException();
            }

			File.Delete(this.LogFile);
			StreamWriter file = new StreamWriter(this.LogFile, false, System.Text.Encoding.Default);

            try
            {
                file.WriteLine("------------------------------------------------------------------------------");
                file.WriteLine("                      *** CONTROLE DE FORMAT DES RPS ***                      ");
                file.WriteLine("DATE DE TRAITEMENT : {0}", DateTime.Now);
                file.WriteLine("FICHIER CONTROLE   : {0}", this.FileToProcess);
                file.WriteLine("------------------------------------------------------------------------------");

                // Effectuer l'éclatement du fichier
                var mondecoup = new DecoupRIM();
                var dbl = new QUATEVIA.API.PP.UTILS.BD.BDLib(this.ConnectionString);
                dbl.doREQ_ACT("DROP TABLE RIM_FIX");
                dbl.doREQ_ACT("DROP TABLE RIM_FIX_ERR");
                dbl.doREQ_ACT("DROP TABLE RIM_VAR");
                dbl.doREQ_ACT("DROP TABLE RIM_VAR_ERR");
                mondecoup.FileToProcess = this.FileToProcess;
                mondecoup.OutputDir = this.OutputDir;
                mondecoup.LogFile = this.OutputDir + "\\decoup.rps.log.txt"; 

                mondecoup.DecoupRPS();

                file.WriteLine("NB RPS LUS                      : {0}", mondecoup.NbLu);
                file.WriteLine("NB RPS CORRECTS                 : {0}", mondecoup.NbOK);
                file.WriteLine("NB RPS ERRONES (ERREURS FORMAT) : {0}", mondecoup.NbKO);
                if (mondecoup.NbKO > 0)
                {
                    file.WriteLine("    => Veuillez consulter le rapport de traitement en utilisant " + Environment.NewLine +
                                   "       le menu {Rapport | Erreurs de format RPS}");
                }
                file.WriteLine("NB RPS IGNORES (LIGNES VIDES) : {0}", mondecoup.NbIgnore);

                if (mondecoup.NbOK > 0)
                {
                    // The part file names match the rps suffix that ControlRIM_Fix and
                    // ControlRIM_Var use to pick their schema files.
                    this.ControlRIM_Fix(mondecoup.OutputDir + "\\fix_rps.tmp.txt", "rps");
                    this.ControlRIM_Var(mondecoup.OutputDir + "\\var_rps.tmp.txt", "rps");
                }
                else
                {
                    throw new PIVOINEException("Contrôle des RPS : il n'y a aucun enregistrement exploitable");
                }

            }
            catch (Exception e)
            {
                throw new PIVOINEException("Contrôle des RPS" + Environment.NewLine + e.Message, e.InnerException);
            }
            finally
            {
                file.Close();
            }
        }
		


		#endregion

	}
}
