/*
 * JSON shapes for the release list exchange: the paged search request, the paged list of
 * VersionModel items, and LogListPayload, which holds that list under "logList" in the license API
 * payload.
 */
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.Shared.Functions
{
    public class GetWelroNiaAppVersionListResponse
    {
        [JsonProperty("currentPage")]
        public int CurrentPage { get; set; }

        [JsonProperty("totalPages")]
        public int TotalPages { get; set; }

        [JsonProperty("totalRowsPerPage")]
        public int TotalRowsPerPage { get; set; }

        [JsonProperty("totalRows")]
        public int TotalRows { get; set; }

        [JsonProperty("items")]
        public List<VersionModel> Items { get; set; } = new();

    }
    public class GetWelroNiaAppVersionListRequestLW
    {
        [JsonProperty("searchText")]
        public string SearchText { get; set; } = "";

        [JsonProperty("sortBy")]
        public string SortBy { get; set; } = "";

        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; } = 1;

        [JsonProperty("rowsPerPage")]
        public int RowsPerPage { get; set; } = 200;

        [JsonProperty("searchType")]
        public string SearchType { get; set; } = "SmartWelroNiaApp2.0";
    }
    public class LogListPayload
    {
        [JsonProperty("logList")]
        public GetWelroNiaAppVersionListResponse? LogList { get; set; }
    }
}
