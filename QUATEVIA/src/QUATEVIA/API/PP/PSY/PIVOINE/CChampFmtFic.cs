/*
 * Holds the description of one field of a file format: its name, size, control type and control
 * reference with that reference's size, its alignment, whether it is optional, and an error
 * message. It has no logic of its own. Each property reads and writes one backing field, so
 * callers can fill and read it in any order.
 */
using System;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.Xml.XPath;

namespace QUATEVIA.API.PP.PSY.PIVOINE
{
    /// <summary>
    /// 
    /// Champ de déscription du format de fichier avec pour chaque le type
    /// de source de controle (texte, xml ou autres ..), la source, les gabarits
    /// , la taille ....
    /// 
    /// </summary>
    public class CChampFmtFic
    {
        /// <summary>
        /// Defaults to false, so a field counts as mandatory unless Optionnel is set.
        /// </summary>
        private bool optionnel;
        /// <summary>
        /// This field is public and also exposed through ErrMessage, so both reach the same value.
        /// Unlike the other strings, it starts as null rather than empty.
        /// </summary>
        public String errmess;

        private String sNomChamp = String.Empty;
        private int iTaille = 0;
        private String sTypeCtl = String.Empty;
        private String sRefCtl = String.Empty;
        private int iTailleRefCtl = 0;
        private String sCadrage = String.Empty;

        // décls accesseurs/modificateurs
        public String NomChamp
        {
            get { return sNomChamp; }
            set { sNomChamp = value; }
        }

        public int Taille
        {
            get { return iTaille; }
            set { iTaille = value; }
        }

        public String TypeCtl
        {
            get { return sTypeCtl; }
            set { sTypeCtl = value; }
        }

        public String RefCtl
        {
            get { return sRefCtl; }
            set { sRefCtl = value; }
        }

        public int TailleRefCtl
        {
            get { return iTailleRefCtl; }
            set { iTailleRefCtl = value; }
        }

        public String Cadrage
        {
            get { return sCadrage; }
            set { sCadrage = value; }
        }

        public bool Optionnel
        {
            get { return optionnel;  }
            set { optionnel = value;  }
        }
        
        public String ErrMessage
        {
            get {return errmess; }
            set { errmess = value; }
        }
    }
}
