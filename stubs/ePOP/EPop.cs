// Stand-in for the companion program e-POP, which these machines lack. Like the real one, it
// reads the archive to take from [export] nomfic in the epop.ini beside it (written there by
// PIVOINE's "Ajouter dans le panier d'e-POP"), and adds that archive to its basket: a copy in
// the folder "panier" beside it. It says what it took on its standard output.
using System;
using System.IO;

class EPop
{
	static int Main()
	{
		// started as "<folder>\e-POP.exe", its own path may hold backslashes
		string dir = Path.GetDirectoryName(typeof(EPop).Assembly.Location.Replace('\\', '/'));
		string section = "", nomfic = null;
		foreach (string raw in File.ReadAllLines(Path.Combine(dir, "epop.ini")))
		{
			string line = raw.Trim();
			if (line.StartsWith("["))
				section = line.Trim('[', ']').Trim();
			else if (string.Compare(section, "export", true) == 0 && line.Contains("="))
			{
				string[] kv = line.Split(new char[] { '=' }, 2);
				if (string.Compare(kv[0].Trim(), "nomfic", true) == 0)
					nomfic = kv[1].Trim();
			}
		}
		if (string.IsNullOrEmpty(nomfic))
		{
			Console.Error.WriteLine("e-POP : pas d'archive indiquée dans " + Path.Combine(dir, "epop.ini"));
			return 1;
		}
		// the path was written by a Windows program and may hold backslashes
		string archive = Path.DirectorySeparatorChar == '/' ? nomfic.Replace('\\', '/') : nomfic;
		string panier = Path.Combine(dir, "panier");
		Directory.CreateDirectory(panier);
		File.Copy(archive, Path.Combine(panier, Path.GetFileName(archive)), true);
		Console.WriteLine("e-POP : archive " + Path.GetFileName(archive) + " ajoutée au panier " + panier);
		return 0;
	}
}
