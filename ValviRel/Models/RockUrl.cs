/*
 * Builds the page URI for the chosen function by resolving a relative path, picked by the enum's
 * position, against the base URL.
 */
using System;

namespace ValviRel.Models
{
    public class RockUrl
    {
        public enum RockFunction
        {
            番組表,
            予約リスト,
            キーワード検索,
            自動検索予約リスト,
        }
        private Uri _baseUri;

        public RockUrl(string baseUrl)
        {
            _baseUri = new Uri(baseUrl);
            MainFunction = RockFunction.番組表;
        }
        public RockFunction MainFunction
        {
            get;
            set;
        }
        public Uri GetUri()
        {
            // The enum order must match the array order; e.g. the third member, value 2, selects
            // "kws".
            var filePath = getFunctionPathList()[(int)MainFunction];
            Uri funcUri = new Uri(filePath, UriKind.Relative);
            // A base URI without a trailing slash loses its last path segment when the relative
            // path is resolved.
            return new Uri(_baseUri, funcUri);
        }
        private string[] getFunctionPathList()
        {
            return new string[]{
                "now",
                "list",
                "kws",
                "kwl",
            };
        }
    }
}
