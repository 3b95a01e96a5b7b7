/*
 * Lists, fetches, creates, edits and deletes HotDocs work items under the REST API's WorkItems
 * path, passing each HTTP call to IRepositoryCRUD with the caller's token. Reads map DTOs to
 * WorkItem and WorkItemDetail models. Creation copies the model into WorkItemCreateDto and sends
 * it with EditAsync to a URL containing the work item id. Edits send the WorkItemEdit model itself
 * through PatchAsync.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;

namespace LorraTia.HotDocsAdvance.Library
{
	public class WorkItemRepo : IWorkItemRepo
	{
		public async Task<ICollection<WorkItem>> GetAllAsync(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null)
		{
			pagingFilter = Util.PagingAndFiltering.CheckPagingDefault(pagingFilter, typeof(WorkItemDto));

			var page = Util.PagingAndFiltering.AssembleFilterPage(pagingFilter);

			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "WorkItems", page);

			return Util.Mapper.MapDtoToModel<WorkItemDto[], List<WorkItem>>(await repository.GetAllAsync<WorkItemDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(WorkItemDto)));
		}

		public async Task<WorkItemDetail> GetAsync(System.Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "WorkItems", id.ToString());

			return Util.Mapper.MapDtoToModel<WorkItemDetailDto, WorkItemDetail>(await repository.GetAsync<WorkItemDetailDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(WorkItemDetailDto)));
		}

		public async Task AddAsync(System.Guid workItemId, WorkItemCreate entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			// An empty id is replaced by a new Guid, which is used only in the URL and is not
			// returned to the caller.
			if (workItemId == System.Guid.Empty)
			{
				workItemId = System.Guid.NewGuid();
			}
			// The JSON round trip copies the matching properties of WorkItemCreate into the DTO.
			var xEdit = Newtonsoft.Json.JsonConvert.DeserializeObject<WorkItemCreateDto>(Newtonsoft.Json.JsonConvert.SerializeObject(entity));

			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "WorkItems", workItemId.ToString());
			await repository.EditAsync<WorkItemCreateDto>(xEdit, uriToSend, settings, token, log);
		}

		public async Task<HttpStatusCode> DeleteAsync(System.Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{

			// The delete request targets WorkItems/{id} directly.
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "WorkItems", id.ToString());
			await repository.DeleteAsync(uriToSend, settings, token, log);
			return new HttpStatusCode();
		}
			
		public async Task EditAsync(WorkItemEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "WorkItems", entity.Id.ToString());
			// Edits go through PatchAsync with the model sent as it is, without conversion to a
			// DTO.
			await repository.PatchAsync<WorkItemEdit>(entity, uriToSend, settings, token, log);
		}
	}
}
