/*
 * Manages HotDocs users under the REST API's Users path: listing, fetching, creating, editing and
 * setting a user's active flag. Create and edit copy the UserEdit model into UserEditDto by a JSON
 * round trip. Create always replaces the roles with their HotDocs string values from
 * RepoEnumMappings; edit does so only when Roles is not null. All HTTP work is delegated to
 * IRepositoryCRUD with the caller's token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;

namespace LorraTia.HotDocsAdvance.Library
{
	public class UserRepo : IUserRepo
	{
		public async Task<ICollection<User>> GetAllAsync(string token, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null)
		{
			pagingFilter = Util.PagingAndFiltering.CheckPagingDefault(pagingFilter, typeof(UserDto));

			var page = Util.PagingAndFiltering.AssembleFilterPage(pagingFilter);

			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "Users", page);

			return Util.Mapper.MapDtoToModel<UserDto[], List<User>>(await repository.GetAllAsync<UserDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(UserDto)));
		}

		public async Task<User> GetAsync(System.Guid id, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "Users", id.ToString());

			return Util.Mapper.MapDtoToModel<UserDto, User>(await repository.GetAsync<UserDto>(uriToSend, settings, token, log), new CustomContractResolver(typeof(UserDto)));
		}

		public async Task<string> AddAsync(UserEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			// An empty id is replaced on the caller's entity itself, so after the call entity.Id
			// holds the generated Guid that was used in the URL.
			if (entity.Id == System.Guid.Empty)
			{
				entity.Id = System.Guid.NewGuid();
			}
			var xEdit = Newtonsoft.Json.JsonConvert.DeserializeObject<UserEditDto>(Newtonsoft.Json.JsonConvert.SerializeObject(entity));
			int i = 0;
			// Roles must not be null here; the array is rebuilt at the same length with each role
			// mapped in order, so two roles give a two-element string array.
			xEdit.roles = new string[entity.Roles.Length];
			foreach (var role in entity.Roles)
			{
				xEdit.roles[i++] = RepoEnumMappings.MapHotDocsValue(role);
			}
			
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "Users", entity.Id.ToString());
			return await repository.AddAsync<UserEditDto>(xEdit, uriToSend, settings, token, log);
		}

		public async Task<HttpStatusCode> DeleteAsync(System.Guid id, string token, bool isActive, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{

			// Instead of issuing a DELETE, this sends isActive as the body to Users/{id}/Active
			// through EditAsync.
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "Users", id.ToString(), "Active");
			await repository.EditAsync<bool>(isActive, uriToSend, settings, token, log);
			return new HttpStatusCode();
		}

		public async Task EditAsync(UserEdit entity, string token, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			var xEdit = Newtonsoft.Json.JsonConvert.DeserializeObject<UserEditDto>(Newtonsoft.Json.JsonConvert.SerializeObject(entity));
			// When Roles is null the mapping is skipped, and roles keeps whatever value the JSON
			// round trip produced.
			if (entity.Roles != null)
			{
				int i = 0;
				xEdit.roles = new string[entity.Roles.Length];
				foreach (var role in entity.Roles)
				{
					xEdit.roles[i++] = RepoEnumMappings.MapHotDocsValue(role);
				}
			}
			var uriToSend = UriUtil.CombineUri(settings.RestApiUrl, "Users", entity.Id.ToString());
			await repository.EditAsync<UserEditDto>(xEdit, uriToSend, settings, token, log);
		}
	}
}
