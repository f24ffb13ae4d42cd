/*
 * Round-trips model objects through the JSON layer: each test wraps a model in a message with
 * Message<T>.Create, writes it with Wire.Send, reads it back with Wire.Receive, converts it to the
 * model and checks that the fields survived. The check-out test also looks at the request JSON
 * itself, and the asset test starts from a literal JSON answer instead of a serialized model.
 */
using System;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.WebApi.Messages.AssetCheckInOuts;
using PribeVio.TESSALink.WebApi.Messages.Assets;
using PribeVio.TESSALink.WebApi.Messages.Tenants;
using PribeVio.TESSALink.WebApi.Messages.Themes;
using Xunit;

namespace PribeVio.TESSALink.WebApi.Messages.Tests
{
    /// <summary>
    /// Tenants, themes and asset check-outs as the online services exchange them with the Web API.
    /// </summary>
    public class TenantThemeAndCheckOutMessageTests
    {
        [Fact]
        public void A_check_out_posted_to_the_api_comes_back_as_the_stored_record()
        {
            // The time is created as UTC so that it can be compared against the round-tripped date
            // after conversion to universal time.
            var when = new DateTime(2024, 5, 2, 14, 30, 0, DateTimeKind.Utc);
            // Ann is passed as the first name-value and Bob as the second; the reference asserted
            // at the end, "Ann (Bob)", shows how the two are combined.
            var checkOut = AssetCheckInOut.CreateNew("tenant::1", "asset::1", IdNameValueObject.CreateNew("user::ann", "Ann"), when,
                AssetCheckOperationType.CheckOut, IdNameValueObject.CreateNew("user::bob", "Bob"));

            // Parsing into a JObject checks the wire form: camel-cased keys, and the operation
            // type written as the string "Check-Out" rather than as a number.
            var request = JObject.Parse(Wire.Send(Message<AssetCheckInOutInputMessage>.Create(checkOut)));
            Assert.Equal("Check-Out", (string)request["operationType"]);
            Assert.Equal("asset::1", (string)request["assetId"]);

            // The server keeps the record under its own id.
            checkOut.Id = "assetCheckInOut::9";
            // The output message is built from the same object after it gets an id, so the
            // assertions show that the id survives the output path.
            var result = Wire.Receive<AssetCheckInOutOutputMessage>(Wire.Send(Message<AssetCheckInOutOutputMessage>.Create(checkOut))).ToAssetCheckInOut();

            Assert.Equal("assetCheckInOut::9", result.Id);
            Assert.Equal(("tenant::1", "asset::1"), (result.TenantId, result.AssetId));
            Assert.Equal(AssetCheckOperationType.CheckOut, result.OperationType);
            // The result date is converted to UTC before it is compared with the UTC input.
            Assert.Equal(when, result.OperationDate.ToUniversalTime());
            Assert.Equal("Ann (Bob)", result.CheckFullReference);
        }

        [Fact]
        public void An_asset_found_by_the_online_search_keeps_its_diagram()
        {
            // As the Web API answers /asset/project: the projection's JSON, read back as output messages.
            var json = "[{\"id\":\"asset::1\",\"tenantId\":\"tenant::1\",\"description\":\"Hose 2in\"," +
                       "\"diagram\":{\"internalName\":\"hose-diagram.pdf\",\"name\":\"Hose diagram.pdf\"}}]";

            // The JSON is an array, so it is read as output messages and only the first is
            // converted; the diagram sits in a nested object.
            var result = Wire.Receive<AssetProjectionOutputMessage[]>(json)[0].ToAssetProjection();

            Assert.Equal("asset::1", result.Id);
            // The null-conditional makes a missing diagram fail as a value mismatch rather than as
            // a NullReferenceException.
            Assert.Equal("hose-diagram.pdf", result.Diagram?.InternalName);
        }

        [Fact]
        public void A_tenant_read_over_the_api_keeps_every_field_in_its_place()
        {
            // Each list holds one distinct value, so a field mapped into another field's place
            // shows up as a mismatch.
            var stored = Tenant.CreateNew(new[] { "tenant::branch" }, Contact.CreateNew("Acme Drilling", "office@acme.example"), new[] { "tenant::parent" },
                "Night shift only", new[] { Contact.CreateNew("Buyer", "buyer@acme.example") }, new TenantSettings(), "https://acme.example",
                true, new[] { "attribute::1" }, new[] { "manufacturer::1" }, new[] { "tag::1" });

            // The tenant's id comes from CreateNew, so the check compares against stored.Id rather
            // than a literal.
            var result = Wire.Receive<TenantOutputMessage>(Wire.Send(Message<TenantOutputMessage>.Create(stored))).ToTenant();

            Assert.Equal(stored.Id, result.Id);
            Assert.Equal(new[] { "tenant::branch" }, result.Branches);
            Assert.Equal("Acme Drilling", result.CorporateContact.Name);
            Assert.Equal(new[] { "tenant::parent" }, result.CustomerOf);
            Assert.Equal("Night shift only", result.Notes);
            // Assert.Single also fails unless exactly one reorder contact came back.
            Assert.Equal("Buyer", Assert.Single(result.ReorderContacts).Name);
            Assert.Equal("https://acme.example", result.CustomHomeUrl);
            Assert.True(result.IsCertNetCustomer);
            Assert.Equal(new[] { "attribute::1" }, result.Attributes);
            Assert.Equal(new[] { "manufacturer::1" }, result.Manufacturers);
            Assert.Equal(new[] { "tag::1" }, result.Tags);
        }

        [Fact]
        public void A_theme_read_over_the_api_is_the_tenants_own_and_not_the_default_one()
        {
            // The banner is changed from the default, so a result equal to the default theme would
            // fail the banner check.
            var stored = Theme.CreateDefault("tenant::1").ChangeBannerLogo(new Attachment { InternalName = "acme-banner.png", Name = "banner.png" });
            // After this call the stored theme holds two report templates with the custom one
            // second, as the assertions below expect.
            stored.CreateReportTemplate(new[] { new ReportTemplate { NameCustomReport = "Acme certificate" } });
            stored.Id = "theme::1";

            var result = Wire.Receive<ThemeOutputMessage>(Wire.Send(Message<ThemeOutputMessage>.Create(stored))).ToTheme();

            Assert.Equal("theme::1", result.Id);
            Assert.Equal("acme-banner.png", result.BannerLogo.InternalName);
            Assert.Equal(2, result.ReportTemplate.Length);
            // The template ids are compared with the stored ones, which shows they are carried
            // over and not regenerated on read.
            Assert.Equal(stored.ReportTemplate[0].Id, result.ReportTemplate[0].Id);
            Assert.Equal(stored.ReportTemplate[1].Id, result.ReportTemplate[1].Id);
            Assert.Equal("Acme certificate", result.ReportTemplate[1].NameCustomReport);
        }
    }
}
