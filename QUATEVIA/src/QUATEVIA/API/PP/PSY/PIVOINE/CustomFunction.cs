using System;
using System.IO ;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace QUATEVIA.API.PP.PSY.PIVOINE
{
	/// <summary>
	/// ETAPE1 - Fonction appelable - module modif.dll
	/// <CtlDatePsy/> - Fonction de controle de date
	/// <ExistDiag/> - Controle de l'existence d'un code diagnostic dans la table binaire
	/// <FreeRes/> - Libération des ressources
	/// </summary>
	public class CustomFunction
	{
		#region Variables locales, Constructeur, Destructeur 
		private FileStream fs;
		private BinaryReader br;
		private bool DejaInit = false;
		private ArrayList alRacine;
		private ArrayList alNbSuffix;
		private long lCurPos = 0 ;

		public CustomFunction()
		{
			DejaInit = false ;
		}
		public void FreeRes()
		{
			if (fs != null)
			{
				fs.Close();
				fs = null;
			}
			if (br != null)
			{
				br.Close();
				br = null;
			}
			DejaInit = false;

		}
		#endregion

		#region Methodes
		public void InitTablesBinaires(string sTabin)
		{
			int ilong = 0;
		
			alRacine = new ArrayList();
			alNbSuffix = new ArrayList();
			
			fs = new FileStream(sTabin, FileMode.Open, FileAccess.Read);
			br = new BinaryReader(fs,Encoding.Default);

			int j,iEPrec,iEIns;		
		
			iEPrec = ilong;				//Position précédente
			iEIns = ilong;			//Position insertion courante
			j = decod_enttab(br);
			decod_entsoustab(br, j);
			for(int i=0; i<26 ;i++)
			{
				for(int i2=0; i2<10 ;i2++)
				{
					for(int i3=0; i3<10 ;i3++)
					{
						iEIns = (br.ReadByte())*256 + br.ReadByte();
						ilong = iEIns - iEPrec ;
												
						if(ilong > 0)
						{
							alRacine.Add(((char)(i+65)).ToString() + i2.ToString() + i3.ToString());
							alNbSuffix.Add(ilong);
						}
						
						iEPrec = iEIns ;
					}
				}
			}

			lCurPos = fs.Position;

			// Chapitre spécifique de fin du tableau de CIM10.
			fs.Seek(84, SeekOrigin.Begin);
			fs.ReadByte(); // 84
			fs.Seek(89, SeekOrigin.Begin) ;

			DejaInit = true; // si l'initialisation s'est déroulée jusqu'au bout.

		}

		private static string hcode_cim(int ihc)
		{
			//*******************************************************
			//* Utilisée par decod_racine_cim.
			//*******************************************************

			string SRESULT   = "";

			/* modification par le caractère ASCII correspondant*/
			switch ( ihc )
			{
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
				case 10:
					SRESULT = Convert.ToString(ihc-1);  /* 0 to 9 */
					break;
				case 11:
					SRESULT = "+";  /* Cette valeur sert de code "fin de suffixe" */
					break;
				default:
					/*espace*/
					SRESULT = " ";  // bloc alpha non complet.
					break;
			}

			return SRESULT ;

		}

		
		private string decod_racine_cim(int hcod)
		{
			int iTmp = hcod;
			string SRESULT = "";

			SRESULT = SRESULT + hcode_cim(hcod / 132); //'11^2
			iTmp = hcod % 132; //'11^2
			SRESULT = SRESULT + hcode_cim(iTmp / 11); //'11^2
			iTmp = iTmp % 11; //'11^2
			SRESULT = SRESULT + hcode_cim(iTmp);

			return SRESULT ;

		}

		private int decod_enttab(BinaryReader br)
		{
			//******************************************
			// Décodage d'une entête de TAB (CIM10 PmSI)
			// renvoi le Nombre de sous-tableau
			//******************************************
	
			int iTmp = 0;
			string sTmp;

			sTmp = new String(br.ReadChars(8));		// #TAB_M
			sTmp = new String(br.ReadChars(2));     // Code version langue
			sTmp = new String(br.ReadChars(2));		// Nature modification
			sTmp = new String(br.ReadChars(2));		// Ind tabl
			sTmp = new String(br.ReadChars(2));		// Routine spé
			sTmp = new String(br.ReadChars(2));		// Ind virtuel composé
			sTmp = new String(br.ReadChars(8));     // Zone spé 4
			iTmp = br.ReadByte();					// ind nombre bloc haut 
			iTmp = br.ReadByte();					// ind nombre bloc bas
			br.ReadByte();							// recpl sur 256 haut
			br.ReadByte();							// recpl sur 256 bas
			br.ReadByte();							// recpl sur 256 int
			br.ReadByte();							// recpl sur 256
			return iTmp;
		}

		
		private void decod_entsoustab(BinaryReader br, int iNbSousTab)
		{
			//**************************************************
			// Décodage d'une entête de SOUSTAB (CIM10 PmSI)
			//**************************************************
			string sTmp;
			for (int i=1; i<=iNbSousTab; i++)
			{							
				sTmp = new String(br.ReadChars(8));		// #ST_M_M
				sTmp = new String(br.ReadChars(2));     // Code version langue
				sTmp = new String(br.ReadChars(2));    // Ind tabl
				sTmp = new String(br.ReadChars(2));     // Ind tab pointé
				sTmp = new String(br.ReadChars(2));
				sTmp = new String(br.ReadChars(2));
				br.ReadByte();		// Rang octet bloc haut
				br.ReadByte();		// Rang octet bloc moy
				br.ReadByte();		// Rang octet bloc bas
				br.ReadByte();			// recpl sur 256 haut
				br.ReadByte();			// recpl sur 256 bas
				br.ReadByte();			// recpl sur 256 int
				br.ReadByte();			// recpl sur 256
				br.ReadByte();		// Recpl sur 256 haut pointé
				br.ReadByte();			// Recpl sur 256 bas pointé
				br.ReadByte();			// Recpl sur 256 int pointé
				br.ReadByte();			// Recpl sur 256 pointé
                br.ReadByte();		    // Rang pointeur bloc bas
				br.ReadByte();
				br.ReadByte();			// recpl sur 256
			}
		}

		public bool CtlDatePsy(string DateToControl)
		{
			bool DateOpt ;
			try{
				//Vérifiyer que DateToControl = jj/mm/yyyy
				string sDate;
				sDate = DateToControl.Substring(0,2) + "/" + DateToControl.Substring(2,2) + "/" + DateToControl.Substring(4,4);
				DateTime.Parse(sDate);
				DateOpt = DateToControl.Length == 8 ;
			}
			catch
			{
				DateOpt = System.Text.RegularExpressions.Regex.IsMatch (DateToControl , @"^([ ]{4}\d{4}|0101[ ]{4})$");
			}
			return DateOpt ;
		}

		public bool ExistDiag(string sCode , string sTabin)
		{
			bool ExistDiag= false;
			string sSegment = "";
			try
			{
				if (! DejaInit)
				{
					InitTablesBinaires(sTabin);
				}

				sSegment = sCode ;
						
				if ((sSegment.Length > 6) || (sSegment.Length < 3)) return false;

				string sRacine = "" ;
											
				int iPosRac = alRacine.IndexOf(sSegment.Substring(0,3)) ;
				if (iPosRac == -1)
				{
					return false ;
				}
				else
				{
					long lPosRac = 0 ;
					int i;
											
					for ( i = 0; i < iPosRac ; i++)
					{
						lPosRac = lPosRac + Convert.ToInt32(alNbSuffix[i]);
					}
                    lPosRac = 2 * lPosRac;
					fs.Seek(lPosRac + lCurPos, SeekOrigin.Begin);

					for(i = 0; i< Convert.ToInt32(alNbSuffix[iPosRac]) ; i++)
					{
						sRacine = Convert.ToString(alRacine[iPosRac]) + decod_racine_cim( (br.ReadByte())*256 + br.ReadByte());
						if (string.Compare(sSegment , sRacine) == 0)
						{
							ExistDiag = true ;
						}
					}
				
					return ExistDiag;
				}
			}
			catch (Exception ex)
			{
				FreeRes();
				throw new Exception( ex.Message  , ex.InnerException);
			}
		}
		#endregion
	}
}
