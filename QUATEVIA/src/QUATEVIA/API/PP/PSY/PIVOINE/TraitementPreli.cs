/*
 * Runs the preliminary checks on a file of RPS or RPA summaries, with one summary per line. A
 * caller sets the file paths, length bounds, FINESS, year, quarter and Statut through the
 * properties, then calls ControlePreliminaires_RPS or ControlePreliminaires_RPA. That method
 * converts the input to ANSI text in a temporary file and hands each line to the matching
 * ProcessControl method. ProcessControl invokes the check methods by name, in list order, and
 * stops at the first failure. Passing lines go to the result file. A failing check counts the line
 * and writes it, tagged, to the error file, and the counters feed the summary written to the log.
 */
using System;
using System.IO;
using System.CodeDom.Compiler;
using System.Reflection;
using QUATEVIA.API.PP.UTILS;
using System.Text.RegularExpressions;
using System.Text;

namespace QUATEVIA.API.PP.PSY.PIVOINE
{
    /// <summary>
    /// Classe de gestion des contrôles préliminaires
    /// </summary>
    public class TraitementPreli
    {
        /// <summary>
        /// Three characters starting at index 18 are compared against the format codes. For
        /// example, for an RPS, characters 18 to 20 must read P05 or PA5.
        /// </summary>
        private const int OFS_FORMAT = 18; // Offset du format dans les enregistrement RPS/RPA
        private const int LG_FORMAT = 3;

        private string ficatt; // Fichier des résumés à traiter
        private string ficout; // Fichier des résumés valides
        private string ficlog; // Etat de contrôle sur les résumés OK et KO
        private string errfile; // Fichier des résumés rejetés

        private string trimestre; // Trimestre
        private string annee; // Année
        private string finess; // N° FINESS de l'établissement

        /// <summary>
        /// Both bounds are inclusive, and the length check runs first, so lines shorter than lgmin
        /// never reach the fixed-offset checks.
        /// </summary>
        private int lgmin; // Longueur min d'un résumé
        private int lgmax; // Longueur max d'un résumé

        // Nb des erreurs prélim
        private int nbErrLg;
        /// <summary>
        /// Each counter is incremented only by the check that rejected the line. The counters are
        /// reset at the start of each run and summed into the log's error total.
        /// </summary>
        private int nbErrCarIll;
        private int nbErrFormatInconnu;
        private int nbErrFINESS;
        private int nbErrHP; // hors période

        /// <summary>
        /// Selects where verifFINESS reads the FINESS. The value "1" means the start of the line,
        /// and any other value, null included, means index 9.
        /// </summary>
        private string statut;

        // Liste des controles préliminaire
        private string[] PrelimFunctionRPS = { "verifLongeur", "verifCarUtil",
                                                 "verifFormatRPS",  "verifFINESS", "verifHorsPeriodeRPS"
                                             };
        /// <summary>
        /// Both lists give the check methods run on each line, in order. Each name must match a
        /// public method of this class that takes a string and a StreamWriter and returns bool. The
        /// methods are called through reflection, so a misspelled name only fails at run time,
        /// inside ProcessControl.
        /// </summary>
        private string[] PrelimFunctionRPA = { "verifLongeur", "verifCarUtil",
                                                 "verifFormatRPA",  "verifFINESS", "verifHorsPeriodeRPA"
                                             };

        public String ErrorFile
        {
            set { this.errfile = value; }
            get { return this.errfile; }
        }

        public String Statut
        {
            set { this.statut = value; }
            get { return this.statut; }
        }

        public int MaxLength
        {
            set { this.lgmax = value; }
            get { return this.lgmax; }
        }

        public int MinLength
        {
            set { this.lgmin = value; }
            get { return this.lgmin; }
        }

        public String FINESS
        {
            set { this.finess = value; }
            get { return this.finess; }
        }

        public String Trimestre
        {
            set { this.trimestre = value; }
            get { return this.trimestre; }
        }

        public String Annee
        {
            set { this.annee = value; }
            get { return this.annee; }
        }

        public String FileToProcess
        {
            set { this.ficatt = value; }
            get { return this.ficatt; }
        }

        public String ResultFile
        {
            set { this.ficout = value; }
            get { return this.ficout; }
        }

        public String LogFile
        {
            set { this.ficlog = value; }
            get { return this.ficlog; }
        }

        // Longueur valide
        public bool verifLongeur(string String2Control, StreamWriter swErrFile)
        {
            // Example: with MinLength 100 and MaxLength 200, a 99-character line fails and a
            // 200-character line passes.
            bool result = (String2Control.Length >= this.MinLength) &&
                          (String2Control.Length <= this.MaxLength);
            if (result == false)
            {
                this.nbErrLg++;
                swErrFile.WriteLine("[LONGUEUR INCORRECTE]:[{0}]", String2Control);
            }
            return result;
        }

        // Pas de caractere illicite
        // Caracteres autorises : alphanumérique et '+' '-' et espace
        public bool verifCarUtil(string String2Control, StreamWriter swErrFile)
        {
            // Matches any character other than a digit, an ASCII letter, plus, space or hyphen.
            // The hyphen is last in the class, so it is literal. An empty line contains no such
            // character and passes.
            Regex rgxCarUtil = new Regex(@"[^0-9a-zA-Z+ -]");
            bool result;
            result = !rgxCarUtil.IsMatch(String2Control);

            if (result == false)
            {
                this.nbErrCarIll++;
                swErrFile.WriteLine("[CARACTERE ILLICITE]:[{0}]", String2Control);
            }

            return result;
        }

        // RPS : Format en P05 ou PA5
        public bool verifFormatRPS(string String2Control, StreamWriter swErrFile)
        {
            // The comparison ignores case, so a line reading p05 at the format offset is accepted
            // too.
            bool result = ((String.Compare(String2Control, OFS_FORMAT, "P05", 0, LG_FORMAT, true) == 0) ||
                           (String.Compare(String2Control, OFS_FORMAT, "PA5", 0, LG_FORMAT, true) == 0));
            if (result == false)
            {
                this.nbErrFormatInconnu++;
                swErrFile.WriteLine("[N° FORMAT INCONNU]:[{0}]", String2Control);
            }
            return result;
        }

        // RPA : Format en P06 ou PA6
        public bool verifFormatRPA(string String2Control, StreamWriter swErrFile)
        {
            // Same check as verifFormatRPS, with the RPA codes P06 and PA6.
            bool result = ((String.Compare(String2Control, OFS_FORMAT, "P06", 0, LG_FORMAT, true) == 0) ||
                           (String.Compare(String2Control, OFS_FORMAT, "PA6", 0, LG_FORMAT, true) == 0));
            if (result == false)
            {
                this.nbErrFormatInconnu++;
                swErrFile.WriteLine("[N° FORMAT INCONNU]:[{0}]", String2Control);
            }
            return result;
        }

        // Vérifie la cohérence du FINESS pour les RPS/RPA
        public bool verifFINESS(string String2Control, StreamWriter swErrFile)
        {
            int StartIndexMod;

            // The FINESS is nine characters long. It is read at index 0 when Statut is "1" and at
            // index 9 otherwise, and this comparison is case-sensitive.
            if (this.Statut == "1")
                StartIndexMod = 0;
            else StartIndexMod = 9;
            bool result = (String.Compare(String2Control, StartIndexMod, this.FINESS, 0, 9) == 0);
            if (result == false)
            {
                this.nbErrFINESS++;
                swErrFile.WriteLine("[FINESS INCOHERENT]:[{0}]", String2Control);
            }
            return result;
        }

        // Vérifie les RPS hors période
        public bool verifHorsPeriodeRPS(string String2Control, StreamWriter swErrFile)
        {
            bool result = false;
            string[] DernierJrTrim = { "0331", "0630", "0930", "1231" }; // dernier jour de chaque trimestre
            string DebAnnee = "0101";
            long rpsDateExed;
            long dateDeb;
            long dateFin;
            int itrim;

            try
            {
                dateDeb = 0;
                dateFin = 0;
                // Quarter "0" is treated as the fourth, so the whole year is accepted. Any value
                // other than "0" to "4" makes the lookup below throw, and the catch then counts
                // the line as out of period.
                if (this.Trimestre == "0") itrim = 4;
                else itrim = Convert.ToInt32(this.Trimestre);

                // Période à vérifier : du début de l'année à la fin du trimestre
                dateDeb = Convert.ToInt64(this.Annee.ToString() + DebAnnee);
                // Both bounds are year-month-day numbers. For Trimestre "2" the index is 1, which
                // gives the bounds Annee+"0101" and Annee+"0630".
                dateFin = Convert.ToInt64(this.Annee.ToString() + DernierJrTrim[itrim - 1]);

                // Date du résumé
                rpsDateExed = Convert.ToInt64(String2Control.Substring(120, 4).Trim() +
                                              String2Control.Substring(118, 2).Trim() +
                                              String2Control.Substring(116, 2).Trim());
                // The line's date is rebuilt as year (characters 120-123), month (118-119) and day
                // (116-117). This puts it in the same year-month-day order as the bounds, so it
                // compares as a plain number, and both ends of the range are inclusive.
                result = ((rpsDateExed >= dateDeb) && (rpsDateExed <= dateFin));
            }
            catch
            {
                // This branch catches several failures: a line too short for the date fields,
                // non-numeric date text, and a bad Annee or Trimestre. Each counts the line once
                // as out of period and returns before the count below.
                this.nbErrHP++;
                swErrFile.WriteLine("[RPS HORS PERIODE]:[{0}]", String2Control);
                return false;
            }

            if (result == false)
            {
                this.nbErrHP++;
                swErrFile.WriteLine("[RPS HORS PERIODE]:[{0}]", String2Control);
            }

            return result;
        }

        // Vérifie les RPA hors période
        public bool verifHorsPeriodeRPA(string String2Control, StreamWriter swErrFile)
        {
            bool result = false;
            string[] DernierJrTrim = { "0331", "0630", "0930", "1231" }; // dernier jour de chaque trimestre
            string DebAnnee = "0101";
            long rpsDateExed;
            long dateDeb;
            long dateFin;
            int itrim;

            try
            {
                dateDeb = 0;
                dateFin = 0;
                if (this.Trimestre == "0") itrim = 4;
                else itrim = Convert.ToInt32(this.Trimestre);

                // Période à vérifier : du début de l'année à la fin du trimestre
                dateDeb =  Convert.ToInt64(this.Annee.ToString() + DebAnnee);
                dateFin = Convert.ToInt64(this.Annee.ToString() + DernierJrTrim[itrim - 1]);

                // Date du résumé
                rpsDateExed = Convert.ToInt64(String2Control.Substring(70, 4).Trim() +
                                              String2Control.Substring(68, 2).Trim() +
                                              String2Control.Substring(66, 2).Trim());
                // Same scheme as for RPS, but the date is read from characters 66 to 73: day at
                // 66, month at 68 and year at 70.
                result = ((rpsDateExed >= dateDeb) && (rpsDateExed <= dateFin));
            }
            catch
            {
                // Any parse or range failure counts the line as out of period, as for RPS.
                this.nbErrHP++;
                swErrFile.WriteLine("[RPA HORS PERIODE]:[{0}]", String2Control);
                return false;
            }

            if (result == false)
            {
                this.nbErrHP++;
                swErrFile.WriteLine("[RPA HORS PERIODE]:[{0}]", String2Control);
            }

            return result;
        }

        /// <summary>
        /// Interprête et traite les fonctions du tableau de fonction PrelimFunction
        /// </summary>
        private void ProcessControl_RPS(string String2Control, StreamWriter swOut, StreamWriter swLog, StreamWriter swErrFile)
        {
            try
            {
                // The loop stops at the first false, so a rejected line is counted under one error
                // only, and the log's total equals the number of rejected lines.
                Type myType = this.GetType();
                int index = 0;
                bool result = true;

                while((result) && (index < this.PrelimFunctionRPS.Length))
                {
                    // Each check receives the line and the error writer. Its returned object is
                    // converted to bool to drive the loop.
                    result =
                        Convert.ToBoolean
                        (myType.InvokeMember(this.PrelimFunctionRPS[index],
                                             BindingFlags.InvokeMethod,
                                             null,
                                             this,
                                             new object[] { String2Control, swErrFile }));
                    index++;
                }
                // Only a line that passed every check in the list reaches the result file.
                if (result)
                    swOut.WriteLine(String2Control);
            }
            catch (Exception e)
            {
                // Reflection errors, such as an unknown method name or a wrong signature, are
                // rewrapped here. A check that throws reaches here wrapped by InvokeMember, so the
                // message reported is that of its own exception.
                throw new PIVOINEException("ProcessControl" + Environment.NewLine +
                                (e.InnerException ?? e).Message, e);
            }
        }

        /// <summary>
        /// Interprête et traite les fonctions du tableau de fonction PrelimFunction
        /// </summary>
        private void ProcessControl_RPA(string String2Control, StreamWriter swOut, StreamWriter swLog, StreamWriter swErrFile)
        {
            try
            {
                Type myType = this.GetType();
                int index = 0;
                bool result = true;

                // Same loop as ProcessControl_RPS, run over the RPA list.
                while((result) && (index < this.PrelimFunctionRPA.Length))
                {
                    result =
                        Convert.ToBoolean
                        (myType.InvokeMember(this.PrelimFunctionRPA[index],
                                             BindingFlags.InvokeMethod,
                                             null,
                                             this,
                                             new object[] { String2Control, swErrFile }));
                    index++;
                }
                // A line that failed an RPA check is left out of the result file, since that check
                // has already written it to the error file.
                if (result)
                    swOut.WriteLine(String2Control);
            }
            catch (Exception e)
            {
                throw new PIVOINEException("ProcessControl" + Environment.NewLine +
                                (e.InnerException ?? e).Message, e);
            }
        }

        /// <summary>
        /// Traitement sequentiel du fichier des RPS :
        ///      encodage en texte ANSI dans un fichier temporaire,
        ///      contrôles préliminaires de chaque ligne,
        ///      édition du rapport des contrôles
        /// </summary>
        public void ControlePreliminaires_RPS()
        {
            // The counters are reset so that an instance used for several runs reports only the
            // current one.
            this.nbErrLg = this.nbErrCarIll = this.nbErrFormatInconnu = this.nbErrFINESS = this.nbErrHP = 0;

            TempFileCollection tfc = new TempFileCollection();
            // The file is registered with keepFile set to false, so tfc.Delete in the finally
            // block removes the converted copy.
            tfc.AddFile(tfc.BasePath + "~rim.asc.tmp", false);
            // File.Delete does nothing when the file is absent. The writers below then create
            // fresh files, and the error file is overwritten because append is false.
            File.Delete(this.ResultFile); // on supprime le résultat s'il existe
            File.Delete(this.LogFile); // on supprime le rapport s'il existe
            // The writers are opened before the conversion, so even a run that fails early leaves
            // the three output files truncated.
            StreamWriter swOut = new StreamWriter(this.ResultFile, false, Encoding.Default);
            StreamWriter swLog = new StreamWriter(this.LogFile, false, Encoding.Default);
            StreamWriter swErrFile = new StreamWriter(this.ErrorFile, false, Encoding.Default);

            try
            {
                Any2ansi ltr = new Any2ansi();
                // A nonzero return from the conversion is treated as a failure and stops the run
                // before any line is checked.
                if (ltr.any2ansi(this.FileToProcess, tfc.BasePath + "~rim.asc.tmp", true) != 0)
                {
                    throw new PIVOINEException("Erreur lors de l'encodage en texte ANSI");
                }

                StreamReader file = new StreamReader(tfc.BasePath + "~rim.asc.tmp", Encoding.Default);
                string String2Control = string.Empty;
                int nblu = 0;
                while ((String2Control = file.ReadLine()) != null)
                {
                    // Every line read is counted, whether or not it is accepted.
                    nblu++;
                    // Any exception from a check propagates out of the loop and ends the whole
                    // run.
                    this.ProcessControl_RPS(String2Control, swOut, swLog, swErrFile);
                }
                file.Close();

                // Edition du rapport des contrôles préliminaires
                swLog.WriteLine("------------------------------------------------------------");
                swLog.WriteLine("              CONTROLES PRELIMINAIRES DES RPS               ");
                swLog.WriteLine();
                swLog.WriteLine("DATE DE TRAITEMENT : {0}", DateTime.Now.ToString());
                swLog.WriteLine("------------------------------------------------------------");

                // Each rejected line increments exactly one counter, so this sum is the number of
                // rejected lines. nblu minus this sum is the number of lines written to the result
                // file.
                int nberr = this.nbErrLg + this.nbErrCarIll + this.nbErrFormatInconnu +
                            this.nbErrFINESS + this.nbErrHP;
                swLog.WriteLine("NB LIGNES LUES     : {0}", nblu);
                swLog.WriteLine("NB LIGNES ERRONEES : {0}", nberr);
                swLog.WriteLine("  REPARTITION DES ERREURS");
                swLog.WriteLine();
                swLog.WriteLine("   - [LONGUEUR INCORRECTE] : {0}", this.nbErrLg);
                swLog.WriteLine("   - [CARACTERE ILLICITE]  : {0}", this.nbErrCarIll);
                swLog.WriteLine("   - [N° FORMAT INCONNU]   : {0}", this.nbErrFormatInconnu);
                swLog.WriteLine("   - [FINESS INCOHERENT]   : {0}", this.nbErrFINESS);
                swLog.WriteLine("   - [RPS HORS PERIODE]    : {0}", this.nbErrHP);
                // The pointer to the detailed report is added only when at least one line was
                // rejected.
                if (nberr > 0)
                {
                    swLog.WriteLine();
                    swLog.WriteLine("   => Veuillez consulter le rapport de traitement en utilisant " + Environment.NewLine +
                                                      "      le menu {Visualiser | Contrôles préliminaires RPS}");
                }
                // Fin edition du rapport des contrôles préliminaires
            }
            catch (Exception e)
            {
                // Any failure, including a wrapped check error, is rethrown with the step name and
                // the message text only.
                throw new PIVOINEException("Contrôles préliminaires RPS" + Environment.NewLine +
                                 e.Message);
            }
            finally
            {
                // Runs on both success and failure. It removes the temporary copy and closes the
                // three writers, which flushes what they hold.
                tfc.Delete();
                swLog.Close();
                swOut.Close();
                swErrFile.Close();
            }
        }

        /// <summary>
        /// Traitement sequentiel du fichier des RPA :
        ///      encodage en texte ANSI dans un fichier temporaire,
        ///      contrôles préliminaires de chaque ligne,
        ///      édition du rapport des contrôles
        /// </summary>
        public void ControlePreliminaires_RPA()
        {
            // Same flow as ControlePreliminaires_RPS, with the RPA checks and RPA titles in the
            // log. The counters are reset first here as well.
            this.nbErrLg = this.nbErrCarIll = this.nbErrFormatInconnu = this.nbErrFINESS = this.nbErrHP = 0;

            TempFileCollection tfc = new TempFileCollection();
            tfc.AddFile(tfc.BasePath + "~rim.asc.tmp", false);
            File.Delete(this.ResultFile); // on supprime le résultat s'il existe
            File.Delete(this.LogFile); // on supprime le rapport s'il existe
            StreamWriter swOut = new StreamWriter(this.ResultFile, false, Encoding.Default);
            StreamWriter swLog = new StreamWriter(this.LogFile, false, Encoding.Default);
            StreamWriter swErrFile = new StreamWriter(this.ErrorFile, false, Encoding.Default);

            try
            {
                Any2ansi ltr = new Any2ansi();
                // As for RPS, a nonzero return from the conversion aborts the run before any line
                // is read.
                if (ltr.any2ansi(this.FileToProcess, tfc.BasePath + "~rim.asc.tmp", true) != 0)
                {
                    throw new PIVOINEException("Erreur lors de l'encodage en texte ANSI");
                }

                StreamReader file = new StreamReader(tfc.BasePath + "~rim.asc.tmp", Encoding.Default);
                string String2Control = string.Empty;
                int nblu = 0;
                while ((String2Control = file.ReadLine()) != null)
                {
                    nblu++;
                    // Each line goes through the RPA list of checks, which stops at the first
                    // failure.
                    this.ProcessControl_RPA(String2Control, swOut, swLog, swErrFile);
                }
                file.Close();

                // Edition du rapport des contrôles préliminaires
                swLog.WriteLine("------------------------------------------------------------");
                swLog.WriteLine("              CONTROLES PRELIMINAIRES DES RPA               ");
                swLog.WriteLine();
                swLog.WriteLine("DATE DE TRAITEMENT : {0}", DateTime.Now.ToString());
                swLog.WriteLine("------------------------------------------------------------");

                // As for RPS, this sum equals the number of rejected lines.
                int nberr = this.nbErrLg + this.nbErrCarIll + this.nbErrFormatInconnu +
                            this.nbErrFINESS + this.nbErrHP;
                swLog.WriteLine("NB LIGNES LUES     : {0}", nblu);
                swLog.WriteLine("NB LIGNES ERRONEES : {0}", nberr);
                swLog.WriteLine("  REPARTITION DES ERREURS");
                swLog.WriteLine();
                swLog.WriteLine("   - [LONGUEUR INCORRECTE] : {0}", this.nbErrLg);
                swLog.WriteLine("   - [CARACTERE ILLICITE]  : {0}", this.nbErrCarIll);
                swLog.WriteLine("   - [N° FORMAT INCONNU]   : {0}", this.nbErrFormatInconnu);
                swLog.WriteLine("   - [FINESS INCOHERENT]   : {0}", this.nbErrFINESS);
                swLog.WriteLine("   - [RPA HORS PERIODE]    : {0}", this.nbErrHP);
                if (nberr > 0)
                {
                    swLog.WriteLine();
                    swLog.WriteLine("   => Veuillez consulter le rapport de traitement en utilisant " + Environment.NewLine +
                                                       "       le menu {Visualiser | Contrôles préliminaires RPA}");
                }
                // Fin edition du rapport des contrôles préliminaires
            }
            catch (Exception e)
            {
                // Rethrown with the RPA step name and the message text only.
                throw new PIVOINEException("Contrôles préliminaires RPA" + Environment.NewLine +
                                 e.Message);
            }
            finally
            {
                // Same cleanup as for RPS: the temporary copy is deleted and the writers are
                // closed.
                tfc.Delete();
                swLog.Close();
                swOut.Close();
                swErrFile.Close();
            }
        }
    }
}
