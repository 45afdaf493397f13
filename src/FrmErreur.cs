/*
 * Shows an error dialog and, while the dialog is still being built, emails a report of the same
 * error. Each constructor stores an application label and either a message or an exception. It can
 * also store a title, a window name and a query string, then calls AffInfo. AffInfo fills the
 * read-only boxes with the host name, the current time and those details, then calls SendMail.
 * SendMail rebuilds the report from the same fields and sends it through an SMTP client whose
 * settings come from appSettings. AffInfo ignores the value SendMail returns, so the dialog looks
 * the same whether or not the mail was sent.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Data.SqlClient;
using System.Diagnostics;

using System.Net.Mail;
using System.Security.Principal;

namespace NorroNo
{
	public class FrmErreur : System.Windows.Forms.Form
	{
		/// <summary>
		/// No constructor sets both Message and Excep, but the code that shows the error checks
		/// Message first.
		/// </summary>
		private string Message;
		private string Titre;
		private string Fenetre;
		private string Requete;
		private string sApplication;
		private Exception Excep;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox TxtDate;
		private System.Windows.Forms.TextBox TxtNamePC;
		private System.Windows.Forms.Button BtnClose;
		private System.Windows.Forms.GroupBox GrpBTime;
		private System.Windows.Forms.RichTextBox RTxtMess;
		private System.Windows.Forms.GroupBox GrpBNomPoste;
		private System.Windows.Forms.GroupBox GrpBInfo;
		private System.Windows.Forms.GroupBox GrpBDetailErr;

		/// <summary>
		/// InitializeComponent must run first because AffInfo writes into the controls it creates.
		/// The fields must be set before AffInfo, because AffInfo reads them and triggers the mail.
		/// </summary>
		public FrmErreur(string _App, string Message)
		{
			InitializeComponent();
			sApplication = _App;
			this.Message = Message;
			AffInfo();
		}
		public FrmErreur(string _App, string Message, string Titre)
		{
			InitializeComponent();
			sApplication = _App;
			this.Message = Message;
			this.Titre = Titre;
			AffInfo();
		}
		public FrmErreur(string _App, string Message, string Titre, string Fenetre)
		{
			InitializeComponent();
			sApplication = _App;
			this.Message = Message;
			this.Titre = Titre;
			this.Fenetre = Fenetre;
			AffInfo();
		}
		public FrmErreur(string _App, string Message, string Titre, string Fenetre, string Requete)
		{
			InitializeComponent();
			sApplication = _App;
			this.Message = Message;
			this.Titre = Titre;
			this.Fenetre = Fenetre;
			this.Requete = Requete;
			AffInfo();
		}
		public FrmErreur(string _App, Exception Ex)
		{
			InitializeComponent();
			sApplication = _App;
			Excep = Ex;
			AffInfo();
		}
		public FrmErreur(string _App, Exception Ex, string Titre)
		{
			InitializeComponent();
			sApplication = _App;
			Excep = Ex;
			this.Titre = Titre;
			AffInfo();
		}
		public FrmErreur(string _App, Exception Ex, string Titre, string Fenetre)
		{
			InitializeComponent();
			sApplication = _App;
			Excep = Ex;
			this.Titre = Titre;
			this.Fenetre = Fenetre;
			AffInfo();
		}
		public FrmErreur(string _App, Exception Ex, string Titre, string Fenetre, string Requete)
		{
			InitializeComponent();
			sApplication = _App;
			Excep = Ex;
			this.Titre = Titre;
			this.Fenetre = Fenetre;
			this.Requete = Requete;
			AffInfo();
		}

		/// <summary>
		/// Lines are appended in a fixed order: window, then query, then error. For example,
		/// Fenetre "Clients" and Message "timeout" give "Fenêtre en cours : Clients\nErreur :
		/// timeout". A title replaces the form caption only when it is non-empty.
		/// </summary>
		private void AffInfo()
		{
			TxtNamePC.Text = System.Net.Dns.GetHostName();
			TxtDate.Text = System.DateTime.Now.ToString();

			if (Titre != null)
			{
				if (Titre.Length > 0)
				{
					this.Text = Titre;
				}
			}
			if (Fenetre != null)
			{
				if (Fenetre.Length > 0)
				{
					this.RTxtMess.Text += "Fenêtre en cours : " + Fenetre + "\n";
				}
			}
			if (Requete != null)
			{
				if (Requete.Length > 0)
				{
					this.RTxtMess.Text += "Requête en cours : " + Requete + "\n";
				}
			}
			// Unlike the other fields, Message is not checked for length, so an empty message
			// still writes "Erreur : ".
			if (Message != null)
			{
				this.RTxtMess.Text += "Erreur : " + Message;
			}
			else if (Excep != null)
			{
				this.RTxtMess.Text += "Erreur : " + Excep.ToString();
			}

			SendMail();
		}

		private void BtnClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Returns true when Send completes and false when Send throws anything. The finally block
		/// disposes the message and the client in both cases.
		/// </summary>
		public bool SendMail()
		{
			MailMessage mail = new MailMessage();

			mail.From = new MailAddress("bug@sender.example");
			mail.To.Add(new MailAddress("bug@support.example"));
			mail.SubjectEncoding = Encoding.GetEncoding("iso-8859-1");
			mail.Subject = "Message Erreur Auto (" + Application.ProductName + ")";
			mail.BodyEncoding = Encoding.GetEncoding("iso-8859-1");

			string strBody = "Ce message a été envoyé automatiquement, vous ne pouvez pas y répondre \n";
			strBody += "\nOrdinateur : " + System.Net.Dns.GetHostName() + "\n";
			strBody += "Date : " + System.DateTime.Now.ToString() + "\n";
			// The identity is disposed as soon as its name has been read; it is not used after
			// that.
			WindowsIdentity Identite = WindowsIdentity.GetCurrent();
			if (Identite.Name.Length > 0)
			{
				strBody += "Utilisateur : " + Identite.Name + "\n";
			}
			Identite.Dispose();

			// Without an exception, the body lists the label (or N/A when the label is empty), the
			// title, the window, the query and the message. With an exception, the body uses
			// Application.ProductName instead of the label and leaves out the title, window and
			// query.
			if (Excep == null)
			{
				if (sApplication.Length>0)
				{
					strBody += "Application : " + sApplication + "\n";
				}
				else
				{
					strBody += "Application : N/A\n";
				}

				if ((Titre != null) && (Titre.Length > 0))
				{
					strBody += "Titre : " + Titre + "\n";
				}
				if ((Fenetre != null) && Fenetre.Length > 0)
				{
					strBody += "Fenêtre en cours : " + Fenetre + "\n";
				}
				if ((Requete != null) && Requete.Length > 0)
				{
					strBody += "Requête en cours : " + Requete + "\n";
				}
				if (Message != null)
				{
					strBody += "Erreur :\n" + Message;
				}
			}
			else
			{
				// Passing true asks for file, line and column data. When no symbols are available
				// these read as 0.
				StackTrace st = new StackTrace(Excep, true);

				strBody += "\n - Application : \n" + Application.ProductName;
				// The first frame is the throw point. An exception that was never thrown has no
				// frame, and the null-conditional leaves these fields empty.
				strBody += "\n - Class : \n" + st.GetFrame(0)?.GetMethod().ReflectedType.Name;
				strBody += "\n - Method : \n" + st.GetFrame(0)?.GetMethod().ToString();
				strBody += "\n - Ligne Erreur : \n" + st.GetFrame(0)?.GetFileLineNumber().ToString();
				strBody += "\n - Colonne Erreur : \n" + st.GetFrame(0)?.GetFileColumnNumber().ToString();

				// SQL details are added only when Source exactly equals the SqlClient provider
				// name. The cast to SqlException depends on that match.
				if (Excep.Source == ".Net SqlClient Data Provider")
				{
					strBody += "\n - Procedure SQL : \n" + ((SqlException)Excep).Procedure;
					strBody += "\n - SQL Server : \n" + ((SqlException)Excep).Server;
					strBody += "\n - SQL Lg Error : \n" + ((SqlException)Excep).LineNumber.ToString();
					strBody += "\n - SQL Error : \n" + ((SqlException)Excep).Errors.ToString();
				}
				strBody += "\nErreur :";
				strBody += "\n - Message :\n" + Excep.Message;
				strBody += "\n - Source :\n" + Excep.Source;
				strBody += "\n - TargetSite :\n" + Excep.TargetSite?.ToString();
				strBody += "\n - Texte :\n" + Excep.ToString();
				strBody += "\n - StackTrace :\n" + Excep.StackTrace;

			}
			mail.Body = strBody;

			// Host, port and SSL come from appSettings, with defaults when a key is missing. A
			// port or SSL value that does not parse makes int.Parse or bool.Parse throw here,
			// before the try block, so the method does not return false in that case.
			SmtpClient smtp = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"] ?? "smtp.mailhost.example");
			smtp.Port = int.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"] ?? "587");
			smtp.EnableSsl = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpSsl"] ?? "true");
			smtp.Credentials = new System.Net.NetworkCredential("bug@sender.example", System.Configuration.ConfigurationManager.AppSettings["SmtpPassword"]);

			try
			{
				smtp.Send(mail);
				return (true);
			}
			catch
			{
				return (false);
			}
			finally
			{
				mail.Dispose();
				smtp.Dispose();
			}
		}

		/// <summary>
		/// Releases the designer container when disposing explicitly, then lets the base form
		/// dispose its controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Setting equal minimum and maximum sizes keeps the dialog at one fixed size, and the
		/// Close button is its only action.
		/// </summary>
		private void InitializeComponent()
		{
			this.TxtDate = new System.Windows.Forms.TextBox();
			this.TxtNamePC = new System.Windows.Forms.TextBox();
			this.BtnClose = new System.Windows.Forms.Button();
			this.GrpBTime = new System.Windows.Forms.GroupBox();
			this.RTxtMess = new System.Windows.Forms.RichTextBox();
			this.GrpBNomPoste = new System.Windows.Forms.GroupBox();
			this.GrpBInfo = new System.Windows.Forms.GroupBox();
			this.GrpBDetailErr = new System.Windows.Forms.GroupBox();
			this.GrpBTime.SuspendLayout();
			this.GrpBNomPoste.SuspendLayout();
			this.GrpBInfo.SuspendLayout();
			this.GrpBDetailErr.SuspendLayout();
			this.SuspendLayout();
			//
			// TxtDate
			//
			this.TxtDate.Location = new System.Drawing.Point(8, 16);
			this.TxtDate.Name = "TxtDate";
			this.TxtDate.ReadOnly = true;
			this.TxtDate.Size = new System.Drawing.Size(336, 20);
			this.TxtDate.TabIndex = 1;
			//
			// TxtNamePC
			//
			this.TxtNamePC.Location = new System.Drawing.Point(8, 16);
			this.TxtNamePC.Name = "TxtNamePC";
			this.TxtNamePC.ReadOnly = true;
			this.TxtNamePC.Size = new System.Drawing.Size(336, 20);
			this.TxtNamePC.TabIndex = 0;
			//
			// BtnClose
			// 
			this.BtnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.BtnClose.Location = new System.Drawing.Point(286, 349);
			this.BtnClose.Name = "BtnClose";
			this.BtnClose.Size = new System.Drawing.Size(75, 22);
			this.BtnClose.TabIndex = 5;
			this.BtnClose.Text = "Fermer";
			this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
			//
			// GrpBTime
			//
			this.GrpBTime.Controls.Add(this.TxtDate);
			this.GrpBTime.Location = new System.Drawing.Point(8, 56);
			this.GrpBTime.Name = "GrpBTime";
			this.GrpBTime.Size = new System.Drawing.Size(352, 40);
			this.GrpBTime.TabIndex = 1;
			this.GrpBTime.TabStop = false;
			this.GrpBTime.Text = "Date et heure";
			//
			// RTxtMess
			//
			this.RTxtMess.Location = new System.Drawing.Point(8, 16);
			this.RTxtMess.Name = "RTxtMess";
			this.RTxtMess.ReadOnly = true;
			this.RTxtMess.Size = new System.Drawing.Size(344, 215);
			this.RTxtMess.TabIndex = 1;
			this.RTxtMess.Text = "";
			//
			// GrpBNomPoste
			//
			this.GrpBNomPoste.Controls.Add(this.TxtNamePC);
			this.GrpBNomPoste.Location = new System.Drawing.Point(8, 16);
			this.GrpBNomPoste.Name = "GrpBNomPoste";
			this.GrpBNomPoste.Size = new System.Drawing.Size(352, 40);
			this.GrpBNomPoste.TabIndex = 0;
			this.GrpBNomPoste.TabStop = false;
			this.GrpBNomPoste.Text = "Nom du poste";
			//
			// GrpBInfo
			//
			this.GrpBInfo.Controls.Add(this.GrpBTime);
			this.GrpBInfo.Controls.Add(this.GrpBNomPoste);
			this.GrpBInfo.Location = new System.Drawing.Point(2, 2);
			this.GrpBInfo.Name = "GrpBInfo";
			this.GrpBInfo.Size = new System.Drawing.Size(368, 104);
			this.GrpBInfo.TabIndex = 4;
			this.GrpBInfo.TabStop = false;
			this.GrpBInfo.Text = "Information du poste de travail en cours";
			//
			// GrpBDetailErr
			//
			this.GrpBDetailErr.Controls.Add(this.RTxtMess);
			this.GrpBDetailErr.Location = new System.Drawing.Point(2, 106);
			this.GrpBDetailErr.Name = "GrpBDetailErr";
			this.GrpBDetailErr.Size = new System.Drawing.Size(360, 237);
			this.GrpBDetailErr.TabIndex = 3;
			this.GrpBDetailErr.TabStop = false;
			this.GrpBDetailErr.Text = "Description de l\'erreur";
			//
			// FrmErreur
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(365, 375);
			this.Controls.Add(this.BtnClose);
			this.Controls.Add(this.GrpBInfo);
			this.Controls.Add(this.GrpBDetailErr);
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(381, 414);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(381, 414);
			this.Name = "FrmErreur";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Gestion des erreurs";
			this.GrpBTime.ResumeLayout(false);
			this.GrpBTime.PerformLayout();
			this.GrpBNomPoste.ResumeLayout(false);
			this.GrpBNomPoste.PerformLayout();
			this.GrpBInfo.ResumeLayout(false);
			this.GrpBDetailErr.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
