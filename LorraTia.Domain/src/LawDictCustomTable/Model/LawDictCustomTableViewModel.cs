/*
 * Wraps one LawDictCustomTableModel, which the constructor creates empty so it starts non-null.
 */
using System.Net.Http;
using System.Web;

namespace LorraTia.Domain.LawDictCustomTable.Model
{
    public class LawDictCustomTableViewModel
    {
        public LawDictCustomTableModel lawDictCustomTable;

        public LawDictCustomTableViewModel()
        {
            lawDictCustomTable = new LawDictCustomTableModel();
        }
    }
}
