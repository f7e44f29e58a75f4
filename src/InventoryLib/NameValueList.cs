/*
 * Keeps an ordered list of code and display-name pairs. The list object is created once, and Clear
 * and Add change it in place.
 */
using System.Collections.Generic;
using Plugin.Settings.Abstractions;

namespace GalleDor.InventoryLib
{
    public class CodeNamePair
    {
        public string Code { get; set; }
        public string DisplayName { get; set; }

        public CodeNamePair() { }
    }

    public class NameValueList
    {
        private List<CodeNamePair> _pairlist;
        /// <summary>
        /// Returns the same list instance, so callers see every Clear and Add and can also change
        /// it directly.
        /// </summary>
        public List<CodeNamePair> PairList { get { return _pairlist; } }

        public NameValueList()
        {
            _pairlist = new List<CodeNamePair>();
        }

        public void Clear()
        {
            _pairlist.Clear();
        }

        public void Add(CodeNamePair cnp)
        {
            _pairlist.Add(cnp);
        }

    }

}
