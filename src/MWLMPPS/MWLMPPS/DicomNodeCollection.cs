/*
 * Keeps an ordered list of DicomNode items on top of CollectionBase, with typed members that pass
 * straight to its untyped list; items stay in the order they were added or inserted, and
 * duplicates are allowed.
 */
namespace MWLMPPS
{
    public class DicomNodeCollection : System.Collections.CollectionBase
    {
        #region Constructor
        public DicomNodeCollection()
        {
        }
        #endregion

        #region Properties


        public DicomNode this[int index]
        {
            get { return (DicomNode)List[index]; }
            set { List[index] = value; }
        }
        #endregion

        #region Methods
        public int IndexOf(DicomNode item)
        {
            return List.IndexOf(item);
        }

        /// <summary>
        /// Returns the index the item landed at, which is the old Count; for example, it returns 2
        /// when two nodes were already held.
        /// </summary>
        public int Add(DicomNode item)
        {
            return List.Add(item);
        }

        public void Remove(DicomNode item)
        {
            // Goes straight to InnerList, so an absent item is simply ignored rather than raising
            // the exception List.Remove would; only the first equal item is removed.
            InnerList.Remove(item);
        }

        public void CopyTo(System.Array array, int index)
        {
            List.CopyTo(array, index);
        }

        public void AddRange(DicomNodeCollection collection)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                List.Add(collection[i]);
            }
        }

        public void AddRange(DicomNode[] collection)
        {
            foreach (DicomNode item in collection)
            {
                List.Add(item);
            }
        }

        public bool Contains(DicomNode item)
        {
            return List.Contains(item);
        }

        public void Insert(int index, DicomNode item)
        {
            List.Insert(index, item);
        }



        #endregion
    }
}
