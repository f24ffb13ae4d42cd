/*
 * Checks that user and user-preferences output messages survive a JSON round trip through Wire.
 * SignInUser supplies a fixed IUser that User.CreateNew turns into a stored user for a tenant. The
 * user test then checks that the serialized answer has no password key and that permissions and
 * signature come back. The preferences test sets the record limit and due-date rule before the
 * round trip and checks that both are read back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.WebApi.Messages.UserPreferences;
using PribeVio.TESSALink.WebApi.Messages.Users;
using Xunit;

namespace PribeVio.TESSALink.WebApi.Messages.Tests
{
    /// <summary>
    /// Users and their preferences as the online services read them from the Web API.
    /// </summary>
    public class UserMessageTests
    {
        /// <summary>
        /// Every value is constant so assertions can name it. Its TenantId and Id differ from the
        /// ones the test uses, so the results show that the stored user takes the tenant passed to
        /// CreateNew and the id set afterwards.
        /// </summary>
        private sealed class SignInUser : IUser
        {
            public string[] AddOnPermissions => new[] { "add-on:safety" };
            /// <summary>
            /// Left null; the test expects the result's map to hold Permissions under the tenant
            /// given to CreateNew.
            /// </summary>
            public Dictionary<string, string[]> AllPermissions => null;
            public string AuthenticationProviderUserId => "auth0|ann";
            public string Description { get; set; }
            public string Email { get; set; } = "ann@example.com";
            public string EmployeeId => "E-1";
            public string FirstName => "Ann";
            public bool IsBlocked => false;
            public DateTime? LastLogin => null;
            public string LastName => "Lee";
            public int? LoginCount => 3;
            /// <summary>
            /// A password is present so the test can show that the stored user holds it while the
            /// message drops it.
            /// </summary>
            public string Password => "secret";
            public string[] Permissions => new[] { "create:asset" };
            public IdNameValueObject[] Preferences => null;
            public Attachment SignatureImage => new Attachment { InternalName = "sig-ann.png", Name = "signature.png" };
            public string TenantId => "tenant::0";
            public UserSettings UserSettings => null;
            public string Id => "user::0";
        }

        [Fact]
        public void A_user_read_over_the_api_keeps_its_permissions_and_signature_and_never_carries_a_password()
        {
            var stored = User.CreateNew("tenant::1", new SignInUser());
            stored.Id = "user::1";
            // This precondition shows the stored model carries the password, so its absence later
            // comes from the message.
            Assert.Equal("secret", stored.Password);

            var answer = Wire.Send(Message<UserOutputMessage>.Create(stored));
            // This checks the raw JSON, so even a null-valued password key would fail the test.
            Assert.Null(JObject.Parse(answer)["password"]);

            var result = Wire.Receive<UserOutputMessage>(answer).ToUser();

            Assert.Equal("user::1", result.Id);
            Assert.Equal("tenant::1", result.TenantId);
            Assert.Equal("auth0|ann", result.AuthenticationProviderUserId);
            // The flat permission list comes back keyed by "tenant::1", the tenant passed to
            // CreateNew, not the sign-in user's own tenant.
            Assert.Equal(new[] { "create:asset" }, result.AllPermissions["tenant::1"]);
            Assert.Equal(new[] { "add-on:safety" }, result.AddOnPermissions);
            Assert.Equal("sig-ann.png", result.SignatureImage.InternalName);
            Assert.Null(result.Password);
        }

        [Fact]
        public void Preferences_read_over_the_api_keep_the_record_limit_and_due_date_rule_the_tenant_set()
        {
            // The global:: prefix is needed because UserPreferences also names a namespace here.
            var stored = global::PribeVio.TESSALink.Model.UserPreferences.UserPreferences.CreateNew("tenant::1", "user::1", new MeasurementPreference[0], "de-DE",
                true, false, true, null, null, PhotoResolution.Low, IgniteGeolocationAccuracy.High);
            // The service overwrites these two from the tenant's preferences on every read.
            stored.SetMaximumFetchedRecords(250).SetDueDateCalculationType(DueDateCalculationType.DynamicCalculation);
            stored.Id = "userPreferences::1";

            var result = Wire.Receive<UserPreferencesOutputMessage>(Wire.Send(Message<UserPreferencesOutputMessage>.Create(stored))).ToUserPreferences();

            Assert.Equal("userPreferences::1", result.Id);
            Assert.Equal(("tenant::1", "user::1", "de-DE"), (result.TenantId, result.UserId, result.Culture));
            Assert.Equal(PhotoResolution.Low, result.PhotoResolution);
            Assert.Equal(IgniteGeolocationAccuracy.High, result.GeolocationAccuracy);
            // Both values were set through the setters above, so these two checks show that they
            // survive the message.
            Assert.Equal(250, result.MaximumFetchedRecords);
            Assert.Equal(DueDateCalculationType.DynamicCalculation, result.DueDateCalculationType);
        }
    }
}
