/*
 * Builds HotDocs REST URLs under TemplatePackages to list, fetch and upload template packages and
 * to list their versions, sends each request through IRepositoryCRUD with the caller's token, and
 * maps the DTOs to models. List calls normalise the paging argument before turning it into a query
 * string. Uploads post the package bytes with a URL-escaped comment.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorraTia.HotDocsAdvance.Library
{
	public class TemplatePackageRepo : ITemplatePackageRepo
	{
		public async Task<ICollection<TemplatePackage>> GetAllAsync(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null)
		{
			// A null filter gets defaults for TemplatePackageDto, and the assembled query becomes
			// the last segment of the URL.
			pagingFilter = Util.PagingAndFiltering.CheckPagingDefault(pagingFilter, typeof(TemplatePackageDto));

			var page = Util.PagingAndFiltering.AssembleFilterPage(pagingFilter);

			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "TemplatePackages", page);

			return Util.Mapper.MapDtoToModel<TemplatePackageDto[], List<TemplatePackage>>(await repository.GetAllAsync<TemplatePackageDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(TemplatePackageDto)));
		}
        public async Task<ICollection<TemplatePackage>> GetAllAsync_v2(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null)
        {
			return null;
        }

        public async Task<TemplatePackage> GetAsync(System.Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "TemplatePackages", id.ToString());

			return Util.Mapper.MapDtoToModel<TemplatePackageDto, TemplatePackage>(await repository.GetAsync<TemplatePackageDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(TemplatePackageDto)));
		}

		public async Task<ICollection<TemplatePackageVersion>> GetAllVersionsAsync(System.Guid id, string token, IRepositoryCRUD repository, Settings settings, Paging paging = null, ILog log = null)
		{
			// Version lists take plain Paging, so they use AssemblePage rather than the
			// filter-aware AssembleFilterPage.
			paging = Util.PagingAndFiltering.CheckPagingDefault(paging, typeof(TemplatePackageVersionDto));

			var page = Util.PagingAndFiltering.AssemblePage(paging);

			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "TemplatePackages", id.ToString(), "Versions", page);

			return Util.Mapper.MapDtoToModel<TemplatePackageVersionDto[], List<TemplatePackageVersion>>(await repository.GetAllAsync<TemplatePackageVersionDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(TemplatePackageVersionDto)));
		}

		public async Task<string> AddAsync(System.Guid id, byte[] xbyte, string templateComment, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{

			// An empty id is replaced by a new Guid, so uploading with Guid.Empty creates the
			// package under a random id; that id goes into both the URL and the PostFilesAsync
			// call.
			if (id == System.Guid.Empty)
			{
				id = System.Guid.NewGuid();
			}

			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "TemplatePackages", id.ToString());
			// The comment is percent-escaped before it is appended as the Comment query value, so
			// "first draft & notes" becomes "first%20draft%20%26%20notes"; a null comment makes
			// EscapeDataString throw ArgumentNullException.
			var encodedString = System.Uri.EscapeDataString(templateComment);
			uriToSend += "?Comment=" + encodedString;
			return await repository.PostFilesAsync(id, uriToSend, xbyte, settings, token, log);
		}
	}
}
