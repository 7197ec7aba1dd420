/*
 * A view model for the EMR symptoms section that adds no members to DetailsBaseVM; its constructor
 * only runs the base constructor.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;

using Dorvetec.Trinethra.Util;
using System.Windows;

using Dorvetec.Trinethra.Repositories;

using System.Windows.Threading;
using System.Media;
using System.Security.Policy;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public class Symptoms : DetailsBaseVM
    {
        public Symptoms():base()
        {          

         
        }
    }
    
}
