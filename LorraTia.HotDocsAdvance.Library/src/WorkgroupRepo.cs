/*
 * Manages HotDocs workgroups under the REST API's Workgroups path: listing, fetching, creating,
 * editing the workgroup or its user-group membership, and listing the template packages assigned
 * to one workgroup. Each method builds its URL from Settings.RestApiUrl and passes the HTTP call
 * to IRepositoryCRUD with the caller's token. Reads map the DTOs back to models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorraTia.HotDocsAdvance.Library
{
	public class WorkgroupRepo : IWorkgroupRepo
	{
		public async Task<ICollection<Workgroup>> GetAllAsync(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null)
		{
			pagingFilter = Util.PagingAndFiltering.CheckPagingDefault(pagingFilter, typeof(WorkgroupDto));

			var page = Util.PagingAndFiltering.AssembleFilterPage(pagingFilter);

			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "Workgroups", page);

			return Util.Mapper.MapDtoToModel<WorkgroupDto[], List<Workgroup>>(await repository.GetAllAsync<WorkgroupDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(WorkgroupDto)));
		}

		public async Task<Workgroup> GetAsync(System.Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "Workgroups", id.ToString());

			return Util.Mapper.MapDtoToModel<WorkgroupDto, Workgroup>(await repository.GetAsync<WorkgroupDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(WorkgroupDto)));
		}

		public async Task<string> AddAsync(WorkgroupEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			// An empty id is replaced on the caller's entity, and the same id is returned after
			// the request, so a caller passing Guid.Empty gets the new id from the result.
			if (entity.Id == System.Guid.Empty)
			{
				entity.Id = System.Guid.NewGuid();
			}
			// Creation converts the entity to WorkgroupEditDto by a JSON round trip and sends it
			// with EditAsync rather than AddAsync.
			var xEdit = Newtonsoft.Json.JsonConvert.DeserializeObject<WorkgroupEditDto>(Newtonsoft.Json.JsonConvert.SerializeObject(entity));

			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "Workgroups", entity.Id.ToString());
			await repository.EditAsync<WorkgroupEditDto>(xEdit, uriToSend, settings, token, log);

			return entity.Id.ToString();
		}
		public async Task EditAsync(WorkgroupEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "Workgroups", entity.Id.ToString());
			// Plain edits send the WorkgroupEdit model itself, without the DTO conversion that
			// AddAsync applies.
			await repository.EditAsync<WorkgroupEdit>(entity, uriToSend, settings, token, log);
		}

		public async Task EditAsync(WorkgroupUserGroupsEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "Workgroups", entity.Id.ToString(), "UserGroups");
			// Only UserGroupIds is sent, as a Guid array, to Workgroups/{id}/UserGroups; the
			// entity supplies nothing else except the id.
			await repository.EditAsync<System.Guid[]>(entity.UserGroupIds, uriToSend, settings, token, log);
		}

		public async Task<ICollection<TemplatePackage>> GetAllTemplatePackagesAsync(System.Guid id, string token, IRepositoryCRUD repository, Settings settings, Paging paging = null, ILog log = null)
		{
			paging = Util.PagingAndFiltering.CheckPagingDefault(paging, typeof(WorkgroupDto));

			// Plain Paging is turned into a query string by AssemblePage and appended after
			// Workgroups/{id}/TemplatePackages.
			var page = Util.PagingAndFiltering.AssemblePage(paging);

			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "Workgroups", id.ToString(), "TemplatePackages", page);

			return Util.Mapper.MapDtoToModel<TemplatePackageDto[], List<TemplatePackage>>(await repository.GetAllAsync<TemplatePackageDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(TemplatePackageDto)));
		}
	}
}
