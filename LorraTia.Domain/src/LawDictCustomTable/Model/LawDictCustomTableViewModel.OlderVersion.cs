/*
 * Wraps one LawDictCustomTableModel. ManageLawDictCustomTableViewModels sets its field.
 */
namespace LorraTia.Domain.LawDictCustomTable.Model
{
    public class LawDictCustomTableViewModel
    {

        public LawDictCustomTableModel lawDictCustomTable;




    }
}
