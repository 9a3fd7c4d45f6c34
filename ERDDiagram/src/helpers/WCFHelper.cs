/*
 * Builds a client for the organization web service at a fixed path under a server URL. It chooses
 * transport security for https and credential-only transport for other schemes. CombineUrl joins a
 * base address and a path with exactly one slash between them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;

namespace ERDDiagram.helpers
{
    public static class WCFHelper
    {
        public static ERDDiagram.CrmSdk.IOrganizationService GetConnection(Uri ServerUrl)
        {
            Uri svcUri = CombineUrl(ServerUrl, "/XRMServices/2011/Organization.svc/web");
            // With https the binding uses Transport mode, which is encrypted. Any other scheme,
            // such as http, uses TransportCredentialOnly, which sends credentials without
            // encrypting the message.
            BasicHttpBinding binding = new BasicHttpBinding((Uri.UriSchemeHttps == svcUri.Scheme) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.TransportCredentialOnly);

            // Increase the value of the MaxReceivedMessageSize property.
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            // MaxBufferSize is kept equal to MaxReceivedMessageSize, as buffered transfer
            // requires.
            binding.MaxBufferSize = Int32.MaxValue;
            binding.SendTimeout = TimeSpan.FromMinutes(2);

            return new ERDDiagram.CrmSdk.OrganizationServiceClient(binding, new EndpointAddress(svcUri));
            
        }

        public static Uri CombineUrl(Uri baseValue, string value)
        {
            //Check inputs
            if (null == baseValue) { throw new ArgumentNullException("baseValue"); }
            // A null base throws, while a null or empty path returns the base unchanged.
            if (string.IsNullOrEmpty(value)) { return (baseValue); }

            string url = baseValue.AbsoluteUri;

            //fix seperator
            if (url.EndsWith("/", StringComparison.Ordinal))
            {
                //trim leading / if in baseValue
                if (value.StartsWith("/", StringComparison.Ordinal)) { value = value.Substring(1); }
            }
            else
            {
                //append seperator
                if (!value.StartsWith("/", StringComparison.Ordinal)) { url += "/"; }
            }

            //Concat
            return (new Uri(url + value));
        }
    }
}
