/*
 * Parses a quick registration link into a QuickRegistrationAttempt built from the URI authority
 * plus the contactId, orgId, from, key, time and ssoPhrase query parameters. A valid attempt is
 * stored in Settings.QuickRegistration, and the return value tells whether the link was valid.
 */
using System;
using System.Net;
using Android.Net;
using Chat.Core.Interfaces;
using Chat.Core.Helpers;
using Chat.Core.Model;
using Cirrious.CrossCore;

namespace Chat.Droid
{
    public static class QuickRegistrationHelper
    {
        public static bool HandleQuickRegistrationLink(Android.Net.Uri url)
        {
            if (url == null)
            {
                // A null link is treated as not handled.
                return false;
            }

            var quickRegistrationAttempt = new QuickRegistrationAttempt(url.EncodedAuthority);
            Mvx.TaggedTrace("[QRH]", "Quick register link: {0}", url.EncodedAuthority);

            quickRegistrationAttempt.ContactId = url.GetQueryParameter("contactId");
            quickRegistrationAttempt.OrgId = url.GetQueryParameter("orgId");
            quickRegistrationAttempt.From = url.GetQueryParameter("from");
            quickRegistrationAttempt.Key = url.GetQueryParameter("key");
            quickRegistrationAttempt.Time = url.GetQueryParameter("time");
            // Only the SSO phrase is URL-decoded again after Android's own query parameter
            // decoding.
            quickRegistrationAttempt.SSOPhrase = WebUtility.UrlDecode(url.GetQueryParameter("ssoPhrase"));

            ISettingsService settingsService = Mvx.Resolve<ISettingsService>();

            if (!settingsService.AppSettings.EnvironmentId.Equals("prod"))
            {
                Mvx.TaggedTrace("[QRH]", 
                    string.Format("Quick registration attempt info:\nContactId: {0},\nOrgId: {1}, \nFrom: {2},\nKey: {3},\nTime: {4},\nSSOPhrase: {5}", 
                    quickRegistrationAttempt.ContactId, quickRegistrationAttempt.OrgId, quickRegistrationAttempt.From,
                    string.IsNullOrEmpty(quickRegistrationAttempt.Key) ? "<none>" : "<hidden>",
                    quickRegistrationAttempt.Time,
                    string.IsNullOrEmpty(quickRegistrationAttempt.SSOPhrase) ? "<none>" : "<hidden>"));
            }
            if (quickRegistrationAttempt.IsMessageValid)
            {
                Settings.QuickRegistration = quickRegistrationAttempt;
            }
            return quickRegistrationAttempt.IsMessageValid;
        }
    }
}
