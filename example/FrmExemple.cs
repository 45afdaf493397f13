/*
 * A minimal Windows Forms program with a single button. The button's handler divides by zero and
 * passes the exception and its own name to a ClGestionErreur built on this form.
 */
using System;
using System.Windows.Forms;

namespace NorroNo.Exemple
{
	/// <summary>
	/// Un programme appelant : son bouton provoque une erreur et la signale par ClGestionErreur.
	/// </summary>
	public class FrmExemple : Form
	{
		private Button BtnErreur;

		public FrmExemple()
		{
			this.BtnErreur = new Button();
			this.BtnErreur.Location = new System.Drawing.Point(12, 12);
			this.BtnErreur.Name = "BtnErreur";
			this.BtnErreur.Size = new System.Drawing.Size(160, 23);
			this.BtnErreur.Text = "Provoquer une erreur";
			this.BtnErreur.Click += new EventHandler(this.BtnErreur_Click);
			this.ClientSize = new System.Drawing.Size(184, 47);
			this.Controls.Add(this.BtnErreur);
			this.Name = "FrmExemple";
			this.Text = "Exemple";
		}

		private void BtnErreur_Click(object sender, EventArgs e)
		{
			try
			{
				int iZero = 0;
				// Dividing by a variable instead of a literal zero keeps the compiler from
				// rejecting the expression, so a DivideByZeroException is thrown at run time.
				MessageBox.Show((1 / iZero).ToString());
			}
			catch (Exception ex)
			{
				new ClGestionErreur(this).SendErreur(ex, "BtnErreur_Click");
			}
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new FrmExemple());
		}
	}
}
