using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// les tests partagent un seul affichage et une seule boîte aux lettres
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorroNo.Tests
{
	/// <summary>
	/// Boîte aux lettres de l'adresse de support : le dossier Maildir où stubs/smtp-server
	/// écrit chaque mail reçu (variable d'environnement NORRONO_MAILDIR, posée par tests/run).
	/// </summary>
	internal static class ClBoiteMail
	{
		// sous xunit il n'y a pas d'assembly d'entrée : Application.ProductName, appelé par NorroNo, rend le produit de NorroNo
		public static readonly string Produit = typeof(FrmErreur).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;

		private static string Dossier
		{
			get { return Path.Combine(Environment.GetEnvironmentVariable("NORRONO_MAILDIR"), "new"); }
		}

		public static void Vider()
		{
			foreach (string sFichier in Directory.GetFiles(Dossier))
			{
				File.Delete(sFichier);
			}
		}

		/// <summary>
		/// Le seul mail reçu depuis Vider, en-têtes compris, corps décodé (quoted-printable, Latin-1).
		/// </summary>
		public static string Lire()
		{
			string[] Fichiers = Directory.GetFiles(Dossier);
			Assert.Single(Fichiers);
			string sMail = File.ReadAllText(Fichiers[0], Encoding.GetEncoding("iso-8859-1"));
			Assert.Contains("Content-Type: text/plain; charset=iso-8859-1", sMail);
			sMail = Regex.Replace(sMail, "=\r?\n", "");
			return Regex.Replace(sMail, "=([0-9A-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
		}
	}
}
