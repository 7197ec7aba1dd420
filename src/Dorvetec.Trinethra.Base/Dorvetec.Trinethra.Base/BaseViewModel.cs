/*
 * Holds a page's data and an edit-transaction flag, and raises PropertyChanged each time either is
 * set so that bindings refresh. BeginEdit sets the flag. EndEdit and CancelEdit both only clear it
 * and leave Data as it is, so a page that must commit or roll back its changes overrides them.
 */
using System.ComponentModel;

namespace Dorvetec.Trinethra.Base
{
    /// <summary>
    /// Base of every view model: property change notification, the page's data and its edit transaction.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged, IEditable
    {
        private object data;
        private bool inTransaction;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual object Data
        {
            get { return data; }
            set
            {
                data = value;
                // There is no equality check, so assigning the same object again still notifies.
                OnPropertyChanged("Data");
            }
        }

        public virtual bool InTransaction
        {
            get { return inTransaction; }
            set
            {
                inTransaction = value;
                OnPropertyChanged("InTransaction");
            }
        }

        public virtual void BeginEdit()
        {
            InTransaction = true;
        }

        public virtual void EndEdit()
        {
            InTransaction = false;
        }

        public virtual void CancelEdit()
        {
            InTransaction = false;
        }

        /// <summary>
        /// These three hooks are empty and do nothing unless a subclass overrides them.
        /// </summary>
        public virtual void UpdateStatus(int res)
        {
        }

        public virtual void OnReconnection()
        {
        }

        public virtual void MarkForReportUpdation()
        {
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
