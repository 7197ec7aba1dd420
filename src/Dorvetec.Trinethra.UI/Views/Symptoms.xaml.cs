/*
 * Code-behind for the symptoms view; after loading XAML it stores the data context as
 * DetailsBaseVM, or null when it is another type.
 */
using Dorvetec.Trinethra.VM.ViewModels.EMR;
using System.Windows;
using System.Windows.Controls;
using Dorvetec.Trinethra.Validation;

namespace Dorvetec.Trinethra.UI.Views
{
    /// <summary>
    /// Interaction logic for Symptoms.xaml
    /// </summary>
    public partial class Symptoms
    {
        DetailsBaseVM SPVM;
        public Symptoms()
        {
            InitializeComponent();
            SPVM = this.DataContext as DetailsBaseVM;

        }

    }
}
