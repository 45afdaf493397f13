/*
 * Tests that ClGestionErreur, built from a form or from plain names, shows FrmErreur with a
 * message naming the window and procedure, and mails a report. Each test empties the mailbox, runs
 * the call through AppelerEtFermer so the modal window does not block it, then checks the message
 * shown and the mail received.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NorroNo.Tests
{
	public class ClGestionErreurTests
	{
		// la fenêtre d'un programme appelant
		private class FrmClient : Form
		{
			public FrmClient()
			{
				this.Name = "FrmClient";
			}
		}

		public ClGestionErreurTests()
		{
			ClBoiteMail.Vider();
		}

		/// <summary>
		/// Lance l'appel ; pendant que FrmErreur est ouverte en modal, un timer lit son message
		/// et clique sur "Fermer". Rend le message lu, une fois la fenêtre fermée et libérée.
		/// </summary>
		private static string AppelerEtFermer(Action Appel)
		{
			FrmErreur frmErreur = null;
			string sMessage = null;
			// A Windows Forms timer ticks on the UI thread, so it still fires while the modal
			// dialog's message loop runs inside Appel; every 100 ms it looks for a visible
			// FrmErreur.
			using (Timer timer = new Timer())
			{
				timer.Interval = 100;
				timer.Tick += delegate
				{
					frmErreur = Application.OpenForms.OfType<FrmErreur>().FirstOrDefault(f => f.Visible);
					if (frmErreur != null)
					{
						timer.Stop();
						sMessage = FrmErreurTests.Texte(frmErreur, "RTxtMess");
						frmErreur.Controls.OfType<Button>().Single(b => b.Text == "Fermer").PerformClick();
					}
				};
				timer.Start();
				Appel();
			}
			// Appel returns only once the dialog has closed, so the form the timer found must
			// already be disposed by its Fermer button.
			Assert.True(frmErreur.IsDisposed);
			return sMessage;
		}

		[Fact]
		public void SendErreurDUneExceptionAvecProcedure()
		{
			using (FrmClient frm = new FrmClient())
			{
				try
				{
					throw new InvalidOperationException("Stock vide");
				}
				catch (Exception ex)
				{
					string sMessage = AppelerEtFermer(() => new ClGestionErreur(frm).SendErreur(ex, "BtnValider_Click"));
					Assert.Equal("Fenêtre en cours : FrmClient\nRequête en cours : BtnValider_Click\nErreur : " + ex.ToString(), sMessage);
					string sMail = ClBoiteMail.Lire();
					// The class and method in the mail are where the exception was thrown, here
					// the test method itself, not the procedure name passed to SendErreur.
					Assert.Contains("\n - Class : \nClGestionErreurTests\n - Method : \nVoid SendErreurDUneExceptionAvecProcedure()\n", sMail);
					Assert.Contains("\n - Message :\nStock vide\n", sMail);
				}
			}
		}

		[Fact]
		public void SendErreurDUnMessageAvecProcedure()
		{
			string sMessage = AppelerEtFermer(() => new ClGestionErreur("App", "Fen").SendErreur("Montant négatif", "BtnValider_Click"));
			Assert.Equal("Fenêtre en cours : Fen\nRequête en cours : BtnValider_Click\nErreur : Montant négatif", sMessage);
			Assert.Contains("Application : App\nFenêtre en cours : Fen\nRequête en cours : BtnValider_Click\nErreur :\nMontant négatif", ClBoiteMail.Lire());
		}

		[Fact]
		public void NommeLApplicationEtLaFenetre()
		{
			AppelerEtFermer(() => new ClGestionErreur("Fen").SendErreur("Montant négatif"));
			Assert.Contains("Application : " + ClBoiteMail.Produit + "\nFenêtre en cours : Fen\n", ClBoiteMail.Lire());

			// Emptied again because ClBoiteMail.Lire expects exactly one mail in the box.
			ClBoiteMail.Vider();
			using (FrmClient frm = new FrmClient())
			{
				string sMessage = AppelerEtFermer(() => new ClGestionErreur(frm).SendErreur("Montant négatif"));
				Assert.StartsWith("Fenêtre en cours : FrmClient\n", sMessage);
				Assert.Contains("Application : " + frm.ProductName + "\nFenêtre en cours : FrmClient\n", ClBoiteMail.Lire());
			}
		}
	}
}
