/*
 * Contract for fetching a favorites model and saving an edited one, with a bool returned by the
 * save.
 */
using ModuleA.Models;

namespace ModuleA.HotDocs
{
    public interface IManageFavorite
    {
        TemplateFavoritesModel GetFavorites();

        bool EditFavorites(TemplateFavoritesModel templateFavoritesModel);
    }
}
