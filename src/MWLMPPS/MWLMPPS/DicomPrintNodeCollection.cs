/*
 * Keeps an ordered list of DicomPrintNode objects over CollectionBase, with typed members that
 * pass straight to its list; since DicomPrintNode does not override Equals, IndexOf, Contains and
 * Remove match by object identity, not by equal settings.
 */
namespace MWLMPPS
{
    public class DicomPrintNodeCollection : System.Collections.CollectionBase
    {
        #region Constructor
        public DicomPrintNodeCollection()
        {
        }
        #endregion

        #region Properties

        public DicomPrintNode this[int index]
        {
            get { return (DicomPrintNode)List[index]; }
            set { List[index] = value; }
        }
        #endregion

        #region Methods

        public int IndexOf(DicomPrintNode item)
        {
            return List.IndexOf(item);
        }

        public int Add(DicomPrintNode item)
        {
            return List.Add(item);
        }

        public void Remove(DicomPrintNode item)
        {
            // Bypasses List, so removing a node that isn't held does nothing and no exception is
            // thrown.
            InnerList.Remove(item);
        }

        public void CopyTo(System.Array array, int index)
        {
            List.CopyTo(array, index);
        }

        public void AddRange(DicomPrintNodeCollection collection)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                List.Add(collection[i]);
            }
        }

        public void AddRange(DicomPrintNode[] collection)
        {
            foreach (DicomPrintNode item in collection)
            {
                List.Add(item);
            }
        }

        public bool Contains(DicomPrintNode item)
        {
            return List.Contains(item);
        }

        public void Insert(int index, DicomPrintNode item)
        {
            // index may range from 0 to Count, where Count appends; outside that range the list
            // throws ArgumentOutOfRangeException.
            List.Insert(index, item);
        }

        #endregion

    }
}
