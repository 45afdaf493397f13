/*
 * Tests FrmErreur directly: the fields it displays, the mail it sends, and what SendMail returns
 * under altered App.config settings. Constructing and disposing a FrmErreur is enough for its mail
 * to arrive, so several tests read the mailbox right after Dispose. Each test starts with an empty
 * mailbox. Helpers read a named control's text, pick a local port with nothing listening, and
 * throw an exception from a separate method so its stack has a distinct frame.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Xunit;

namespace NorroNo.Tests
{
	public class FrmErreurTests
	{
		public FrmErreurTests()
		{
			ClBoiteMail.Vider();
		}

		internal static string Texte(Form frm, string sNom)
		{
			// Searches child controls recursively and takes the first match; a name with no match
			// throws IndexOutOfRangeException.
			return frm.Controls.Find(sNom, true)[0].Text;
		}

		// un port local où rien n'écoute
		private static int PortFerme()
		{
			// Binding to port 0 lets the system pick a free port; stopping the listener at once
			// leaves nothing listening there, so connections to it are refused.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return iPort;
		}

		[Fact]
		public void AfficheLePosteLaDateLeTitreEtChaqueLigne()
		{
			using (FrmErreur frm = new FrmErreur("App", "Division impossible", "Titre", "FrmClient", "SELECT 1"))
			{
				Assert.Equal("Titre", frm.Text);
				Assert.Equal(Dns.GetHostName(), Texte(frm, "TxtNamePC"));
				Assert.True(DateTime.Now - DateTime.Parse(Texte(frm, "TxtDate")) < TimeSpan.FromMinutes(1));
				Assert.Equal("Fenêtre en cours : FrmClient\nRequête en cours : SELECT 1\nErreur : Division impossible", Texte(frm, "RTxtMess"));
			}
			Exception ex = Assert.Throws<InvalidOperationException>(() => Lancer());
			// An empty title falls back to the default caption, and with no window or query given
			// only the Erreur line is shown.
			using (FrmErreur frm = new FrmErreur("App", ex, ""))
			{
				Assert.Equal("Gestion des erreurs", frm.Text);
				Assert.Equal("Erreur : " + ex.ToString(), Texte(frm, "RTxtMess"));
			}
		}

		[Fact]
		public void MailDuMessageAvecSesAccents()
		{
			new FrmErreur("App", "Montant négatif", "Titre", "FrmClient", "SELECT 1").Dispose();
			string sMail = ClBoiteMail.Lire();
			Assert.Contains("To: bug@support.example", sMail);
			Assert.Contains("Subject: Message Erreur Auto (" + ClBoiteMail.Produit + ")", sMail);
			Assert.Contains("Ce message a été envoyé automatiquement", sMail);
			Assert.Contains("Application : App\nTitre : Titre\nFenêtre en cours : FrmClient\nRequête en cours : SELECT 1\nErreur :\nMontant négatif", sMail);
		}

		// hors ligne, pour que la pile de l'exception ait deux méthodes
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Lancer()
		{
			throw new InvalidOperationException("Stock vide");
		}

		[Fact]
		public void MailDeLExceptionLevee()
		{
			try
			{
				Lancer();
			}
			catch (Exception ex)
			{
				new FrmErreur("App", ex).Dispose();
				string sMail = ClBoiteMail.Lire();
				Assert.Contains("\n - Class : \nFrmErreurTests\n - Method : \nVoid Lancer()\n", sMail);
				Assert.Contains("\n - Message :\nStock vide\n", sMail);
				Assert.Contains("\n - StackTrace :\n" + ex.StackTrace, sMail);
				Assert.DoesNotContain("SQL", sMail);
			}
			// une exception jamais levée n'a pas de pile
			ClBoiteMail.Vider();
			new FrmErreur("App", new InvalidOperationException("Stock vide")).Dispose();
			Assert.Contains("\n - Class : \n\n - Method : \n\n", ClBoiteMail.Lire());
		}

		/// <summary>
		/// SendMail sous un autre réglage de l'App.config : sous Mono, ConfigurationManager.AppSettings
		/// rend une copie en lecture seule, on change donc la configuration qu'elle copie.
		/// </summary>
		private static bool SendMailAvec(string sCle, string sValeur)
		{
			// Reaches the non-public ConfigurationSystem and its Configuration through reflection
			// so the appSettings entry can be edited in place.
			object Systeme = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			KeyValueConfigurationElement Reglage = ((Configuration)Systeme.GetType().GetProperty("Configuration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Systeme)).AppSettings.Settings[sCle];
			string sAncienne = Reglage.Value;
			Reglage.Value = sValeur;
			try
			{
				using (FrmErreur frm = new FrmErreur("App", "Division impossible"))
				{
					return frm.SendMail();
				}
			}
			finally
			{
				// Restored in finally so that a failing SendMail cannot leave the changed setting
				// in place for later tests.
				Reglage.Value = sAncienne;
			}
		}

		[Fact]
		public void SendMailRendFauxSansServeurOuSansChiffrement()
		{
			Assert.False(SendMailAvec("SmtpPort", PortFerme().ToString()));
			// stubs/smtp-server n'offre pas STARTTLS : le rapport ne part pas en clair
			Assert.False(SendMailAvec("SmtpSsl", "true"));
			using (FrmErreur frm = new FrmErreur("App", "Division impossible"))
			{
				// With the configuration unchanged, the local test SMTP server accepts the mail,
				// so the same call returns true.
				Assert.True(frm.SendMail());
			}
		}

		[Fact]
		public void MailDUneSqlExceptionSansLaSourceDeNetFramework()
		{
			// Opening a connection to a closed port with a two-second timeout makes Open throw a
			// SqlException quickly.
			SqlException ex = Assert.Throws<SqlException>(() => new SqlConnection("Data Source=127.0.0.1," + PortFerme() + ";Connect Timeout=2").Open());
			// sous Mono la source d'une SqlException est toujours "Core .Net SqlClient Data Provider" (ex.Source = … n'y change rien)
			new FrmErreur("App", ex).Dispose();
			string sMail = ClBoiteMail.Lire();
			Assert.Contains("\n - Source :\nCore .Net SqlClient Data Provider\n", sMail);
			Assert.DoesNotContain("SQL Server", sMail);
		}
	}
}
