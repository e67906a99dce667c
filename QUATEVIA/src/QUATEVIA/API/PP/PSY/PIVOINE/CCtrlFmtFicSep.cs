using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;
using System.Reflection;

namespace QUATEVIA.API.PP.PSY.PIVOINE
{
	/// <summary>
	/// Classe de gestion du contrôle des formats de fichier a séparateur.
	/// </summary>
	public class CCtrlFmtFicSep
	{
		private CustomFunction cf;
		private System.Collections.ArrayList aFmtFic;
		
		private string sLibelle = "";
		private string sCodeFmt = "";
		private int iTailleEnr = 0;
		private string filetoprocess = string.Empty;
		private string logfile = string.Empty;
		private string filefmtdesc = string.Empty;
		private string resultfile = string.Empty;
		private string errlstfile = string.Empty;
		private string referencedir = string.Empty;
		private string sMsgErr = "";
		private string sResFmt = "";
		private int nblu = 0;
		private int nbok = 0;
		private int nbko = 0;

		public string Libelle
		{
			get
			{
				return sLibelle;
			}
			set
			{
				sLibelle = value;
			}
		}

		public string CodeFmt
		{
			get
			{
				return sCodeFmt;
			}
			set
			{
				sCodeFmt = value;
			}
		}

		public int TailleEnr
		{
			get
			{
				return iTailleEnr;
			}
			set
			{
				iTailleEnr = value;
			}
		}
		
		public string FileToProcess
		{
			get
			{
				return filetoprocess;
			}
			set
			{
				filetoprocess = value;
			}
		}
		
		public string LogFile
		{
			get
			{
				return logfile;
			}
			set
			{
				logfile = value;
			}
		}
		
		public string FileFormatDescription
		{
			get
			{
				return filefmtdesc;
			}
			set
			{
				filefmtdesc = value;
			}
		}
		
		public string ResultFile
		{
			get
			{
				return resultfile;
			}
			set
			{
				resultfile = value;
			}
		}
		
		public string ErrorFile
		{
			get
			{
				return errlstfile;
			}
			set
			{
				errlstfile = value;
			}
		}
		
		public string ReferenceDir
		{
			get
			{
				return referencedir;
			}
			set
			{
				referencedir = value;
			}
		}
		
		public CChampFmtFic this[int i]
		{
			get
			{
				return (CChampFmtFic)aFmtFic[i];
			}
			set
			{
				aFmtFic[i] = value;
			}
		}
		
		public string MsgErr
		{
			get
			{
				return sMsgErr;
			}
			set
			{
				sMsgErr = value;
			}
		}

		public string ResFmt
		{
			get
			{
				return sResFmt;
			}
			set
			{
				sResFmt = value;
			}
		}
		
		public int NbLu
		{
			get
			{
				return nblu;
			}
			set
			{
				nblu = value;
			}
		}
		
		public int NbOK
		{
			get
			{
				return nbok;
			}
			set
			{
				nbok = value;
			}
		}
		
		public int NbKO
		{
			get
			{
				return nbko;
			}
			set
			{
				nbko = value;
			}
		}
		
		public CCtrlFmtFicSep(string sFicFmt)
		{
			// Instanciation du controle fonction custom
			if (cf == null)
			{
				cf = new CustomFunction();
			}

			//Chemin du fichiers de description du format a tester
			FileFormatDescription = sFicFmt;
							
			//Création du tableau de structure d'enregistrement dans le fichier à tester
			aFmtFic = new ArrayList();

			//Chargement des données dans le tableau de structure d'enregistrement
			// à partir du fichier de description de format
			// Vérification de l'existance du fichier de description du format
			if (System.IO.File.Exists(FileFormatDescription))
			{
				// ouverture du source xml
				StreamReader reader = new StreamReader(FileFormatDescription, System.Text.Encoding.Default);
				XmlTextReader xmlSrc = new XmlTextReader(reader);
				// Resolution of external entities in the description file is turned off.
				xmlSrc.XmlResolver = null;
				// lecture du fichier de description
				if (xmlSrc.MoveToContent() == XmlNodeType.Element && xmlSrc.Name == "format")
				{
					this.Libelle=xmlSrc.GetAttribute("libelle");
					this.CodeFmt=xmlSrc.GetAttribute("code");

					// Each champ is read in a fixed order: taille, typectl, refctl, cadrage. A
					// champ is kept, and its size added to TailleEnr, only when all four appear in
					// that order. Any other champ is dropped.
					while(!xmlSrc.EOF)
					{
						if (xmlSrc.MoveToContent() == XmlNodeType.Element && xmlSrc.Name == "champ")
						{
							// enregistrement dans la structure
							CChampFmtFic currentChamp=new CChampFmtFic();
							currentChamp.NomChamp=xmlSrc.GetAttribute("libelle");
							xmlSrc.Read();

							if (xmlSrc.MoveToContent()==XmlNodeType.Element && xmlSrc.Name == "taille") 
							{
								currentChamp.Taille=System.Convert.ToInt32(xmlSrc.ReadElementString());
								// ReadElementString leaves the reader on the node that follows, and
								// MoveToContent below skips any whitespace before the next element.

								if (xmlSrc.MoveToContent()==XmlNodeType.Element && xmlSrc.Name == "typectl") 
								{
									// lecture de l'attribut "optionnel"
									string sOption=xmlSrc.GetAttribute("optionnel");
									if (sOption!=null)
									{
										// Only "true" is accepted, ignoring case and surrounding
										// spaces; any other value makes the field mandatory.
										currentChamp.Optionnel=(sOption.Trim().ToLower()=="true");
									}
									else
									{
										currentChamp.Optionnel=false;
									}

									currentChamp.TypeCtl=xmlSrc.ReadElementString();
									
									if (xmlSrc.MoveToContent()==XmlNodeType.Element && xmlSrc.Name == "refctl") 
									{
										string taillectl =xmlSrc.GetAttribute("taillectl");
										if (taillectl!=null)
										{
											currentChamp.TailleRefCtl = System.Convert.ToInt32(taillectl);
										}
										else
										{
											currentChamp.TailleRefCtl=-1;
										}
										currentChamp.RefCtl=xmlSrc.ReadElementString();

										if (xmlSrc.MoveToContent()==XmlNodeType.Element && xmlSrc.Name == "cadrage") 
										{
											currentChamp.Cadrage=xmlSrc.ReadElementString();
											aFmtFic.Add(currentChamp);
											// TailleEnr is the sum of the sizes of the kept fields and
											// is the only record length that gets accepted.
											this.TailleEnr+=currentChamp.Taille;
										}
										else
										{
											xmlSrc.Read();
										}
									}
									else
									{
										xmlSrc.Read();
									}
								}
								else
								{
									xmlSrc.Read();
								}
							}
							else
							{
								xmlSrc.Read();
							}
						}
						else
						{
							xmlSrc.Read();
						}
					}
				}
				else
				{
					xmlSrc.Read();
				}
				// fermeture du parser
				xmlSrc.Close();
				reader.Close();
			}
			else
			{
				// A missing description file is fatal; none of the checks can run without the
				// layout.
				throw new System.IO.FileNotFoundException("Fichier de format [" + FileFormatDescription + "] introuvable.");
			}
		}
		
		/// <summary>
		/// Libère les resources utilisées par cette instance.
		/// </summary>
		public void FreeRes()
		{
			this.cf.FreeRes();
		}
		
		/// <summary>
		/// Validation du format d'un enregistrement.
		/// </summary>
		/// <param name="sEnrFic">Enregistrement complet.</param>
		/// <param name="swErr">Pointeur sur le flux d'écriture du fichier des erreurs.</param>
		/// <returns>true s'il est conforme.</returns>
		public bool ValidFmtEnr(string sEnrFic, StreamWriter swErr)
		{
			int iDepChp=0;
			int i=0;
			bool flag=true;
			StringBuilder sb=new StringBuilder();
			sb.EnsureCapacity(1024);
			
			this.MsgErr=string.Empty;

			// Records whose length differs from the sum of the field sizes are rejected before any
			// field is checked, and nothing is written to the error list for them.
			if (sEnrFic.Length!=TailleEnr)
			{
				return false;
			}

			// Checking stops at the first field that fails, so later fields of a faulty record are
			// never checked or normalised.
			while (i<aFmtFic.Count && flag)
			{
				flag=flag && CtlChamp(sEnrFic.Substring(iDepChp,this[i].Taille), this[i]);
				iDepChp+=this[i].Taille;
				if (flag)
				{
					sb.Append(this.ResFmt);
				}
				// Only fields with a non-empty ErrMessage are listed, as the first 8 characters of
				// the record and the field index; an optional field that fails is listed yet does
				// not reject the record.
				if (string.Compare(this[i].ErrMessage, string.Empty)!=0)
				{
					// This assumes every record is at least 8 characters long; a shorter TailleEnr
					// makes Substring throw.
					swErr.WriteLine("{0}|{1}", sEnrFic.Substring(0,8), i);
				}
				i++;
			}
			// ResFmt holds the normalised record only while every field passed, because each
			// field's value is appended only while flag is still true.
			ResFmt=sb.ToString();
			sb=null;
			return flag;
		}

		/// <summary>
		/// Contrôle la validité d'un champ.
		/// </summary>
		/// <param name="sChpATester">Valeur du champs à tester.</param>
		/// <param name="fmt">Structure contenant les données du format du champ.</param>
		/// <returns>true si le champs est conforme.</returns>
		private bool CtlChamp(string sChpATester, CChampFmtFic fmt)
		{
			// valeur à tester
			string sValTstCate=string.Empty;
			int i;
			bool bRes=true;
			
			// effacement du message d'erreur
			fmt.ErrMessage=string.Empty;

			// recherche du cadrage spécifié
			switch (fmt.Cadrage)
			{
				case "exact" : 
					sValTstCate=sChpATester.ToUpper();
					this.ResFmt=sValTstCate;
					break;
				// Right-aligned fields are trimmed and then padded back on the left to the field
				// size, so the output record keeps its length.
				case "droite" :
					sValTstCate=sChpATester.Trim().ToUpper();
					this.ResFmt=sValTstCate.PadLeft(fmt.Taille);
					break;
				// Left-aligned fields are trimmed and then padded back on the right to the field
				// size.
				case "gauche" :
					sValTstCate=sChpATester.Trim().ToUpper();
					this.ResFmt=sValTstCate.PadRight(fmt.Taille);
					break;
				default :
				
					//remise en majuscule sans modif aux blancs
					sValTstCate=sChpATester.ToUpper();
					this.ResFmt=sValTstCate;
					break;
			}
			
			//formatage de la valeur pour les controles automatiques
			string sValeurCalcul=this.ResFmt;

			// recherche du type de contrôle spécifié
			switch (fmt.TypeCtl)
			{
				case "natif" :
					// recherche du type de comparaison à effectuer
					switch (fmt.RefCtl)
					{
						case "any" :
							bRes=true;
							break;
						case "date" :
							try
							{
								// The value is read as DDMMYYYY and parsed as "DD/MM/YYYY" under
								// the current culture; a value shorter than 8 characters throws,
								// which is caught and treated as a failed date.
								DateTime control=DateTime.Parse(sValTstCate.Substring(0,2)+"/"+sValTstCate.Substring(2,2)+"/"+sValTstCate.Substring(4,4));
							}
							catch
							{
								bRes=false;
							}
							break;
						default :
							this.MsgErr="Type référence contrôle inconnu.";
							return false;
					}
					break;
				case "ControlDiag" :
					// TailleRefCtl is -1 when the refctl element has no taillectl attribute.
					if (fmt.TailleRefCtl!=-1)
					{
						sValeurCalcul=sValeurCalcul.Substring(0, fmt.TailleRefCtl);
						// Trailing '+' characters are stripped back from position 5, so
						// TailleRefCtl must be at least 6. For "A012++" the loop stops at index 3,
						// giving "A012" padded to TailleRefCtl.
						i=5;
						while (sValeurCalcul[i]=='+')
						{
							sValeurCalcul.Substring(i,1).Replace('+',' ');
							i--;
						}
						// The value is cut after the last character that is not '+', then padded
						// back to the control size before the lookup.
						sValeurCalcul=sValeurCalcul.Substring(0, (i+1)).PadRight(fmt.TailleRefCtl).ToUpper();
						this.ResFmt=sValeurCalcul.PadRight(fmt.Taille);
					}
					bRes=cf.ExistDiag(sValeurCalcul,this.ReferenceDir + @"\" + fmt.RefCtl);
					break;
				case "custom" :
					// chargement des données relatives au contrôle custom à effectuer
					// format : fonction_controle_custom|valeur1|valeur2|....
					string[] dataCtlCustom=null;
					try
					{
						// acquisition de la classe contenant la méthode RunCustom
						Type type=typeof(CustomFunction);

						// instanciation de la classe
						Object ob=type.InvokeMember(null,
													BindingFlags.DeclaredOnly | 
													BindingFlags.Public | BindingFlags.NonPublic | 
													BindingFlags.Instance  | BindingFlags.CreateInstance, 
													null, null, null);
                
						// split du type de fonction de contrôle et des arguements
						dataCtlCustom=fmt.RefCtl.Split("|".ToCharArray());

						// Données de référence pour le contrôle
						if (string.Compare(dataCtlCustom[0].Trim(),"ExistDiag")==0)
						{
							if (fmt.TailleRefCtl!=-1)
							{
								sValeurCalcul=sValeurCalcul.Substring(0, fmt.TailleRefCtl);
								i=5;
								while (sValeurCalcul[i]=='+')
								{
									sValeurCalcul.Substring(i,1).Replace('+',' ');
									i--;
								}
								sValeurCalcul=sValeurCalcul.Substring(0, (i+1)).PadRight(fmt.TailleRefCtl).ToUpper();
								this.ResFmt=sValeurCalcul.PadRight(fmt.Taille);
							}
							bRes=(bool)type.InvokeMember("ExistDiag", 
								BindingFlags.DeclaredOnly | 
								BindingFlags.Public | BindingFlags.NonPublic | 
								BindingFlags.Instance  | BindingFlags.InvokeMethod, 
								null, ob, new object[]{ sValeurCalcul , this.ReferenceDir + @"\" + dataCtlCustom[1].Trim()});
						}
						else
						{
							// execution de la méthode custom pour les autres cas
							bRes=(bool)type.InvokeMember(dataCtlCustom[0], 
							BindingFlags.DeclaredOnly | 
							BindingFlags.Public | BindingFlags.NonPublic | 
							BindingFlags.Instance  | BindingFlags.InvokeMethod, 
							null, ob, new object[]{sValeurCalcul});
						}
					}
					catch
					{
						// Every failure, including a missing method or a missing argument, comes
						// out as this exception naming the method.
						throw new Exception("CustomFonction : " + dataCtlCustom[0]);
					}
					break;
				case "regex" :
					// IsMatch is not anchored, so RefCtl must hold ^ and $ if the whole field has
					// to match.
					bRes=Regex.IsMatch(sValTstCate, fmt.RefCtl);
					if (!bRes)
					{
						fmt.ErrMessage="\"" + sChpATester + "\" n'est pas conforme au format.";
					}
					break;
				case "ref" :
					// contrôle d'un champ contre un fichier de référence
					if (System.IO.File.Exists(this.ReferenceDir + @"\" + fmt.RefCtl))
					{
						// comparaison si présence de la taille du champ à comparer
						if (fmt.TailleRefCtl!=-1)
						{
							// A value shorter than the control size fails outright, without
							// reading the reference file.
							if (sValTstCate.Length<fmt.TailleRefCtl)
							{
								bRes=false;
							}
							else
							{
								bRes=IsValDansRef(sValTstCate.Substring(0,fmt.TailleRefCtl), fmt.RefCtl, fmt.TailleRefCtl);
							}
						}
						else
						{
							bRes=IsValDansRef(sValTstCate.Trim(), fmt.RefCtl);
						}
						
						if (!bRes)
						{
							fmt.ErrMessage="\"" + sChpATester + "\" n'est pas une valeur autorisée.";
						}
					}
					else
					{
						this.MsgErr="Fichier de reférences (" + this.ReferenceDir + @"\" + fmt.RefCtl + ") introuvable.";
						throw new System.IO.FileNotFoundException("Fichier de référence [" + this.ReferenceDir + @"\" + fmt.RefCtl + "] introuvable.");
					}
					break;
				default :
					this.MsgErr="Type de contrôle inconnu.";
					return false;
			}
			// A generic message is only given when no more specific one was set, so the error list
			// still shows the field.
			if (!bRes && string.Compare(fmt.ErrMessage,string.Empty)==0)
			{
				fmt.ErrMessage="Format incorrect.";
			}
			
			//le champ est autorisé si il est optionnel
			return bRes || fmt.Optionnel;
		}

		/// <summary>
		/// Récupération d'un champ (à utiliser dans le cas de champs de longueurs différentes).
		/// </summary>
		/// <param name="sEnr">Enregistrement complet.</param>
		/// <param name="iNoChp">Numéro de champ.</param>
		/// <param name="aFmtFic">Structure d'enregistrement du fichier.</param>
		/// <returns>Valeur du champ.</returns>
		private string RecupChp(string sEnr, int iNoChp, System.Collections.ArrayList aFmtFic)
		{
			int iDepChp=0;
			for (int i=0;i<iNoChp;i++)
			{
				iDepChp+=((CChampFmtFic)aFmtFic[i]).Taille;
			}
			// Offsets are the sum of the sizes of the fields before it. For sizes 8, 3 and 5,
			// field 2 starts at 11.
			return sEnr.Substring(iDepChp, ((CChampFmtFic)aFmtFic[iNoChp]).Taille);
		}
		
		/// <summary>
		/// Validation d'un fichier (Boîte externe).
		/// </summary>
		/// <returns>true si le fichier est conforme.</returns>
		public bool ValidFic()
		{
			// variables de lecture des fichiers
			string sEnrFic;
			
			//flag de validation OK/KO
			bool buff=true;
			bool recbuf=true;

			//vérification de l'existance du fichier source
			if (!File.Exists(FileToProcess))
			{
				throw new FileNotFoundException();
			}

			//déclaration des instances de flux de lecture, d'erreurs
			StreamReader srFic=new StreamReader(FileToProcess, System.Text.Encoding.Default);
			StreamWriter swRes=new StreamWriter(ResultFile, false, System.Text.Encoding.Default);
			StreamWriter swErr=new StreamWriter(ErrorFile, false, System.Text.Encoding.Default);
			try
			{
				//Lecture de chaque enregistrement du fichier
				while ((sEnrFic=srFic.ReadLine()) != null)
				{
					// The counters add up over every call of ValidFic on the same instance and are
					// never reset here.
					this.NbLu+=1;
					recbuf=ValidFmtEnr(sEnrFic, swErr);
					if (recbuf)
					{
						this.NbOK+=1;
						swRes.WriteLine(this.ResFmt);
					}
					else
					{
						this.NbKO+=1;
					}
					// The file only counts as valid when every record is valid, but every record
					// is still read and counted.
					buff=buff && recbuf;
				}
				
				//retour du flag
				return buff;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				//fermeture fichiers résultat et erreur
				swErr.Close();
				swRes.Close();
				//fermeture fichier source
				srFic.Close();
			}
		}
		
		/// <summary>
		/// Contrôle d'une valeur dans un fichier de référence.
		/// </summary>
		/// <param name="sValRech">Valeur à chercher.</param>
		/// <param name="sFicRef">Fichier Xml de référence.</param>
		/// <returns>true si la valeur est trouvée.</returns>
		private bool IsValDansRef(string sValRech, string sFicRef)
		{
			bool bRes=false;
			// sFicRef is the file's name in ReferenceDir, as CtlChamp checked its existence.
			StreamReader reader = new StreamReader(this.ReferenceDir + @"\" + sFicRef, System.Text.Encoding.Default);
			XmlTextReader xmlRef = new XmlTextReader(reader);
			xmlRef.XmlResolver = null;
			// The scan stops at the first code element whose trimmed text equals the value
			// exactly, with case counting.
			while (!xmlRef.EOF && !bRes)
			{
				if (xmlRef.MoveToContent()==XmlNodeType.Element && string.Compare(xmlRef.Name, "code")==0)
				{
					bRes=string.Compare(sValRech, xmlRef.ReadElementString().Trim())==0;
				}
				else
				{
					xmlRef.Read();
				}
			}
			xmlRef.Close();
			reader.Close();
			return bRes;
		}
		

		/// <summary>
		/// Contrôle d'une valeur dans un fichier de référence pour une taille de valeur definie.
		/// </summary>
		/// <param name="sValRech">Valeur à chercher.</param>
		/// <param name="sFicRef">Fichier Xml de référence.</param>
		/// <param name="tailleCtl">Taille sur laquelle s'opere le contrôle.</param>
		/// <returns>true si la valeur est trouvée.</returns>
		private bool IsValDansRef(string sValRech, string sFicRef, int tailleCtl)
		{
			// test de la taille la valeur à tester
			if (sValRech.Length<tailleCtl)
			{
				return false;
			}
			else
			{
				// The blanks inside the control size are dropped only now, after the size check.
				return IsValDansRef(sValRech.Substring(0, tailleCtl).Trim(), sFicRef);
			}
		}

	}
}
