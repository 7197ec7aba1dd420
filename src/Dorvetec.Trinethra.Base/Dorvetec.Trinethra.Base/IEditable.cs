namespace Dorvetec.Trinethra.Base
{
    /// <summary>
    /// A page whose changes are kept in a transaction until saved or dropped.
    /// </summary>
    public interface IEditable
    {
        bool InTransaction { get; set; }

        void BeginEdit();

        void EndEdit();

        void CancelEdit();
    }
}
