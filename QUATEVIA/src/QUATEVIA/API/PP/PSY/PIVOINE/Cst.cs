/*
 * Holds CREATE INDEX statements as string constants, grouped in nested classes under Cst.Index by
 * the table they index. Each constant indexes one column and is read through its type path, as
 * Cst.Index.RIM_FIX.idxIPP; the classes contain nothing but these constants and empty
 * constructors.
 */
using System;

namespace QUATEVIA.API.PP.PSY.PIVOINE
{
	public class Cst
	{
		public Cst()
		{
		}

		#region "Partie indexeurs SQLserver"
		/// <summary>
		/// Each nested class is named after the table its statements target.
		/// </summary>
		public class Index
		{
			public Index(){}

			public class ANO_HOSP
			{
				public const string idxAnoHospId	= "CREATE INDEX idx_ANO_HOSP_IDAMIN ON ANO_HOSP(IDADMIN)";

				public ANO_HOSP(){}
			}

			public class HOSP_PMSI
			{
				public const string idxHospPmsiId	= "CREATE INDEX idx_HOSP_PMSI_IDAMIN ON HOSP_PMSI(IDADMIN)";
				public const string idxHospPmsiNoSej= "CREATE INDEX idx_HOSP_PMSI_NOSEJ ON HOSP_PMSI(NOSEJ)";
				
				public HOSP_PMSI(){}
			}

			public class INFOSEJ
			{
				public const string idxInfoSejNoSej	= "CREATE INDEX idx_INFOSEJ_NOSEJ ON INFOSEJ(NOSEJ)";

				public INFOSEJ(){}
			}

			public class TMPTABCOR
			{
				public const string idxTmpTabCorNoSej		= "CREATE INDEX idx_TMPTABCOR_NOSEJ ON TMPTABCOR(NOSEJ)";

				public TMPTABCOR(){}
			}

			public class ANO_PMSI
			{
				public const string idxAnoPmsiNoSej	= "CREATE INDEX idx_ANO_PMSI_NOSEJ ON ANO_PMSI(NOSEJ)";

				public ANO_PMSI(){}
			}

			/// <summary>
			/// These run against RIM_FIX as imported by ControlRIM_Fix, so each indexed column must
			/// exist in the layout loaded from fix_X.sch.
			/// </summary>
			public class RIM_FIX
			{
				public const string idxIPP			= "CREATE INDEX idx_RIM_FIX_IPP ON RIM_FIX(IPP)";
				public const string idxDATNAISS		= "CREATE INDEX idx_RIM_FIX_DATNAISS ON RIM_FIX(DATNAISS)";
				public const string idxDATENTSEJ	= "CREATE INDEX idx_RIM_FIX_DATENTSEJ ON RIM_FIX(DATENTSEJ)";
				public const string idxDATDEBSEQ	= "CREATE INDEX idx_RIM_FIX_DATDEBSEQ ON RIM_FIX(DATDEBSEQ)";
				public const string idxDATFINSEQ	= "CREATE INDEX idx_RIM_FIX_DATFINSEQ ON RIM_FIX(DATFINSEQ)";

				public RIM_FIX(){}
			}

			/// <summary>
			/// NOBS and ERRCOD are the two columns ControlRIM gives RIM_FIX_ERR when it creates the
			/// table empty.
			/// </summary>
			public class RIM_FIX_ERR
			{
				public const string idxNOBS			= "CREATE INDEX idx_RIM_FIX_NOBS ON RIM_FIX_ERR(NOBS)";
				public const string idxERRCOD		= "CREATE INDEX idx_RIM_FIX_ERRCOD ON RIM_FIX_ERR(ERRCOD)";

				public RIM_FIX_ERR(){}
			}


		}
		#endregion
	}
}
