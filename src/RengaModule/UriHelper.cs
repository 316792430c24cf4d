/*
 * Puts a link to an object on the Windows clipboard in three formats: a custom format holding the
 * object id, plain text, and HTML. CopyObjectUriToClipboard derives the server base address and
 * builds the link. It then has FillLinks and MakeLink add the text and HTML forms and hands the
 * data object to the clipboard with one retry.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.Windows;

namespace RengaModule
{
    internal static class UriHelper
    {
        /// <summary>
        /// This is evaluated on each access, so it yields RengaObject_Copy regardless of field
        /// order.
        /// </summary>
        private static string CopiedDataTypeName => "RengaObject" + COPY_COMMAND_POSTFIX;
        private const string COPY_COMMAND_POSTFIX = "_Copy";

        public static void CopyObjectUriToClipboard(Guid objectId, Uri connectionString)
        {
            var objectIdString = objectId.ToString();
            var dataObject = new DataObject();
            dataObject.SetData(CopiedDataTypeName, new ArrayList { objectIdString });
            var serverUrl = GetServerUrl(connectionString);
            var url = serverUrl + "/url" + "?id=" + objectIdString + "&app=rengauri";
            FillLinks(dataObject, url);
            SetDataObject(dataObject);
        }

        private static void FillLinks(DataObject data, string link)
        {
            var htmlSource = MakeLink(link);
            data.SetData(DataFormats.Text, link, true);
            data.SetData(DataFormats.Html, htmlSource, true);
        }

        private static string MakeLink(string target)
        {
            const string startFragment = "<html><body>\r\n<!--StartFragment-->";
            const string endFragment = "<!--EndFragment-->\r\n</body>\r\n</html>";
            var linkText = string.Format(@"<a href=""{0}"">{0}</a>", target);

            // Offsets follow the CF_HTML header layout and count from StartHTML, which is fixed
            // here at 120; with 34 characters in startFragment, the fragment starts at 154.
            const int dummyEndHtmlplaceHolderValue = 120;
            var startHTML = dummyEndHtmlplaceHolderValue;
            var startFragmentIndex = startHTML + startFragment.Length;
            var endFragmentIndex = startFragmentIndex + linkText.Length;
            var endHTML = endFragmentIndex + endFragment.Length;

            var header = new StringBuilder();
            header.AppendFormat("Version:0.9\r\n");
            // Zero-padding to eight digits keeps each header line a fixed width whatever the
            // offsets are.
            header.AppendFormat("StartHTML:{0:00000000}\r\n", startHTML);
            header.AppendFormat("EndHTML:{0:00000000}\r\n", endHTML);
            header.AppendFormat("StartFragment:{0:00000000}\r\n", startFragmentIndex);
            header.AppendFormat("EndFragment:{0:00000000}\r\n", endFragmentIndex);
            header.AppendFormat("SourceURL:{0}\r\n", "about:blank");
            header.Append(startFragment).Append(linkText).Append(endFragment);

            return header.ToString();
        }

        private static bool SetDataObject(object data)
        {
            try
            {
                Clipboard.SetDataObject(data);
                return true;
            }
            catch
            {
                // A failed clipboard call is retried once after 10 ms, since another process may
                // hold the clipboard open; a second failure returns false.
                Thread.Sleep(10);
                try
                {
                    Clipboard.SetDataObject(data);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        private static string GetServerUrl(Uri connectionString)
        {
            // Any scheme other than https becomes http, and only host and port are kept, so the
            // path is dropped and the trailing slash trimmed.
            var urlScheme = (connectionString.Scheme == Uri.UriSchemeHttps) ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
            var serverUri = new UriBuilder { Host = connectionString.Host, Scheme = urlScheme, Port = connectionString.Port };
            var serverUrl = serverUri.Uri.AbsoluteUri;
            serverUrl = serverUrl.TrimEnd('/');
            return serverUrl;
        }
    }
}
