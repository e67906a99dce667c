using System.Windows.Forms;
namespace PIVOINE
{
    public class Moteur
    {
        //gestion de la prise en compte du temps pris lors d'un calcul
        public static int _tempsCalcule = 0;
        /// <summary>
        /// One static value shared by all callers; the public field also allows direct writes.
        /// </summary>
        public static int TempsCalcule
        {
            get { return _tempsCalcule; }
            set { _tempsCalcule = value; }
        }
    }
    }
