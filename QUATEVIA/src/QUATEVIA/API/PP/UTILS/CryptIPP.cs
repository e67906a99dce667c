using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.CodeDom.Compiler;

namespace QUATEVIA.API.PP.UTILS
{
	/// <summary>
	/// ETAPE1 - ClassE1_Cryptage - cryptage de l'IPP
	/// </summary>
	public class CryptIPP
	{
		#region Propriétés
		private char[] tabCorIntBase32 = new Char[]{'0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F','G','H','I','J','K','L','M','N','O','P','Q','R','S','T','U','V'};
		#endregion
		#region Methodes
		/// <summary>
		/// Cette fonction retourne l'IPP crypté avec la fonction de hashage MD5
		/// le principe est de générer un fichier à partir de l'IPP puis calculer son hashage
		/// MD5 est converti en base 32 puis prendre 1 caractère sur 2
		/// </summary>
		/// <param name="IPP"></param>
		/// <returns></returns>
		public string GetIPPCrypt(string IPP) 
		{
			//nom fichier temporaire - garder en mémoire que le fichier est crée par le .NET et non le programmeur
			TempFileCollection tmpFiles = new TempFileCollection(); 
			
			try 
			{
				// keepFile is false, so the Delete in the finally removes this file whether
				// hashing succeeds or fails.
				tmpFiles.AddFile( tmpFiles.BasePath + "~ctlint.tmp" , false);

				StreamWriter swFileTemp= new StreamWriter(  tmpFiles.BasePath + "~ctlint.tmp"  ,false ,Encoding.Default );
				// WriteLine adds a line terminator, so the hash covers the IPP plus that
				// terminator in the default ANSI encoding; changing either changes every result.
				swFileTemp.WriteLine( IPP  );
				swFileTemp.Close();

				string HashMD5 = string.Empty;
				string HashMD5Base32 = string.Empty;

				//calcul md5 du fichier
				HashMD5 = CalculHashFile( tmpFiles.BasePath + "~ctlint.tmp" );

				//conversion 1 octet sur 2
				for (int j = 0; j < 32 ; j = j + 2 )
				{
					// Keeps the second character of each pair, i.e. the low 5 bits of each byte;
					// the result is always 16 characters from 0-9 and A-V.
					HashMD5Base32 += HashMD5.Substring( j+1 , 1);
				}
				return HashMD5Base32;
			} 
			catch ( Exception ex ) 
			{
				// Only the message and inner exception are kept in the new exception.
				throw new Exception( ex.Message , ex.InnerException);
			}
			finally 
			{
				//supprimer le fichier temporaire dans le dossier courant quelque soit le résultat
				tmpFiles.Delete();
			}
		}

		/// <summary>
		/// Cette fonction calcul le MD5 d'un fichier
		/// </summary>
		/// <param name="sFilePath"></param>
		/// <returns></returns>
		private string CalculHashFile ( string sFilePath )
		{
			string tHash = "";

			FileStream fs = new FileStream(sFilePath, FileMode.Open , FileAccess.Read );
			MD5 md = new MD5CryptoServiceProvider();
			byte[] tHashBytes = md.ComputeHash( fs );
			fs.Close();

			for (int j = 0; j < tHashBytes.Length   ; j++ )
			{
				// Each byte becomes 10 bits, then 2 base-32 characters, giving 32 characters for
				// 16 bytes. Example: 92 gives 0001011100, split 00010 and 11100, so "2S".
				tHash += BinToBase32 ( IntToBin(  Convert.ToInt32(tHashBytes[j])  ,10 ) );
			}      
			return tHash ;
		}
  
		/// <summary>
		/// Cette function binaire en base 32
		/// </summary>
		/// <param name="sValue"></param>
		/// <returns></returns>
		private string BinToBase32 ( string sValue)
		{ 

			int l;
			string sBase32;
			string bValue;

			l = sValue.Length;
			if ( l % 5 != 0) 
			{
				// Rounds the length up to a multiple of 5; 10 stays 10, 12 becomes 15.
				l = ( l / 5 + 1 ) * 5;
			}
   
			bValue = sValue.PadLeft(l , '0');

			sBase32 = "";
			for ( int i = 0 ; i < l / 5; i++)
			{
				sBase32 += Convert.ToString(tabCorIntBase32[ BinToInt(bValue.Substring(5 * i , 5)) ]) ;
			}
         return  sBase32 ;
		}

		/// <summary>
		/// Cette fonction converti un binaire en entier
		/// </summary>
		/// <param name="sValue"></param>
		/// <returns></returns>
		private int BinToInt ( string sValue ) 
		{
			int ireturn = 0;
			for (int i = 0;i < sValue.Length ;i++)
			{
				ireturn = Convert.ToInt32(sValue.Substring(i , 1))  + 2 * ireturn;
			}
			return ireturn;
		}

		/// <summary>
		/// Cette fonction converti un entier en binaire
		///par exemple la fonction retournera 01011100 pour l'entier 92 si iNbDigit vaut 8
		/// </summary>
		/// <param name="iValue"></param>
		/// <param name="iNbDigit">Représente le nombre de caractères resultats souhaité</param>
		/// <returns></returns>
		private string IntToBin( int iValue , int iNbDigit )
		{
			if( iValue/2 == 0)
			{
				// Padding happens in the innermost call with a width reduced by the recursion
				// depth, so the whole result is iNbDigit wide when the value fits.
				return Convert.ToString(iValue%2).PadLeft(iNbDigit, '0');
			}
			else
			{
				return IntToBin ( iValue/2 , iNbDigit-1) + Convert.ToString(iValue %2);
			}
		}
		#endregion
	}
}
