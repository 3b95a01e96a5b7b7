/*
 * Wraps one LawDictModel for the view layer. ManageLawDictViewModels sets its lawDict field.
 */
namespace LorraTia.Domain.LawDict.Model
{
    public class LawDictViewModel
    {

        public LawDictModel lawDict;




    }
}
