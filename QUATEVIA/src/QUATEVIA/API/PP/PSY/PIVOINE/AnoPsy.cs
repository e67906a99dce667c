/*
 * Turns the rows of a controlled RPS or RPA working database into anonymised fixed-width files,
 * plus error-control files and logs. AnonymiserRPS or AnonymiserRPA first runs ControlRIM on
 * FileToProcess, then calls the Generer_ steps in a fixed order: the data file first, then the
 * control file, then the control log. Each data line is built by invoking, through reflection and
 * in array order, the public Rec_ methods named in RPSA_AnonymiserFunction or
 * R3A_AnonymiserFunction, each turning the current OleDbDataReader row into one fixed-width field.
 * For RPS, the stay and sequence numbers written into each line are kept in static counters and
 * recorded per NOBS in the TABCOR table, which the later control steps join on. Failures are
 * rethrown as PIVOINEException with the step name prefixed to the message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.IO;

namespace QUATEVIA.API.PP.PSY.PIVOINE
{
    /// <summary>
    /// Contient le code du programme d'anonymisation pour les RPSA et les R3A
    /// </summary>
    public class AnoPsy
    {
        #region CONSTRUCTION
        /// <summary>
        /// Connection opened by Generer_RPSA and Generer_R3A before their per-row loop and used by
        /// Rec_RIM_LstDiag to read the RIM_VAR rows of the current record, so that method can only
        /// run while this connection is open.
        /// </summary>
        private OleDbConnection _maConnexion = null;
        /// <summary>
        /// Contient la liste des fonctions utilisées pour anonymiser le RPSA
        /// </summary>
        private string[] RPSA_AnonymiserFunction = new string[] { 
						"Rec_RPSA_entete_RPSA",
						"Rec_RIM_IPP_Crypto",
						"Rec_RPSA_IDSejour",
						"Rec_RPSA_Ages",
						"Rec_RIM_Sexe",
						"Rec_RIM_CodeGeo",
						"Rec_RIM_NaturePEC",
						"Rec_RPSA_NoSejour",
						"Rec_RPSA_InfoMvt",
						"Rec_RPSA_NoSequence",
						"Rec_RPSA_DelaiDebSeqDatEnt",
						"Rec_RPSA_IndPremSeq",
						"Rec_RPSA_IndDerSeq",
						"Rec_RPSA_MoisAnFinSeq",
						"Rec_RPSA_NbjSeq",
						"Rec_RPSA_NbjPres",
						"Rec_RPSA_DemJPres",
						"Rec_RPSA_NbJIsoTher",
						"Rec_RPSA_AVQ",
						"Rec_RPSA_IndAccThera",
						"Rec_RIM_DP",
						"Rec_RPSA_NbDiag",
						"Rec_RIM_LstDiag"};
        /// <summary>
        /// Stay and sequence-within-stay counters, static and therefore shared by every AnoPsy
        /// instance in the process. Generer_RPSA resets them and updates them for each row before
        /// the field methods run, so Rec_RPSA_NoSejour and Rec_RPSA_NoSequence read the values of
        /// the current row.
        /// </summary>
        private static int noSejour = 0;
        private static int noSequence = 0;

        /// <summary>
        /// Contient la liste des fonctions utilisées pour anonymiser le R3A
        /// </summary>
        private string[] R3A_AnonymiserFunction = new string[] { 
						"Rec_R3A_entete_R3A",
						"Rec_RIM_IPP_Crypto",
						"Rec_R3A_IDSejour",
						"Rec_R3A_Ages",
						"Rec_RIM_Sexe",
						"Rec_RIM_CodeGeo",
						"Rec_RIM_NaturePEC",
						"Rec_R3A_NoSect",
						"Rec_R3A_NoOrdre",
						"Rec_R3A_MoisAnDatAct",
						"Rec_R3A_AutInfo",
						"Rec_RIM_DP",
						"Rec_R3A_NbDiag",
						"Rec_RIM_LstDiag"};

        /// <summary>
        /// Constructeur de la classe d'anonymisation AnoPsy
        /// </summary>
        public AnoPsy()
        {
            // Only these two get a non-null start value; OutputDir, ReferenceDir, the log paths
            // and the four header values stay null until the caller sets them.
            FileToProcess = string.Empty;
            ConnectionString = string.Empty;
            
        }
        #endregion

        #region ACCESSEURS

        /// <summary>
        /// Trimestre and Annee are copied as-is into every rps.ctls and rpa.ctla line; nothing in
        /// this class checks or pads them, and a null value is written as an empty field.
        /// </summary>
        private string trimestre;
        /// <summary>
        /// Contient le trimestre du fichier RPS ou RPA
        /// </summary>
        public string Trimestre
        {
            get { return trimestre; }
            set { trimestre = value; }
        }

        private string annee;
        /// <summary>
        /// Contient l'année du fichier RPS ou RPA
        /// </summary>
        public string Annee
        {
            get { return annee; }
            set { annee = value; }
        }

        /// <summary>
        /// FINESS_EJ and FINESS_GEO are used only in the control-file lines; the data files take
        /// their FINESS values from the FINESSJUR and FINESSGEO columns of each row instead.
        /// </summary>
        private string finessej;
        /// <summary>
        /// Contient le FINESS_EJ du RPS ou RPA
        /// </summary>
        public string FINESS_EJ
        {
            get { return finessej; }
            set { finessej = value; }
        }

        private string finessgeo;
        /// <summary>
        /// Contient le FINESS_GEO du RPS ou RPA
        /// </summary>
        public string FINESS_GEO
        {
            get { return finessgeo; }
            set { finessgeo = value; }
        }

        /// <summary>
        /// Backing fields for the path and connection properties below; the two control log paths
        /// are opened for overwrite by Generer_CTLS_Log and Generer_CTLA_Log, while LogFile is only
        /// handed on to ControlRIM.
        /// </summary>
        private string ficrim;
        private string cnxstr;
        private string refdir;
        private string outputdir;
        private string logfile;
        private string logfilectl;
        private string logfilectla;

        /// <summary>
        /// Contient le chemin d'accès du fichier journal
        /// </summary>
        public string LogFile
        {
            get { return logfile; }
            set { logfile = value; }
        }

        /// <summary>
        /// Contient le chemin du fichier journal du contrôle des RPS
        /// </summary>
        public string LogFileCTL
        {
            get { return logfilectl; }
            set { logfilectl = value; }
        }

        /// <summary>
        /// Contient le chemin du fichier journal du contrôle des R3A
        /// </summary>
        public string LogFileCTLA
        {
            get { return logfilectla; }
            set { logfilectla = value; }
        }

        /// <summary>
        /// Contient le répertoire de sortie
        /// </summary>
        public string OutputDir
        {
            get { return outputdir; }
            set { outputdir = value; }
        }

        /// <summary>
        /// Contient le répertoire des fichiers de référence
        /// </summary>
        public string ReferenceDir
        {
            get { return refdir; }
            set { refdir = value; }
        }

        /// <summary>
        /// Contient le chemin du fichier .rpsa ou .r3a à traiter
        /// </summary>
        public string FileToProcess
        {
            get { return ficrim; }
            set { ficrim = value; }
        }

        /// <summary>
        /// Contient la chaine de connexion à la base de travail
        /// </summary>
        public string ConnectionString 
        { 
            get { return cnxstr; }
            set { cnxstr = value; }
        }
        #endregion

        #region METHODES GENERALES
        /// <summary>
        /// Effectue une réduction de la taille physique d'une base de données Access
        /// </summary>
        /// <param name="CnxStr">Chaine de connexion à la base de données</param>
        private void CompactAccessDB(string CnxStr)
        {
            // Compacts through the JRO.JetEngine COM object, created from its ProgID and called by
            // late binding, so that component must be registered on the machine.
            try
            {
                OleDbConnection dbcnx = new OleDbConnection(CnxStr);
                // Only the DataSource path is taken from the connection string; this connection
                // itself is never opened.
                string fic = dbcnx.DataSource;
                object jeObj;
                jeObj = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));
                System.CodeDom.Compiler.TempFileCollection col = new System.CodeDom.Compiler.TempFileCollection();
                // The compacted copy is written to ~tt.mdb under the temporary-file base path;
                // registering it with keepFile false lets col.Delete clean it up.
                col.AddFile(col.BasePath + "~tt.mdb", false);
                object[] oParam = { "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fic + ";Jet OLEDB:Engine Type=5", "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + col.BasePath + "~tt.mdb;Jet OLEDB:Engine Type=5" };
                jeObj.GetType().InvokeMember("CompactDatabase", System.Reflection.BindingFlags.InvokeMethod, null, jeObj, oParam);
                // The original file is deleted and the compacted copy moved into its place, so the
                // database keeps its path and connection strings pointing at it still work.
                File.Delete(fic);
                File.Move(col.BasePath + "~tt.mdb", fic);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(jeObj);
                jeObj = null;
                col.Delete();
                dbcnx.Close();
                dbcnx.Dispose();
            }
            catch(Exception ee)
            {
                throw new PIVOINEException("CompactAccessDB" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        private string calcidsej(string IPP, string DateRef)
        {
            string sr;
            DateTime dt;
            int ii, jj, tt, ff, aa;
            DateTime dt3;
            TimeSpan ws;
            string i;

            try
            {
                // DateRef is expected as ddmmyyyy and is rewritten as dd/mm/yyyy for
                // DateTime.Parse; a blank or malformed date throws and ends in the catch.
                sr = DateRef.Substring(0, 2) + "/" + DateRef.Substring(2, 2) + "/" + DateRef.Substring(4, 4);
                dt = DateTime.Parse(sr);
                // Dates before 1990 get the XXXX2 marker instead of a day count.
                if (dt.Year < 1990)
                {
                    i = "XXXX2";
                }
                else
                {
                    // Sums the character codes of the first 17 characters of IPP, which throws
                    // when IPP is shorter; both IDSejour callers pass exactly 17 characters (16
                    // encrypted ones plus C).
                    tt = 0;
                    for (ii = 0; ii < 17; ii++)
                    {
                        tt += (int)IPP[ii];
                    }
                    // The sum picks a reference date: day 1 to 27, month 1 to 11, year 1990 to
                    // 2000, always a valid calendar date since no day exceeds 27. For a sum of
                    // 1000, 1000 % 27 = 1 gives day 2 and 1000 % 11 = 10 gives month 11 and year
                    // 2000, so 02/11/2000. Month and year come from the same remainder, so month 1
                    // always pairs with 1990 and month 11 with 2000.
                    jj = tt % 27 + 1;
                    ff = tt % 11 + 1;
                    aa = 1990 + (tt % 11);
                    dt3 = DateTime.Parse(jj.ToString().PadLeft(2, '0') + "/" + ff.ToString().PadLeft(2, '0') + "/" + aa.ToString().PadLeft(4, '0'));
                    ws = dt.Subtract(dt3);
                    // Absolute number of days between the date and that reference, padded to at
                    // least four digits, followed by a 0. Continuing the example, an entry on
                    // 15/11/2000 is 13 days away and gives 00130; a count above 9999 yields five
                    // or more digits before the 0.
                    i = ws.Duration().TotalDays.ToString().PadLeft(4, '0') + "0";
                }
            }
            catch
            {
                // Any failure, such as a blank date or a too-short IPP, yields the XXXX1 marker.
                i = "XXXX1"; ;
            }
            return i;
        }

        /// <summary>
        /// Calcule l'ID Séjour d'un bénéficiaire en fonction de son IPP et une date de référence (date d'entrée du séjour)
        /// </summary>
        /// <param name="IPP">Variable contenant l'IPP du bénéficiaire</param>
        /// <param name="DateRef">Variable contenant la date d'entrée du séjour</param>
        /// <returns>L'ID Séjour</returns>
        private string CalcIDSej(string IPP, string DateRef)
        {
            try
            {
                // Keeps the first four characters: the day count for valid dates (00130 becomes
                // 0013, 123450 becomes 1234) and XXXX for both markers, so callers cannot tell the
                // two marker cases apart.
                return calcidsej(IPP, DateRef).Substring(0, 4);

            }
            catch (Exception ee)
            {
                throw new PIVOINEException("CalcIDSej" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        private string Transcod_CP(string FicRefCodeGeo, string CodePostal)
        {
            try
            {
                // A new CodeGeo is built for every call, that is once per output line; the postal
                // code arrives already left-padded to five characters by Rec_RIM_CodeGeo.
                CodeGeo cg = new CodeGeo();
                return cg.CodePost2CodeGeo(CodePostal, FicRefCodeGeo);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Transcod_CP" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }
        #endregion    

        #region RPS
        #region RPSA
        private void Init_DB_RPSA()
        {
            try
            {
                QUATEVIA.API.PP.UTILS.BD.BDLib db = new QUATEVIA.API.PP.UTILS.BD.BDLib(ConnectionString);
                
                // Removes diagnosis rows whose NOBS has no matching record in RIM_FIX.
                db.doREQ_ACT("DELETE FROM RIM_VAR WHERE NOBS IN (SELECT RIM_VAR.NOBS FROM RIM_VAR LEFT JOIN RIM_FIX ON RIM_VAR.NOBS = RIM_FIX.NOBS WHERE (RIM_FIX.NOBS IS NULL))");
                // TABCOR is dropped and recreated on each run so that it holds only the
                // correspondence rows inserted by the current Generer_RPSA pass.
                db.doREQ_ACT("DROP TABLE TABCOR");
                db.doREQ_ACT("CREATE TABLE TABCOR (NOBS INTEGER,NOSEJ TEXT(20),NOSEQSEJ INTEGER,NOSEQ INTEGER,DATENTSEJ TEXT(8))");
                // NULL columns are filled with spaces of their field width, so the Rec_ methods
                // and the date checks in Generer_CTLS see fixed-length blank strings rather than
                // NULL; a blank date is exactly eight spaces, the value those checks test for.
                db.doREQ_ACT("UPDATE RIM_FIX SET FINESSJUR=STRING$(9,' ') WHERE FINESSJUR IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET FINESSGEO=STRING$(9,' ') WHERE FINESSGEO IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NOFORMAT=STRING$(3,' ') WHERE NOFORMAT IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET IPP=STRING$(20,' ') WHERE IPP IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET DATNAISS=STRING$(8,' ') WHERE DATNAISS IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET SEXE=STRING$(1,' ') WHERE SEXE IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET CODPOST=STRING$(5,' ') WHERE CODPOST IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NATPEC=STRING$(2,' ') WHERE NATPEC IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NOSEJ=STRING$(20,' ') WHERE NOSEJ IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET DATENTSEJ=STRING$(8,' ') WHERE DATENTSEJ IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET MODENT=STRING$(1,' ') WHERE MODENT IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET PROV=STRING$(1,' ') WHERE PROV IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET DATSOR=STRING$(8,' ') WHERE DATSOR IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET MODSOR=STRING$(1,' ') WHERE MODSOR IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET DEST=STRING$(1,' ') WHERE DEST IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NOUM=STRING$(4,' ') WHERE NOUM IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NOSECTEUR=STRING$(5,' ') WHERE NOSECTEUR IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET MODLEGSEJ=STRING$(1,' ') WHERE MODLEGSEJ IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET INDSORESSAI=STRING$(1,' ') WHERE INDSORESSAI IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET DATDEBSEQ=STRING$(8,' ') WHERE DATDEBSEQ IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET DATFINSEQ=STRING$(8,' ') WHERE DATFINSEQ IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NBJPRES=STRING$(3,' ') WHERE NBJPRES IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NBDEMJPRES=STRING$(3,' ') WHERE NBDEMJPRES IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NBJISOTHERA=STRING$(3,' ') WHERE NBJISOTHERA IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET AVQHAB=STRING$(1,' ') WHERE AVQHAB IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET AVQLOCO=STRING$(1,' ') WHERE AVQLOCO IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET AVQALIM=STRING$(1,' ') WHERE AVQALIM IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET AVQCONTI=STRING$(1,' ') WHERE AVQCONTI IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET AVQCOMPORT=STRING$(1,' ') WHERE AVQCOMPORT IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET AVQRELA=STRING$(1,' ') WHERE AVQRELA IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET INDACOMPTHERA=STRING$(1,' ') WHERE INDACOMPTHERA IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET DP=STRING$(8,' ') WHERE DP IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NBDIAG=STRING$(2,' ') WHERE NBDIAG IS NULL");
                db.doREQ_ACT("UPDATE RIM_VAR SET DIAG=STRING$(6,' ') WHERE DIAG IS NULL");
                // Left-pads every date to eight characters with spaces, e.g. 1032021 becomes a
                // space followed by 1032021, so the RIGHT$ and MID$ slices used for sorting and
                // comparing read day, month and year from fixed positions.
                db.doREQ_ACT("UPDATE RIM_FIX SET DATNAISS=RIGHT('        '+DATNAISS,8)");
                db.doREQ_ACT("UPDATE RIM_FIX SET DATENTSEJ=RIGHT('        '+DATENTSEJ,8)");
                db.doREQ_ACT("UPDATE RIM_FIX SET DATSOR=RIGHT('        '+DATSOR,8)");
                db.doREQ_ACT("UPDATE RIM_FIX SET DATDEBSEQ=RIGHT('        '+DATDEBSEQ,8)");
                db.doREQ_ACT("UPDATE RIM_FIX SET DATFINSEQ=RIGHT('        '+DATFINSEQ,8)");
                // Indexes for the later lookups: RIM_FIX by NOSEJ and NOBS, RIM_VAR by NOBS and
                // NOSEQ for the per-record diagnosis query, and TABCOR on each column used by the
                // control-file joins and ordering.
                db.doREQ_ACT("CREATE INDEX idx1 ON RIM_FIX(NOSEJ)");
                db.doREQ_ACT("CREATE INDEX idx1a ON RIM_FIX(NOBS ASC)");
                db.doREQ_ACT("CREATE INDEX idx2 ON RIM_VAR(NOBS ASC)");
                db.doREQ_ACT("CREATE INDEX idx3 ON RIM_VAR(NOSEQ)");
                db.doREQ_ACT("CREATE INDEX idx4 ON TABCOR(NOBS ASC)");
                db.doREQ_ACT("CREATE INDEX idx5 ON TABCOR(NOSEJ)");
                db.doREQ_ACT("CREATE INDEX idx6 ON TABCOR(NOSEQSEJ)");
                db.doREQ_ACT("CREATE INDEX idx7 ON TABCOR(NOSEQ)");
                
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Init_DB_RPSA" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }


        private void Generer_RPSA()
        {
            // The output always goes to rps.rpsa in OutputDir, replacing any earlier file, written
            // with Encoding.Default.
            File.Delete(OutputDir + "\\rps.rpsa");
            StreamWriter sw = new StreamWriter(OutputDir + "\\rps.rpsa", false, Encoding.Default);
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(1024);
            try
            {
                //Connexion à la base de données
                _maConnexion = new OleDbConnection(ConnectionString);
                // This connection stays open for the whole loop because Rec_RIM_LstDiag runs its
                // diagnosis query on it; Init_DB_RPSA must then run before the sorted read, since
                // it fills NULLs, pads dates and recreates the TABCOR table the loop inserts into.
                _maConnexion.Open();
                
                // Préparation de la DB
                Init_DB_RPSA();

                //Connexion à la base clone pour la lecture
                QUATEVIA.API.PP.UTILS.BD.BDLib dbclo = new QUATEVIA.API.PP.UTILS.BD.BDLib(ConnectionString);
                // Three connections are in use at once: _maConnexion for diagnosis lookups, macnx
                // for the main reader, and the dbclo BDLib for the TABCOR inserts made while that
                // reader is open.
                OleDbConnection macnx = new OleDbConnection(ConnectionString);
                macnx.Open();

                #region Tri des données
                // Rows are sorted by stay number, then by entry, exit, sequence start and sequence
                // end dates, each rebuilt from ddmmyyyy into year, month, day order so text
                // sorting is chronological, and finally by NOBS. The numbering below relies on
                // rows of one stay being adjacent and in date order.
                OleDbCommand sql = new OleDbCommand("SELECT * FROM RIM_FIX ORDER BY NOSEJ,RIGHT$(DATENTSEJ,4),MID$(DATENTSEJ,3,2),MID$(DATENTSEJ,1,2),RIGHT$(DATSOR,4),MID$(DATSOR,3,2),MID$(DATSOR,1,2),RIGHT$(DATDEBSEQ,4),MID$(DATDEBSEQ,3,2),MID$(DATDEBSEQ,1,2),RIGHT$(DATFINSEQ,4),MID$(DATFINSEQ,3,2),MID$(DATFINSEQ,1,2),NOBS", macnx);
                OleDbDataReader rd = sql.ExecuteReader();
                #endregion

                // Counters restart at zero for each run; tmpNoSejour starts empty, so a first row
                // whose NOSEJ differs from the empty string opens stay 1.
                noSejour = noSequence = 0;
                string tmpNoSejour = string.Empty;
                Type myType = this.GetType();
                while (rd.Read())
                {
                    #region Gestion des N° de séjour et N° de séquence
                    // A new NOSEJ value starts a new stay: the stay counter goes up and the
                    // sequence counter restarts. For NOSEJ values A, A, B the rows get
                    // stay/sequence 1/1, 1/2 and 2/1. A stay number above 999999 stops the run, as
                    // the field holds six digits.
                    if (string.Compare(rd["NOSEJ"].ToString(), tmpNoSejour) != 0)
                    {
                        noSejour++;
                        if (noSejour > 999999)
                        {
                            throw new PIVOINEException("Nombre de séjours trop élevé : " + noSejour.ToString());
                        }
                        noSequence = 0;
                        tmpNoSejour = rd["NOSEJ"].ToString();
                    }
                    noSequence++;
                    // Sequence numbers are written on three digits, so a 1000th row for one stay
                    // stops the run.
                    if (noSequence > 999)
                    {
                        throw new PIVOINEException("Nombre de séquences trop élevé pour un même séjour (plus de 999) : N° de séjour = " + tmpNoSejour + "");
                    }
                    // Records, for this NOBS, the original NOSEJ with the assigned stay and
                    // sequence numbers; Generer_CTLS joins on this table to label errors with
                    // those numbers, and Generer_CTLS_Log to report the original NOSEJ. Quotes in
                    // text values are doubled for the SQL literal.
                    dbclo.doREQ_ACT("INSERT INTO TABCOR (NOBS,NOSEJ,NOSEQSEJ,NOSEQ,DATENTSEJ) VALUES(" + rd["NOBS"].ToString() + ",'" + rd["NOSEJ"].ToString().Replace("'", "''") + "'," + noSejour.ToString() + "," + noSequence + ",'" + rd["DATENTSEJ"].ToString().Replace("'", "''") + "')");
                    #endregion
                    // Each name is invoked by reflection on this instance with the current row,
                    // and the results are concatenated in array order into one line.
                    foreach (string f in RPSA_AnonymiserFunction)
                    {
                        sb.Append(Convert.ToString(myType.InvokeMember(f, System.Reflection.BindingFlags.InvokeMethod, null, this, new object[] { rd })));
                    }
                    // The line is written and the builder emptied so the next row starts from
                    // nothing.
                    sw.WriteLine(sb.ToString());
                    sb.Remove(0, sb.Length);
                }
                // The reader and connections are closed at the end of the try block, while the
                // StreamWriter is closed in finally.
                rd.Close();
                sql.Dispose();
                macnx.Close();
                macnx.Dispose();
                _maConnexion.Close();
                _maConnexion.Dispose();
            }
            catch (Exception ee)
            {
                // The new exception carries the step name and the caught message, with the caught
                // exception's own inner exception passed on.
                throw new PIVOINEException("Création du fichier RPSA" + Environment.NewLine + ee.Message, ee.InnerException);
            }
            finally
            {
                sw.Close();
                sb = null;
            }
        }
        #endregion

        #region CTLS
        private void Generer_CTLS()
        {
            // The connection object is created first but opened only after the error tables are
            // rebuilt, to read the grouped errors.
            OleDbConnection macnx = new OleDbConnection(ConnectionString);
            File.Delete(OutputDir + "\\rps.ctls");
            StreamWriter sw = new StreamWriter(OutputDir + "\\rps.ctls", false, Encoding.Default);
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(200);
            try
            {
                QUATEVIA.API.PP.UTILS.BD.BDLib dblog = new QUATEVIA.API.PP.UTILS.BD.BDLib(ConnectionString);

                #region Aioutr d'infos sur les erreurs 100 et 101

                //Correction des fichiers
                dblog.doREQ_ACT("DELETE FROM RIM_FIX_ERR WHERE NOBS IN (SELECT RIM_FIX_ERR.NOBS FROM RIM_FIX_ERR LEFT JOIN RIM_FIX ON RIM_FIX_ERR.NOBS = RIM_FIX.NOBS WHERE (RIM_FIX.NOBS IS NULL))");
                // Error rows whose NOBS no longer exists in RIM_FIX are deleted, here from
                // RIM_VAR_ERR and just above from RIM_FIX_ERR, so every listed error belongs to an
                // existing record.
                dblog.doREQ_ACT("DELETE FROM RIM_VAR_ERR WHERE NOBS IN (SELECT RIM_VAR_ERR.NOBS FROM RIM_VAR_ERR LEFT JOIN RIM_FIX ON RIM_VAR_ERR.NOBS = RIM_FIX.NOBS WHERE (RIM_FIX.NOBS IS NULL))");

                // Erreur 100
                dblog.doREQ_ACT("DROP TABLE ERR_100");
                // ERR_100 keeps one row per distinct combination of NOSEJ, IPP and birth date; a
                // NOSEJ seen more than once there has rows with differing IPP or birth date, and
                // every RIM_FIX row of that stay gets code 100. A stay whose rows carry two
                // different birth dates appears twice and all its rows are flagged.
                dblog.doREQ_ACT("CREATE TABLE ERR_100 (NOSEJ TEXT(20),IPP TEXT(20),DATNAISS TEXT(8))");
                // Indexes on the RIM_FIX columns compared by the checks for codes 100 to 106.
                dblog.doREQ_ACT("CREATE INDEX idx_RIM_FIX_IPP ON RIM_FIX(IPP)");
                dblog.doREQ_ACT("CREATE INDEX idx_RIM_FIX_DATNAISS ON RIM_FIX(DATNAISS)");
                dblog.doREQ_ACT("CREATE INDEX idx_RIM_FIX_DATENTSEJ ON RIM_FIX(DATENTSEJ)");
                dblog.doREQ_ACT("CREATE INDEX idx_RIM_FIX_DATDEBSEQ ON RIM_FIX(DATDEBSEQ)");
                dblog.doREQ_ACT("CREATE INDEX idx_RIM_FIX_DATFINSEQ ON RIM_FIX(DATFINSEQ)");

                dblog.doREQ_ACT("INSERT INTO ERR_100 SELECT DISTINCT RIM_FIX.NOSEJ, RIM_FIX.IPP, RIM_FIX.DATNAISS FROM RIM_FIX");
                dblog.doREQ_ACT("INSERT INTO RIM_FIX_ERR SELECT NOBS,100 AS ERRCOD FROM RIM_FIX WHERE NOSEJ IN (SELECT NOSEJ FROM ERR_100 GROUP BY NOSEJ HAVING (COUNT(NOSEJ)>1))");
                dblog.doREQ_ACT("DROP TABLE ERR_100");

                // Erreur 101
                dblog.doREQ_ACT("DROP TABLE ERR_101");
                // Same method for code 101: an IPP that appears with more than one distinct pair
                // of birth date and sex flags every row with that IPP.
                dblog.doREQ_ACT("CREATE TABLE ERR_101 (IPP TEXT(20),DATNAISS TEXT(8), SEXE TEXT(1))");
                dblog.doREQ_ACT("INSERT INTO ERR_101 SELECT DISTINCT IPP, DATNAISS, SEXE FROM RIM_FIX WHERE NOT IPP IS NULL");
                dblog.doREQ_ACT("INSERT INTO RIM_FIX_ERR SELECT NOBS,101 AS ERRCOD FROM RIM_FIX WHERE IPP IN (SELECT IPP FROM ERR_101 GROUP BY IPP HAVING (COUNT(IPP)>1))");
                dblog.doREQ_ACT("DROP TABLE ERR_101");

                // Erreur 102 : la date de début de séquence doit être postérieure ou égale à la date d'entrée
                dblog.doREQ_ACT("INSERT INTO RIM_FIX_ERR SELECT NOBS,102 AS ERRCOD FROM RIM_FIX WHERE DATENTSEJ <>'        ' AND RIGHT$(DATDEBSEQ,4)+MID$(DATDEBSEQ,3,2)+MID$(DATDEBSEQ,1,2)<RIGHT$(DATENTSEJ,4) +MID$(DATENTSEJ,3,2)+MID$(DATENTSEJ,1,2)");

                // Erreur 103 : la date de début de séquence doit être antérieure ou égale à la date de sortie
                dblog.doREQ_ACT("INSERT INTO RIM_FIX_ERR SELECT NOBS,103 AS ERRCOD FROM RIM_FIX WHERE DATSOR <>'        ' AND RIGHT$(DATDEBSEQ,4)+MID$(DATDEBSEQ,3,2)+MID$(DATDEBSEQ,1,2)>RIGHT$(DATSOR,4) +MID$(DATSOR,3,2)+MID$(DATSOR,1,2)");

                // Erreur 104 : la date de fin de séquence doit être supérieure ou égale à la date d'entrée
                dblog.doREQ_ACT("INSERT INTO RIM_FIX_ERR SELECT NOBS,104 AS ERRCOD FROM RIM_FIX WHERE DATENTSEJ <>'        ' AND RIGHT$(DATFINSEQ,4)+MID$(DATFINSEQ,3,2)+MID$(DATFINSEQ,1,2)<RIGHT$(DATENTSEJ,4) +MID$(DATENTSEJ,3,2)+MID$(DATENTSEJ,1,2)");

                // Erreur 105 : la date de fin de séquence doit être inférieure ou égale à la date de sortie
                dblog.doREQ_ACT("INSERT INTO RIM_FIX_ERR SELECT NOBS,105 AS ERRCOD FROM RIM_FIX WHERE DATSOR <>'        ' AND RIGHT$(DATFINSEQ,4)+MID$(DATFINSEQ,3,2)+MID$(DATFINSEQ,1,2)>RIGHT$(DATSOR,4) +MID$(DATSOR,3,2)+MID$(DATSOR,1,2)");

                // Erreur 106 : la date de fin de séquence doit être supérieure ou égale à la date de début de séquence
                dblog.doREQ_ACT("INSERT INTO RIM_FIX_ERR SELECT NOBS,106 AS ERRCOD FROM RIM_FIX WHERE DATSOR <>'        ' AND RIGHT$(DATFINSEQ,4)+MID$(DATFINSEQ,3,2)+MID$(DATFINSEQ,1,2)<RIGHT$(DATDEBSEQ,4) +MID$(DATDEBSEQ,3,2)+MID$(DATDEBSEQ,1,2)");

                // LST_ERR merges the codes per NOBS: codes from RIM_FIX_ERR as stored, and code 32
                // for any NOBS with at least one row in RIM_VAR_ERR. DISTINCT keeps each code once
                // per record even when it was inserted several times.
                dblog.doREQ_ACT("DROP TABLE LST_ERR");
                dblog.doREQ_ACT("CREATE TABLE LST_ERR (NOBS INTEGER,ERRCOD INTEGER)");
                dblog.doREQ_ACT("CREATE INDEX idx_RIM_FIX_NOBS ON RIM_FIX_ERR(NOBS)");
                dblog.doREQ_ACT("CREATE INDEX idx_RIM_FIX_ERRCOD ON RIM_FIX_ERR(ERRCOD)");
                dblog.doREQ_ACT("INSERT INTO LST_ERR SELECT DISTINCT NOBS,ERRCOD FROM (SELECT NOBS,ERRCOD FROM RIM_FIX_ERR UNION SELECT NOBS,32 AS ERRCOD FROM RIM_VAR_ERR)DERIVEDTBL");

                #endregion

                macnx.Open();
                #region Ecriture du fichier de contrôle
                // IDSEQ labels each erroneous record by its TABCOR numbers, six-digit stay and
                // three-digit sequence joined by a semicolon, matching the numbers in rps.rpsa;
                // stay 12, sequence 3 gives 000012;003. Records missing from TABCOR are dropped by
                // the inner join, and the ordering keeps all codes of one sequence together in
                // ascending order.
                OleDbCommand sql = new OleDbCommand("SELECT RIGHT$('000000'+CSTR(TABCOR.NOSEQSEJ),6)+';'+RIGHT$('000'+CSTR(TABCOR.NOSEQ),3) AS IDSEQ,LST_ERR.ERRCOD FROM LST_ERR INNER JOIN TABCOR ON LST_ERR.NOBS = TABCOR.NOBS ORDER BY TABCOR.NOSEQSEJ, TABCOR.NOSEQ, LST_ERR.ERRCOD", macnx);
                OleDbDataReader rd = sql.ExecuteReader();
                string IDSEQ = string.Empty;
                int nbErr = 0;
                while (rd.Read())
                {
                    // When IDSEQ changes, the previous group is written: FINESS_EJ, FINESS_GEO,
                    // Trimestre, Annee, IDSEQ, the number of codes and the codes, with the
                    // trailing semicolon cut off. On the first row nbErr is still 0, so nothing is
                    // written. Codes 100 and 102 on 000012;003 give a line ending in
                    // 000012;003;2;100;102.
                    if (string.Compare(rd["IDSEQ"].ToString(), IDSEQ) != 0)
                    {
                        if (nbErr > 0) sw.WriteLine("{0};{1};{2};{3};{4};{5};{6}", FINESS_EJ, FINESS_GEO, Trimestre, Annee, IDSEQ, nbErr, sb.ToString().Substring(0, sb.Length - 1));
                        nbErr = 0;
                        IDSEQ = rd["IDSEQ"].ToString();
                        sb.Remove(0, sb.Length);
                    }
                    nbErr++;
                    sb.Append(rd["ERRCOD"].ToString() + ";");
                }
                rd.Close();
                dblog.doREQ_ACT("DROP TABLE LST_ERR");
                // NOSEJ is trimmed in TABCOR after the control file is read and before
                // Generer_CTLS_Log reads it, so the log shows stay numbers without padding spaces.
                dblog.doREQ_ACT("UPDATE TABCOR SET NOSEJ=TRIM(NOSEJ)");
                // Writes the last group, which the loop never writes itself; an empty builder
                // means no record had an error, and the file stays empty.
                if (sb.Length > 0) sw.WriteLine("{0};{1};{2};{3};{4};{5};{6}", FINESS_EJ, FINESS_GEO, Trimestre, Annee, IDSEQ, nbErr, sb.ToString().Substring(0, sb.Length - 1));
                #endregion
                sql.Dispose();
                macnx.Close();
                macnx.Dispose();
            }
            finally
            {
                sw.Close();
                sb.Remove(0, sb.Length);
                sb = null;
            }
        }

        private void Generer_CTLS_Log()
        {
            OleDbConnection macnx = new OleDbConnection(ConnectionString);
            // The log at LogFileCTL is overwritten each run and always gets the header line, even
            // when no error qualifies.
            StreamWriter sw = new StreamWriter(LogFileCTL, false, Encoding.Default);
            string typeErreur = string.Empty;
            try
            {
                macnx.Open();
                // Only codes 11, 13, 30 and 32 are reported here, each row giving the original
                // stay number and the sequence number from TABCOR; the LEFT JOIN keeps errors
                // whose NOBS has no TABCOR row, with empty stay and sequence.
                OleDbCommand sql = new OleDbCommand("SELECT NOSEJ, ERRCOD, NOSEQ FROM (SELECT NOBS,ERRCOD FROM RIM_FIX_ERR UNION SELECT NOBS,32 AS ERRCOD FROM RIM_VAR_ERR) AS LST_ERR LEFT JOIN TABCOR ON LST_ERR.NOBS = TABCOR.NOBS WHERE ERRCOD IN (11,13,30,32)", macnx);
                OleDbDataReader rd = sql.ExecuteReader();
                sw.WriteLine("[CODE ERREUR];[VARIABLE INCRIMINEE];[N° DE SEJOUR];[N° DU RPS]");
                if (rd.HasRows)
                {
                    while (rd.Read())
                    {
                        // The switch covers every code the query lets through, so typeErreur is
                        // set on every row; the labels carry trailing spaces to line up the log
                        // columns.
                        switch (rd["ERRCOD"].ToString())
                        {
                            case "11":
                                typeErreur = "[MODE ENTREE\\PROVENANCE]            ";
                                break;
                            case "13":
                                typeErreur = "[MODE SORTIE\\DESTINATION]           ";
                                break;
                            case "30":
                                typeErreur = "[DIAG PP\\MODE DE PRISE EN CHARGE PP]";
                                break;
                            case "32":
                                typeErreur = "[DIAG ASSOCIE]                      ";
                                break;
                        }                        
                        sw.WriteLine("{0};{1};{2};{3}", rd["ERRCOD"].ToString(), typeErreur, rd["NOSEJ"].ToString(), rd["NOSEQ"].ToString());
                    }
                }
                rd.Close();
                sql.Dispose();
                macnx.Close();
                macnx.Dispose();
            }
            finally
            {
                sw.Close();
                typeErreur = null;
            }
        }
        #endregion

        private void CreerFicAnonymesRPS()
        {
            try
            {
                // Creates OutputDir if needed, then runs the three steps in this order:
                // Generer_CTLS needs the TABCOR rows filled by Generer_RPSA, and Generer_CTLS_Log
                // reads TABCOR after Generer_CTLS has trimmed its NOSEJ values. A failure in one
                // step stops the following ones.
                if (!Directory.Exists(OutputDir))
                {
                    Directory.CreateDirectory(OutputDir);
                }
                Generer_RPSA();
                Generer_CTLS();
                Generer_CTLS_Log();
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Création des fichiers anonymes de RPS" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }
        #endregion

        #region R3A
        private void Init_DB_R3A()
        {
            try
            {
                QUATEVIA.API.PP.UTILS.BD.BDLib db = new QUATEVIA.API.PP.UTILS.BD.BDLib(ConnectionString);
                // Same removal of orphan error rows as in Generer_CTLS, done here before the R3A
                // file is built.
                db.doREQ_ACT("DELETE FROM RIM_FIX_ERR WHERE NOBS IN (SELECT RIM_FIX_ERR.NOBS FROM RIM_FIX_ERR LEFT JOIN RIM_FIX ON RIM_FIX_ERR.NOBS = RIM_FIX.NOBS WHERE (RIM_FIX.NOBS IS NULL))");
                db.doREQ_ACT("DELETE FROM RIM_VAR_ERR WHERE NOBS IN (SELECT RIM_VAR_ERR.NOBS FROM RIM_VAR_ERR LEFT JOIN RIM_FIX ON RIM_VAR_ERR.NOBS = RIM_FIX.NOBS WHERE (RIM_FIX.NOBS IS NULL))");
                // NULLs become blanks of field width over the R3A columns, as for RPS; unlike
                // Init_DB_RPSA, dates are not left-padded and no TABCOR table is built.
                db.doREQ_ACT("UPDATE RIM_FIX SET FINESSJUR=STRING$(9,' ') WHERE FINESSJUR IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET FINESSGEO=STRING$(9,' ') WHERE FINESSGEO IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NOFORMAT=STRING$(3,' ') WHERE NOFORMAT IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET IPP=STRING$(20,' ') WHERE IPP IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET DATNAISS=STRING$(8,' ') WHERE DATNAISS IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET SEXE=STRING$(1,' ') WHERE SEXE IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET CODPOST=STRING$(5,' ') WHERE CODPOST IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NATPEC=STRING$(2,' ') WHERE NATPEC IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NOUM=STRING$(4,' ') WHERE NOUM IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NOSECTEUR=STRING$(5,' ') WHERE NOSECTEUR IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET DATACT=STRING$(8,' ') WHERE DATACT IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NATURACT=STRING$(1,' ') WHERE NATURACT IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET LIEUACT=STRING$(3,' ') WHERE LIEUACT IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET CATPROFINT=STRING$(1,' ') WHERE CATPROFINT IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NBINTERV=STRING$(1,' ') WHERE NBINTERV IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET INACTIVLIB=STRING$(1,' ') WHERE INACTIVLIB IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET DP=STRING$(8,' ') WHERE DP IS NULL");
                db.doREQ_ACT("UPDATE RIM_FIX SET NBDIAG=STRING$(1,' ') WHERE NBDIAG IS NULL");
                // The RIM_VAR index on NOBS ends up recreated in ascending order.
                db.doREQ_ACT("CREATE INDEX idx6 ON RIM_VAR(NOBS)");
                //TRES TRES TRES IMPORTANT DE FAIRE SAUTER L'INDEX AVANT LA MODIF DES DIAGNOSTICS !!!!!
                db.doREQ_ACT("DROP INDEX idx6 ON RIM_VAR");
                db.doREQ_ACT("CREATE INDEX idx6 ON RIM_VAR(NOBS ASC)");
            }
            catch(Exception ee)
            {
                throw new PIVOINEException("Init_DB_R3A" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        #region R3A
        private void Generer_R3A()
        {
            // Writes rpa.r3a in OutputDir, replacing any earlier file.
            File.Delete(OutputDir + "\\rpa.r3a");
            StreamWriter sw = new StreamWriter(OutputDir + "\\rpa.r3a", false, Encoding.Default);
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(200);
            try
            {
                //Connexion à la base de données
                _maConnexion = new OleDbConnection(ConnectionString);
                // Opened before the loop for Rec_RIM_LstDiag, as in Generer_RPSA; Init_DB_R3A then
                // prepares the tables.
                _maConnexion.Open();
                
                // Préparation de la DB
                Init_DB_R3A();
                QUATEVIA.API.PP.UTILS.BD.BDLib db = new QUATEVIA.API.PP.UTILS.BD.BDLib(ConnectionString);
                // Adds another ascending index on RIM_VAR.NOBS, the column the per-record
                // diagnosis query filters on.
                db.doREQ_ACT("CREATE INDEX idxmmd ON RIM_VAR(NOBS ASC)");
                
                OleDbConnection macnx = new OleDbConnection(ConnectionString);
                macnx.Open();
                // Records are read in NOBS order with no grouping into stays; the line number
                // comes from NOBS itself through Rec_R3A_NoOrdre, the same key Generer_CTLA
                // writes.
                OleDbCommand sql = new OleDbCommand("SELECT * FROM RIM_FIX ORDER BY NOBS", macnx);
                OleDbDataReader rd = sql.ExecuteReader();
                Type myType = this.GetType();
                while (rd.Read())
                {
                    // Fields are produced in R3A_AnonymiserFunction order and concatenated into
                    // one line per record.
                    foreach (string f in R3A_AnonymiserFunction)
                    {
                        sb.Append(Convert.ToString(myType.InvokeMember(f, System.Reflection.BindingFlags.InvokeMethod, null, this, new object[] { rd })));
                    }
                    sw.WriteLine(sb.ToString());
                    sb.Remove(0, sb.Length);
                }
                rd.Close();
                sql.Dispose();
                macnx.Close();
                macnx.Dispose();
                _maConnexion.Close();
                _maConnexion.Dispose();
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Création du fichier R3A" + Environment.NewLine + ee.Message, ee.InnerException);
            }
            finally
            {
                sw.Close();
                sb.Remove(0, sb.Length);
                sb = null;
            }
        }
        #endregion

        #region CTLA
        private void Generer_CTLA()
        {
            // Writes rpa.ctla, one line per record having at least one error code.
            File.Delete(OutputDir + "\\rpa.ctla");
            StreamWriter sw = new StreamWriter(OutputDir + "\\rpa.ctla", false, Encoding.Default);
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(200);
            try
            {
                OleDbConnection macnx = new OleDbConnection(ConnectionString);
                QUATEVIA.API.PP.UTILS.BD.BDLib dblog = new QUATEVIA.API.PP.UTILS.BD.BDLib(ConnectionString);
                
                #region Ajout d'infos sur l'erreur 100
                // Empty and NULL act and birth dates become eight spaces so the next check can
                // skip them by comparing with that blank value.
                dblog.doREQ_ACT("UPDATE RIM_FIX SET DATACT=STRING$(8,' ') WHERE DATACT IS NULL OR DATACT=''");
                dblog.doREQ_ACT("UPDATE RIM_FIX SET DATNAISS=STRING$(8,' ') WHERE DATNAISS IS NULL OR DATNAISS=''");
                // Code 100 marks records whose act date, reordered to year, month, day, sorts
                // before the birth date: an act on 01/03/2020 for a birth on 15/06/2020 compares
                // 20200301 with 20200615 and is flagged.
                dblog.doREQ_ACT("INSERT INTO RIM_FIX_ERR SELECT NOBS,100 AS ERRCOD FROM RIM_FIX WHERE DATACT <>'        ' AND DATNAISS <>'        ' AND RIGHT$(DATACT,4)+MID$(DATACT,3,2)+MID$(DATACT,1,2)<RIGHT$(DATNAISS,4) +MID$(DATNAISS,3,2)+MID$(DATNAISS,1,2)");
                #endregion

                macnx.Open();
                // Codes come from RIM_FIX_ERR as stored plus code 19 for any NOBS with rows in
                // RIM_VAR_ERR, each kept once per record and sorted by record, then code.
                OleDbCommand sql = new OleDbCommand("SELECT DISTINCT NOBS,ERRCOD FROM (SELECT NOBS,ERRCOD FROM RIM_FIX_ERR UNION SELECT NOBS,19 AS ERRCOD FROM RIM_VAR_ERR)DERIVEDTBL ORDER BY NOBS,ERRCOD", macnx);
                OleDbDataReader rd = sql.ExecuteReader();
                string IDOBS = string.Empty;
                int nbErr = 0;
                while (rd.Read())
                {
                    // Same grouping as in Generer_CTLS, keyed on NOBS: a change of record writes
                    // the previous one. The record is written as NOBS padded to eight digits, the
                    // form Rec_R3A_NoOrdre puts in rpa.r3a, so 42 becomes 00000042.
                    if (string.Compare(rd["NOBS"].ToString(), IDOBS) != 0)
                    {
                        if (nbErr > 0) sw.WriteLine("{0};{1};{2};{3};{4};{5};{6}", FINESS_EJ, FINESS_GEO, Trimestre, Annee, IDOBS.PadLeft(8, '0'), nbErr, sb.ToString().Substring(0, sb.Length - 1));
                        nbErr = 0;
                        IDOBS = rd["NOBS"].ToString();
                        sb.Remove(0, sb.Length);
                    }
                    nbErr++;
                    sb.Append(rd["ERRCOD"].ToString() + ";");
                }
                rd.Close();
                // Writes the last record's group; nothing is written when no record had an error.
                if (sb.Length > 0) sw.WriteLine("{0};{1};{2};{3};{4};{5};{6}", FINESS_EJ, FINESS_GEO, Trimestre, Annee, IDOBS.PadLeft(8, '0'), nbErr, sb.ToString().Substring(0, sb.Length - 1));
                sql.Dispose();
                macnx.Close();
                macnx.Dispose();
            }
            finally
            {
                sw.Close();
                sb.Remove(0, sb.Length);
                sb = null;
            }
        }

        private void Generer_CTLA_Log()
        {
            OleDbConnection macnx = new OleDbConnection(ConnectionString);
            // The log at LogFileCTLA is overwritten each run and always starts with the header
            // line.
            StreamWriter sw = new StreamWriter(LogFileCTLA, false, Encoding.Default);
            string typeErreur = string.Empty;
            try
            {
                macnx.Open();
                // Reports only codes 17 and 19, each with the IPP column of the record read from
                // RIM_FIX.
                OleDbCommand sql = new OleDbCommand("SELECT IPP, ERRCOD FROM (SELECT NOBS,ERRCOD FROM RIM_FIX_ERR UNION SELECT NOBS,19 AS ERRCOD FROM RIM_VAR_ERR) AS LST_ERR LEFT JOIN RIM_FIX ON LST_ERR.NOBS = RIM_FIX.NOBS WHERE ERRCOD IN (17,19)", macnx);
                OleDbDataReader rd = sql.ExecuteReader();
                sw.WriteLine("[CODE ERREUR];[VARIABLE INCRIMINEE];[IPP]");
                while (rd.Read())
                {
                    // Both filtered codes are covered, so typeErreur is set on every row.
                    switch (rd["ERRCOD"].ToString())
                    {
                        case "17":
                            typeErreur = "[DIAG PP\\MODE DE PRISE EN CHARGE PP]";
                            break;
                        case "19":
                            typeErreur = "[DIAG ASSOCIE]                      ";
                            break;
                    }
                    sw.WriteLine("{0};{1};{2}", rd["ERRCOD"].ToString(), typeErreur, rd["IPP"].ToString());
                }
                rd.Close();
                sql.Dispose();
                macnx.Close();
                macnx.Dispose();
            }
            finally
            {
                sw.Close();
                typeErreur = null;
            }
        }
        #endregion

        private void CreerFicAnonymesR3A()
        {
            try
            {
                // Runs the R3A steps in order; Generer_CTLA reads the error tables after
                // Init_DB_R3A, called inside Generer_R3A, has removed orphan error rows and filled
                // blanks.
                if (!Directory.Exists(OutputDir))
                {
                    Directory.CreateDirectory(OutputDir);
                }
                Generer_R3A();
                Generer_CTLA();
                Generer_CTLA_Log();
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Création des fichiers R3A" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }
        #endregion

        #region UTILITAIRE DE TEST
        public string Rec_RIM_LstDiag(OleDbDataReader rd)
        {
            string i = string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(650);
            try
            {
                // Queries the diagnoses of the current record on _maConnexion rather than the
                // connection holding the main reader, with NOBS passed as a positional OleDb
                // parameter.
                OleDbCommand sql = new OleDbCommand("SELECT * FROM RIM_VAR WHERE NOBS=? ORDER BY NOSEQ", _maConnexion);
                sql.Parameters.AddWithValue("?", rd["NOBS"]);
                OleDbDataReader rdlst = sql.ExecuteReader();
                while (rdlst.Read())
                {
                    // Each diagnosis is padded or cut to exactly six characters and they are
                    // concatenated in NOSEQ order: three rows give 18 characters and a record
                    // without any gives an empty string, so the line length varies with the number
                    // of RIM_VAR rows of the record.
                    sb.Append(rdlst["DIAG"].ToString().PadRight(6).Substring(0, 6));
                }
                rdlst.Close();
                i = sb.ToString();
                sb.Remove(0, sb.Length);
                sql.Dispose();
                return i;
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RIM_LstDiag" + Environment.NewLine + ee.Message, ee.InnerException);
            }
            finally
            {
                sb.Remove(0, sb.Length);
            }
        }

        public string Rec_RPSA_NbDiag(OleDbDataReader rd)
        {
            try
            {
                // Two characters, right-aligned with spaces; PadLeft never shortens a longer
                // value.
                return rd["NBDIAG"].ToString().PadLeft(2);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_NbDiag" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RIM_DP(OleDbDataReader rd)
        {
            try
            {
                // Padded or cut to six characters, so the eight spaces put in a NULL DP come out
                // as six.
                return rd["DP"].ToString().PadRight(6).Substring(0, 6);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RIM_DP" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RPSA_IndAccThera(OleDbDataReader rd)
        {
            try
            {
                // PadRight(1) only turns an empty value into one space.
                return rd["INDACOMPTHERA"].ToString().PadRight(1);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_IndAccThera" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RPSA_AVQ(OleDbDataReader rd)
        {
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(10);
            try
            {
                // Six one-character indicators concatenated in fixed order, each empty value
                // becoming a space.
                sb.Append(rd["AVQHAB"].ToString().PadLeft(1));
                sb.Append(rd["AVQLOCO"].ToString().PadLeft(1));
                sb.Append(rd["AVQALIM"].ToString().PadLeft(1));
                sb.Append(rd["AVQCONTI"].ToString().PadLeft(1));
                sb.Append(rd["AVQCOMPORT"].ToString().PadLeft(1));
                sb.Append(rd["AVQRELA"].ToString().PadLeft(1));
                return sb.ToString();
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_AVQ" + Environment.NewLine + ee.Message, ee.InnerException);
            }
            finally
            {
                sb.Remove(0, sb.Length);
            }
        }

        public string Rec_RPSA_NbJIsoTher(OleDbDataReader rd)
        {
            try
            {
                // Three characters right-aligned with spaces, the same padding as the two other
                // day counts below.
                return rd["NBJISOTHERA"].ToString().PadLeft(3);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_NbJIsoTher" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RPSA_DemJPres(OleDbDataReader rd)
        {
            try
            {
                return rd["NBDEMJPRES"].ToString().PadLeft(3);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_DemJPres" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RPSA_NbjPres(OleDbDataReader rd)
        {
            try
            {
                return rd["NBJPRES"].ToString().PadLeft(3);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_NbjPres" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RPSA_NbjSeq(OleDbDataReader rd)
        {
            string i = string.Empty;
            try
            {
                // Both dates are read as ddmmyyyy and rebuilt as dd/mm/yyyy for DateTime.Parse; a
                // blank or invalid date throws and lands in the catch.
                string datent = rd["DATDEBSEQ"].ToString().PadLeft(8);
                datent = datent.Substring(0, 2) + "/" + datent.Substring(2, 2) + "/" + datent.Substring(4, 4);
                DateTime dent = DateTime.Parse(datent);
                string datsor = rd["DATFINSEQ"].ToString().PadLeft(8);
                datsor = datsor.Substring(0, 2) + "/" + datsor.Substring(2, 2) + "/" + datsor.Substring(4, 4);
                DateTime dsor = DateTime.Parse(datsor);
                TimeSpan ws = dsor.Subtract(dent);
                // The count is inclusive and taken as an absolute value: 01/03/2021 to 10/03/2021
                // is 9 days apart, written 010. Counts above 999 are written 999.
                if (ws.Duration().TotalDays + 1 > 999)
                {
                    i = "999";
                }
                else if (ws.Duration().TotalDays < 0)
                {
                    i = "   ";
                }
                else
                {
                    i = (ws.Duration().TotalDays + 1).ToString().PadLeft(3, '0');
                }
            }
            catch
            {
                // Any parse failure gives three spaces instead of stopping the run.
                i = "   ";
            }
            return i;
        }

        public string Rec_RPSA_MoisAnFinSeq(OleDbDataReader rd)
        {
            string i = string.Empty;
            try
            {
                string datsor = rd["DATFINSEQ"].ToString().PadLeft(8);
                datsor = datsor.Substring(0, 2) + "/" + datsor.Substring(2, 2) + "/" + datsor.Substring(4, 4);
                // Parse only validates the date; the result is cut from the rebuilt string, month
                // at positions 3 to 4 and year at 6 to 9, so 15032021 gives 032021.
                DateTime.Parse(datsor);
                i = datsor.Substring(3, 2) + datsor.Substring(6, 4);
            }
            catch
            {
                // Invalid or blank dates give six spaces.
                i = "".PadLeft(6);
            }
            return i;
        }

        public string Rec_RPSA_IndDerSeq(OleDbDataReader rd)
        {
            string i = string.Empty;
            try
            {
                string datsor = rd["DATSOR"].ToString().PadLeft(8);
                datsor = datsor.Substring(0, 2) + "/" + datsor.Substring(2, 2) + "/" + datsor.Substring(4, 4);
                DateTime.Parse(datsor);
                string datseq = rd["DATFINSEQ"].ToString().PadLeft(8);
                datseq = datseq.Substring(0, 2) + "/" + datseq.Substring(2, 2) + "/" + datseq.Substring(4, 4);
                DateTime.Parse(datseq);
                // Compares the two rebuilt strings, not the parsed dates: equal text gives 1,
                // anything else 2, and a date that does not parse on either side, such as a blank
                // exit date, gives a space.
                if (datsor == datseq)
                {
                    i = "1";
                }
                else
                {
                    i = "2";
                }
            }
            catch
            {
                i = " ";
            }
            return i;
        }

        public string Rec_RPSA_IndPremSeq(OleDbDataReader rd)
        {
            string i = string.Empty;
            try
            {
                // Reuses the delay from Rec_RPSA_DelaiDebSeqDatEnt: zero days gives 1, a blank
                // delay (unparseable date) gives a space, any other delay, 9999 included, gives 2.
                switch (Rec_RPSA_DelaiDebSeqDatEnt(rd))
                {
                    case "0000":
                        i = "1";
                        break;
                    case "    ":
                        i = " ";
                        break;
                    default:
                        i = "2";
                        break;
                }
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_IndPremSeq" + Environment.NewLine + ee.Message, ee.InnerException);
            }
            return i;
        }

        public string Rec_RPSA_DelaiDebSeqDatEnt(OleDbDataReader rd)
        {
            string i = string.Empty;
            try
            {
                string datent = rd["DATENTSEJ"].ToString().PadLeft(8);
                datent = datent.Substring(0, 2) + "/" + datent.Substring(2, 2) + "/" + datent.Substring(4, 4);
                DateTime dent = DateTime.Parse(datent);
                string datseq = rd["DATDEBSEQ"].ToString().PadLeft(8);
                datseq = datseq.Substring(0, 2) + "/" + datseq.Substring(2, 2) + "/" + datseq.Substring(4, 4);
                DateTime dseq = DateTime.Parse(datseq);
                // Absolute number of days between the entry date and the sequence start, on four
                // digits: entry 01/01/2021 and start 11/01/2021 give 0010. Delays above 9999 days
                // are written 9999 and an unparseable date gives four spaces.
                TimeSpan ws = dseq.Subtract(dent);
                if (ws.Duration().TotalDays > 9999)
                {
                    i = "9999";
                }
                else if (ws.Duration().TotalDays < 0)
                {
                    i = "    ";
                }
                else
                {
                    i = ws.Duration().TotalDays.ToString().PadLeft(4, '0');
                }
            }
            catch
            {
                i = "    ";
            }
            return i;
        }

        public string Rec_RPSA_NoSequence(OleDbDataReader rd)
        {
            try
            {
                // Reads the static counter set by Generer_RPSA for the current row, on three
                // digits, so sequence 3 gives 003.
                return noSequence.ToString().PadLeft(3, '0');
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_NoSequence" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RPSA_InfoMvt(OleDbDataReader rd)
        {
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(15);
            try
            {
                sb.Append(rd["MODENT"].ToString().PadLeft(1));
                sb.Append(rd["PROV"].ToString().PadLeft(1));
                sb.Append(rd["MODSOR"].ToString().PadLeft(1));
                sb.Append(rd["DEST"].ToString().PadLeft(1));
                sb.Append(rd["NOSECTEUR"].ToString().PadLeft(5));
                sb.Append(rd["MODLEGSEJ"].ToString().PadLeft(1));
                sb.Append(rd["INDSORESSAI"].ToString().PadLeft(1));
                return sb.ToString();
            }
            catch(Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_InfoMvt" + Environment.NewLine + ee.Message, ee.InnerException);
            }
            finally
            {
                sb.Remove(0, sb.Length);
            }
        }

        public string Rec_RPSA_NoSejour(OleDbDataReader rd)
        {
            try
            {
                // Six digits from the static stay counter, so stay 12 gives 000012, the same
                // number Generer_CTLS writes in IDSEQ.
                return noSejour.ToString().PadLeft(6, '0');
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_NoSejour" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RIM_NaturePEC(OleDbDataReader rd)
        {
            try
            {
                // Trimmed, left-padded with zeros and cut to two characters: 1 gives 01, 123 gives
                // 12, and a blank value gives 00.
                return rd["NATPEC"].ToString().Trim().PadLeft(2, '0').Substring(0, 2);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RIM_NaturePEC" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RIM_CodeGeo(OleDbDataReader rd)
        {
            try
            {
                // Converts the five-character postal code through the codegeog.tab reference file
                // in ReferenceDir, the conversion itself being done by CodeGeo.
                return Transcod_CP(ReferenceDir + "\\codegeog.tab", rd["CODPOST"].ToString().PadLeft(5));
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RIM_CodeGeo" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RIM_Sexe(OleDbDataReader rd)
        {
            try
            {
                // One character, a space when empty.
                return rd["SEXE"].ToString().PadLeft(1);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RIM_Sexe" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RPSA_Ages(OleDbDataReader rd)
        {
            string i = string.Empty;
            try
            {
                // Age at stay entry: the year difference, minus one when the entry falls before
                // the birthday in that year. Born 10/06/2000 and entered 01/03/2021 gives 21 - 1 =
                // 20, written 020 followed by three spaces.
                string datadm = rd["DATENTSEJ"].ToString().PadLeft(8);
                datadm = datadm.Substring(0, 2) + "/" + datadm.Substring(2, 2) + "/" + datadm.Substring(4, 4);
                DateTime dadm = DateTime.Parse(datadm);
                string datenc = rd["DATNAISS"].ToString().PadLeft(8);
                // A birth date with only four non-blank characters is taken as a year and set to 1
                // January of it.
                if (datenc.Trim().Length == 4)
                {
                    datenc = "01/01/" + datenc.Trim();
                }
                else
                {
                    datenc = datenc.Substring(0, 2) + "/" + datenc.Substring(2, 2) + "/" + datenc.Substring(4, 4);
                }
                DateTime denc = DateTime.Parse(datenc);
                int ag = (dadm.Year - denc.Year);
                if ((dadm.Month<denc.Month) || ((dadm.Month==denc.Month) && (dadm.Day<denc.Day)))
                {
                    ag -= 1;
                }
                // Six characters: years in the first three for ages of one year or more, days in
                // the last three for ages under one year, each capped at 999; negative ages and
                // parse failures give six spaces.
                if (ag > 999)
                {
                    i = "999   ";
                }
                else if (ag < 0)
                {
                    i = "      ";
                }
                else if (ag > 0)
                {
                    i = ag.ToString().PadLeft(3, '0') + "   ";
                }
                else
                {
                    // Under one year the age is given in days: born 01/01/2021 and entered
                    // 01/03/2021 gives 59, written as three spaces then 059.
                    TimeSpan ws = denc.Subtract(dadm);
                    if (ws.Duration().TotalDays > 999)
                    {
                        i = "   999";
                    }
                    else
                    {
                        i = "   " + ws.Duration().TotalDays.ToString().PadLeft(3, '0');
                    }
                }
            }
            catch
            {
                i = "      ";
            }
            return i;
        }

        public string Rec_RPSA_IDSejour(OleDbDataReader rd)
        {
            try
            {
                // Appends C to the 16 encrypted IPP characters to get the 17 characters calcidsej
                // sums, with the stay entry date as the date to measure; the R3A version uses the
                // act date.
                return CalcIDSej(Rec_RIM_IPP_Crypto(rd)+"C", rd["DATENTSEJ"].ToString().PadLeft(8));
            }
            catch(Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_IDSejour" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RIM_IPP_Crypto(OleDbDataReader rd)
        {
            QUATEVIA.API.PP.UTILS.CryptIPP ci = new QUATEVIA.API.PP.UTILS.CryptIPP();
            try
            {
                // The IPP is left-padded with spaces to 20 characters before encryption and only
                // the first 16 characters of the result are kept; a shorter result makes Substring
                // throw. It runs twice per RPSA line, once for its own field and once inside
                // Rec_RPSA_IDSejour.
                return ci.GetIPPCrypt(rd["IPP"].ToString().PadLeft(20)).Substring(0, 16);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RIM_IPP_Crypto" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_RPSA_entete_RPSA(OleDbDataReader rd)
        {
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(30);
            try
            {
                // Header of 24 characters when every value fits: FINESSJUR on 9, a fixed
                // three-character literal, NOFORMAT on 3 and FINESSGEO on 9, each right-aligned
                // and never shortened.
                sb.Append(rd["FINESSJUR"].ToString().PadLeft(9));
                sb.Append("P25");
                sb.Append(rd["NOFORMAT"].ToString().PadLeft(3));
                sb.Append(rd["FINESSGEO"].ToString().PadLeft(9));
                return sb.ToString();
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_RPSA_entete_RPSA" + Environment.NewLine + ee.Message, ee.InnerException);
            }
            finally
            {
                sb.Remove(0, sb.Length);
            }
        }

        public string Rec_R3A_NbDiag(OleDbDataReader rd)
        {
            try
            {
                // One character here, against two for the RPSA count.
                return rd["NBDIAG"].ToString().PadLeft(1);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_R3A_NbDiag" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_R3A_AutInfo(OleDbDataReader rd)
        {
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(12);
            try
            {
                // Seven characters in fixed order: NATURACT, LIEUACT on three, then CATPROFINT,
                // NBINTERV and INACTIVLIB, each right-aligned with spaces.
                sb.Append(rd["NATURACT"].ToString().PadLeft(1));
                sb.Append(rd["LIEUACT"].ToString().PadLeft(3));
                sb.Append(rd["CATPROFINT"].ToString().PadLeft(1));
                sb.Append(rd["NBINTERV"].ToString().PadLeft(1));
                sb.Append(rd["INACTIVLIB"].ToString().PadLeft(1));
                return sb.ToString();
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_R3A_AutInfo" + Environment.NewLine + ee.Message, ee.InnerException);
            }
            finally
            {
                sb.Remove(0, sb.Length);
            }
        }

        public string Rec_R3A_MoisAnDatAct(OleDbDataReader rd)
        {
            string i = string.Empty;
            try
            {
                string datsor = rd["DATACT"].ToString().PadLeft(8);
                datsor = datsor.Substring(0, 2) + "/" + datsor.Substring(2, 2) + "/" + datsor.Substring(4, 4);
                // Same month-and-year extraction as Rec_RPSA_MoisAnFinSeq, taken from the act
                // date; an invalid date gives six spaces.
                DateTime.Parse(datsor);
                i = datsor.Substring(3, 2) + datsor.Substring(6, 4);
            }
            catch
            {
                i = "".PadLeft(6);
            }
            return i;
        }

        public string Rec_R3A_NoOrdre(OleDbDataReader rd)
        {
            try
            {
                // The record number NOBS padded with zeros to eight digits, so 42 gives 00000042;
                // Generer_CTLA writes the same form so control lines match data lines.
                return rd["NOBS"].ToString().PadLeft(8, '0');
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_R3A_NoOrdre" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_R3A_NoSect(OleDbDataReader rd)
        {
            try
            {
                // Five characters, right-aligned with spaces.
                return rd["NOSECTEUR"].ToString().PadLeft(5);
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_R3A_NoSect" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_R3A_Ages(OleDbDataReader rd)
        {
            string i = string.Empty;
            try
            {
                // Same age rules as Rec_RPSA_Ages, computed at the act date DATACT instead of the
                // stay entry date, giving years on the left or days on the right of six
                // characters.
                string datadm = rd["DATACT"].ToString().PadLeft(8);
                datadm = datadm.Substring(0, 2) + "/" + datadm.Substring(2, 2) + "/" + datadm.Substring(4, 4);
                DateTime dadm = DateTime.Parse(datadm);
                string datenc = rd["DATNAISS"].ToString().PadLeft(8);
                if (datenc.Trim().Length == 4)
                {
                    datenc = "01/01/" + datenc.Trim();
                }
                else
                {
                    datenc = datenc.Substring(0, 2) + "/" + datenc.Substring(2, 2) + "/" + datenc.Substring(4, 4);
                }
                DateTime denc = DateTime.Parse(datenc);
                int ag = (dadm.Year - denc.Year);
                if ((dadm.Month<denc.Month) || ((dadm.Month==denc.Month) && (dadm.Day<denc.Day)))
                {
                    ag -= 1;
                }
                if (ag > 999)
                {
                    i = "999   ";
                }
                else if (ag < 0)
                {
                    i = "      ";
                }
                else if (ag > 0)
                {
                    i = ag.ToString().PadLeft(3, '0') + "   ";
                }
                else
                {
                    TimeSpan ws = denc.Subtract(dadm);
                    if (ws.Duration().TotalDays > 999)
                    {
                        i = "   999";
                    }
                    else
                    {
                        i = "   " + ws.Duration().TotalDays.ToString().PadLeft(3, '0');
                    }
                }
            }
            catch
            {
                i = "      ";
            }
            return i;
        }

        public string Rec_R3A_IDSejour(OleDbDataReader rd)
        {
            try
            {
                // Same derivation as the RPSA stay identifier, but measured from the act date
                // DATACT, so the value depends on the date of each act.
                return CalcIDSej(Rec_RIM_IPP_Crypto(rd) + "C", rd["DATACT"].ToString().PadLeft(8));
            }
            catch(Exception ee)
            {
                throw new PIVOINEException("Rec_R3A_IDSejour" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        public string Rec_R3A_entete_R3A(OleDbDataReader rd)
        {
            StringBuilder sb = new StringBuilder();
            sb.EnsureCapacity(30);
            try
            {
                // Same 24-character layout as the RPSA header, with a different three-character
                // literal.
                sb.Append(rd["FINESSJUR"].ToString().PadLeft(9));
                sb.Append("P26");
                sb.Append(rd["NOFORMAT"].ToString().PadLeft(3));
                sb.Append(rd["FINESSGEO"].ToString().PadLeft(9));
                return sb.ToString();
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Rec_R3A_entete_R3A" + Environment.NewLine + ee.Message, ee.InnerException);
            }
            finally
            {
                sb.Remove(0, sb.Length);
                sb = null;
            }
        }
        #endregion

        #region MAIN METHOD

        /// <summary>
        /// Lance le processus d'anonymisation du RPA
        /// </summary>
        public void AnonymiserRPA()
        {
            try
            {
                // Configures ControlRIM with the RPA format descriptions from ReferenceDir and
                // this instance's paths, runs ControlRPA on FileToProcess, then builds rpa.r3a,
                // rpa.ctla and the LogFileCTLA log from the database named by ConnectionString; if
                // the control step throws, none of these files is produced.
                ControlRIM ctl = new ControlRIM();
                ctl.ConnectionString = ConnectionString;
                ctl.FileFormatDescriptionFix = ReferenceDir + "\\fix_rpa.fmt";
                ctl.FileFormatDescriptionVar = ReferenceDir + "\\var_rpa.fmt";
                ctl.FileToProcess = FileToProcess;
                ctl.OutputDir = OutputDir;
                ctl.ReferenceDir = ReferenceDir;
                ctl.LogFile = LogFile;
                ctl.ControlRPA();
                CreerFicAnonymesR3A();
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Anonymisation des RPA" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }

        /// <summary>
        /// Lance le processus d'anonymisation du RPS
        /// </summary>
        public void AnonymiserRPS()
        {
            try
            {
                // Same sequence for RPS, with fix_rps.fmt and var_rps.fmt and ControlRPS, followed
                // by rps.rpsa, rps.ctls and the LogFileCTL log.
                ControlRIM ctl = new ControlRIM();
                ctl.ConnectionString = ConnectionString;
                ctl.FileFormatDescriptionFix = ReferenceDir + "\\fix_rps.fmt";
                ctl.FileFormatDescriptionVar = ReferenceDir + "\\var_rps.fmt";
                ctl.FileToProcess = FileToProcess;
                ctl.OutputDir = OutputDir;
                ctl.ReferenceDir = ReferenceDir;
                ctl.LogFile = LogFile;
                ctl.ControlRPS();
                CreerFicAnonymesRPS();
            }
            catch (Exception ee)
            {
                throw new PIVOINEException("Anonymisation des RPS" + Environment.NewLine + ee.Message, ee.InnerException);
            }
        }        
        #endregion
    }
}
