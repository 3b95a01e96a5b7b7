/*
 * Reads and creates tenancy provisioning records by two routes. The Az2HD_ methods convert
 * SettingsProvisioning to Settings and call the HotDocs REST API directly with a bearer token.
 * GetAllAsync, GetAsync and AddAsync instead wrap the request and a ProvisioningMetaData block
 * into a relay payload, stamp the metadata with a hash, and post it to an Azure Function URL
 * chosen by function name. All HTTP work goes through the injected IRepositoryCRUD, and each
 * response DTO is mapped to its model by Util.Mapper with a CustomContractResolver for that DTO
 * type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;

namespace LorraTia.HotDocsAdvance.Library
{
	public class ProvisioningRepo : IProvisioningRepo
	{
		public async Task<ICollection<Provisioning>> Az2HD_GetAllAsync(string token, IRepositoryCRUD repository, SettingsProvisioning settingsProvisioning, PagingFilter pagingFilter = null, ILog log = null)
		{
			var provSettings = settingsProvisioning.ProvisionSettingsToSettings(settingsProvisioning);
			// The list endpoint uses the plural path, so every "Tenancy" in the REST URL becomes
			// "Tenancies" (for example …/Tenancy becomes …/Tenancies); Replace is case-sensitive,
			// so a lowercase "tenancy" is left unchanged.
			provSettings.RestApiUrl = provSettings.RestApiUrl.Replace("Tenancy", "Tenancies");
			// A null filter is replaced by defaults derived for ProvisioningDto before the paging
			// and filter query string is assembled and appended to the URL.
			pagingFilter = Util.PagingAndFiltering.CheckPagingDefault(pagingFilter, typeof(ProvisioningDto));

			var page = Util.PagingAndFiltering.AssembleFilterPage(pagingFilter);

			var uriToSend = UriUtil.CombineUri(provSettings.RestApiUrl, page);

			return Util.Mapper.MapDtoToModel<ProvisioningDto[], List<Provisioning>>(await repository.GetAllAsync<ProvisioningDto>(uriToSend, provSettings, token, log), new CustomContractResolver(typeof(ProvisioningDto)));
		}

		public async Task<ICollection<Provisioning>> Az2HD_GetAsync(string id, string token, IRepositoryCRUD repository, SettingsProvisioning settingsProvisioning, ILog log = null)
		{
			var provSettings = settingsProvisioning.ProvisionSettingsToSettings(settingsProvisioning);
			provSettings.RestApiUrl = provSettings.RestApiUrl.Replace("Tenancy", "Tenancies");
			// A single lookup is a list query filtered on customerIdentifier, which is why the
			// result is still a collection.
			var uriToSend = UriUtil.CombineUri(provSettings.RestApiUrl, "?customerIdentifier=" + id);

			return Util.Mapper.MapDtoToModel<ProvisioningDto[], List<Provisioning>>(await repository.GetAllAsync<ProvisioningDto>(uriToSend, provSettings, token, log), new CustomContractResolver(typeof(ProvisioningDto)));
		}

		public async Task<ICollection<Provisioning>> GetAllAsync(ProvisioningMetaData meta, IRepositoryCRUD repository, Settings settings, PagingFilter pagingFilter = null, ILog log = null)
		{
			var provRelay = new ProvisioningPayloadforRelay<PagingFilter>();
			var hash = new Util.ALHash();
			// The hash is computed and stored on meta before meta is attached to the relay, so the
			// posted metadata carries it; the caller's meta object is modified.
			meta.hash = hash.CreateProvisioningHash(meta.companyId, meta, log);

			provRelay.provisioningPayload = pagingFilter;
			provRelay.provisioningMetaData = meta;
			var uriToSend = settings.GetAzureFuncUrl(settings.AzureFunctionUrl, Enums.AzureFunctionName.GetAllProvision);

			// The relay is posted through AddAsync with meta.companyId in the argument where the
			// direct routes pass a token, and only the message collection of the mapped response
			// wrapper is returned.
			return Util.Mapper.MapDtoToModel<ProvisioningResponseFromProvServiceDto<ICollection<ProvisioningDto>>, ProvisioningResponseFromProvService<ICollection<Provisioning>>>(await repository.AddAsync<ProvisioningPayloadforRelay<PagingFilter>, ProvisioningResponseFromProvServiceDto<ICollection<ProvisioningDto>>>(provRelay, uriToSend, settings, meta.companyId, log), new CustomContractResolver(typeof(ProvisioningDto))).message;
		}

		public async Task<ICollection<Provisioning>> GetAsync(ProvisioningMetaData meta, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			var provRelay = new ProvisioningPayloadforRelay<string>();
			var hash = new Util.ALHash();
			meta.hash = hash.CreateProvisioningHash(meta.companyId, meta, log);

			// Unlike GetAllAsync, the payload here is just the company id, with no paging or
			// filter.
			provRelay.provisioningPayload = meta.companyId;
			provRelay.provisioningMetaData = meta;
			var uriToSend = settings.GetAzureFuncUrl(settings.AzureFunctionUrl, Enums.AzureFunctionName.GetProvision);

			return Util.Mapper.MapDtoToModel<ProvisioningResponseFromProvServiceDto<ICollection<ProvisioningDto>>, ProvisioningResponseFromProvService<ICollection<Provisioning>>>(await repository.AddAsync
				<ProvisioningPayloadforRelay<string>, ProvisioningResponseFromProvServiceDto<ICollection<ProvisioningDto>>>
				(provRelay, uriToSend, settings, meta.companyId, log), new CustomContractResolver(typeof(ProvisioningDto))).message;			
		}

		public async Task<ProvisioningCreateResponse> Az2HD_CreateProvision(ProvisioningCreate entity, string token, IRepositoryCRUD repository, SettingsProvisioning settingsProvisioning, ILog log = null)
		{
			var provSettings = settingsProvisioning.ProvisionSettingsToSettings(settingsProvisioning);
			// A JSON round trip copies the model's matching properties into the DTO; Region and
			// TenancyType are then overwritten with their HotDocs string values.
			var provCreateDto = Newtonsoft.Json.JsonConvert.DeserializeObject<ProvisioningCreateDto>(Newtonsoft.Json.JsonConvert.SerializeObject(entity));
			provCreateDto.Region = RepoEnumMappings.MapHotDocsValue(entity.Region);
			provCreateDto.TenancyType = RepoEnumMappings.MapHotDocsValue(entity.TenancyType);
			// Creation posts to the REST URL as configured, without the Tenancy-to-Tenancies
			// rewrite that the Az2HD_ reads apply.
			var targetServer = UriUtil.CombineUri(provSettings.RestApiUrl);

			return Util.Mapper.MapDtoToModel<ProvisioningCreateResponseDto, ProvisioningCreateResponse>(await repository.AddAsync
				<ProvisioningCreateDto, ProvisioningCreateResponseDto>
				(provCreateDto, targetServer, provSettings, token, log), new CustomContractResolver(typeof(ProvisioningCreateResponseDto)));
		}

		public async Task<ProvisioningCreateResponseFromProvService> AddAsync(ProvisioningCreate entity, ProvisioningMetaData meta, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			var provRelay = new ProvisioningSendToRelay();
			var hash = new Util.ALHash();
			// Here the hash is built from the create entity rather than from the company id.
			meta.hash = hash.CreateProvisioningHash(entity, meta, log);
			
			provRelay.provisioningCreate = entity;
			provRelay.provisioningMetaData = meta;
			var uriToSend = settings.GetAzureFuncUrl(settings.AzureFunctionUrl, Enums.AzureFunctionName.CreateProvision);

			return Util.Mapper.MapDtoToModel<ProvisioningCreateResponseFromProvServiceDto, ProvisioningCreateResponseFromProvService>(await repository.AddAsync
				<ProvisioningSendToRelay, ProvisioningCreateResponseFromProvServiceDto>(provRelay, uriToSend, settings, meta.companyId, log), new CustomContractResolver(typeof(ProvisioningCreateResponseFromProvServiceDto)));
		}

		public async Task<HttpStatusCode> DeleteAsync(string id, string token, bool isActive, IRepositoryCRUD repository, Settings settings, ILog log = null)
		{
			// The request targets Tenancy/{id}/ScheduleDeletion under the REST API URL and uses
			// the token passed in.
			var targetServer = UriUtil.CombineUri(settings.RestApiUrl, "Tenancy", id, "ScheduleDeletion");
			await repository.DeleteAsync(targetServer, settings, token, log);
			return new HttpStatusCode();
		}
	}
}
