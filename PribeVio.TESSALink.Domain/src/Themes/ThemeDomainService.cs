/*
 * Loads, creates and updates one stored theme per tenant, and serves its banner and report logos
 * as base64 text read through the file service. GetCurrent caches the theme under the tenant id,
 * and the report footer and header are cached under the tenant id plus "_ReportFooter" or
 * "_ReportHeader". The methods that write a theme remove some or all of those cache entries
 * afterwards, so later reads rebuild them. When the cached theme is built, an unlicensed tenant
 * that is a customer of exactly one other tenant gets that tenant's banner logo.
 */
namespace PribeVio.TESSALink.Domain.Themes
{
	using System;
	using PribeVio.Ignite;
	using PribeVio.TESSALink;
	using PribeVio.TESSALink.Model.Themes;
	using System.Linq;
	using System.Threading.Tasks;
	using Newtonsoft.Json;
	using PribeVio.Ignite.Services;
	using PribeVio.Ignite.Domain.Files;
	using System.IO;
	using PribeVio.Ignite.Extensions;
	using System.Reflection;
	using Microsoft.Extensions.Logging;
	using PribeVio.TESSALink.Model.Tenants;
	using System.Linq.Expressions;

	public class ThemeDomainService : DomainService<Theme>, IThemeDomainService
	{
		private readonly IFileDomainService _fileDomainService;
		private readonly ILogger<ThemeDomainService> _logger;
		/// <summary>
		/// A missing logger or file service fails construction with a TESSALinkException whose
		/// message is the parameter name.
		/// </summary>
		public ThemeDomainService(IApplicationContext applicationContext, ILogger<ThemeDomainService> logger, IFileDomainService fileDomainService) : base(applicationContext)
		{
			_fileDomainService = fileDomainService ?? throw new TESSALinkException("fileDomainService");
			_logger = logger ?? throw new TESSALinkException("logger");
		}

		public async Task<ITheme> ChangeTheme(string tenantId, SupportedTheme name)
		{
			// The tenant id is passed as both the tenant and the entity id, so this finds only a
			// theme whose Id equals the tenant id.
			Theme theTheme = await Repository.FindById(tenantId, tenantId);

			if (theTheme == null)
			{
				throw new TESSALinkNotFoundException($"Theme for tenant {tenantId} was not found.");
			}

			theTheme.ChangeTheme(name);

			await Repository.Update(tenantId, theTheme.Id, theTheme);

			// clear the cached theme
			this.ClearItemFromCache(tenantId);

			return theTheme;
		}

		public void ClearCache()
		{
			ClearItemFromCache();
		}

		/// <summary>
		/// The default theme is built before the duplicate check because its logo file names are
		/// needed for publishing. The files are published before the theme is stored, so if Add
		/// throws, the files stay published.
		/// </summary>
		public async Task<ITheme> CreateDefault(string tenantId)
		{
			Theme theme = Theme.CreateDefault(tenantId);

			if (await Repository.Exists(n => n.TenantId == tenantId))
			{
				throw new TESSALinkException($"Theme for tenant {tenantId} already exists.");
			}
			Assembly assembly;
			Stream bannerLogo;
			Stream reportLogo;

			assembly = Assembly.GetExecutingAssembly();
			bannerLogo = assembly.GetManifestResourceStream("PribeVio.TESSALink.Domain.Themes.Images.bannerLogo.png");
			reportLogo = assembly.GetManifestResourceStream("PribeVio.TESSALink.Domain.Themes.Images.reportLogo.png");

			#region Publish Default Files

			// banner logo
			await _fileDomainService.PublishFile(tenantId, theme.BannerLogo.Name, bannerLogo.ToByteArray());

			#region Report Template

			// report footer
			await _fileDomainService.PublishFile(tenantId, theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate == true).ReportFooterLogo.Name, reportLogo.ToByteArray());

			// report header
			await _fileDomainService.PublishFile(tenantId, theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate == true).ReportHeaderLogo.Name, reportLogo.ToByteArray());


			#endregion

			#endregion

			// The cache is cleared after the add, so an earlier cached read, or a not-found
			// result, is not served again.
			await Repository.Add(tenantId, theme);

			// clear all cached themes for files
			this.ClearItemFromCache(tenantId);
			// These suffixed keys must match the ones used by GetCurrentBase64ReportFooter and
			// GetCurrentBase64ReportHeader.
			this.ClearItemFromCache(tenantId + "_ReportFooter");
			this.ClearItemFromCache(tenantId + "_ReportHeader");

			return theme;
		}


		/// <summary>
		/// The enum values are sorted by their underlying value and then round-tripped through JSON
		/// to produce a string array. The result does not depend on any tenant.
		/// </summary>
		public async Task<string[]> GetAll()
		{
			var themes =
				  Enum.GetValues(typeof(SupportedTheme))
				  .Cast<SupportedTheme>()
				  .OrderBy(x => x)
				  .ToArray();
			return await Task.FromResult(JsonConvert.DeserializeObject<string[]>(JsonConvert.SerializeObject(themes)));
		}

		public async Task<ITheme> GetCurrent(string tenantId)
		{
			// The cached value comes from GetCurrentWithLogoBase64, so it may carry a master
			// tenant's banner logo rather than the tenant's own.
			return await this.GetResultFromCache(tenantId, this.ApplicationOptions.MemoryCacheOptions.CachingTimeinMinutesLarge, async () =>
			{return await GetCurrentWithLogoBase64(tenantId); });

		}

		public async Task<string> GetCurrentBase64Logo(string tenantId)
		{
			var theme = await GetCurrent(tenantId);

			// The banner's TenantId is set when the logo comes from a master tenant, so the file
			// is read from that tenant's storage; otherwise the caller's tenant is used.
			var logoAsBase64 = await GetBase64File(theme.BannerLogo.TenantId ?? tenantId, theme.BannerLogo.InternalName);

			return logoAsBase64;
		}

		/// <summary>
		/// The theme is loaded even when the footer is already cached. The file itself is always
		/// read from the caller's tenant.
		/// </summary>
		public async Task<string> GetCurrentBase64ReportFooter(string tenantId)
		{
			var theme = await GetCurrent(tenantId);

			// get from cache if it has been requested, if not returns the complete file
			return await GetResultFromCache<string>(tenantId + "_ReportFooter", this.ApplicationOptions.MemoryCacheOptions.CachingTimeinMinutesLarge, async () =>
			{return await GetBase64File(tenantId, theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate == true).ReportFooterLogo.InternalName); });
		}

		public async Task<string> GetCurrentBase64ReportHeader(string tenantId)
		{
			var theme = await GetCurrent(tenantId);

			// get from cache if it has been requested, if not returns the complete file
			return await GetResultFromCache<string>(tenantId + "_ReportHeader", this.ApplicationOptions.MemoryCacheOptions.CachingTimeinMinutesLarge, async () =>
			{return await GetBase64File(tenantId, theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate == true).ReportHeaderLogo.InternalName); });
		}

		/// <summary>
		/// Reads the repository directly, with no caching and no master-logo substitution, and
		/// returns the first theme found.
		/// </summary>
		public async Task<ITheme> GetCurrentNoCache(string tenantId)
		{
			var themes = await Repository.Find(x => x.TenantId == tenantId);

			if (themes == null || themes.Length == 0)
			{
				throw new TESSALinkNotFoundException($"Theme not found. Tenant: {tenantId}");
			}

			return themes.FirstOrDefault();
		}

		/// <summary>
		/// All three cache entries for the tenant are removed, so the next GetCurrent and
		/// report-logo reads rebuild them from the updated theme.
		/// </summary>
		public async Task<ITheme> Update(string tenantId, ITheme theme)
		{
			var themes = await Repository.Find(x => x.TenantId == tenantId);

			if (themes == null || themes.Length == 0)
			{
				throw new TESSALinkNotFoundException($"Theme for tenant {tenantId} was not found.");
			}

			Theme updatedTheme = themes.First().Update(theme);

			// ChangeTheme clears only the cached theme, not the cached report files.
			await Repository.Update(tenantId, updatedTheme.Id, updatedTheme);

			// clear all cached themes
			this.ClearItemFromCache(tenantId);
			// clear all cached themes for files
			this.ClearItemFromCache(tenantId + "_ReportFooter");
			this.ClearItemFromCache(tenantId + "_ReportHeader");

			return updatedTheme;
		}





		private async Task<string> GetBannerLogo(string tenantId, string bannerLogoFileName)
		{
			return await GetBase64File(tenantId, bannerLogoFileName);
		}

		private async Task<string> GetBase64File(string tenantId, string fileName)
		{
			return await _fileDomainService.GetFileBase64(tenantId, fileName);
		}

		private async Task<string> GetCertificateLogo(string tenantId, string certificateLogoFileName)
		{
			return await GetBase64File(tenantId, certificateLogoFileName);
		}

		/// <summary>
		/// If any report template has a null Id, the theme is saved again through Update, which
		/// also clears this tenant's cache entries. The method then continues with the theme object
		/// it loaded before that save.
		/// </summary>
		private async Task<Theme> GetCurrentWithLogoBase64(string tenantId)
		{
			var themes = await Repository.Find(x => x.TenantId == tenantId);

			if (themes == null || themes.Length == 0)
			{
				throw new TESSALinkNotFoundException($"Theme not found. Tenant: {tenantId}");
			}

			Theme theme = themes.First();

			if (theme.ReportTemplate != null)
			{

				if (theme.ReportTemplate.Any(x => x.Id == null))
				{
					await Update(tenantId, themes.First());
				}
			}

			var tenant = await this.UnitOfWork.GetRepository<Tenant>().FindById(Tenant.Any, tenantId);

			// Example: an unlicensed tenant "B" with CustomerOf ["A"] takes A's banner logo, with
			// TenantId set to "A". With zero or two or more masters, the tenant's own logo is
			// kept.
			if (!tenant.IsLicensed && tenant.CustomerOf != null && tenant.CustomerOf.Length == 1)
			{
				string masterTenantId = tenant.CustomerOf.FirstOrDefault();

				var masterTenantThemes = await Repository.Find(x => x.TenantId == masterTenantId);

				var masterTheme = masterTenantThemes.FirstOrDefault();

				if (masterTheme != null)
				{
					theme.BannerLogo = masterTheme.BannerLogo;
					theme.BannerLogo.TenantId = masterTheme.TenantId;
				}
			}

			return theme;
		}
	}
}
