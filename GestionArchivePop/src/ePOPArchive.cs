/*
 * Builds a two-level zip archive and can check one afterwards. The caller adds file paths with
 * ajoutFichier, sets the descriptive properties and ArchiveFilePath, then calls construitArchive.
 * That method zips the listed files into data.zip in the temp directory, writes desc.xml from the
 * properties, and writes data.mnf and desc.mnf holding each file's hash from CalculHashFile. It
 * then zips these four files into ArchiveFilePath. verifieArchive extracts those four entries from
 * a given archive and compares each manifest with a recomputed hash, and razArchive clears the
 * instance so it can build another archive.
 */
using System.IO;
using System.Xml;
using System.CodeDom.Compiler;

namespace GestionArchivePop
{
	public class ePOPArchive
	{
		#region variables d'instance 
		/// <summary>
		/// These descriptive values are written as-is into desc.xml by construitArchive. They stay
		/// null until set, and razArchive returns them to null.
		/// </summary>
		private string		finess;
		private string		annee;
		private	string		applicationGeneratrice;
		private	string		signatureApplicationGeneratrice;
		private	string		champPMSI;
		private	string		applicationCible;
		private	string		periode;
		private string		typeArchive;
		private string		statut;
		private string		nbPartiesArchive;
		private string		numeroArchive;
		private string		datafileName;
		private string		archiveID;


		/// <summary>
		/// Destination of the outer zip produced by construitArchive; it must be set before that
		/// call.
		/// </summary>
		private	string		archiveFilePath;
		/// <summary>
		/// Paths in the order they were added; construitArchive joins them with newlines for
		/// ZipLOF.
		/// </summary>
		private System.Collections.ArrayList				aListeFichiers;
		

		/// <summary>
		/// Used twice in construitArchive: once for the inner data.zip and once for the outer
		/// archive.
		/// </summary>
		private QUATEVIA.API.PP.UTILS.QuateviaZipLib OGestionZip;
		/// <summary>
		/// Shared by construitArchive, which writes the manifests, and verifieArchive, which
		/// recomputes the hashes, so both sides use the same hash.
		/// </summary>
		private	UtilPOP.ControlIntegrite					OControlIntegrite;
		#endregion
		#region accesseurs


		public	string Finess 
		{
			get
			{
				return finess;
			}
			set
			{
				finess = value;
			}
		}

		public	string Annee 
		{
			get
			{
				return annee;
			}
			set
			{
				annee = value;
			}
		}

		public	string ApplicationGeneratrice
		{
			get
			{
				return applicationGeneratrice;
			}
			set
			{
				applicationGeneratrice = value;
			}
		}

		public	string SignatureApplicationGeneratrice
		{
			get
			{
				return signatureApplicationGeneratrice;
			}
			set
			{
				signatureApplicationGeneratrice = value;
			}
		}

		public	string ChampPMSI
		{
			get
			{
				return champPMSI;
			}
			set
			{
				champPMSI = value;
			}
		}

		public	string ApplicationCible
		{
			get
			{
				return applicationCible;
			}
			set
			{
				applicationCible = value;
			}
		}

		public	string Periode
		{
			get
			{
				return periode;
			}
			set
			{
				periode = value;
			}
		}

		public	string TypeArchive
		{
			get
			{
				return typeArchive;
			}
			set
			{
				typeArchive = value;
			}
		}

		
		public	string ArchiveFilePath
		{
			get
			{
				return archiveFilePath;
			}
			set
			{
				archiveFilePath = value;
			}
		}

		public	string Statut
		{
			get
			{
				return statut;
			}
			set
			{
				statut = value;
			}
		}

		public	string NbPartiesArchive
		{
			get
			{
				return nbPartiesArchive;
			}
			set
			{
				nbPartiesArchive = value;
			}
		}

		public	string NumeroArchive
		{
			get
			{
				return numeroArchive;
			}
			set
			{
				numeroArchive = value;
			}
		}

		public	string DatafileName
		{
			get
			{
				return datafileName;
			}
			set
			{
				datafileName = value;
			}
		}

		public	string ArchiveID
		{
			get
			{
				return archiveID;
			}
			set
			{
				archiveID = value;
			}
		}
		#endregion

		//constructeur
		public ePOPArchive()
		{
			aListeFichiers			= new System.Collections.ArrayList();
			OGestionZip				= new QUATEVIA.API.PP.UTILS.QuateviaZipLib();
			OControlIntegrite		= new UtilPOP.ControlIntegrite();
		}
		/// <summary>
		/// The path is stored as given, with no check for existence or duplicates; a duplicate is
		/// passed to ZipLOF twice.
		/// </summary>
		public	void ajoutFichier(string sFilePath)
		{
			aListeFichiers.Add(sFilePath);
		}
		
		//construit l'archive 
		public	void construitArchive()
		{
			// With keepFiles false and each work file added with keepFile false, the final Delete
			// removes all four. TempDir plus a bare file name works because GetTempPath returns a
			// path ending with a separator.
			TempFileCollection aListeFichiersTemporaires = new TempFileCollection(System.IO.Path.GetTempPath(), false);

			//generation du nom des fichiers temporaires d'archives
			aListeFichiersTemporaires.AddFile(aListeFichiersTemporaires.TempDir+"data.zip"  , false);
			aListeFichiersTemporaires.AddFile(aListeFichiersTemporaires.TempDir+"desc.xml"  , false);
			aListeFichiersTemporaires.AddFile(aListeFichiersTemporaires.TempDir+"data.mnf"  , false);
			aListeFichiersTemporaires.AddFile(aListeFichiersTemporaires.TempDir+"desc.mnf"  , false);
			//génération de la liste de fichiers à mettre dans le fichier  data.zip
			string		liste =  "";
			int			i	= 0;

			// A newline goes only before the second and later entries. For a.txt then b.txt this
			// gives "a.txt\nb.txt"; an empty list leaves liste as "".
			foreach (string unFileName in aListeFichiers)
			{
				if (i == 0)
				{
					liste = liste + unFileName;
				}
				else
				{
					liste = liste +"\n"+unFileName;
				}
				i++;
			}

			//génère le fichier zip contenant les fichiers de la structures de donnees
			OGestionZip.ZipLOF (aListeFichiersTemporaires.TempDir+"data.zip", liste);

			//génère le fichier desc.xml contenant la description de la structure de donnees
			XmlWriter oFichierDesc = null;
			// Encoding.Default is the system's default encoding, and WriteStartDocument(true)
			// declares the document standalone. Elements are written under ArchivePOP in the fixed
			// order below.
			oFichierDesc = new XmlTextWriter (aListeFichiersTemporaires.TempDir+"desc.xml", System.Text.Encoding.Default);
				oFichierDesc.WriteStartDocument (true);
				oFichierDesc.WriteStartElement ("ArchivePOP");
					//Finess :
					oFichierDesc.WriteStartElement ("Finess");
					// CDATA keeps characters such as < or & in the value from needing escaping.
					oFichierDesc.WriteCData (finess);
					oFichierDesc.WriteEndElement ();

					//année :
					oFichierDesc.WriteStartElement ("Annee");
					oFichierDesc.WriteCData (annee);
					oFichierDesc.WriteEndElement ();

					//type d'achive
					oFichierDesc.WriteStartElement ("TypeArchive");
					oFichierDesc.WriteCData (typeArchive);
					oFichierDesc.WriteEndElement ();

					//application cible
					oFichierDesc.WriteStartElement ("ApplicationCible");
					oFichierDesc.WriteCData (applicationCible);
					oFichierDesc.WriteEndElement ();

					//application génératrice
					oFichierDesc.WriteStartElement ("ApplicationGeneratrice");
					oFichierDesc.WriteCData (applicationGeneratrice);
					oFichierDesc.WriteEndElement ();

					//signature application generatrice
					oFichierDesc.WriteStartElement ("SignatureApplicationGeneratrice");
					oFichierDesc.WriteCData (signatureApplicationGeneratrice);
					oFichierDesc.WriteEndElement ();

					//période
					oFichierDesc.WriteStartElement ("Periode");
					oFichierDesc.WriteCData (periode);
					oFichierDesc.WriteEndElement ();

					//champPMSI
					oFichierDesc.WriteStartElement ("ChampPMSI");
					oFichierDesc.WriteCData (champPMSI);
					oFichierDesc.WriteEndElement ();

					//statut
					oFichierDesc.WriteStartElement ("Statut");
					oFichierDesc.WriteCData (statut);
					oFichierDesc.WriteEndElement ();

					//nombre de parties de l'archive
					oFichierDesc.WriteStartElement ("NbPartiesArchive");
					oFichierDesc.WriteCData (nbPartiesArchive);
					oFichierDesc.WriteEndElement ();

					//numéro de l'archive
					oFichierDesc.WriteStartElement ("NumeroArchive");
					oFichierDesc.WriteCData (numeroArchive);
					oFichierDesc.WriteEndElement ();

					//nom du fichier de données
					oFichierDesc.WriteStartElement ("DatafileName");
					oFichierDesc.WriteCData (datafileName);
					oFichierDesc.WriteEndElement ();

					//identifiant de l'archive
					oFichierDesc.WriteStartElement ("ArchiveID");
					oFichierDesc.WriteCData (archiveID);
					oFichierDesc.WriteEndElement ();

				// WriteEndDocument also closes the still-open ArchivePOP element.
				oFichierDesc.WriteEndDocument();

			oFichierDesc.Flush();
			// desc.xml must be flushed and closed before desc.mnf is computed from it; otherwise
			// the hash could cover an incomplete file.
			oFichierDesc.Close ();

			//génération des fichiers MNF.
			StreamWriter	oFichierMD5Data	= new StreamWriter (aListeFichiersTemporaires.TempDir+"data.mnf",false);
			// data.zip is already complete at this point, so the manifest holds the hash of the
			// final inner zip. Write adds no newline, which matters for the exact comparison in
			// verifieArchive.
			oFichierMD5Data.Write(OControlIntegrite.CalculHashFile(aListeFichiersTemporaires.TempDir+"data.zip"));
			oFichierMD5Data.Close ();

			StreamWriter	oFichierMD5Desc	= new StreamWriter (aListeFichiersTemporaires.TempDir+"desc.mnf",false);
			oFichierMD5Desc.Write(OControlIntegrite.CalculHashFile(aListeFichiersTemporaires.TempDir+"desc.xml"));
			// Next, the four work files are zipped into ArchiveFilePath, listed one per line in a
			// fixed order, and then deleted through the collection.
			oFichierMD5Desc.Close ();

			//compression et genere le fichier en sortie.
			OGestionZip.ZipLOF(ArchiveFilePath, aListeFichiersTemporaires.TempDir+"data.zip\n" +aListeFichiersTemporaires.TempDir+"data.mnf\n" +
				aListeFichiersTemporaires.TempDir+"desc.xml\n"+aListeFichiersTemporaires.TempDir+"desc.mnf");
			
			//efface les fichiers de travail
			aListeFichiersTemporaires.Delete();
		}

		/// <summary>
		/// Rouvre l'archive construite et vérifie qu'elle contient data.zip, data.mnf, desc.xml et
		/// desc.mnf, et que chaque manifeste contient l'empreinte de son fichier.
		/// </summary>
		public	void verifieArchive(string sArchivePath)
		{
			// A random folder name keeps this extraction apart from construitArchive's fixed
			// work-file names and from other verifications.
			string sRepTemp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(sRepTemp);
			try
			{
				// Entries are looked up by exact name. The first one missing raises an exception
				// naming it, so the check stops before any hash comparison.
				using (System.IO.Compression.ZipArchive oZip = System.IO.Compression.ZipFile.OpenRead(sArchivePath))
				{
					foreach (string sNom in new string[] {"data.zip", "data.mnf", "desc.xml", "desc.mnf"})
					{
						System.IO.Compression.ZipArchiveEntry oEntree = oZip.GetEntry(sNom);
						if (oEntree == null)
							throw new System.Exception("Archive incomplète : " + sNom + " absent de " + sArchivePath);
						// ExtractToFile without overwrite would fail on an existing file; the
						// folder is new and empty, so each name is written once.
						System.IO.Compression.ZipFileExtensions.ExtractToFile(oEntree, Path.Combine(sRepTemp, sNom));
					}
				}
				// chaque manifeste contient l'empreinte de son fichier
				foreach (string[] aPaire in new string[][] {new string[] {"data.zip", "data.mnf"}, new string[] {"desc.xml", "desc.mnf"}})
				{
					// The manifest text is compared exactly with the recomputed hash. Any extra
					// whitespace or differing case in the manifest counts as altered.
					if (File.ReadAllText(Path.Combine(sRepTemp, aPaire[1])) != OControlIntegrite.CalculHashFile(Path.Combine(sRepTemp, aPaire[0])))
						throw new System.Exception("Archive altérée : l'empreinte de " + aPaire[0] + " ne correspond pas à " + aPaire[1]);
				}
			}
			finally
			{
				// Runs whether verification passes or throws, removing the folder and every
				// extracted file.
				Directory.Delete(sRepTemp, true);
			}
		}

		/// <summary>
		/// Vide la liste des fichiers et les valeurs descriptives pour repartir d'une archive vierge.
		/// </summary>
		public	void razArchive()
		{
			// ArchiveFilePath is cleared as well and must be set again before the next
			// construitArchive. The zip and hash helpers are kept.
			aListeFichiers.Clear();
			finess = annee = applicationGeneratrice = signatureApplicationGeneratrice = null;
			champPMSI = applicationCible = periode = typeArchive = archiveFilePath = null;
			statut = nbPartiesArchive = numeroArchive = datafileName = archiveID = null;
		}
	}
}
