/*
 * Reads template package versions from the HotDocs REST API under TemplatePackageVersions: a paged
 * and filtered list, a single version, its variable data, and its content downloaded to a file
 * path. Each method builds its URL from Settings.RestApiUrl and passes the HTTP call to
 * IRepositoryCRUD with the caller's token. Except for the content download, each maps the returned
 * DTO to its model with a CustomContractResolver for that DTO type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorraTia.HotDocsAdvance.Library
{
	public class TemplatePackageVersionRepo : ITemplatePackageVersionRepo
	{
		public async Task<ICollection<TemplatePackageVersion>> GetAllAsync(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null)
		{
			// A null filter gets defaults for TemplatePackageVersionDto before the query string is
			// built and appended as the last URL segment.
			pagingFilter = Util.PagingAndFiltering.CheckPagingDefault(pagingFilter, typeof(TemplatePackageVersionDto));

			var page = Util.PagingAndFiltering.AssembleFilterPage(pagingFilter);

			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "TemplatePackageVersions", page);

			return Util.Mapper.MapDtoToModel<TemplatePackageVersionDto[], List<TemplatePackageVersion>>(await repository.GetAllAsync<TemplatePackageVersionDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(TemplatePackageVersionDto)));
		}

		public async Task<TemplatePackageVersion> GetAsync(System.Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "TemplatePackageVersions", id.ToString());

			return Util.Mapper.MapDtoToModel<TemplatePackageVersionDto, TemplatePackageVersion>(await repository.GetAsync<TemplatePackageVersionDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(TemplatePackageVersionDto)));
		}

		public async Task<string> GetContentFilesAsync(System.Guid id, string token, IRepositoryCRUD repository, Settings settings, string filePath, string fileName, ILog log = null)
		{
			// Content comes from {id}/Content and is passed to GetContentFilesAsync along with
			// filePath; the returned string comes straight from the repository without mapping.
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "TemplatePackageVersions", id.ToString(), "Content");

			return await repository.GetContentFilesAsync(id, uriToSend, settings, filePath, token, log);
		}

		public async Task<TemplatePackageVersionVariableData> GetVariableData(System.Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			// Variable data is a sub-resource of one version, at {id}/VariableData.
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "TemplatePackageVersions", id.ToString(), "VariableData");

			return Util.Mapper.MapDtoToModel<TemplatePackageVersionVariableDataDto, TemplatePackageVersionVariableData>(await repository.GetAsync<TemplatePackageVersionVariableDataDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(TemplatePackageVersionVariableDataDto)));
		}
	}
}
