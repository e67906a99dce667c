using System;
using System.Text;

namespace QUATEVIA.API.PP.COMMUN.MAGIC
{
	/// <summary>
	/// Clés de contrôle des lignes ANO-HOSP : signature sur 8 caractères (CRC-32) pour le
	/// format 133 caractères, clés CRC-16 sur 4 caractères pour l'ancien format.
	/// </summary>
	public class MagicSign
	{
		private MagicSign()
		{
		}

		/// <summary>
		/// Signature de la chaîne : CRC-32 (polynôme 0xEDB88320) en 8 chiffres hexadécimaux.
		/// </summary>
		public static string MagicSign_8(string sTexte)
		{
			uint iCRC = 0xFFFFFFFF;
			for (int i = 0; i < sTexte.Length; i++)
			{
				iCRC ^= (byte)sTexte[i];
				for (int j = 0; j < 8; j++)
				{
					iCRC = (iCRC & 1) != 0 ? (iCRC >> 1) ^ 0xEDB88320 : iCRC >> 1;
				}
			}
			return (~iCRC).ToString("X8");
		}

		/// <summary>
		/// Première clé : CRC-16 (polynôme 0xA001, valeur initiale 0) sur les iLongueur premiers
		/// caractères de la zone ; sCle reçoit la clé sur 4 caractères hexadécimaux.
		/// </summary>
		public static void CalcCRC16(string sZone, UInt16 iLongueur, ref UInt16 iCRC, StringBuilder sCle)
		{
			int iCalc = 0;
			for (int i = 0; i < Math.Min(iLongueur, sZone.Length); i++)
			{
				iCalc ^= (byte)sZone[i];
				for (int j = 0; j < 8; j++)
				{
					iCalc = (iCalc & 1) != 0 ? (iCalc >> 1) ^ 0xA001 : iCalc >> 1;
				}
			}
			iCRC = (UInt16)iCalc;
			sCle.Length = 0;
			sCle.Append(iCRC.ToString("X4"));
		}

		/// <summary>
		/// Seconde clé : CRC-16 (polynôme 0x1021, valeur initiale 0xFFFF) sur les iLongueur
		/// premiers caractères de la zone ; sCle reçoit la clé sur 4 caractères hexadécimaux.
		/// </summary>
		public static void CalcCRC16_cle2(string sZone, UInt16 iLongueur, ref UInt16 iCRC, StringBuilder sCle)
		{
			int iCalc = 0xFFFF;
			for (int i = 0; i < Math.Min(iLongueur, sZone.Length); i++)
			{
				iCalc ^= (byte)sZone[i] << 8;
				for (int j = 0; j < 8; j++)
				{
					iCalc = (iCalc & 0x8000) != 0 ? ((iCalc << 1) ^ 0x1021) & 0xFFFF : (iCalc << 1) & 0xFFFF;
				}
			}
			iCRC = (UInt16)iCalc;
			sCle.Length = 0;
			sCle.Append(iCRC.ToString("X4"));
		}
	}
}
