/*
 * Reads and writes template favorites as a single serialized setting under the key
 * TemplateFavorites through the injected setting service. GetFavorites creates the entry when it
 * is missing, and EditFavorites overwrites the entry whole with the given model.
 */
using ModuleA.Models;
using NavigationApp.Infrastructure.Services;

namespace ModuleA.HotDocs
{
    public class ManageFavorite : IManageFavorite
    {
        private ISettingService _settingService { get; set; }

        public ManageFavorite(ISettingService settingService)
        {
            _settingService = settingService;
        }
        public TemplateFavoritesModel GetFavorites()
        {
            var result = _settingService.GetFromRegistryDeserialize<TemplateFavoritesModel>("TemplateFavorites");
            // A missing entry is seeded with an empty TemplatePackages array and read back, so a
            // first call returns that empty list.
            if (result == null)
            {
                _settingService.AddToRegistry("TemplateFavorites", "{\"TemplatePackages\":[]}");
                result = _settingService.GetFromRegistryDeserialize<TemplateFavoritesModel>("TemplateFavorites");
            }

            return result;
        }
        public bool EditFavorites(TemplateFavoritesModel templateFavoritesModel)
        {
            // Returns the setting service's result for the write.
            return _settingService.AddToRegistrySerialize("TemplateFavorites", templateFavoritesModel);
        }
        
    }
}
