using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LorraTia.HotDocsAdvance.Library;

namespace ModuleA.Models
{
    /// <summary>
    /// The favourite template packages, kept as JSON in the settings store ({"TemplatePackages":[...]}).
    /// </summary>
    public class TemplateFavoritesModel
    {
        public List<TemplateFavoriteModel> TemplatePackages { get; set; }
    }

    public class TemplateFavoriteModel
    {
        public Guid TemplatePackageId { get; set; }
    }

    /// <summary>
    /// A template package as the template list shows it (filled from the library's TemplatePackage by JSON).
    /// </summary>
    public class ITemplatePackageModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int? LiveVersionNumber { get; set; }
        public Guid liveTemplatePackageVersionId { get; set; }
        public bool isFavorite { get; set; }
        public bool hasInterview { get; set; }
        public bool isAssembled { get; set; }
        public int interviewMethod { get; set; }
    }

    public class IWorkgroupModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public ObservableCollection<ITemplatePackageModel> TemplatePackages { get; set; }
    }

    /// <summary>
    /// One branch of the template tree: "Favorites" or "Templates".
    /// </summary>
    public class IFavoritesAndNonFavoritesModel
    {
        public string Name { get; set; }
        public ObservableCollection<ITemplatePackageModel> templatePackagesModel { get; set; }
    }

    /// <summary>
    /// The template's variables sent to the parent program, which fills in the values it knows.
    /// </summary>
    public class ZalsaLixVariableAnswerSetModel
    {
        public List<VariableAndAnswer> AbacusFormGen { get; set; }
    }

    public class MethodResult
    {
        public string message { get; set; }
    }
}
