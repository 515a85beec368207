using System;
using System.Configuration;
using System.Windows.Forms;
using OBRODOR.EDeklaracje.Service;
using Pity.Documents;

namespace OBRODOR.EDeklaracje.Forms
{
    static class Program
    {
        /// <summary>
        /// Opens the wizard for the declaration file named by the first argument.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            TypKomunikacjiMF typKomunikacji = (TypKomunikacjiMF)Enum.Parse(typeof(TypKomunikacjiMF), ConfigurationManager.AppSettings["TypKomunikacjiMF"]);
            Application.Run(new EDeklaracjeWizardForm(new Documents(new EMasterDocument(args[0])), typKomunikacji));
        }
    }
}
