using System;
using System.Net.Http;
using System.Threading.Tasks;

using LanneVia.Helpers;

using Newtonsoft.Json;

using Plugin.StoreReview.Abstractions;

using SQLite;

namespace LanneVia.Data
{
    public partial class ConnectionManager
    {
        /// <summary>
        /// Calls the ReportContent web service with given parameters.
        /// </summary>
        /// <param name="reportType">type of content that shall be reported, e.g. "Question".</param>
        /// <param name="ContentID">ID of the content that shall be reported.</param>
        /// <param name="Reason">Reason the user wants to report the content.</param>
        /// <returns>ReportID or Empty GUID if there was an issue.</returns>
        public async Task<Guid> ReportContent(String reportType, Guid ContentID, String Reason)
        {
            Guid reportID;

            //build a report structure
            RestClasses.ReportContent aReport = new RestClasses.ReportContent();
            aReport.ContentType = reportType;
            aReport.ContentID = ContentID;
            aReport.Reason = Reason;

            HttpResponseMessage result = await RestService.PostJSON(_reportContentUrl, aReport);
            if (result.IsSuccessStatusCode)
            {
                // The success body must be a JSON GUID; a body that is not throws, since nothing
                // here catches it.
                reportID = JsonConvert.DeserializeObject<Guid>(await result.Content.ReadAsStringAsync());
            }
            else
            {
                // Any non-success status maps to Guid.Empty, which callers use as the failure
                // marker.
                reportID = Guid.Empty;
            }
            return reportID;
        }
    }
}
