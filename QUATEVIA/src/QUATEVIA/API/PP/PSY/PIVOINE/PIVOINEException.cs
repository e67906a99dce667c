using System;

namespace QUATEVIA.API.PP.PSY.PIVOINE
{
	/// <summary>
	/// Erreur de traitement PIVOINE : le message décrit l'étape en échec.
	/// </summary>
	public class PIVOINEException : Exception
	{
		public PIVOINEException(string message) : base(message)
		{
		}

		public PIVOINEException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
