/*
 * Defines a small image-thumbnail holder and an abstract base view model that keeps one
 * PatientVisitDetails record for visit-detail screens. The record is reachable through both
 * PatientHistory and the overridden Data property. Data's setter casts the incoming object, so a
 * value of another type throws InvalidCastException. It raises change notices for both names, so
 * bindings on either one refresh. The constructor resolves a visit repository and fills the fixed
 * MedicationYears choices.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Util;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public class Thumbnail
    {
        public int Id { get; set; }
        public BitmapImage Image { get; set; }
        public string ThumbnailFilepath { get; set; }
    }

    public abstract class DetailsBaseVM : BaseViewModel
    {
        private PatientDetails patient;
        private PatientVisitDetails _patientHistory = new PatientVisitDetails();
        private IVisitRepository repo_visit;

        public PatientVisitDetails PatientHistory
        {
            get { return _patientHistory; }
            set
            {
                if (_patientHistory == value) return;
                _patientHistory = value;
                OnPropertyChanged("PatientHistory");
            }
        }

        protected DetailsBaseVM()
        {
            repo_visit = Resolver.Resolve<IVisitRepository>();
            MedicationYears = new List<string> { "< 1 year", "1-2 years", "3-5 Years", "5 > Above" };
        }

        public override object Data
        {
            get { return _patientHistory; }
            set
            {
                _patientHistory = (PatientVisitDetails)value;
                OnPropertyChanged("PatientHistory");
                OnPropertyChanged("Data");
            }

        }

        public List<string> MedicationYears { get; set; }
    }
}
