using System;
using System.Diagnostics;
using System.Windows.Forms;



namespace NorroNo
{
    public class ClGestionErreur
    {

        // ************* Déclaration interne ************
        // Nom de l application en cours
        private string FenetreEnCours;
        private string sAppEnCours;

        // le nom de l'application en cours
        private string AppEnCours
        {
            // When no application name was set, this falls back to Application.ProductName, while
            // the public ApplicationEnCours getter still returns the raw null.
            get
            {
                if (sAppEnCours == null)
                {
                    return Application.ProductName;
                }
                else
                {
                    return sAppEnCours;
                }
            }
        }
        //*************** Déclaration publique *************

        // nom de la fenetre en cours
        public string Fenetre
        {
            // A null window name is resolved from the call stack on every read, so the result
            // depends on the thread that reads the property, not on where the object was created.
            get
            {
                if (this.FenetreEnCours != null)
                {
                    return this.FenetreEnCours;
                }
                else
                {
                    StackTrace st = new StackTrace();
                    System.Reflection.MethodBase mb;
                    // on recupere la premiere fonction de la pile d'appel
                    mb = st.GetFrame(st.FrameCount - 1).GetMethod();

                    // on recupere le nom de sa classe d'origine
                    string sFenetre = mb.ReflectedType.Name;
                    return  sFenetre;

                }
            }
            set { FenetreEnCours =value; }
        }


        // nom de l application en cours
        public string ApplicationEnCours
        {
            set { sAppEnCours = value; }
            get {  return sAppEnCours; } 
        }


        // ********** constructeur de class *************
/// <summary>
/// indiquer le nom de la fenêtre pour la class en cours
/// ************pour WINDOWS FORME Application***********
/// </summary>
        public ClGestionErreur(string Fenetre)
        {
          this.FenetreEnCours=Fenetre;
        }

        /// <summary>
        /// indiquer le nom de la fenêtre pour la class en cours et le nom de l'application
        /// ************pour WINDOWS FORME Application****
        /// </summary>
        public ClGestionErreur(string _Application,string Fenetre)
        {
            this.FenetreEnCours = Fenetre;
            this.sAppEnCours=_Application;
        }

        /// <summary>
        /// pour un formulaire (WINDOWS FORME) il est inutile de préciser le nom de la fonction et le nom de l'application
        /// ************pour WINDOWS FORME Application***********
        /// </summary>
        public  ClGestionErreur(object sender)
        {
            // The sender is cast straight to Form, so a non-Form sender throws
            // InvalidCastException and a null sender throws NullReferenceException, here in the
            // constructor.
            this.FenetreEnCours = ((Form)sender).Name;
            this.sAppEnCours = ((Form)sender).ProductName;
        }


        //***********Method **************
        public void SendErreur(Exception Ex)
        {

            FrmErreur frmErreur = new FrmErreur(this.AppEnCours, Ex, "", this.Fenetre);
            // ShowDialog blocks until the error dialog is closed, and Dispose is required
            // afterwards because a form shown modally is not disposed when it closes.
            frmErreur.ShowDialog();
            frmErreur.Dispose();
          
    }
        public void SendErreur(Exception Ex, string Procedure)
        {
            FrmErreur frmErreur;
            frmErreur = new FrmErreur(AppEnCours, Ex, "", Fenetre, Procedure);
            frmErreur.ShowDialog();
            frmErreur.Dispose();

        }
        public void SendErreur(string Erreur)
        {
            FrmErreur frmErreur;
            frmErreur = new FrmErreur(AppEnCours, Erreur, "", Fenetre);
            frmErreur.ShowDialog();
            frmErreur.Dispose();

        }
        public void SendErreur(string Erreur, string Procedure)
        {
            FrmErreur frmErreur;
            frmErreur = new FrmErreur(AppEnCours, Erreur, "", Fenetre, Procedure);
            frmErreur.ShowDialog();
            frmErreur.Dispose();
        }
    }
}
